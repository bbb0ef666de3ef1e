/*
 * Drives the ASCOM_Focuser and Utilities proxies that load ASCOMbridge.dll from the test folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace mivoTro.Tests
{
	public class ProxyTests
	{
		[Fact]
		public void FocuserProxyOverASCOMbridgeMovesTheStandInFocuser()
		{
			ASCOM_Focuser F = new ASCOM_Focuser(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASCOMbridge.dll"), "ASCOM.Simulator.Focuser");
			F.Link = true;
			// Waits at most 100 x 100 ms for any movement to stop.
			for (int i = 0; i < 100 && F.IsMoving; i++) Thread.Sleep(100);
			int target = F.Position + 100;
			F.Move(target);
			for (int i = 0; i < 100 && F.IsMoving; i++) Thread.Sleep(100);
			int reached = F.Position;
			F.dispose();
			Assert.Equal(target, reached);
		}

		[Fact]
		public void ProxiesKeepWorkingWhenAnOlderOneIsCollected()
		{
			string bridge = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASCOMbridge.dll");
			// Drop is kept out of line, so the proxies it creates are unreachable when GC.Collect
			// runs. The newer proxies must keep answering after the older ones are finalized.
			Drop(bridge);
			ASCOM_Focuser F = new ASCOM_Focuser(bridge, "ASCOM.Simulator.Focuser");
			Utilities U = new Utilities(bridge);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal(20000, F.MaxStep);
			Assert.Equal("Telescope", U.DeviceType);
			F.dispose();
			U.dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Drop(string bridge)
		{
			new ASCOM_Focuser(bridge, "ASCOM.Simulator.Focuser");
			new Utilities(bridge);
		}

		[Fact]
		public void ProxyOverAnAssemblyWithoutTheInterfaceThrows()
		{
			// The test assembly exists but holds no IUtilities type.
			Utilities U = new Utilities(typeof(ProxyTests).Assembly.Location);
			// Without the interface, reading a property throws "No Property" and calling a method
			// throws "No Method".
			Assert.Equal("No Property", Assert.Throws<Exception>(() => U.DeviceType).Message);
			Assert.Equal("No Method", Assert.Throws<Exception>(() => U.Choose("")).Message);
		}
	}
}
