/*
 * Tests the main window by raising its protected event handlers and reading its private fields
 * through reflection. Timers answer its modal dialogs while the calls that open them block.
 * Reference gives a window with a reference shot loaded from a temporary folder. StartCapture
 * drives capturestart through its dialogs, and NextShot adds a sixth shot to a capture while a
 * callback watches each status change. Tests run one at a time because they share
 * Application.OpenForms and the settings XML.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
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
			// The method is looked up on Control, but Invoke dispatches virtually, so an override
			// in the form runs. An unknown name gives null and then a NullReferenceException.
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		// A private field of a window of the program.
		internal static T Field<T>(object owner, string name)
		{
			// GetField without hierarchy flags finds only private fields declared on the runtime
			// type itself, not on its base classes. The cast unboxes value types such as Point.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		[Fact]
		public void RightKeyMovesScopeBeyondDisplayWidthOnePixel()
		{
			string dir = Path.Combine(Path.GetTempPath(), "keys" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Focuser F = new Focuser();
			F.Show();
			// A 1280 x 960 reference with no stars, larger than the picture box, so its image
			// coordinates exceed the box's pixel coordinates.
			Shots.Load(F, dir, () => { using (Bitmap b = Shots.Frame(1280, 960, new Point[0], 1)) b.Save(Path.Combine(dir, "ref.png"), ImageFormat.Png); });
			PictureBox box = F.originalpicture;
			// Dragged to three quarters of the display width: beyond it in image pixels.
			Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, box.Width * 3 / 4, box.Height / 2, 0));
			Point before = Field<Point>(F, "pc");
			// Three quarters of the box width maps past the box width in image pixels, which shows
			// that pc is held in image coordinates.
			Assert.True(before.X > box.Width);
			Raise(F, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Right));
			// The Right key moves pc by exactly one image pixel, not one display pixel.
			Assert.Equal(new Point(before.X + 1, before.Y), Field<Point>(F, "pc"));
			F.Dispose();
			Directory.Delete(dir, true);
		}

		// Closes the program's own message boxes as soon as they show, until disposed.
		internal static Timer CloseMessages()
		{
			Timer close = new Timer { Interval = 100 };
			// A Windows Forms timer ticks on the UI thread, including inside a modal dialog's
			// message loop. Each tick closes at most one modal form.
			close.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f.Modal) { f.Close(); break; } };
			close.Start();
			return close;
		}

		[Fact]
		public void TextFileNamedPngGivesNull()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
			File.WriteAllText(file, "not an image");
			Focuser F = new Focuser();
			F.Show();
			Timer close = CloseMessages();
			// getImage shows a message box for an unreadable file, which the timer closes, and
			// then returns null.
			Assert.Null(F.getImage(file));
			close.Dispose();
			F.Dispose();
			File.Delete(file);
		}

		/// <summary>
		/// A main window with a reference shot loaded from a new folder, its position stored when
		/// position is given.
		/// </summary>
		private static Focuser Reference(string position)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ref" + Guid.NewGuid().ToString("N"));
			string file = Path.Combine(dir, "ref.png");
			Directory.CreateDirectory(dir);
			Focuser F = new Focuser();
			F.Show();
			Shots.Load(F, dir, () => {
				using (Bitmap b = Shots.Frame(640, 480, new[] { new Point(320, 240) }, 2)) b.Save(file, ImageFormat.Png);
				// Without a stored position, starting capture has to ask for one through the
				// position entry form.
				if (position != null) PositionIndex.write(file, position, Dai1math.xml_path());
			});
			return F;
		}

		/// <summary>
		/// Starts capture while a timer answers each dialog it opens: Escape on the position entry,
		/// Yes on a message box. Returns whether a message box was shown.
		/// </summary>
		private static bool StartCapture(Focuser F)
		{
			bool told = false;
			Timer answer = new Timer { Interval = 100 };
			answer.Tick += (s, e) => {
				foreach (Form f in Application.OpenForms)
					if (f is posent && f.Tag == null)
					{
						// The Tag marks this entry form as answered, so Escape is sent only once.
						f.Tag = f;
						// BeginInvoke runs the key press after the tick returns, on the entry
						// form's own message loop.
						f.BeginInvoke(new Action(() => Raise(f, "OnKeyDown", new KeyEventArgs(Keys.Escape))));
					}
					else if (f.Modal && !(f is posent))
					{
						// Any other modal form is taken to be a message box: it is recorded and
						// answered Yes.
						told = true;
						f.DialogResult = DialogResult.Yes;
						break;
					}
			};
			answer.Start();
			// capturestart blocks until its dialogs close, and the timer is what closes them.
			F.capturestart(F, EventArgs.Empty);
			answer.Dispose();
			return told;
		}

		[Fact]
		public void CancelledReferencePositionLeavesCaptureStopped()
		{
			Focuser F = Reference(null);
			StartCapture(F);
			// Escape on the entry form cancels, so capture must not start.
			Assert.False(F.capture_start);
			F.Dispose();
		}

		[Fact]
		public void CaptureIntoMissingFolderSaysSo()
		{
			Focuser F = Reference("10.000");
			F.PCset.current.target_folder = Path.Combine(F.PCset.current.target_folder, "missing");
			// A target folder that does not exist has to produce a message box.
			Assert.True(StartCapture(F));
			F.Dispose();
		}

		[Fact]
		public void AutofocusTickedAfterReferenceStartsCapture()
		{
			Focuser F = Reference("10.000");
			F.PCset.current.autofocus = true;
			// With a stored position and autofocus on, capture starts without any message box.
			Assert.False(StartCapture(F));
			Assert.True(F.capture_start);
			F.Dispose();
		}

		[Fact]
		public void FileIsStableOnlyOnceWritingStops()
		{
			string file = Path.GetTempFileName();
			bool written = false;
			Thread writer = new Thread(() => {
				// The writer appends 100 bytes every 100 ms for about 1.5 s. FileShare.ReadWrite
				// lets the stability check open the file meanwhile.
				using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
					for (int ix = 0; ix < 15; ix++) { fs.Write(new byte[100], 0, 100); fs.Flush(); Thread.Sleep(100); }
				written = true;
			});
			writer.Start();
			Focuser F = new Focuser();
			Assert.True((bool)typeof(Focuser).GetMethod("check_file_stable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(F, new object[] { new FileInfo(file) }));
			// check_file_stable must not return true before the writer has finished.
			Assert.True(written);
			F.Dispose();
			File.Delete(file);
		}

		/// <summary>
		/// Adds a sixth shot to a five-shot capture and calls during each time the status text
		/// changes while that shot loads.
		/// </summary>
		private static Focuser NextShot(Action<Focuser> during)
		{
			Focuser F = Shots.Capture(false, new[] { new Point(320, 240) }, 11.4);
			string file = Path.Combine(F.PCset.current.target_folder, "shot6.png");
			// during runs on each change of the status text, while the sixth shot is being loaded.
			Field<ToolStripTextBox>(F, "toolStripTextBox1").TextChanged += (s, e) => during(F);
			using (Bitmap b = Shots.Frame(640, 480, new[] { new Point(320, 240) }, 2)) b.Save(file, ImageFormat.Png);
			PositionIndex.write(file, "15.000", Dai1math.xml_path());
			// Waits up to 60 s for the sixth shot to become a sample.
			ControllerTests.WaitFor(() => F.samples.Count == 6, 60000);
			return F;
		}

		[Fact]
		public void ShownShotStaysUsableWhileNextLoads()
		{
			bool usable = true;
			// Reading Width from a disposed image throws ArgumentException, which counts as not
			// usable.
			Focuser F = NextShot(f => { try { usable &= f.originalpicture.BackgroundImage.Width == 640; } catch (ArgumentException) { usable = false; } });
			Assert.Equal(6, F.samples.Count);
			Assert.True(usable);
			F.Dispose();
		}

		[Fact]
		public void ResizeWhileShotLoadsKeepsTimerStopped()
		{
			bool ticking = false;
			// Resizing during the load must not re-enable the Scan_interval timer.
			Focuser F = NextShot(f => { f.Width += 10; ticking |= Field<Timer>(f, "Scan_interval").Enabled; });
			Assert.Equal(6, F.samples.Count);
			Assert.False(ticking);
			F.Dispose();
		}
	}
}
