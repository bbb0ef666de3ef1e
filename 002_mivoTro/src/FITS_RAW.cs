// SKELETON: to be written (issue 6).
using System;
using System.Drawing;
namespace mivoTro
{
	public class FITS_RAW
	{
		public static Bitmap get_FITS(string file, PCsettings setting, out int[] dosuu, out int[] maxmin) { throw new NotImplementedException(); }
		public static Bitmap get_RAW(string file) { throw new NotImplementedException(); }
	}
}
