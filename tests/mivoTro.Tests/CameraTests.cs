using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

namespace mivoTro.Tests
{
	public class CameraTests
	{
		[Fact]
		public void ReleasedFramesShowStarsGrowingWithDefocus()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mivoTro_camera_" + Guid.NewGuid().ToString("N"));
			ASCOM.DriverAccess.Focuser F = new ASCOM.DriverAccess.Focuser("ASCOM.Simulator.Focuser");
			F.Connected = true;
			for (int i = 0; i < 100 && F.IsMoving; i++) Thread.Sleep(100);
			// The camera's settings, sharpest where the focuser stands now.
			Settings(new Camera.settings { Folder = folder, Sharpest = F.Position });
			actualrelease REL = new actualrelease("b-SGR", true);
			REL.path = typeof(Camera).Assembly.Location;
			REL.connect = true;
			int sharp = bright_pixels(shot(REL, folder));
			F.Move(F.Position + 100);
			for (int i = 0; i < 100 && F.IsMoving; i++) Thread.Sleep(100);
			int blurred = bright_pixels(shot(REL, folder));
			REL.dispose();
			F.Dispose();
			Directory.Delete(folder, true);
			Assert.True(blurred > 10 * sharp, sharp + " -> " + blurred);
		}

		/// <summary>
		/// Writes the camera's settings into its XML file, where the add-in reads them.
		/// </summary>
		internal static void Settings(Camera.settings settings)
		{
			string xml = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\b-SGR\addinXMLs";
			Directory.CreateDirectory(xml);
			using (FileStream fs = new FileStream(xml + @"\Camera.xml", FileMode.Create))
			{
				new XmlSerializer(typeof(Camera.settings)).Serialize(fs, settings);
			}
		}

		// Releases for one second and returns the frame that appears, the last in name order.
		private static Bitmap shot(actualrelease REL, string folder)
		{
			int n = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png").Length : 0;
			Assert.True(REL.release(1));
			for (int i = 0; i < 50 && (!Directory.Exists(folder) || Directory.GetFiles(folder, "*.png").Length == n); i++) Thread.Sleep(100);
			string[] files = Directory.GetFiles(folder, "*.png");
			Array.Sort(files);
			return new Bitmap(files[files.Length - 1]);
		}

		private static int bright_pixels(Bitmap bmp)
		{
			int n = 0;
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					if (bmp.GetPixel(x, y).R > 128) n++;
			bmp.Dispose();
			return n;
		}
	}
}
