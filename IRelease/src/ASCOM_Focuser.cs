/*
 * Wraps a focuser driver that is loaded at run time from an assembly file and exposes it through
 * IFocuser by reflection. The constructor loads the file and takes the first type that implements
 * an interface named IFocuser. It caches that type's methods and properties, indexed by the
 * private enums, and creates the driver with the ID string. Every property and method then goes
 * through Get, Set or a cached MethodInfo. Each throws when no driver is loaded or the member was
 * not found. The driver, its assembly and the caches are static, so all wrappers share them under
 * one lock and a count of live objects.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Security.Permissions;

namespace mivoTro{
	public class ASCOM_Focuser : IFocuser{
		/// <summary>
		/// Each name must match a public method on the driver exactly, because GetMethod looks it
		/// up by this name; the enum's integer value is its index into Methods.
		/// </summary>
		private enum method{
			Halt,
			Move,
			SetupDialog,
			Dispose
		}
		private enum property{
			Absolute,
			IsMoving,
			Link,
			MaxIncrement,
			MaxStep,
			Position,
			StepSize,
			TempComp,
			TempCompAvailable,
			Temperature
		}
		/// <summary>
		/// Static fields mean all ASCOM_Focuser objects share one loaded driver; constructing
		/// another replaces the previous one, and the last object's finalizer releases it.
		/// </summary>
		private static Assembly assembly = null;
		private string path = "";
		private ConstructorInfo constructor;
		public readonly string ID = "";
		private static object instance = null;
		private static MethodInfo[] Methods;
		private static PropertyInfo[] Propertys;
		private static int objects = 0;
		private static readonly object gate = new object();
		/// <summary>
		/// The result of link is not checked, so the object is constructed even when loading fails.
		/// </summary>
		public ASCOM_Focuser(string path, string ID){
			this.path = path;
			this.ID = ID;
			lock (gate){
				objects++;
				link();
			}
		}
		/// <summary>
		/// Only the finalizer that takes the count to zero disposes the shared driver. For example,
		/// with two wrappers the first finalizer moves objects from 2 to 1 and leaves the driver
		/// loaded.
		/// </summary>
		~ASCOM_Focuser(){
			lock (gate){
				if (--objects == 0) dispose();
			}
		}
		private bool link(){
			FileInfo F = new FileInfo(path);
			if (F.Exists){
				try{
					// A driver already loaded by another wrapper is disposed first, so the newest
					// constructor's path and ID apply to every wrapper.
					if (instance != null){
						dispose();
					}
					assembly = Assembly.LoadFrom(F.FullName);
					Type[] ts = assembly.GetTypes();
					foreach (Type t in ts){
						if (t.GetInterface("IFocuser") != null){
							// Arrays are sized from the enum counts, so every enum value is a
							// valid index. A name that GetMethod or GetProperty cannot resolve, or
							// finds overloaded, leaves its slot null because the inner catch
							// swallows the exception.
							Methods = new MethodInfo[Enum.GetNames(typeof(method)).Length];
							foreach (method item in Enum.GetValues(typeof(method))){
								try{
									Methods[(int)item] = t.GetMethod(Enum.GetName(typeof(method), item));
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
							// The driver needs a public constructor taking one string. Without
							// one, constructor is null and Invoke throws, and the outer catch
							// disposes and returns false. The loop returns at the first matching
							// type.
							constructor = t.GetConstructor(new Type[] { typeof(string) });
							instance = constructor.Invoke(new object[] { ID });
							if (instance != null){
								return true;
							}
						}
					}
				}
				catch (Exception E)
				{
					dispose();
				}
			}
			return false;
		}
		/// <summary>
		/// Calls the driver's own Dispose if one was found, ignoring its exceptions, then clears
		/// the shared caches so later calls throw. With no driver loaded it does nothing.
		/// </summary>
		public void dispose(){ //仕方なくして丸
			try{
				if (instance != null){
					MethodInfo mi = Methods[(int)method.Dispose];
					if (mi != null){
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
		private object Get(int Property){
			if ((instance != null) && (Propertys[Property] != null)){
				return Propertys[Property].GetValue(instance, null);
			}
			else{
				throw new Exception("No Property");
			}
		}
		private void Set(int Property, object value){
			if ((instance != null) && (Propertys[Property] != null)){
				Propertys[Property].SetValue(instance, value, null);
				return;
			}
			else{
				throw new Exception("No Property");
			}
		}
		public bool Absolute{
			get { return (bool)Get((int)property.Absolute); }
		}
		public bool IsMoving{
			get { return (bool)Get((int)property.IsMoving); }
		}
		public bool Link{
			// This is the only getter that returns false instead of throwing when no driver is
			// loaded.
			get { return (instance != null) ? (bool)Get((int)property.Link) : false; }
			set { Set((int)property.Link, value); }
		}
		public int MaxIncrement{
			get { return (int)Get((int)property.MaxIncrement); }
		}
		public int MaxStep{
			get { return (int)Get((int)property.MaxStep); }
		}
		public int Position{
			get { return (int)Get((int)property.Position); }
		}
		public double StepSize{
			get { return (double)Get((int)property.StepSize); }
		}
		public bool TempComp{
			get { return (bool)Get((int)property.TempComp); }
			set { Set((int)property.TempComp, value); }
		}
		public bool TempCompAvailable{
			get { return (bool)Get((int)property.TempCompAvailable); }
		}
		public double Temperature{
			get { return (double)Get((int)property.Temperature); }
		}
		public void Halt(){
			if ((instance != null) && (Methods[(int)method.Halt] != null)){
				Methods[(int)method.Halt].Invoke(instance, new object[] { });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
		public void Move(int position){
			if ((instance != null) && (Methods[(int)method.Move] != null)){
				Methods[(int)method.Move].Invoke(instance, new object[] { position });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
		public void SetupDialog(){
			if ((instance != null) && (Methods[(int)method.SetupDialog] != null)){
				Methods[(int)method.SetupDialog].Invoke(instance, new object[] { });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
	}
}
