// Stand-in for a camera reached through a release add-in (as forMaximDL reaches a real one through
// its camera program). actualrelease loads it from the program's addins folder like any add-in.
// release(sec) exposes for sec seconds on its own thread, then writes one PNG frame into its folder,
// named prefix + yyMMddHHmmssfff so later shots sort after earlier ones (capture reads PNG; take the
// reference image from this camera too, so it has the same extension). The frame holds a few stars
// on a dark sky; their width grows with the distance between the focuser's position at the start
// of the exposure and the position at which they are sharpest.
// The camera learns the focuser position as any other ASCOM client would: it opens the focuser by
// its driver ID through ASCOM.DriverAccess (the ASCOM stand-in in stubs/ASCOM), a second client
// beside the program, and reads Position. It does not reach into the program.
// Settings (its XML through protoRelease.LoadFromXML/SaveAsXML, edited by setup()): the folder and
// name prefix of its shots, the sharpest focuser position and the focuser's driver ID.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace mivoTro
{
	public class Camera : protoRelease
	{
		private const string filename = "Camera.xml";
		private const int W = 640, H = 480, sky = 16;
		// Star width (Gaussian sigma in pixels) at the sharpest position, and its growth per focuser
		// step away from it.
		private const double sharp_sigma = 1.5;
		private const double blur_per_step = 0.1;
		// x, y and peak brightness above the sky of each star; the last at the centre, where the scope
		// starts on a new reference frame.
		private static readonly int[,] stars = { { 160, 120, 230 }, { 470, 150, 180 }, { 300, 320, 140 }, { 520, 400, 200 }, { 320, 240, 200 } };
		internal settings setting;
		private ASCOM.DriverAccess.Focuser focuser;
		private Thread rel_thrd;

		public Camera(string xmlpath, bool inst)
		{
			InitializeComponent();
			// As in forMaximDL: the height is rebuilt from the caption and border metrics so the
			// buttons stay visible.
			Height = SystemInformation.ToolWindowCaptionHeight + SystemInformation.BorderSize.Height * 3 + button2.Top + button2.Height + 20;
			dll_folder = xmlpath;
			inifile = filename;
			setting = (settings)LoadFromXML(typeof(settings));
		}
		public override int filter { get { return filter_no; } set { filter_no = value; } }
		public override bool connect
		{
			get { return connected; }
			set
			{
				if (value && focuser == null)
				{
					focuser = new ASCOM.DriverAccess.Focuser(setting.FocuserID);
					focuser.Connected = true;
				}
				connected = value && focuser.Connected;
			}
		}
		public override bool release(int sec)
		{
			if (!connect) return false;
			// One exposure at a time, as with a real camera.
			if ((rel_thrd != null) && rel_thrd.IsAlive) return false;
			int position = focuser.Position;
			rel_thrd = new Thread(() => { Thread.Sleep(sec * 1000); save(frame(position)); });
			rel_thrd.Start();
			return true;
		}
		public override bool setup()
		{
			propertyGrid1.SelectedObject = setting;
			if (ShowDialog() != DialogResult.OK)
			{
				setting = (settings)LoadFromXML(typeof(settings));
				return false;
			}
			SaveAsXML(setting, typeof(settings));
			return true;
		}
		public override void dispose()
		{
			// The camera's own client is released; the focuser stays connected for the program.
			if (focuser != null) focuser.Dispose();
			focuser = null;
			connected = false;
			Dispose(true);
		}
		/// <summary>
		/// Draws the stars as Gaussians whose sigma grows with the distance of position from the
		/// sharpest position.
		/// </summary>
		private Bitmap frame(int position)
		{
			double sigma = sharp_sigma + blur_per_step * Math.Abs(position - setting.Sharpest);
			Bitmap bmp = new Bitmap(W, H, PixelFormat.Format24bppRgb);
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, W, H), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			byte[] row = new byte[data.Stride];
			for (int y = 0; y < H; y++)
			{
				for (int x = 0; x < W; x++)
				{
					double v = sky;
					for (int s = 0; s < stars.GetLength(0); s++)
					{
						double d2 = (x - stars[s, 0]) * (x - stars[s, 0]) + (y - stars[s, 1]) * (y - stars[s, 1]);
						v += stars[s, 2] * Math.Exp(-d2 / (2 * sigma * sigma));
					}
					row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = (byte)Math.Min(255.0, v);
				}
				Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
			}
			bmp.UnlockBits(data);
			return bmp;
		}
		/// <summary>
		/// Writes under a temporary name and renames, so a watcher never sees a half-written frame.
		/// </summary>
		private void save(Bitmap bmp)
		{
			Directory.CreateDirectory(setting.Folder);
			string name = Path.Combine(setting.Folder, setting.Filename + DateTime.Now.ToString("yyMMddHHmmssfff") + ".png");
			using (FileStream fs = new FileStream(name + ".tmp", FileMode.Create))
			{
				bmp.Save(fs, ImageFormat.Png);
			}
			bmp.Dispose();
			File.Move(name + ".tmp", name);
		}
		public class settings
		{
			public string Folder { get; set; }
			public string Filename { get; set; }
			public int Sharpest { get; set; }
			public string FocuserID { get; set; }
			public settings()
			{
				Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Temp");
				Filename = "sample_";
				Sharpest = 0;
				FocuserID = "ASCOM.Simulator.Focuser";
			}
		}

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.HelpVisible = false;
			this.propertyGrid1.Location = new System.Drawing.Point(12, 12);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(330, 130);
			this.propertyGrid1.TabIndex = 0;
			this.propertyGrid1.ToolbarVisible = false;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(180, 150);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(72, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Accept";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(270, 150);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(72, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Close";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// Camera
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(354, 185);
			this.ControlBox = false;
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.propertyGrid1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Camera";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Camera stand-in setting";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		#endregion

		private PropertyGrid propertyGrid1;
		private Button button1;
		private Button button2;
	}
}
