// Stand-in for the VBScript engine's COM interop (MSScriptControl). No script engine is rebuilt:
// the code that uses it creates its COM server first, which cannot be had here, and falls back
// before it reaches this class. Only the members that check (DLL.cs) and useCOM call are here.
using System;
using System.Collections.Generic;

namespace MSScriptControl
{
	public interface IScriptControl
	{
		string Language { get; set; }
		void AddObject(string Name, object Object, bool AddMembers);
		void AddCode(string Code);
		object Run(string ProcedureName, ref object[] Parameters);
	}

	public interface ScriptControl : IScriptControl
	{
	}

	public class ScriptControlClass : ScriptControl
	{
		private readonly Dictionary<string, object> objects = new Dictionary<string, object>();
		private readonly List<string> code = new List<string>();

		public string Language { get; set; }

		public void AddObject(string Name, object Object, bool AddMembers)
		{
			objects[Name] = Object;
		}

		public void AddCode(string Code)
		{
			code.Add(Code);
		}

		public object Run(string ProcedureName, ref object[] Parameters)
		{
			throw new NotSupportedException("No script engine: " + Language + " " + ProcedureName);
		}
	}
}
