using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace mivoTro.Tests
{
	public class FITSTests
	{
		private static int[] field(Focuser F, string name)
		{
			return (int[])typeof(Focuser).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F);
		}

		[Fact]
		public void SixteenBitFitsWithBzeroLoadsThroughGetImage()
		{
			// 4 x 3 pixels holding 1000..1011 as raw - 32768; the first stored row is the bottom one.
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fits");
			StringBuilder h = new StringBuilder();
			foreach (string c in new[] { "SIMPLE  =                    T", "BITPIX  =                   16", "NAXIS   =                    2",
				"NAXIS1  =                    4", "NAXIS2  =                    3", "BZERO   =                32768", "END" })
				h.Append(c.PadRight(80));
			byte[] data = new byte[2880 * 2];
			Encoding.ASCII.GetBytes(h.ToString().PadRight(2880)).CopyTo(data, 0);
			for (int i = 0; i < 12; i++)
			{
				short raw = (short)(1000 + i - 32768);
				data[2880 + i * 2] = (byte)(raw >> 8);
				data[2880 + i * 2 + 1] = (byte)raw;
			}
			File.WriteAllBytes(file, data);

			Focuser F = new Focuser();
			F.Authorized = true;
			Bitmap B = F.getImage(file);
			Assert.Equal(new Size(4, 3), B.Size);
			Assert.Equal(255, B.GetPixel(3, 0).R);
			Assert.Equal(0, B.GetPixel(0, 2).R);
			int[] dosuu = field(F, "dosuu");
			Assert.Equal(12, dosuu.Length);
			Assert.All(dosuu, n => Assert.Equal(1, n));
			Assert.Equal(new[] { 1011, 1000 }, new[] { field(F, "maxmin")[0], field(F, "maxmin")[1] });
			F.Dispose();
			File.Delete(file);
		}

		[Fact]
		public void FileThatIsNotFitsGivesNull()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fits");
			File.WriteAllText(file, "not a FITS file".PadRight(3000));
			Assert.Null(FITS_RAW.get_FITS(file, new PCsettings(), out int[] dosuu, out int[] maxmin));
			File.Delete(file);
		}
	}
}
