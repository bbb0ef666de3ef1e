using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace mivoTro.Tests
{
	public class TrialTests
	{
		[Fact]
		public void SharperStarGivesSmallerArea()
		{
			PCsettings s = new PCsettings();
			Rectangle rect = new Rectangle(20, 20, 60, 60);
			Trial sharp = new Trial(Shots.Frame(100, 100, new[] { new Point(50, 50) }, 1.5), rect, new Size(40, 40), "", s, true);
			Trial soft = new Trial(Shots.Frame(100, 100, new[] { new Point(50, 50) }, 4.0), rect, new Size(40, 40), "", s, true);
			Assert.True(sharp.Tfsize[s.slicelevel] < soft.Tfsize[s.slicelevel]);
		}

		[Fact]
		public void CentreFindsOffCentreStar()
		{
			PCsettings s = new PCsettings();
			Trial t = new Trial(Shots.Frame(200, 200, new[] { new Point(121, 86) }, 2.5), new Rectangle(60, 60, 80, 80), new Size(40, 40), "", s, false);
			Point c = t.get_center(s.usebrightest, s.sensitization);
			Assert.InRange(c.X, 120, 121);
			Assert.InRange(c.Y, 85, 86);
			t.Dispose();
		}

		[Fact]
		public void CaptureGivesGraphFocusNearSharpestShot()
		{
			Focuser F = Shots.Capture(false, new[] { new Point(320, 240) }, 11.4);
			Assert.Equal(5, F.samples.Count);
			Assert.InRange(F.Graph.focusHere, 11.1, 11.7);
			F.Dispose();
		}

		[Fact]
		public void FitOfPositionsSummingToZero()
		{
			double a, b, c;
			Dai1math.GLS(new double[,] { { -1, 4 }, { 0, 1 }, { 1, 2 } }, out a, out b, out c);
			Assert.Equal(2, a, 9);
			Assert.Equal(-1, b, 9);
			Assert.Equal(1, c, 9);
		}

		[Fact]
		public void ZeroRadiusWeightsOnlyTheCentre()
		{
			Assert.InRange(Dai1math.Gaussian(new Point(0, 0), new Point(3, 4), 0), 0, 0.01);
		}
	}

	/// <summary>
	/// Frames with Gaussian stars; a shot's star width grows away from the best position.
	/// </summary>
	internal static class Shots
	{
		internal static Bitmap Frame(int width, int height, Point[] stars, double sigma)
		{
			Bitmap b = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Black);
			foreach (Point s in stars)
				for (int y = s.Y - 15; y <= s.Y + 15; y++)
					for (int x = s.X - 15; x <= s.X + 15; x++)
					{
						int v = (int)(255 * Math.Exp(-((x - s.X) * (x - s.X) + (y - s.Y) * (y - s.Y)) / (2 * sigma * sigma)));
						b.SetPixel(x, y, Color.FromArgb(v, v, v));
					}
			return b;
		}

		/// <summary>
		/// Loads a reference shot through the folder watcher, starts capture and adds five shots at
		/// positions 10 .. 14 (sharpest at best) with their positions in the position index; fits
		/// writes them as FITS files, and with analysis set the focus analysis window is opened
		/// once the reference is loaded (both authorised by the test itself, as FITS and the
		/// analysis need).
		/// </summary>
		internal static Focuser Capture(bool autofocus, Point[] stars, double best, bool analysis = false, bool fits = false)
		{
			string dir = Path.Combine(Path.GetTempPath(), "shots" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Focuser F = new Focuser();
			F.Authorized = fits || analysis;
			F.PCset.current.autofocus = autofocus;
			F.Show();
			Load(F, dir, () => Shot(dir, 0, stars, best, best, fits));
			if (analysis) F.setting_menu_control5_Click(F, EventArgs.Empty);
			F.capturestart(F, EventArgs.Empty);
			for (int ix = 1; ix <= 5; ix++)
				Shot(dir, ix, stars, 9 + ix, best, fits);
			ControllerTests.WaitFor(() => F.samples.Count == 5, 60000);
			return F;
		}

		/// <summary>
		/// The folder watcher finds the file that write puts into dir, and the main window loads it
		/// as the reference.
		/// </summary>
		internal static void Load(Focuser F, string dir, Action write)
		{
			F.PCset.current.target_folder = dir;
			Thread watcher = new Thread(F.image_wait_worker);
			watcher.Start();
			Thread.Sleep(300);
			write();
			watcher.Join();
			ControllerTests.WaitFor(() => F.mainbitmap != null, 60000);
		}

		private static void Shot(string dir, int ix, Point[] stars, double position, double best, bool fits)
		{
			string file = Path.Combine(dir, "shot" + ix + (fits ? ".fits" : ".png"));
			double d = position - best;
			using (Bitmap b = Frame(640, 480, stars, Math.Sqrt(2 + 3 * d * d)))
				if (fits)
					FITSTests.Write(file, 640, 480, i => b.GetPixel(i % 640, 479 - i / 640).R);
				else
					b.Save(file, ImageFormat.Png);
			PositionIndex.write(file, position.ToString("##0.000"), Dai1math.xml_path());
		}
	}
}
