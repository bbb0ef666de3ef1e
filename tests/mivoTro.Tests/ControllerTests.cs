using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace mivoTro.Tests
{
	public class ControllerTests
	{
		// Pumps the message loop (the LCD watchdog and firstdelay run on it) until the condition holds.
		internal static bool WaitFor(Func<bool> condition, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		// The main window with the electric focuser window opened as the menu opens it, connected
		// to the stand-in driver, and settled at preset 0; set changes other settings before.
		internal static Focuser Open(string driver, int preset0, Action<PCsettings> set = null)
		{
			Focuser F = new Focuser();
			F.PCset.current.focuser = driver;
			F.PCset.current.preset[0] = preset0;
			if (set != null) set(F.PCset.current);
			F.Show();
			F.Control_Form_Open();
			Assert.True(F.ctrl.getdevice);
			Assert.True(WaitFor(() => F.ctrl.Ready(), 20000));
			return F;
		}

		internal static void Close(Focuser F)
		{
			F.ctrl.Dispose();
			F.Dispose();
		}

		[Fact]
		public void ConnectingMovesToPresetZeroAndMoveToReachesTarget()
		{
			Focuser F = Open("ASCOM.SCOPE11.Focuser", 3000);
			Assert.Equal(3000, F.ctrl.ASCOMdevice.Position);
			Assert.Equal(0, F.ctrl.move_to(3500));
			Assert.True(WaitFor(() => !F.ctrl.setval.moving && F.ctrl.setval.current_position == 3500, 20000));
			Assert.Equal(3500, F.ctrl.ASCOMdevice.Position);
			Close(F);
		}

		[Fact]
		public void WindowShownAgainAfterUserCloseFollowsPosition()
		{
			Focuser F = Open("ASCOM.Simulator.Focuser", 0);
			F.ctrl.Close();
			Assert.False(F.ctrl.Visible);
			F.Control_Form_Open();
			Assert.True(F.ctrl.Visible);
			F.ctrl.ASCOMdevice.Move(1200);
			Assert.True(WaitFor(() => !F.ctrl.setval.moving && F.ctrl.setval.current_position == 1200, 10000));
			Close(F);
		}

		[Fact]
		public void TempCompClickShowsTheDriversNewState()
		{
			Focuser F = Open("ASCOM.Simulator.Focuser", 0);
			Button button = (Button)typeof(Controller).GetField("Tempcomp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F.ctrl);
			// On the Constants page, as the user clicks it.
			((TabControl)button.Parent.Parent).SelectedTab = (TabPage)button.Parent;
			Assert.True(WaitFor(() => button.Visible, 5000));
			FocuserTests.Raise(button, "OnClick", EventArgs.Empty);
			Assert.True(F.ctrl.ASCOMdevice.TempComp);
			Assert.Equal(Color.DarkRed, button.BackColor);
			FocuserTests.Raise(button, "OnClick", EventArgs.Empty);
			Assert.False(F.ctrl.ASCOMdevice.TempComp);
			Assert.Equal(Color.WhiteSmoke, button.BackColor);
			Close(F);
		}

		[Fact]
		public void RemoteAnswersKeepaliveUnknownAndScope11Cover()
		{
			Focuser F = Open("ASCOM.SCOPE11.Focuser", 0);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			F.PCset.current.listenport = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Remote remote = new Remote(F);
			TcpClient client = new TcpClient();
			try
			{
				Assert.True(WaitFor(() => { try { client.Connect(IPAddress.Loopback, F.PCset.current.listenport); } catch (SocketException) { } return client.Connected; }, 5000));
				NetworkStream s = client.GetStream();
				s.ReadTimeout = 5000;
				Func<string, string> ask = (string command) =>
				{
					byte[] b = Encoding.ASCII.GetBytes(command);
					s.Write(b, 0, b.Length);
					b = new byte[256];
					return Encoding.ASCII.GetString(b, 0, s.Read(b, 0, b.Length));
				};
				Assert.Equal("KEEPALIVE TRUE", ask("keepalive"));
				Assert.Equal("FALSE FALSE", ask("FALSE"));
				Assert.Equal("COVER TRUE 0", ask("COVER"));
			}
			finally
			{
				client.Close();
				remote.abort();
				Close(F);
			}
		}
	}
}
