/*
 * Declares the IRelease contract that add-in DLLs implement, and protoRelease, a Form-based class
 * add-ins can derive from. protoRelease supplies default members that do nothing or return false.
 * It also has helpers that save and load a settings object as XML in a folder under the user's
 * Personal special folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;

namespace mivoTro{
	/// <summary>
	/// pablic interface IRelease
	/// </summary>
	public interface IRelease{
		bool release(int sec);
		bool connect { get; set; }
		bool setup();
		void dispose();
		int filter {get;set;}
		
	}
	/// <summary>
	/// このformはIReleaseのアドイン用テンプレです
	/// </summary>
	public class protoRelease : Form , IRelease{
		protected class settings{
			public settings(){}			
		}
		protected static settings setting;
		/// <summary>
		/// get_root appends this to the Personal folder, so the settings file ends up at
		/// Personal\b-SGR\addinXMLs\ followed by inifile.
		/// </summary>
		protected string dll_folder = @"\b-SGR\addinXMLs";
		protected string inifile = "";
		protected static bool connected = false;
		protected int  filter_no =-1;

		protected System.ComponentModel.IContainer components;
		protected Point location = new Point(0,0);

		public virtual bool release(int sec){
			return false;
		}
		public virtual bool connect {get; set;}

		public virtual bool setup()
		{
			return false;
		}
		public virtual void dispose()
		{
			
		}
		public virtual int filter {get;set;}
		public Point mylocation{
			get{return location;}
			set{location = value;}
		}
		/// <summary>
		/// Deletes any old file before writing; errors are shown in a message box instead of being
		/// thrown.
		/// </summary>
		protected void SaveAsXML(object obj,Type type){
			string full = get_root() + inifile;
			try{
				File.Delete(full);
				using (Stream fs = new FileStream(full,FileMode.Create)){
					XmlSerializer ser = new XmlSerializer(type);
					ser.Serialize(fs,obj);
				}
			}
			catch(Exception E){
				MessageBox.Show(E.ToString());
			}
		}
		/// <summary>
		/// When the file cannot be opened or deserialized, this returns a new instance from the
		/// type's public parameterless constructor. DTD processing and external resolution are
		/// switched off for the read.
		/// </summary>
		protected object LoadFromXML(Type type){
			object tt;
			string full = get_root() + inifile;
			try{
				using (Stream fs = new FileStream(full,FileMode.Open)){
					XmlSerializer ser = new XmlSerializer(type);
					XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
					tt = Convert.ChangeType(ser.Deserialize(reader),type);
				}
			}
			catch{
				tt = type.GetConstructor(new Type[]{}).Invoke(new object[]{}); //最後のは使う時にするキャスト
			}
			return tt;
		}
		/// <summary>
		/// Creates the folder when it is missing and returns it with a trailing backslash, so
		/// inifile can be appended directly.
		/// </summary>
		protected string get_root(){
			string ret = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + dll_folder;
			DirectoryInfo d = new DirectoryInfo(ret);
			if (!d.Exists){
				d.Create();
			}
			return ret + "\\";
		}
		private void InitializeComponent() { //いらない
			this.SuspendLayout();
			// 
			// protoRelease
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(10,10);
			this.ControlBox = false;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "protoRelease";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ResumeLayout(false);
		}

	}
}
