// SKELETON: to be written (issue 7).
using System;
using System.Collections;
using System.Drawing;
namespace mivoTro
{
	public class Finder
	{
		public sampleScope[] SampleScope;
		public Hashtable Samples = new Hashtable();
		public double[] FitError;
		public int[] OptimalLevel;
		public int Selected = -1;
		public Finder(Focuser pForm) { }
		public void init(Bitmap bitmap) { }
		public void sampling(Bitmap bitmap, double position) { }
		public void Dispose() { }
	}
	public class sample_data
	{
		public double position;
		public int[] measuresize = new int[9];
	}
}
