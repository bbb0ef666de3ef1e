// SKELETON: to be written (issue 5).
using System;
using System.Drawing;
using System.Windows.Forms;
namespace mivoTro
{
	public class Trial
	{
		public Bitmap Tbitmap;
		public PictureBox Tpbox;
		public string Tpath = "";
		public double Tposition = -90.0;
		public string comment = "";
		public int order;
		public int slice_level;
		public int[] Tfsize = new int[9];
		public int[] slice = new int[9];
		public byte[,] HP = new byte[0, 3];
		public byte[,] VP = new byte[0, 3];
		public int[] dosuu = new int[0];
		public int[] maxmin = new int[4];
		public Trial(Bitmap bitmap, Rectangle rect, Size size, string file, PCsettings setting, bool loupe) { throw new NotImplementedException(); }
		public Point get_center(bool usebrightest, double sensitization) { throw new NotImplementedException(); }
		public void Dispose() { }
	}
}
