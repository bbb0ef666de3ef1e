/*
 * Builds minimal 16-bit FITS files and checks how the program reads them. Write lays out a header
 * block of text cards followed by big-endian pixel data. One test clicks the thumbnail of a FITS
 * capture and checks the histogram window. Another loads a written file through getImage and
 * checks its size, orientation, counts and extremes. The last checks that a file whose content is
 * not FITS gives null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace mivoTro.Tests
{
	public class FITSTests
	{
		/// <summary>
		/// A 16-bit FITS file with BZERO 32768; value(i) is the i-th stored pixel (stored as value - 32768).
		/// </summary>
		internal static void Write(string file, int width, int height, Func<int, int> value)
		{
			// Each header card is padded to 80 characters, and the END card closes the header.
			StringBuilder h = new StringBuilder();
			foreach (string c in new[] { "SIMPLE  =                    T", "BITPIX  =                   16", "NAXIS   =                    2",
				"NAXIS1  = " + width.ToString().PadLeft(20), "NAXIS2  = " + height.ToString().PadLeft(20), "BZERO   =                32768", "END" })
				h.Append(c.PadRight(80));
			// The file is one 2880-byte header block plus the data rounded up to whole 2880-byte
			// blocks. For example, 4 x 3 pixels take 24 bytes, which rounds up to one block,
			// giving 5760 bytes in all.
			byte[] data = new byte[2880 + (width * height * 2 + 2879) / 2880 * 2880];
			Encoding.ASCII.GetBytes(h.ToString().PadRight(2880)).CopyTo(data, 0);
			for (int i = 0; i < width * height; i++)
			{
				// Subtracting BZERO means a reader that adds 32768 gets value back; for example,
				// 1000 is stored as -31768.
				short raw = (short)(value(i) - 32768);
				// The high byte is written first, because FITS data is big-endian.
				data[2880 + i * 2] = (byte)(raw >> 8);
				data[2880 + i * 2 + 1] = (byte)raw;
			}
			File.WriteAllBytes(file, data);
		}

		[Fact]
		public void ClickOnFitsThumbnailShowsItsHistogram()
		{
			Focuser F = Shots.Capture(false, new[] { new Point(320, 240) }, 11.4, fits: true);
			Trial T = null;
			// Picks the shot taken at position 12; if no shot has that position, T stays null.
			foreach (Trial t in F.samples.Values) if (t.Tposition == 12.0) T = t;
			// Raise calls the protected click handler directly, as if the box had been clicked at
			// (5, 5).
			FocuserTests.Raise(T.Tpbox, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Assert.True(F.dist.Visible);
			Assert.Equal(F.LC.get_massage("度数分布") + " Position:12.000 whole data", F.dist.Text);
			PictureBox graphbox = FocuserTests.Field<PictureBox>(F.dist, "graphbox");
			Assert.NotNull(graphbox.Image);
			// Dragged too low: the window keeps its minimum height and the graph is drawn at it.
			F.dist.ClientSize = new Size(F.dist.ClientSize.Width, 10);
			Assert.Equal(100, F.dist.ClientSize.Height);
			Assert.Equal(100, graphbox.Image.Height);
			F.Dispose();
		}

		[Fact]
		public void SixteenBitFitsWithBzeroLoadsThroughGetImage()
		{
			// 4 x 3 pixels holding 1000..1011; the first stored row is the bottom one.
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fits");
			Write(file, 4, 3, i => 1000 + i);

			Focuser F = new Focuser();
			// FITS loading needs the window to be authorised.
			F.Authorized = true;
			Bitmap B = F.getImage(file);
			Assert.Equal(new Size(4, 3), B.Size);
			// The top row holds the last stored values 1008..1011, so its right end (1011) is the
			// brightest at 255. The first stored pixel (1000) lands at the bottom left and maps to
			// 0.
			Assert.Equal(255, B.GetPixel(3, 0).R);
			Assert.Equal(0, B.GetPixel(0, 2).R);
			int[] dosuu = FocuserTests.Field<int[]>(F, "dosuu");
			// Each of the 12 values occurs once, so every histogram count is 1.
			Assert.Equal(12, dosuu.Length);
			Assert.All(dosuu, n => Assert.Equal(1, n));
			Assert.Equal(new[] { 1011, 1000 }, new[] { FocuserTests.Field<int[]>(F, "maxmin")[0], FocuserTests.Field<int[]>(F, "maxmin")[1] });
			F.Dispose();
			File.Delete(file);
		}

		[Fact]
		public void FileThatIsNotFitsGivesNull()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fits");
			// The file is longer than one 2880-byte block, so get_FITS rejects it for its content,
			// not its size.
			File.WriteAllText(file, "not a FITS file".PadRight(3000));
			Assert.Null(FITS_RAW.get_FITS(file, new PCsettings(), out int[] dosuu, out int[] maxmin));
			File.Delete(file);
		}
	}
}
