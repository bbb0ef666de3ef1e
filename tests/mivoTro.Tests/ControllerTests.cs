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

		// A control of the electric focuser window, on its page as the user sees it.
		private static T OnItsPage<T>(Focuser F, string name) where T : Control
		{
			T control = FocuserTests.Field<T>(F.ctrl, name);
			((TabControl)control.Parent.Parent).SelectedTab = (TabPage)control.Parent;
			Assert.True(WaitFor(() => control.Visible, 5000));
			return control;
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
			// On the Constants page, as the user clicks it.
			Button button = OnItsPage<Button>(F, "Tempcomp");
			FocuserTests.Raise(button, "OnClick", EventArgs.Empty);
			Assert.True(F.ctrl.ASCOMdevice.TempComp);
			Assert.Equal(Color.DarkRed, button.BackColor);
			FocuserTests.Raise(button, "OnClick", EventArgs.Empty);
			Assert.False(F.ctrl.ASCOMdevice.TempComp);
			Assert.Equal(Color.WhiteSmoke, button.BackColor);
			Close(F);
		}

		[Fact]
		public void MoveStoppedShortEndsAndTheNextIsTaken()
		{
			Focuser F = Open("ASCOM.Simulator.Focuser", 0);
			// The stopped move's failure message is closed as soon as it shows.
			System.Windows.Forms.Timer close = FocuserTests.CloseMessages();
			Assert.Equal(0, F.ctrl.move_to(10000));
			Assert.True(WaitFor(() => F.ctrl.setval.current_position > 0, 5000));
			FocuserTests.Raise(FocuserTests.Field<Button>(F.ctrl, "Stop"), "OnClick", EventArgs.Empty);
			Assert.True(WaitFor(() => F.ctrl.move_to(500) == 0, 10000));
			Assert.True(WaitFor(() => !F.ctrl.setval.moving && F.ctrl.setval.current_position == 500, 10000));
			close.Dispose();
			Close(F);
		}

		[Fact]
		public void MoveAfterConnectionLossReconnectsOnTheWindowThread()
		{
			Focuser F = Open("ASCOM.Simulator.Focuser", 0);
			// On the Constants page, where the connect routine shows the driver ID.
			OnItsPage<Control>(F, "driver_ID");
			F.ctrl.ASCOMdevice.Connected = false;
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				Assert.Equal(0, F.ctrl.move_to(1000));
				Assert.True(WaitFor(() => !F.ctrl.setval.moving && F.ctrl.setval.current_position == 1000, 10000));
				// and stays there: the reconnect sends it to no preset.
				WaitFor(() => false, 1000);
				Assert.Equal(1000, F.ctrl.setval.current_position);
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = false;
			}
			Close(F);
		}

		// Starts F's command server on a free port and connects a client; ask sends a command and
		// returns the answer ("" once the server has closed the connection).
		private static Remote Serve(Focuser F, TcpClient client, out Func<string, string> ask)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			F.PCset.current.listenport = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Remote remote = new Remote(F);
			ask = Ask(F, client);
			return remote;
		}

		// Connects client to F's command server and returns its ask.
		private static Func<string, string> Ask(Focuser F, TcpClient client)
		{
			Assert.True(WaitFor(() => { try { client.Connect(IPAddress.Loopback, F.PCset.current.listenport); } catch (SocketException) { } return client.Connected; }, 5000));
			NetworkStream s = client.GetStream();
			s.ReadTimeout = 5000;
			return (string command) =>
			{
				byte[] b = Encoding.ASCII.GetBytes(command);
				s.Write(b, 0, b.Length);
				b = new byte[256];
				return Encoding.ASCII.GetString(b, 0, s.Read(b, 0, b.Length));
			};
		}

		[Fact]
		public void RemoteAnswersKeepaliveUnknownAndScope11Cover()
		{
			Focuser F = Open("ASCOM.SCOPE11.Focuser", 0);
			TcpClient client = new TcpClient();
			Func<string, string> ask;
			Remote remote = Serve(F, client, out ask);
			try
			{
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

		[Fact]
		public void RemoteAnswersDeviceCommandsFalseBeforeInitialize()
		{
			Focuser F = new Focuser();
			F.Show();
			TcpClient client = new TcpClient();
			Func<string, string> ask;
			Remote remote = Serve(F, client, out ask);
			try
			{
				Assert.Equal("COVEROPEN FALSE", ask("COVEROPEN"));
				Assert.Equal("TEMPERATURE FALSE", ask("TEMPERATURE"));
			}
			finally
			{
				client.Close();
				remote.abort();
				F.Dispose();
			}
		}

		[Fact]
		public void RemoteClosesClientWhoseNameDoesNotResolveAndTakesTheNext()
		{
			Focuser F = new Focuser();
			F.Show();
			// A name that does not resolve (and needs no name server to say so).
			F.PCset.current.clientaddress = "observatory pc";
			TcpClient client = new TcpClient(), next = new TcpClient();
			Func<string, string> ask;
			Remote remote = Serve(F, client, out ask);
			try
			{
				byte[] b = new byte[16];
				Assert.Equal(0, client.GetStream().Read(b, 0, b.Length));
				F.PCset.current.clientaddress = "";
				Assert.Equal("KEEPALIVE TRUE", Ask(F, next)("KEEPALIVE"));
			}
			finally
			{
				client.Close();
				next.Close();
				remote.abort();
				F.Dispose();
			}
		}
	}
}
