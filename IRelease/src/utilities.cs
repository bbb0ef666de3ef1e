/*
 * Loads an assembly at run time and wraps the first type that implements an interface named
 * IUtilities, creating it with its parameterless constructor. Choose and DeviceType are forwarded
 * through MethodInfo and PropertyInfo slots looked up by fixed names. The driver and caches are
 * static, so every Utilities object shares them under one lock.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Security.Permissions;

namespace mivoTro{
	 public class Utilities : IUtilities{
		private static Assembly assembly = null;
		private string path = "";
		private ConstructorInfo constructor;
		static object instance = null;
		private enum method{
			Choose,
			Dispose
		}
		private enum property{
			DeviceType
		}
		 /// <summary>
		 /// Sizes match the two method and one property enum members. link fills the slots, and
		 /// dispose does not clear them.
		 /// </summary>
		 static MethodInfo[] Methods = new MethodInfo[2];
		 static PropertyInfo[] Propertys = new PropertyInfo[1];
		private static int objects = 0;
		private static readonly object gate = new object();
		/// <summary>
		/// Each new Utilities links again, disposing any driver loaded earlier, even one from the
		/// same path.
		/// </summary>
		public Utilities(string path){
			this.path = path;
			lock (gate){
				objects++;
				link();
			}
		}
		// The add-in instance is shared, so only the last object alive releases it.
		~Utilities(){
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
					foreach (Type t in ts) {
						if (t.GetInterface("IUtilities") != null){
							// Lookups use literal names. An overloaded name throws
							// AmbiguousMatchException, and the outer catch then disposes and
							// returns false.
							Methods[(int)method.Choose] = t.GetMethod("Choose");
							Methods[(int)method.Dispose] = t.GetMethod("Dispose");
							Propertys[(int)property.DeviceType] = t.GetProperty("DeviceType");
							constructor = t.GetConstructor(new Type[] { });
							instance = constructor.Invoke(new object[] { });
							if (instance != null) {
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
		public void dispose(){ //仕方なくして丸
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
		public string DeviceType{
			get { return (string) Get((int)property.DeviceType); }
			set { Set((int)property.DeviceType, value); }
		}
		/// <summary>
		/// Passes driver_ID through and casts the driver's result to string; throws "No Method"
		/// when there is no driver or method.
		/// </summary>
		public string Choose(string driver_ID){
			if ((instance != null) && (Methods[(int)method.Choose] != null)){
				return (string)Methods[(int)method.Choose].Invoke(instance, new object[] { driver_ID });
			}
			else{
				throw new Exception("No Method");
			}
		}
	}
}
