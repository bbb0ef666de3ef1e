// Example: IRelease.dll's proxies load ASCOMbridge.dll by path and drive a focuser and the chooser
// through it. Run from the program folder: cd build && mono FocuserProxy.exe [focuser driver ID]
using System;
using System.IO;
using System.Threading;

namespace mivoTro
{
	class FocuserProxy
	{
		static void Main(string[] args)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASCOMbridge.dll");
			string id = (args.Length > 0) ? args[0] : "ASCOM.Simulator.Focuser";

			ASCOM_Focuser focuser = new ASCOM_Focuser(path, id);
			focuser.Link = true;
			while (focuser.IsMoving) Thread.Sleep(100);
			int target = focuser.Position + 100;
			focuser.Move(target);
			while (focuser.IsMoving) Thread.Sleep(100);
			Console.WriteLine(id + ": moved to " + target + ", reached " + focuser.Position);
			focuser.Link = false;
			focuser.dispose();

			Utilities utilities = new Utilities(path);
			Console.WriteLine("DeviceType: " + utilities.DeviceType);
			utilities.dispose();
		}
	}
}
