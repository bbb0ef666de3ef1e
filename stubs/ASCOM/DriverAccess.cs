// SKELETON: the ASCOM platform stand-in, to be written (issue 2/8).
using System;
using System.Collections;
namespace ASCOM.DriverAccess
{
	public class AscomDriver : IDisposable
	{
		public virtual string Action(string ActionName, string ActionParameters) { throw new NotImplementedException(); }
		public ArrayList SupportedActions { get { return new ArrayList(); } }
		public bool Connected { get; set; }
		public void SetupDialog() { }
		public void Dispose() { }
	}
	public class Focuser : AscomDriver
	{
		public Focuser(string id) { }
		public bool Link { get; set; }
		public bool Absolute { get { return true; } }
		public bool IsMoving { get { return false; } }
		public int MaxIncrement { get { return 0; } }
		public int MaxStep { get { return 0; } }
		public int Position { get { return 0; } }
		public double StepSize { get { return 0; } }
		public bool TempComp { get; set; }
		public bool TempCompAvailable { get { return false; } }
		public double Temperature { get { return 0; } }
		public void Move(int position) { }
		public void Halt() { }
		public static string Choose(string id) { return ""; }
	}
}
namespace ASCOM.Utilities
{
	public class Chooser : IDisposable
	{
		public string DeviceType { get; set; }
		public string Choose(string id) { return ""; }
		public void Dispose() { }
	}
}
