/*
 * Wraps a telescope driver that is loaded from an assembly file at run time and exposes it through
 * ITelescope. Construction loads the file and takes the first type implementing an interface named
 * ITelescope. It caches that type's methods and properties by the names in the private enums and
 * creates the driver with the COM string. Properties go through Get and Set, and methods through
 * the cached MethodInfo. Each throws when no driver is loaded or the member is absent. Driver,
 * assembly and caches are static, shared by all Telescope objects under one lock and a count of
 * live objects.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Security.Permissions;

namespace mivoTro{
	 public class Telescope : ITelescope{
		/// <summary>
		/// Enum names must equal the driver's member names, and each value is the index into
		/// Methods or Propertys.
		/// </summary>
		private enum method{
			GuideDirections,
			TelescopeAxes,
			PulseGuide,
			MoveAxis,
			Dispose
		}
		private enum property{
			Direction,
			GDirection,
			Connected,
			has_telescope,
			CanPulseGuide,
			AtPark,
			IsPulseGuiding,
			GuideRateRightAscension,
			GuideRateDeclination
		}
		/// <summary>
		/// Shared static state: constructing a second Telescope disposes and replaces the first
		/// one's driver, and the last object's finalizer releases it.
		/// </summary>
		private static Assembly assembly = null;
		private string path = "";
		private ConstructorInfo constructor;
		 /// <summary>
		 /// Passed as the only argument to the driver's string constructor.
		 /// </summary>
		 string COM = "";
		static object instance = null;
		 static MethodInfo[] Methods;
		   static PropertyInfo[] Propertys;
		private static int objects = 0;
		private static readonly object gate = new object();
		/// <summary>
		/// link's result is not checked; the object exists even when loading fails.
		/// </summary>
		public Telescope(string path, string COM){
			this.path = path;
			this.COM = COM;
			lock (gate){
				objects++;
				link();
			}
		}
		 /// <summary>
		 /// Only the finalizer that drops objects to zero disposes the driver. For example, with
		 /// three objects only the third finalizer releases it.
		 /// </summary>
		 ~Telescope(){
			lock (gate){
				if (--objects == 0) dispose();
			}
		}
		private bool link(){
			FileInfo F = new FileInfo(path);
			if (F.Exists){
				try{
					if (instance != null){
						dispose();
					}
					assembly = Assembly.LoadFrom(F.FullName);
					Type[] ts = assembly.GetTypes();
					foreach (Type t in ts){
						if (t.GetInterface("ITelescope") != null){
							// These lookups have no inner try. A name that GetMethod or
							// GetProperty finds overloaded throws AmbiguousMatchException, which
							// aborts the whole load through the outer catch, and link then returns
							// false.
							Methods = new MethodInfo[Enum.GetNames(typeof(method)).Length];
							foreach (method item in Enum.GetValues(typeof(method))){
								Methods[(int)item] = t.GetMethod(Enum.GetName(typeof(method), item));
							}
							Propertys = new PropertyInfo[Enum.GetNames(typeof(property)).Length];
							foreach (property item in Enum.GetValues(typeof(property))){
								Propertys[(int)item] = t.GetProperty(Enum.GetName(typeof(property), item));
							}
							// The driver type needs a public constructor taking one string,
							// otherwise Invoke on null throws into the outer catch.
							constructor = t.GetConstructor(new Type[] { typeof(string) });
							instance = constructor.Invoke(new object[] { COM });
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
		 /// Clears instance, so every member throws afterwards. The Methods and Propertys caches
		 /// stay until the next link replaces them.
		 /// </summary>
		 private void dispose(){ //仕方なくして丸
			try{
				if (instance != null){
					MethodInfo mi = Methods[(int)method.Dispose];
					if (mi != null){
						try{ mi.Invoke(instance, new object[] { }); } catch{ }
					}
					instance = null;
					constructor = null;
					assembly = null;
				}
			}
			catch{

			}
		}
		/// <summary>
		/// The caller unboxes the returned object, so a driver property of a different type throws
		/// InvalidCastException there.
		/// </summary>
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
		public int Direction{
			get { return (int)Get((int)property.Direction); }
			set { Set((int)property.Direction, value); }
		}
		public int GDirection{
			get { return (int)Get((int)property.GDirection); }
			set { Set((int)property.GDirection, value); }
		}
		public bool Connected{
			get { return (bool)Get((int)property.Connected); }
			set { Set((int)property.Connected, value); }
		}
		public bool has_telescope{
			get { return (bool)Get((int)property.has_telescope); }
		}
		public bool CanPulseGuide{
			get { return (bool)Get((int)property.CanPulseGuide); }
		}
		public bool AtPark{
			get { return (bool)Get((int)property.AtPark); }
		}
		public bool IsPulseGuiding{
			get { return (bool)Get((int)property.IsPulseGuiding); }
		}
		public double GuideRateRightAscension{
			get { return (double)Get((int)property.GuideRateRightAscension); }
			set { Set((int)property.GuideRateRightAscension, value); }
		}
		public double GuideRateDeclination{
			get { return (double)Get((int)property.GuideRateDeclination); }
			set { Set((int)property.GuideRateDeclination, value); }
		}
		public void GuideDirections(string name){
			if ((instance != null) && (Methods[(int)method.GuideDirections] != null)){
				Methods[(int)method.GuideDirections].Invoke(instance, new object[] { name });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
		public void TelescopeAxes(string name){
			if ((instance != null) && (Methods[(int)method.TelescopeAxes] != null)){
				Methods[(int)method.TelescopeAxes].Invoke(instance, new object[] { name });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
		/// <summary>
		/// Exceptions raised inside the driver come back wrapped in TargetInvocationException.
		/// </summary>
		public void PulseGuide(int interval){
			if ((instance != null) && (Methods[(int)method.PulseGuide] != null)){
				Methods[(int)method.PulseGuide].Invoke(instance, new object[] { interval });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
		public void MoveAxis(double rate){
			if ((instance != null) && (Methods[(int)method.MoveAxis] != null)){
				Methods[(int)method.MoveAxis].Invoke(instance, new object[] { rate });
				return;
			}
			else{
				throw new Exception("No Method");
			}
		}
	}
}
