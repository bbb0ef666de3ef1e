using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mivoTro.Tests
{
	public class FocuserTests
	{
		[Fact]
		public void MainWindowIsBuiltLoadedAndDisposed()
		{
			Focuser F = new Focuser();
			F.Show();
			Application.DoEvents();
			Assert.NotNull(F.PCset.current);
			Assert.True(F.Visible);
			F.Dispose();
		}

		internal static void Raise(Control control, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		private static Point Scope(Focuser F)
		{
			return (Point)typeof(Focuser).GetField("pc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F);
		}

		[Fact]
		public void RightKeyMovesScopeBeyondDisplayWidthOnePixel()
		{
			string dir = Path.Combine(Path.GetTempPath(), "keys" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Focuser F = new Focuser();
			F.Show();
			Shots.Load(F, dir, () => { using (Bitmap b = Shots.Frame(1280, 960, new Point[0], 1)) b.Save(Path.Combine(dir, "ref.png"), ImageFormat.Png); });
			PictureBox box = F.originalpicture;
			// Dragged to three quarters of the display width: beyond it in image pixels.
			Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, box.Width * 3 / 4, box.Height / 2, 0));
			Point before = Scope(F);
			Assert.True(before.X > box.Width);
			Raise(F, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Right));
			Assert.Equal(new Point(before.X + 1, before.Y), Scope(F));
			F.Dispose();
			Directory.Delete(dir, true);
		}

		[Fact]
		public void TextFileNamedPngGivesNull()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
			File.WriteAllText(file, "not an image");
			Focuser F = new Focuser();
			F.Show();
			// The program's own message box is closed as soon as it shows.
			Timer close = new Timer { Interval = 100 };
			close.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f.Modal) { f.Close(); break; } };
			close.Start();
			Assert.Null(F.getImage(file));
			close.Dispose();
			F.Dispose();
			File.Delete(file);
		}
	}
}
