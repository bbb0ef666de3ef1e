using System;
using System.IO;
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
			for (int i = 0; i < 100 && F.IsMoving; i++) Thread.Sleep(100);
			int target = F.Position + 100;
			F.Move(target);
			for (int i = 0; i < 100 && F.IsMoving; i++) Thread.Sleep(100);
			int reached = F.Position;
			F.dispose();
			Assert.Equal(target, reached);
		}

		[Fact]
		public void ProxyOverAnAssemblyWithoutTheInterfaceThrows()
		{
			// The test assembly exists but holds no IUtilities type.
			Utilities U = new Utilities(typeof(ProxyTests).Assembly.Location);
			Assert.Equal("No Property", Assert.Throws<Exception>(() => U.DeviceType).Message);
			Assert.Equal("No Method", Assert.Throws<Exception>(() => U.Choose("")).Message);
		}
	}
}
