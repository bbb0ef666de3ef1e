/*
 * Loads add-in assemblies that implement IRelease and reads the installed ASCOM Platform version.
 * actualrelease wraps one add-in: setting path and then connect = true loads the DLL. It caches
 * the add-in's members by the enum names and creates it with the add-in folder and make_inst.
 * Setting connect = false, or changing path, disposes it. sreach_DLLs lists the DLL files in a
 * folder that contain a type implementing a named interface. check asks the ASCOM helper COM
 * object for its platform version through a VBScript function.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Drawing;

using MSScriptControl;
using System.Runtime.InteropServices;

/// <summary>
/// filter_wheel用のライブラリ
/// </summary>
namespace mivoTro{
	public class actualrelease : IRelease {
		private enum method{
			release,
			setup,
			dispose
		}
		private enum property{
			connect,
			filter,
			xmlpath,
			mylocation
		}
		/// <summary>
		/// These are static, so every actualrelease shares one add-in, and linking from any
		/// instance disposes the one already loaded.
		/// </summary>
		private static Assembly assembly;
		private string DLLfullpath = "";
		private string dll_folder = "";
		private ConstructorInfo constructor;
		private static object instance;
		private bool make_inst = true;
		private static MethodInfo[] Methods;
		private static PropertyInfo[] Propertys;
		/// <summary>
		/// dll_folder becomes "\" + parent + "\addinXMLs", or just "\addinXMLs" when parent is
		/// empty. For example, parent "b-SGR" gives "\b-SGR\addinXMLs", which matches
		/// protoRelease's default folder.
		/// </summary>
		public actualrelease(string parent)
		{
			if (parent != "")
			{
				dll_folder = "\\" + parent;
			}
			dll_folder += "\\addinXMLs";
		}
		/// <summary>
		/// make_inst is passed unchanged as the add-in constructor's bool argument; the
		/// one-argument constructor leaves it true.
		/// </summary>
		public actualrelease(string parent,bool make_inst)
		{
			this.make_inst = make_inst;

			if (parent != "")
			{
				dll_folder = "\\" + parent;
			}
			dll_folder += "\\addinXMLs";
		}
		private bool link(string dll_path){
			FileInfo F = new FileInfo(dll_path); //フィルター切替用のdllを作ってください
			if (F.Exists){
				try{
					if (instance != null){
						dispose();
					}

					assembly = Assembly.LoadFrom(dll_path);
					Type[] ts = assembly.GetTypes();
					foreach (Type t in ts){
						if (t.GetInterface("IRelease") != null){
							Methods = new MethodInfo[Enum.GetNames(typeof(method)).Length];
							foreach (method item in Enum.GetValues(typeof(method))){
								try{
									Methods[(int) item] = t.GetMethod(Enum.GetName(typeof(method), item));
								}
								catch{

								}
							}
							Propertys = new PropertyInfo[Enum.GetNames(typeof(property)).Length];
							foreach (property item in Enum.GetValues(typeof(property))){
								try{
									Propertys[(int)item] = t.GetProperty(Enum.GetName(typeof(property), item));
								}
								catch{
								
								}
							}
							// The add-in type needs a public (string, bool) constructor. Without
							// one, Invoke on a null constructor throws, and the catch prints the
							// error and disposes.
							constructor = t.GetConstructor(new Type[] { typeof(string), typeof(bool) });
							instance = constructor.Invoke(new object[] { dll_folder, make_inst });
							if (instance != null){
								return true;
							}
						}
					}
				}
				catch (Exception E)
				{
					Console.WriteLine(E.ToString());
					dispose();
				}
			}
			return false;
		}
		/// <summary>
		/// Changing the path while an add-in is loaded disposes it; the new file is loaded only at
		/// the next connect = true.
		/// </summary>
		public string path{
			get { return DLLfullpath; }
			set { 
				if ((instance != null) &&(DLLfullpath != value)){
					dispose();
				}
				DLLfullpath = value;
			}
		}
		public bool release(int sec)
		{
			if (instance != null){
				return (bool)Methods[(int)method.release].Invoke(instance,new object[] { sec });
			}
			return false;
		}
		public bool connect{
			get{
				return (instance == null) ? false : ((Propertys[(int)property.connect] != null) ? (bool)Propertys[(int)property.connect].GetValue(instance, null) : false);
			}
			// Setting true loads the add-in from path when none is loaded and a path is set, then
			// forwards true. Setting false disposes first, so false never reaches the add-in's own
			// connect property.
			set{
				if (value){
					if ((instance == null)&&(DLLfullpath != "")){
						link(DLLfullpath);
					}
				}
				else{
					if (instance != null){
						dispose();
					}
				}
				if ((instance != null) && (Propertys[(int)property.connect] != null)){
					Propertys[(int)property.connect].SetValue(instance, value, null);
				}
			}
		}
		public bool setup(){
			return ((instance != null) && (Methods[(int)method.setup] != null)) ? (bool)Methods[(int)method.setup].Invoke(instance, new object[] { }) : false;
		}

		public void dispose(){ //仕方なくして丸
			try{
				if (instance != null){
					MethodInfo mi = Methods[(int)method.dispose];
					if(mi != null){
						try{ mi.Invoke(instance, new object[] { }); } catch{ }
					}
					instance = null;
					constructor = null;
					Methods = null;
					Propertys = null;
					assembly = null;
				}
			}
			catch{

			}
		}

		/// <summary>
		/// -1 means no add-in or no filter property, and a set is ignored in those cases.
		/// </summary>
		public int filter{
			get{
				return (instance != null) ? ((Propertys[(int)property.filter] != null) ? (int)Propertys[(int)property.filter].GetValue(instance, null) : -1) : -1;
			}
			set{
				if((instance != null) && (Propertys[(int)property.filter] != null)){
					Propertys[(int)property.filter].SetValue(instance, value, null);
				}
			}
		}
		public Point mylocation{
			get { return (instance != null) ? ((Propertys[(int)property.mylocation] != null) ? (Point)Propertys[(int)property.mylocation].GetValue(instance, null) : new Point(0,0)) : new Point(0,0); }
			set {
				if ((instance != null) && (Propertys[(int)property.mylocation] != null)){
					Propertys[(int)property.mylocation].SetValue(instance, value, null);
				}
			}
		}
	}
	public class sreach_DLLs{
		/// <summary>
		/// An empty interfacename means "IRelease". Every *.dll except IRelease.dll is loaded and
		/// its types scanned, and a file name is added once, at its first matching type. If any
		/// file fails to load or reflect, the whole list is cleared, so the result is empty.
		/// </summary>
		public static List<string> get_list(string folder,string interfacename){
			Assembly a = null;
			if (interfacename == "") { interfacename = "IRelease"; }
			List<string> list = new List<string>();
			DirectoryInfo d = new DirectoryInfo(folder);
			FileInfo[] f = d.GetFiles("*.dll");
			try{
				foreach (FileInfo file in f) {
					if (file.Name != "IRelease.dll"){
						a = Assembly.LoadFile(file.FullName);
						Type[] ts = a.GetTypes();
						foreach (Type t in ts) {
							if (t.GetInterface(interfacename) != null) {
								list.Add(file.Name);
								break;
							}
						}
					}
				}
			}
			catch{
				list.Clear();
			}
			finally{
				a = null;
			}
			return list;
		}	
	}

	/// <summary>
	/// .NetとASCOMのバージョンチェック用のクラスです。
	/// </summary>
	public class check{ //ASCOM Platformのバージョンチェック
		private object COM = null;
		private string progID = "DriverHelper2.Util";
		private MSScriptControl.IScriptControl VBS = null;
		private string cods;

		/// <summary>
		/// Creates the ASCOM helper COM object from its ProgID and exposes it to a VBScript engine
		/// as "ASCOM". It then adds a Version function that reads PlatformVersion. Any failure
		/// releases what was created, so Version returns "0.0".
		/// </summary>
		public check(){
			try{
				COM = Activator.CreateInstance(Type.GetTypeFromProgID(progID));	
				VBS = new ScriptControlClass();
				VBS.Language = "VBScript";
				VBS.AddObject("ASCOM", COM, false);
				cods =
				"function Version()" + "\r\n" +
				" Version = ASCOM.PlatformVersion" + "\r\n" +
				" end function" + "\r\n";
				VBS.AddCode(cods);
			}
			catch{
				dispose();
			}
		}
		~check(){
			dispose();
		}
		private void dispose(){
			if (VBS != null){
				try{
					Marshal.ReleaseComObject(VBS);
				}
				catch{
				
				}
				VBS = null;
			}
			if (COM != null){
				try{
					Marshal.ReleaseComObject(COM);
				}
				catch{

				}
				COM = null;
			}
		}
		/// <summary>
		/// Runs the script function with no arguments and casts its result to string.
		/// </summary>
		public string Version(){
			if ((COM != null)&&(VBS != null)){
				object[] V = new object[] { };
				return (string)VBS.Run("Version", ref V);
			}
			return "0.0";
		}
	}
}
