// Stand-in for the ASCOM platform's driver access (ASCOM.DriverAccess): a simulated focuser with the
// members the program and ASCOMbridge call. After Move the position travels toward the target at a
// fixed speed (IsMoving meanwhile, Halt stops it); on its first connection the device runs to its
// origin at 0 and counts as homed once it is there. The driver ID decides which actions it answers:
// an ID containing "mivoTro" answers Origin and P0, one containing "SCOPE11" answers getHome and the
// cover, rotator, fan and temperature actions, any other ID none. The state of each driver ID lives
// as long as the process, as a device keeps its state when a program reconnects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ASCOM
{
	/// <summary>
	/// Thrown, as a driver does, for an action the driver does not answer.
	/// </summary>
	public class ActionNotImplementedException : Exception
	{
		public ActionNotImplementedException(string action) : base("Action " + action + " is not implemented in this driver.") { }
	}
}

namespace ASCOM.DriverAccess
{
	/// <summary>
	/// One simulated device, kept per driver ID.
	/// </summary>
	internal class Unit
	{
		internal const int MaxStep = 20000;
		internal const double StepSize = 5.0;		// micrometres per step
		private const double Speed = 2000.0;		// steps per second
		private static readonly Dictionary<string, Unit> units = new Dictionary<string, Unit>();
		private static readonly DateTime born = DateTime.Now;

		internal readonly string[] actions;
		private int from = 2000, to = 2000;
		private DateTime start = DateTime.Now;
		private bool homed;
		internal bool tempComp, fan;
		private int cover, rotator, p0;

		internal static Unit Get(string id)
		{
			lock (units)
			{
				Unit u;
				if (!units.TryGetValue(id, out u)) units[id] = u = new Unit(id);
				return u;
			}
		}

		private Unit(string id)
		{
			if (id.Contains("mivoTro")) actions = new string[] { "Origin", "P0" };
			else if (id.Contains("SCOPE11")) actions = new string[] { "getHome", "getCover", "setCover", "getRotator", "setRotator",
				"getFan", "setFan", "getTemperature1", "getTemperature2" };
			else actions = new string[0];
		}

		internal int Position
		{
			get
			{
				lock (this)
				{
					int run = (int)((DateTime.Now - start).TotalSeconds * Speed);
					int p = (to > from) ? Math.Min(to, from + run) : Math.Max(to, from - run);
					if (p == 0) homed = true;
					return p;
				}
			}
		}

		internal bool IsMoving { get { lock (this) return Position != to; } }

		internal bool Homed { get { lock (this) return Position == 0 || homed; } }

		internal void Move(int position)
		{
			lock (this)
			{
				from = Position;
				to = Math.Max(0, Math.Min(MaxStep, position));
				start = DateTime.Now;
			}
		}

		internal void Halt()
		{
			lock (this) from = to = Position;
		}

		/// <summary>
		/// The night cools by a degree an hour from 15 °C.
		/// </summary>
		internal double Temperature { get { return 15.0 - (DateTime.Now - born).TotalHours; } }

		internal string Action(string name, string value)
		{
			if (Array.IndexOf(actions, name) < 0) throw new ActionNotImplementedException(name);
			lock (this)
			{
				switch (name)
				{
					case "Origin":
					case "getHome": return Homed.ToString();
					case "P0": p0 = int.Parse(value); return p0.ToString();
					case "setCover": cover = int.Parse(value); return cover.ToString();
					case "getCover": return cover.ToString();
					case "setRotator": rotator = int.Parse(value); return rotator.ToString();
					case "getRotator": return rotator.ToString();
					case "setFan": fan = bool.Parse(value); return fan.ToString();
					case "getFan": return fan.ToString();
					case "getTemperature1": return ((int)Math.Round(Temperature)).ToString();
					default: return ((int)Math.Round(Temperature + 2.0)).ToString();	// getTemperature2, the mirror
				}
			}
		}
	}

	public class AscomDriver : IDisposable
	{
		internal readonly string id;
		internal readonly Unit unit;
		private bool connected;

		internal AscomDriver(string id)
		{
			this.id = id;
			unit = Unit.Get(id);
		}

		public bool Connected
		{
			get { return connected; }
			set
			{
				// The first connection sends the device to its origin.
				if (value && !connected && !unit.Homed) unit.Move(0);
				connected = value;
			}
		}

		public ArrayList SupportedActions { get { return new ArrayList(unit.actions); } }

		public string Action(string ActionName, string ActionParameters)
		{
			return unit.Action(ActionName, ActionParameters);
		}

		public void SetupDialog()
		{
			MessageBox.Show(id + "\r\nMaxStep " + Unit.MaxStep + ", StepSize " + Unit.StepSize + " µm\r\nActions: "
				+ string.Join(", ", unit.actions), "Setup");
		}

		public void Dispose()
		{
			connected = false;
		}
	}

	public class Focuser : AscomDriver
	{
		public Focuser(string id) : base(id) { }
		public bool Link { get { return Connected; } set { Connected = value; } }
		public bool Absolute { get { return true; } }
		public bool IsMoving { get { return unit.IsMoving; } }
		public int MaxIncrement { get { return Unit.MaxStep; } }
		public int MaxStep { get { return Unit.MaxStep; } }
		public int Position { get { return unit.Position; } }
		public double StepSize { get { return Unit.StepSize; } }
		public bool TempComp { get { return unit.tempComp; } set { unit.tempComp = value; } }
		public bool TempCompAvailable { get { return true; } }
		public double Temperature { get { return unit.Temperature; } }
		public void Move(int position) { unit.Move(position); }
		public void Halt() { unit.Halt(); }

		public static string Choose(string id)
		{
			using (ASCOM.Utilities.Chooser chooser = new ASCOM.Utilities.Chooser())
			{
				chooser.DeviceType = "Focuser";
				return chooser.Choose(id);
			}
		}
	}
}
