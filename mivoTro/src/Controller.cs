/*
 * Runs a small tool window that drives one ASCOM focuser. It connects to a driver by ID, reads the
 * device's step size and range into setval, and converts step counts to millimetres with mmpp and
 * the stored offset. On the UI thread, LCDwatchdog polls position, temperature and homing every
 * 250 ms and redraws the display and the sampling plan. Each move goes through move_to, which
 * hands the target to move2pos on a background thread. That thread watches setval.current_position
 * as the UI timer refreshes it. get_controlor must succeed, setting getdevice and mmpp, before
 * presets, up/down steps or auto sampling mean anything.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using ASCOM.DriverAccess;

namespace mivoTro
{
	/// <summary>
	/// Controller の概要の説明です。
	/// </summary>
	public class Controller : System.Windows.Forms.Form
	{
		/// <summary>
		/// Mirrors the Win32 FLASHWINFO structure passed by reference to FlashWindowEx, so field
		/// order and the UInt32 widths must match the native layout. Win32 expects cbSize to hold
		/// the structure's size in bytes.
		/// </summary>
		public struct FLASHWINFO
		{
			public UInt32 cbSize;
			public IntPtr hwnd;
			public UInt32 dwFlags;
			public UInt32 uCount;
			public UInt32 dwTimeout;
		}
		//Constants used in FlashWindowEx function
		public const uint FLASHW_STOP = 0;
		/// <summary>
		/// Flag bits for dwFlags. FLASHW_ALL is CAPTION | TRAY (1 | 2 = 3), and FLASHW_TIMERNOFG
		/// (0x0C) includes the FLASHW_TIMER bit 0x04.
		/// </summary>
		public const uint FLASHW_CAPTION = 0x00000001;
		public const uint FLASHW_TRAY = 0x00000002;
		public const uint FLASHW_ALL = 0x00000003;
		public const uint FLASHW_TIMER = 0x00000004;
		public const uint FLASHW_TIMERNOFG = 0x0000000C;
		/// <summary>
		/// P/Invoke entry into user32 that takes the FLASHWINFO by reference.
		/// </summary>
		[DllImport("user32.dll")]
		static extern int FlashWindowEx(ref FLASHWINFO pwfi);
		private System.Windows.Forms.NumericUpDown step_unit;

		/// <summary>
		/// The only driver object this window holds. It is created and disposed only in
		/// get_controlor, Dispose and Controller_FormClosed, and it is null whenever no driver is
		/// held.
		/// </summary>
		internal ASCOM.DriverAccess.Focuser ASCOMdevice = null;

		/// <summary>
		/// Set from SupportedActions when connecting. It chooses how get_data2 reads the homed flag
		/// and how start_from and reach_to decide that a move began and ended.
		/// </summary>
		internal device myDevice = device.ELSE;

		/// <summary>
		/// release_thread runs relseq.sequence for auto sampling. Auto_Click and Sample_Start test
		/// IsAlive to tell whether a sequence is running.
		/// </summary>
		internal Thread release_thread = null;
		internal releasethread relseq;
		/// <summary>
		/// The thread running move2pos. While it is alive, get_data2 reports setval.moving as true
		/// even if the driver says it has stopped.
		/// </summary>
		private Thread move_thread = null;
		internal const int repeat_interval = 500;
		internal const int repeat_interval2 = 100;
		internal Focuser pForm;
		private System.Windows.Forms.TextBox step_warning;
		private System.Windows.Forms.Label Relative;
		internal bool guardit_result;
		/// <summary>
		/// True only after Connected has been read back as true. Almost every action that touches
		/// the device checks it first.
		/// </summary>
		internal bool getdevice = false;
		private System.Windows.Forms.CheckBox autofocus;
		internal int LCD_mode;
		internal bool AUTO = false;
		private bool CWpush = false;                 // if 'CW'  control button is pushed.
		private bool CCWpush = false;                // if 'CCW' control button is pushed.
		internal bool test = false;
		internal bool setting2_dirty = false;
		internal bool TCactive = false;
		internal double TC_temp = 0;
		internal double TC_value = 0;
		internal bool TC_alarm = false;
		internal double test_P;
		/// <summary>
		/// Set once the device has been released in Controller_FormClosed, so a second close event
		/// does not touch the already disposed driver.
		/// </summary>
		private bool passed = false;
		/// <summary>
		/// Passed by reference to Dai1math.Virtual_shutter and released in Dispose.
		/// </summary>
		internal actualrelease aREL = null;
		internal bool old_rev = false;
		private const int old_rev_no = 257;
		/// <summary>
		/// Milliseconds slept per poll in move2pos, start_from, reach_to, is_stoped and Auto_Click.
		/// </summary>
		private const int Delay = 100;
		/// <summary>
		/// Poll count limit in start_from and reach_to. In ASCOMdevice_IsMoving it is reused as a
		/// sleep time in milliseconds.
		/// </summary>
		private const int Multe = 10;
		internal bool Release_Click_res = false;
		/// <summary>
		/// Kept from the parent's settings at construction. The methods below go through
		/// pForm.PCset.current instead.
		/// </summary>
		private PCsettings curs;
		internal Language LC;
		private int start_position;
		/// <summary>
		/// The last driver ID that connected successfully. VisibleChanged, move2pos and
		/// setupbtn_Click reconnect to it.
		/// </summary>
		private string oldD = "";
		private System.Windows.Forms.Label Home;
		private System.Windows.Forms.Label MOVING;
		private System.Windows.Forms.Timer firstdelay;
		/// <summary>
		/// The ID of the most recent connection attempt. get_controlor compares it to skip
		/// reconnecting to the same driver.
		/// </summary>
		private string IDsave = "";
		internal Thread image_wait = null;
		private System.Windows.Forms.NumericUpDown updownstep;
		private System.Windows.Forms.Button DOWNbutton;
		private System.Windows.Forms.Button UPbutton;
		private System.Windows.Forms.GroupBox updownBox;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TextBox driver_ID;
		private System.Windows.Forms.Label label49;
		private System.Windows.Forms.Button setupbtn;
		private System.Windows.Forms.Button accept;
		private System.Windows.Forms.Button Tempcomp;
		/// <summary>
		/// Millimetres per device step. It is recomputed in get_data1 and step_unit_ValueChanged,
		/// and it must stay positive because position2step, get_steps, draw_LCD and Auto_Click
		/// divide by it.
		/// </summary>
		internal double mmpp = 0.001;
		/// <summary>
		/// A shared snapshot of device state. get_data2 writes it on the UI thread, and move2pos,
		/// start_from and reach_to read it from the move thread.
		/// </summary>
		internal settings setval = new settings();
		internal ArrayList resarray = new ArrayList();

		/// <summary>
		/// Closed in Dispose together with the other owned resources.
		/// </summary>
		internal System.Threading.Mutex resarrayinuse = new System.Threading.Mutex();

		/// <summary>
		/// Backing value for ASCOMdevice_IsMoving. It is reset on every read of that property.
		/// </summary>
		private bool bool_ASCOMdevice_IsMoving = false;

		public Controller(Focuser F)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// The language object and settings come from the parent form, so translation and
			// stored values are shared with it.
			pForm = F;
			LC = F.LC;
			curs = F.PCset.current;
			change_the_world();
		}

		/// <summary>
		/// Runs after InitializeComponent so that the designer texts exist. Both the title and
		/// every child control's text go through the language object.
		/// </summary>
		private void change_the_world()
		{
			// The title is also replaced on connection with the translated base title plus the
			// driver ID.
			this.Text = pForm.LC.get_massage(this.Text);
			pForm.LC.convert(this.Controls, null);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Cleanup runs only on an explicit dispose. The device is disconnected before it is
			// disposed, so the driver is told to let go of the hardware.
			if( disposing && components != null )
			{
				if( ASCOMdevice != null )
				{
					if (ASCOMdevice.Connected) ASCOMdevice.Connected = false;
					ASCOMdevice.Dispose();
					ASCOMdevice = null;
				}
				components.Dispose();
				resarrayinuse.Close();
				// An unfinished sampling sequence is aborted rather than asked to stop, because
				// the window is going away.
				if (release_thread != null)
				{
					if (release_thread.IsAlive) release_thread.Abort();
					release_thread = null;
					relseq = null;
				}
				if (aREL != null) aREL.dispose();
				aREL = null;
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// Owns the three timers, which are disposed along with it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox comment3;
		private System.Windows.Forms.TextBox comment2;
		private System.Windows.Forms.TextBox comment1;
		private System.Windows.Forms.TextBox comment4;
		private System.Windows.Forms.CheckBox automove;
		private System.Windows.Forms.Button Release2;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Timer LCDtimer;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.TabPage AutoSample;
		private System.Windows.Forms.TextBox terminal_point;
		private System.Windows.Forms.TabPage Setting;
		private System.Windows.Forms.TabPage Preset;
		private System.Windows.Forms.Button Stop;
		private System.Windows.Forms.Button SampleStart;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown shutter_period;
		private System.Windows.Forms.Button PresetHere;
		private System.Windows.Forms.Button GoThere;
		private System.Windows.Forms.NumericUpDown BackStep;
		private System.Windows.Forms.Button Set1;
		private System.Windows.Forms.NumericUpDown scanwidth;
		private System.Windows.Forms.TextBox NOofSample;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox start_point;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.RadioButton P3;
		private System.Windows.Forms.NumericUpDown preset3;
		private System.Windows.Forms.RadioButton P2;
		private System.Windows.Forms.NumericUpDown preset2;
		private System.Windows.Forms.RadioButton P1;
		private System.Windows.Forms.NumericUpDown preset1;
		private System.Windows.Forms.RadioButton P0;
		private System.Windows.Forms.NumericUpDown preset0;
		private System.Windows.Forms.GroupBox presetgroup;
		private System.Windows.Forms.Label proceed;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Button move2focus;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Panel LCDpanel;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label lcdAS;
		private System.Windows.Forms.Label lcdNF;
		private System.Windows.Forms.Label label33;
		private System.Windows.Forms.Label lcdT;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.Label lcdP;
		private System.Windows.Forms.Label label29;
		internal System.Windows.Forms.Label lcdTEXT;
		private System.Windows.Forms.NumericUpDown Stride;
		private System.Windows.Forms.Label Span;
		private System.Windows.Forms.Timer LCDwatchdog;
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Controller));
			this.LCDtimer = new System.Windows.Forms.Timer(this.components);
			this.Stop = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.Preset = new System.Windows.Forms.TabPage();
			this.updownBox = new System.Windows.Forms.GroupBox();
			this.DOWNbutton = new System.Windows.Forms.Button();
			this.UPbutton = new System.Windows.Forms.Button();
			this.label30 = new System.Windows.Forms.Label();
			this.updownstep = new System.Windows.Forms.NumericUpDown();
			this.presetgroup = new System.Windows.Forms.GroupBox();
			this.comment4 = new System.Windows.Forms.TextBox();
			this.comment3 = new System.Windows.Forms.TextBox();
			this.comment2 = new System.Windows.Forms.TextBox();
			this.comment1 = new System.Windows.Forms.TextBox();
			this.label25 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.preset3 = new System.Windows.Forms.NumericUpDown();
			this.preset2 = new System.Windows.Forms.NumericUpDown();
			this.preset1 = new System.Windows.Forms.NumericUpDown();
			this.preset0 = new System.Windows.Forms.NumericUpDown();
			this.P3 = new System.Windows.Forms.RadioButton();
			this.P2 = new System.Windows.Forms.RadioButton();
			this.P1 = new System.Windows.Forms.RadioButton();
			this.P0 = new System.Windows.Forms.RadioButton();
			this.PresetHere = new System.Windows.Forms.Button();
			this.GoThere = new System.Windows.Forms.Button();
			this.AutoSample = new System.Windows.Forms.TabPage();
			this.autofocus = new System.Windows.Forms.CheckBox();
			this.Stride = new System.Windows.Forms.NumericUpDown();
			this.automove = new System.Windows.Forms.CheckBox();
			this.Release2 = new System.Windows.Forms.Button();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.move2focus = new System.Windows.Forms.Button();
			this.label11 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.proceed = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.start_point = new System.Windows.Forms.TextBox();
			this.NOofSample = new System.Windows.Forms.TextBox();
			this.shutter_period = new System.Windows.Forms.NumericUpDown();
			this.label12 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.terminal_point = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.scanwidth = new System.Windows.Forms.NumericUpDown();
			this.SampleStart = new System.Windows.Forms.Button();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.Setting = new System.Windows.Forms.TabPage();
			this.Relative = new System.Windows.Forms.Label();
			this.step_warning = new System.Windows.Forms.TextBox();
			this.step_unit = new System.Windows.Forms.NumericUpDown();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.Span = new System.Windows.Forms.Label();
			this.Tempcomp = new System.Windows.Forms.Button();
			this.accept = new System.Windows.Forms.Button();
			this.driver_ID = new System.Windows.Forms.TextBox();
			this.label49 = new System.Windows.Forms.Label();
			this.setupbtn = new System.Windows.Forms.Button();
			this.label19 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.Set1 = new System.Windows.Forms.Button();
			this.BackStep = new System.Windows.Forms.NumericUpDown();
			this.label14 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.LCDpanel = new System.Windows.Forms.Panel();
			this.MOVING = new System.Windows.Forms.Label();
			this.Home = new System.Windows.Forms.Label();
			this.label31 = new System.Windows.Forms.Label();
			this.label33 = new System.Windows.Forms.Label();
			this.lcdT = new System.Windows.Forms.Label();
			this.lcdP = new System.Windows.Forms.Label();
			this.lcdAS = new System.Windows.Forms.Label();
			this.lcdNF = new System.Windows.Forms.Label();
			this.label29 = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.lcdTEXT = new System.Windows.Forms.Label();
			this.LCDwatchdog = new System.Windows.Forms.Timer(this.components);
			this.firstdelay = new System.Windows.Forms.Timer(this.components);
			this.tabControl1.SuspendLayout();
			this.Preset.SuspendLayout();
			this.updownBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.updownstep)).BeginInit();
			this.presetgroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.preset3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.preset2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.preset1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.preset0)).BeginInit();
			this.AutoSample.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Stride)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.shutter_period)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.scanwidth)).BeginInit();
			this.Setting.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.step_unit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.BackStep)).BeginInit();
			this.LCDpanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// LCDtimer
			// 
			this.LCDtimer.Interval = 10000;
			this.LCDtimer.Tick += new System.EventHandler(this.LCDtimer_Tick);
			// 
			// Stop
			// 
			this.Stop.BackColor = System.Drawing.Color.DarkRed;
			this.Stop.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Stop.ForeColor = System.Drawing.Color.White;
			this.Stop.Location = new System.Drawing.Point(21, 160);
			this.Stop.Name = "Stop";
			this.Stop.Size = new System.Drawing.Size(65, 32);
			this.Stop.TabIndex = 2;
			this.Stop.Text = "STOP";
			this.Stop.UseVisualStyleBackColor = false;
			this.Stop.Visible = false;
			this.Stop.Click += new System.EventHandler(this.Stop_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.Preset);
			this.tabControl1.Controls.Add(this.AutoSample);
			this.tabControl1.Controls.Add(this.Setting);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tabControl1.Font = new System.Drawing.Font("MS UI Gothic", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.tabControl1.HotTrack = true;
			this.tabControl1.Location = new System.Drawing.Point(0, 96);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(1);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(335, 240);
			this.tabControl1.TabIndex = 1;
			this.tabControl1.Enter += new System.EventHandler(this.tabControl1_Enter);
			// 
			// Preset
			// 
			this.Preset.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(210)))));
			this.Preset.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Preset.BackgroundImage")));
			this.Preset.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Preset.Controls.Add(this.updownBox);
			this.Preset.Controls.Add(this.presetgroup);
			this.Preset.Controls.Add(this.PresetHere);
			this.Preset.Controls.Add(this.GoThere);
			this.Preset.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Preset.Location = new System.Drawing.Point(4, 25);
			this.Preset.Name = "Preset";
			this.Preset.Size = new System.Drawing.Size(327, 211);
			this.Preset.TabIndex = 3;
			this.Preset.Text = "位置設定";
			this.Preset.UseVisualStyleBackColor = true;
			this.Preset.Leave += new System.EventHandler(this.Preset_Leave);
			this.Preset.Enter += new System.EventHandler(this.Preset_Enter);
			// 
			// updownBox
			// 
			this.updownBox.BackColor = System.Drawing.Color.Transparent;
			this.updownBox.Controls.Add(this.DOWNbutton);
			this.updownBox.Controls.Add(this.UPbutton);
			this.updownBox.Controls.Add(this.label30);
			this.updownBox.Controls.Add(this.updownstep);
			this.updownBox.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.updownBox.Location = new System.Drawing.Point(205, 89);
			this.updownBox.Name = "updownBox";
			this.updownBox.Size = new System.Drawing.Size(103, 114);
			this.updownBox.TabIndex = 56;
			this.updownBox.TabStop = false;
			this.updownBox.Text = "アップダウン";
			// 
			// DOWNbutton
			// 
			this.DOWNbutton.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.DOWNbutton.Location = new System.Drawing.Point(28, 77);
			this.DOWNbutton.Name = "DOWNbutton";
			this.DOWNbutton.Size = new System.Drawing.Size(50, 30);
			this.DOWNbutton.TabIndex = 60;
			this.DOWNbutton.Text = "▼";
			this.DOWNbutton.UseVisualStyleBackColor = true;
			this.DOWNbutton.Click += new System.EventHandler(this.DOWNbutton_Click);
			// 
			// UPbutton
			// 
			this.UPbutton.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.UPbutton.Location = new System.Drawing.Point(28, 44);
			this.UPbutton.Name = "UPbutton";
			this.UPbutton.Size = new System.Drawing.Size(50, 30);
			this.UPbutton.TabIndex = 59;
			this.UPbutton.Text = "△";
			this.UPbutton.UseVisualStyleBackColor = true;
			this.UPbutton.Click += new System.EventHandler(this.UPbutton_Click);
			// 
			// label30
			// 
			this.label30.AutoSize = true;
			this.label30.BackColor = System.Drawing.Color.Transparent;
			this.label30.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label30.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.label30.Location = new System.Drawing.Point(75, 21);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(23, 12);
			this.label30.TabIndex = 58;
			this.label30.Text = "mm";
			// 
			// updownstep
			// 
			this.updownstep.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.updownstep.DecimalPlaces = 3;
			this.updownstep.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.updownstep.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.updownstep.Location = new System.Drawing.Point(11, 16);
			this.updownstep.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this.updownstep.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.updownstep.Name = "updownstep";
			this.updownstep.Size = new System.Drawing.Size(65, 22);
			this.updownstep.TabIndex = 56;
			this.updownstep.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.updownstep.Value = new decimal(new int[] {
            50,
            0,
            0,
            196608});
			this.updownstep.ValueChanged += new System.EventHandler(this.updownstep_ValueChanged);
			this.updownstep.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// presetgroup
			// 
			this.presetgroup.BackColor = System.Drawing.Color.Transparent;
			this.presetgroup.Controls.Add(this.comment4);
			this.presetgroup.Controls.Add(this.comment3);
			this.presetgroup.Controls.Add(this.comment2);
			this.presetgroup.Controls.Add(this.comment1);
			this.presetgroup.Controls.Add(this.label25);
			this.presetgroup.Controls.Add(this.label24);
			this.presetgroup.Controls.Add(this.label23);
			this.presetgroup.Controls.Add(this.label22);
			this.presetgroup.Controls.Add(this.preset3);
			this.presetgroup.Controls.Add(this.preset2);
			this.presetgroup.Controls.Add(this.preset1);
			this.presetgroup.Controls.Add(this.preset0);
			this.presetgroup.Controls.Add(this.P3);
			this.presetgroup.Controls.Add(this.P2);
			this.presetgroup.Controls.Add(this.P1);
			this.presetgroup.Controls.Add(this.P0);
			this.presetgroup.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.presetgroup.Location = new System.Drawing.Point(8, 8);
			this.presetgroup.Name = "presetgroup";
			this.presetgroup.Size = new System.Drawing.Size(176, 196);
			this.presetgroup.TabIndex = 55;
			this.presetgroup.TabStop = false;
			this.presetgroup.Text = "プリセット位置";
			// 
			// comment4
			// 
			this.comment4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.comment4.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.comment4.Location = new System.Drawing.Point(59, 150);
			this.comment4.Name = "comment4";
			this.comment4.Size = new System.Drawing.Size(80, 12);
			this.comment4.TabIndex = 69;
			this.comment4.TabStop = false;
			// 
			// comment3
			// 
			this.comment3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.comment3.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.comment3.Location = new System.Drawing.Point(59, 106);
			this.comment3.Name = "comment3";
			this.comment3.Size = new System.Drawing.Size(80, 12);
			this.comment3.TabIndex = 68;
			this.comment3.TabStop = false;
			// 
			// comment2
			// 
			this.comment2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.comment2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.comment2.Location = new System.Drawing.Point(59, 62);
			this.comment2.Name = "comment2";
			this.comment2.Size = new System.Drawing.Size(80, 12);
			this.comment2.TabIndex = 67;
			this.comment2.TabStop = false;
			// 
			// comment1
			// 
			this.comment1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.comment1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.comment1.Location = new System.Drawing.Point(59, 18);
			this.comment1.Name = "comment1";
			this.comment1.ReadOnly = true;
			this.comment1.Size = new System.Drawing.Size(80, 12);
			this.comment1.TabIndex = 57;
			this.comment1.TabStop = false;
			// 
			// label25
			// 
			this.label25.AutoSize = true;
			this.label25.BackColor = System.Drawing.Color.Transparent;
			this.label25.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label25.Location = new System.Drawing.Point(139, 171);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(23, 12);
			this.label25.TabIndex = 66;
			this.label25.Text = "mm";
			// 
			// label24
			// 
			this.label24.AutoSize = true;
			this.label24.BackColor = System.Drawing.Color.Transparent;
			this.label24.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label24.Location = new System.Drawing.Point(139, 127);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(23, 12);
			this.label24.TabIndex = 65;
			this.label24.Text = "mm";
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.BackColor = System.Drawing.Color.Transparent;
			this.label23.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label23.Location = new System.Drawing.Point(139, 83);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(23, 12);
			this.label23.TabIndex = 64;
			this.label23.Text = "mm";
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.BackColor = System.Drawing.Color.Transparent;
			this.label22.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label22.Location = new System.Drawing.Point(139, 39);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(23, 12);
			this.label22.TabIndex = 63;
			this.label22.Text = "mm";
			// 
			// preset3
			// 
			this.preset3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.preset3.DecimalPlaces = 3;
			this.preset3.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.preset3.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.preset3.Location = new System.Drawing.Point(59, 166);
			this.preset3.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            196608});
			this.preset3.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147287040});
			this.preset3.Name = "preset3";
			this.preset3.Size = new System.Drawing.Size(80, 22);
			this.preset3.TabIndex = 61;
			this.preset3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.preset3.Validated += new System.EventHandler(this.PresetNumeric_Click);
			this.preset3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// preset2
			// 
			this.preset2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.preset2.DecimalPlaces = 3;
			this.preset2.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.preset2.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.preset2.Location = new System.Drawing.Point(59, 122);
			this.preset2.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            196608});
			this.preset2.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147287040});
			this.preset2.Name = "preset2";
			this.preset2.Size = new System.Drawing.Size(80, 22);
			this.preset2.TabIndex = 59;
			this.preset2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.preset2.Validated += new System.EventHandler(this.PresetNumeric_Click);
			this.preset2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// preset1
			// 
			this.preset1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.preset1.DecimalPlaces = 3;
			this.preset1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.preset1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.preset1.Location = new System.Drawing.Point(59, 78);
			this.preset1.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            196608});
			this.preset1.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147287040});
			this.preset1.Name = "preset1";
			this.preset1.Size = new System.Drawing.Size(80, 22);
			this.preset1.TabIndex = 57;
			this.preset1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.preset1.Validated += new System.EventHandler(this.PresetNumeric_Click);
			this.preset1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// preset0
			// 
			this.preset0.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.preset0.DecimalPlaces = 3;
			this.preset0.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.preset0.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.preset0.Location = new System.Drawing.Point(59, 34);
			this.preset0.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            196608});
			this.preset0.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147287040});
			this.preset0.Name = "preset0";
			this.preset0.Size = new System.Drawing.Size(80, 22);
			this.preset0.TabIndex = 55;
			this.preset0.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.preset0.Validated += new System.EventHandler(this.PresetNumeric_Click);
			this.preset0.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// P3
			// 
			this.P3.BackColor = System.Drawing.Color.Transparent;
			this.P3.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.P3.Location = new System.Drawing.Point(15, 166);
			this.P3.Name = "P3";
			this.P3.Size = new System.Drawing.Size(38, 22);
			this.P3.TabIndex = 62;
			this.P3.Text = "3";
			this.P3.UseVisualStyleBackColor = false;
			this.P3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.radiobutton_KeyDown);
			// 
			// P2
			// 
			this.P2.BackColor = System.Drawing.Color.Transparent;
			this.P2.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.P2.Location = new System.Drawing.Point(15, 122);
			this.P2.Name = "P2";
			this.P2.Size = new System.Drawing.Size(38, 22);
			this.P2.TabIndex = 60;
			this.P2.Text = "2";
			this.P2.UseVisualStyleBackColor = false;
			this.P2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.radiobutton_KeyDown);
			// 
			// P1
			// 
			this.P1.BackColor = System.Drawing.Color.Transparent;
			this.P1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.P1.Location = new System.Drawing.Point(15, 78);
			this.P1.Name = "P1";
			this.P1.Size = new System.Drawing.Size(38, 22);
			this.P1.TabIndex = 58;
			this.P1.Text = "1";
			this.P1.UseVisualStyleBackColor = false;
			this.P1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.radiobutton_KeyDown);
			// 
			// P0
			// 
			this.P0.BackColor = System.Drawing.Color.Transparent;
			this.P0.Checked = true;
			this.P0.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.P0.Location = new System.Drawing.Point(15, 34);
			this.P0.Name = "P0";
			this.P0.Size = new System.Drawing.Size(38, 22);
			this.P0.TabIndex = 56;
			this.P0.TabStop = true;
			this.P0.Text = "0";
			this.P0.UseVisualStyleBackColor = false;
			this.P0.KeyDown += new System.Windows.Forms.KeyEventHandler(this.radiobutton_KeyDown);
			// 
			// PresetHere
			// 
			this.PresetHere.BackColor = System.Drawing.Color.WhiteSmoke;
			this.PresetHere.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.PresetHere.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.PresetHere.Location = new System.Drawing.Point(198, 51);
			this.PresetHere.Name = "PresetHere";
			this.PresetHere.Size = new System.Drawing.Size(120, 32);
			this.PresetHere.TabIndex = 2;
			this.PresetHere.Text = "現在位置を登録";
			this.PresetHere.UseVisualStyleBackColor = true;
			this.PresetHere.Click += new System.EventHandler(this.PresetHere_Click);
			// 
			// GoThere
			// 
			this.GoThere.BackColor = System.Drawing.Color.WhiteSmoke;
			this.GoThere.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.GoThere.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.GoThere.Location = new System.Drawing.Point(198, 13);
			this.GoThere.Name = "GoThere";
			this.GoThere.Size = new System.Drawing.Size(120, 32);
			this.GoThere.TabIndex = 1;
			this.GoThere.Text = "選択位置へ移動";
			this.GoThere.UseVisualStyleBackColor = true;
			this.GoThere.Click += new System.EventHandler(this.GoThere_Click);
			// 
			// AutoSample
			// 
			this.AutoSample.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(210)))));
			this.AutoSample.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("AutoSample.BackgroundImage")));
			this.AutoSample.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.AutoSample.Controls.Add(this.autofocus);
			this.AutoSample.Controls.Add(this.Stride);
			this.AutoSample.Controls.Add(this.automove);
			this.AutoSample.Controls.Add(this.Release2);
			this.AutoSample.Controls.Add(this.checkBox1);
			this.AutoSample.Controls.Add(this.move2focus);
			this.AutoSample.Controls.Add(this.label11);
			this.AutoSample.Controls.Add(this.label1);
			this.AutoSample.Controls.Add(this.proceed);
			this.AutoSample.Controls.Add(this.label8);
			this.AutoSample.Controls.Add(this.start_point);
			this.AutoSample.Controls.Add(this.NOofSample);
			this.AutoSample.Controls.Add(this.shutter_period);
			this.AutoSample.Controls.Add(this.label12);
			this.AutoSample.Controls.Add(this.label13);
			this.AutoSample.Controls.Add(this.terminal_point);
			this.AutoSample.Controls.Add(this.label15);
			this.AutoSample.Controls.Add(this.label16);
			this.AutoSample.Controls.Add(this.label17);
			this.AutoSample.Controls.Add(this.scanwidth);
			this.AutoSample.Controls.Add(this.SampleStart);
			this.AutoSample.Controls.Add(this.label10);
			this.AutoSample.Controls.Add(this.label9);
			this.AutoSample.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.AutoSample.Location = new System.Drawing.Point(4, 25);
			this.AutoSample.Name = "AutoSample";
			this.AutoSample.Size = new System.Drawing.Size(327, 211);
			this.AutoSample.TabIndex = 0;
			this.AutoSample.Text = "自動操作";
			this.AutoSample.UseVisualStyleBackColor = true;
			this.AutoSample.Enter += new System.EventHandler(this.AutoSample_Enter);
			// 
			// autofocus
			// 
			this.autofocus.AutoSize = true;
			this.autofocus.BackColor = System.Drawing.Color.Transparent;
			this.autofocus.Location = new System.Drawing.Point(179, 50);
			this.autofocus.Name = "autofocus";
			this.autofocus.Size = new System.Drawing.Size(103, 16);
			this.autofocus.TabIndex = 58;
			this.autofocus.Text = "オートフォーカス";
			this.autofocus.UseVisualStyleBackColor = false;
			this.autofocus.CheckedChanged += new System.EventHandler(this.autofocus_CheckedChanged);
			// 
			// Stride
			// 
			this.Stride.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.Stride.DecimalPlaces = 3;
			this.Stride.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Stride.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.Stride.Location = new System.Drawing.Point(179, 109);
			this.Stride.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this.Stride.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.Stride.Name = "Stride";
			this.Stride.Size = new System.Drawing.Size(70, 22);
			this.Stride.TabIndex = 57;
			this.Stride.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.Stride.Value = new decimal(new int[] {
            50,
            0,
            0,
            196608});
			this.Stride.ValueChanged += new System.EventHandler(this.Stride_ValueChanged);
			this.Stride.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// automove
			// 
			this.automove.AutoSize = true;
			this.automove.BackColor = System.Drawing.Color.Transparent;
			this.automove.Location = new System.Drawing.Point(223, 150);
			this.automove.Name = "automove";
			this.automove.Size = new System.Drawing.Size(76, 16);
			this.automove.TabIndex = 50;
			this.automove.Text = "自動移動";
			this.automove.UseVisualStyleBackColor = false;
			this.automove.CheckedChanged += new System.EventHandler(this.automove_CheckedChanged);
			// 
			// Release2
			// 
			this.Release2.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Release2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Release2.Font = new System.Drawing.Font("MS UI Gothic", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Release2.Location = new System.Drawing.Point(27, 5);
			this.Release2.Name = "Release2";
			this.Release2.Size = new System.Drawing.Size(120, 32);
			this.Release2.TabIndex = 49;
			this.Release2.Text = "撮  影";
			this.Release2.UseVisualStyleBackColor = true;
			this.Release2.Click += new System.EventHandler(this.Release_Click);
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.BackColor = System.Drawing.Color.Transparent;
			this.checkBox1.Location = new System.Drawing.Point(27, 150);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(84, 16);
			this.checkBox1.TabIndex = 48;
			this.checkBox1.Text = "テストモード";
			this.checkBox1.UseVisualStyleBackColor = false;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// move2focus
			// 
			this.move2focus.BackColor = System.Drawing.Color.WhiteSmoke;
			this.move2focus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.move2focus.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.move2focus.Location = new System.Drawing.Point(179, 170);
			this.move2focus.Name = "move2focus";
			this.move2focus.Size = new System.Drawing.Size(120, 32);
			this.move2focus.TabIndex = 47;
			this.move2focus.Text = "推奨値に移動";
			this.move2focus.UseVisualStyleBackColor = true;
			this.move2focus.Click += new System.EventHandler(this.move2focus_Click);
			// 
			// label11
			// 
			this.label11.BackColor = System.Drawing.Color.Transparent;
			this.label11.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label11.Location = new System.Drawing.Point(299, 20);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(24, 16);
			this.label11.TabIndex = 46;
			this.label11.Text = "sec";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label1.Location = new System.Drawing.Point(130, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 16);
			this.label1.TabIndex = 45;
			this.label1.Text = "mm";
			// 
			// proceed
			// 
			this.proceed.BackColor = System.Drawing.Color.Transparent;
			this.proceed.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.proceed.ForeColor = System.Drawing.Color.Red;
			this.proceed.Location = new System.Drawing.Point(108, 143);
			this.proceed.Name = "proceed";
			this.proceed.Size = new System.Drawing.Size(108, 24);
			this.proceed.TabIndex = 44;
			this.proceed.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label8.Location = new System.Drawing.Point(8, 85);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(57, 12);
			this.label8.TabIndex = 41;
			this.label8.Text = "開始位置";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// start_point
			// 
			this.start_point.BackColor = System.Drawing.Color.Gainsboro;
			this.start_point.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.start_point.ForeColor = System.Drawing.SystemColors.WindowText;
			this.start_point.Location = new System.Drawing.Point(80, 80);
			this.start_point.Name = "start_point";
			this.start_point.ReadOnly = true;
			this.start_point.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.start_point.Size = new System.Drawing.Size(70, 23);
			this.start_point.TabIndex = 3;
			this.start_point.TabStop = false;
			this.start_point.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// NOofSample
			// 
			this.NOofSample.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.NOofSample.Location = new System.Drawing.Point(80, 109);
			this.NOofSample.Name = "NOofSample";
			this.NOofSample.ReadOnly = true;
			this.NOofSample.Size = new System.Drawing.Size(70, 23);
			this.NOofSample.TabIndex = 5;
			this.NOofSample.TabStop = false;
			this.NOofSample.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// shutter_period
			// 
			this.shutter_period.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.shutter_period.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.shutter_period.Location = new System.Drawing.Point(251, 14);
			this.shutter_period.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.shutter_period.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.shutter_period.Name = "shutter_period";
			this.shutter_period.Size = new System.Drawing.Size(48, 23);
			this.shutter_period.TabIndex = 2;
			this.shutter_period.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.shutter_period.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.shutter_period.ValueChanged += new System.EventHandler(this.shutter_period_ValueChanged);
			this.shutter_period.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.BackColor = System.Drawing.Color.Transparent;
			this.label12.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label12.Location = new System.Drawing.Point(167, 20);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(57, 12);
			this.label12.TabIndex = 37;
			this.label12.Text = "撮影時間";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.BackColor = System.Drawing.Color.Transparent;
			this.label13.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label13.Location = new System.Drawing.Point(261, 85);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(57, 12);
			this.label13.TabIndex = 35;
			this.label13.Text = "終了位置";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// terminal_point
			// 
			this.terminal_point.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.terminal_point.Location = new System.Drawing.Point(179, 80);
			this.terminal_point.Name = "terminal_point";
			this.terminal_point.ReadOnly = true;
			this.terminal_point.Size = new System.Drawing.Size(70, 23);
			this.terminal_point.TabIndex = 4;
			this.terminal_point.TabStop = false;
			this.terminal_point.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.BackColor = System.Drawing.Color.Transparent;
			this.label15.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label15.Location = new System.Drawing.Point(8, 116);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(60, 12);
			this.label15.TabIndex = 31;
			this.label15.Text = "サンプル数";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.BackColor = System.Drawing.Color.Transparent;
			this.label16.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label16.Location = new System.Drawing.Point(261, 116);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(56, 12);
			this.label16.TabIndex = 29;
			this.label16.Text = "ステップ幅";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.BackColor = System.Drawing.Color.Transparent;
			this.label17.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label17.Location = new System.Drawing.Point(5, 54);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(60, 12);
			this.label17.TabIndex = 28;
			this.label17.Text = "サンプル幅";
			this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// scanwidth
			// 
			this.scanwidth.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.scanwidth.DecimalPlaces = 1;
			this.scanwidth.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.scanwidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.scanwidth.Location = new System.Drawing.Point(82, 48);
			this.scanwidth.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.scanwidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.scanwidth.Name = "scanwidth";
			this.scanwidth.Size = new System.Drawing.Size(48, 23);
			this.scanwidth.TabIndex = 0;
			this.scanwidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.scanwidth.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this.scanwidth.ValueChanged += new System.EventHandler(this.scanwidth_ValueChanged);
			this.scanwidth.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// SampleStart
			// 
			this.SampleStart.BackColor = System.Drawing.Color.Gainsboro;
			this.SampleStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.SampleStart.Font = new System.Drawing.Font("MS UI Gothic", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.SampleStart.Location = new System.Drawing.Point(27, 170);
			this.SampleStart.Name = "SampleStart";
			this.SampleStart.Size = new System.Drawing.Size(120, 32);
			this.SampleStart.TabIndex = 1;
			this.SampleStart.Text = "サンプル開始";
			this.SampleStart.UseVisualStyleBackColor = true;
			this.SampleStart.Click += new System.EventHandler(this.Auto_Click);
			// 
			// label10
			// 
			this.label10.BackColor = System.Drawing.Color.Transparent;
			this.label10.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label10.Location = new System.Drawing.Point(150, 109);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(32, 24);
			this.label10.TabIndex = 43;
			this.label10.Text = "X";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label9
			// 
			this.label9.BackColor = System.Drawing.Color.Transparent;
			this.label9.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label9.Location = new System.Drawing.Point(150, 80);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 24);
			this.label9.TabIndex = 42;
			this.label9.Text = "→";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Setting
			// 
			this.Setting.BackColor = System.Drawing.Color.Transparent;
			this.Setting.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Setting.BackgroundImage")));
			this.Setting.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Setting.Controls.Add(this.Relative);
			this.Setting.Controls.Add(this.step_warning);
			this.Setting.Controls.Add(this.step_unit);
			this.Setting.Controls.Add(this.pictureBox1);
			this.Setting.Controls.Add(this.Stop);
			this.Setting.Controls.Add(this.Span);
			this.Setting.Controls.Add(this.Tempcomp);
			this.Setting.Controls.Add(this.accept);
			this.Setting.Controls.Add(this.driver_ID);
			this.Setting.Controls.Add(this.label49);
			this.Setting.Controls.Add(this.setupbtn);
			this.Setting.Controls.Add(this.label19);
			this.Setting.Controls.Add(this.label18);
			this.Setting.Controls.Add(this.Set1);
			this.Setting.Controls.Add(this.BackStep);
			this.Setting.Controls.Add(this.label14);
			this.Setting.Controls.Add(this.label6);
			this.Setting.Controls.Add(this.label5);
			this.Setting.Controls.Add(this.label20);
			this.Setting.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Setting.Location = new System.Drawing.Point(4, 25);
			this.Setting.Margin = new System.Windows.Forms.Padding(1);
			this.Setting.Name = "Setting";
			this.Setting.Size = new System.Drawing.Size(327, 211);
			this.Setting.TabIndex = 1;
			this.Setting.Text = "定数設定";
			this.Setting.UseVisualStyleBackColor = true;
			this.Setting.Enter += new System.EventHandler(this.Setting_Enter);
			// 
			// Relative
			// 
			this.Relative.AutoSize = true;
			this.Relative.ForeColor = System.Drawing.Color.Red;
			this.Relative.Location = new System.Drawing.Point(89, 5);
			this.Relative.Name = "Relative";
			this.Relative.Size = new System.Drawing.Size(152, 12);
			this.Relative.TabIndex = 138;
			this.Relative.Text = "Relative position device";
			this.Relative.Visible = false;
			// 
			// step_warning
			// 
			this.step_warning.BackColor = System.Drawing.Color.LightGray;
			this.step_warning.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.step_warning.ForeColor = System.Drawing.Color.Red;
			this.step_warning.Location = new System.Drawing.Point(71, 127);
			this.step_warning.Multiline = true;
			this.step_warning.Name = "step_warning";
			this.step_warning.ReadOnly = true;
			this.step_warning.Size = new System.Drawing.Size(241, 27);
			this.step_warning.TabIndex = 137;
			this.step_warning.TabStop = false;
			this.step_warning.Text = "分解能がデバイスから取得できませんでした。\r\n適切な値を設定してください。";
			this.step_warning.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.step_warning.Visible = false;
			// 
			// step_unit
			// 
			this.step_unit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.step_unit.DecimalPlaces = 3;
			this.step_unit.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.step_unit.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.step_unit.Location = new System.Drawing.Point(91, 75);
			this.step_unit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.step_unit.Name = "step_unit";
			this.step_unit.Size = new System.Drawing.Size(84, 22);
			this.step_unit.TabIndex = 6;
			this.step_unit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.step_unit.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.step_unit.ValueChanged += new System.EventHandler(this.step_unit_ValueChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(13, 142);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(52, 60);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 135;
			this.pictureBox1.TabStop = false;
			// 
			// Span
			// 
			this.Span.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Span.Location = new System.Drawing.Point(103, 51);
			this.Span.Name = "Span";
			this.Span.Size = new System.Drawing.Size(72, 22);
			this.Span.TabIndex = 133;
			this.Span.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// Tempcomp
			// 
			this.Tempcomp.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Tempcomp.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Tempcomp.Location = new System.Drawing.Point(246, 79);
			this.Tempcomp.Name = "Tempcomp";
			this.Tempcomp.Size = new System.Drawing.Size(72, 22);
			this.Tempcomp.TabIndex = 132;
			this.Tempcomp.Text = "温度補償";
			this.Tempcomp.UseVisualStyleBackColor = false;
			this.Tempcomp.Click += new System.EventHandler(this.Tempcomp_Click);
			// 
			// accept
			// 
			this.accept.BackColor = System.Drawing.Color.WhiteSmoke;
			this.accept.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.accept.Location = new System.Drawing.Point(246, 49);
			this.accept.Name = "accept";
			this.accept.Size = new System.Drawing.Size(72, 22);
			this.accept.TabIndex = 131;
			this.accept.Text = "設 定";
			this.accept.UseVisualStyleBackColor = false;
			this.accept.Click += new System.EventHandler(this.setup);
			// 
			// driver_ID
			// 
			this.driver_ID.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.driver_ID.Location = new System.Drawing.Point(91, 25);
			this.driver_ID.Name = "driver_ID";
			this.driver_ID.Size = new System.Drawing.Size(149, 19);
			this.driver_ID.TabIndex = 128;
			this.driver_ID.TabStop = false;
			// 
			// label49
			// 
			this.label49.AutoSize = true;
			this.label49.BackColor = System.Drawing.Color.Transparent;
			this.label49.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label49.Location = new System.Drawing.Point(10, 25);
			this.label49.Name = "label49";
			this.label49.Size = new System.Drawing.Size(73, 13);
			this.label49.TabIndex = 127;
			this.label49.Text = "フォーカサー";
			this.label49.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// setupbtn
			// 
			this.setupbtn.AutoSize = true;
			this.setupbtn.BackColor = System.Drawing.Color.WhiteSmoke;
			this.setupbtn.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.setupbtn.Location = new System.Drawing.Point(246, 22);
			this.setupbtn.Name = "setupbtn";
			this.setupbtn.Size = new System.Drawing.Size(72, 22);
			this.setupbtn.TabIndex = 126;
			this.setupbtn.TabStop = false;
			this.setupbtn.Text = "選 択";
			this.setupbtn.UseVisualStyleBackColor = false;
			this.setupbtn.Click += new System.EventHandler(this.setupbtn_Click);
			// 
			// label19
			// 
			this.label19.BackColor = System.Drawing.Color.Transparent;
			this.label19.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label19.Location = new System.Drawing.Point(175, 104);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(29, 16);
			this.label19.TabIndex = 54;
			this.label19.Text = "mm";
			// 
			// label18
			// 
			this.label18.BackColor = System.Drawing.Color.Transparent;
			this.label18.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label18.Location = new System.Drawing.Point(175, 80);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(40, 16);
			this.label18.TabIndex = 53;
			this.label18.Text = "um";
			// 
			// Set1
			// 
			this.Set1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Set1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Set1.Font = new System.Drawing.Font("MS UI Gothic", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Set1.Location = new System.Drawing.Point(111, 160);
			this.Set1.Name = "Set1";
			this.Set1.Size = new System.Drawing.Size(120, 32);
			this.Set1.TabIndex = 2;
			this.Set1.Text = "確  定";
			this.Set1.UseVisualStyleBackColor = false;
			this.Set1.Click += new System.EventHandler(this.Set1_Click);
			// 
			// BackStep
			// 
			this.BackStep.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.BackStep.DecimalPlaces = 3;
			this.BackStep.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.BackStep.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.BackStep.Location = new System.Drawing.Point(111, 99);
			this.BackStep.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.BackStep.Name = "BackStep";
			this.BackStep.Size = new System.Drawing.Size(64, 22);
			this.BackStep.TabIndex = 7;
			this.BackStep.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.BackStep.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDown_KeyDown);
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.Color.Transparent;
			this.label14.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label14.Location = new System.Drawing.Point(14, 78);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(88, 16);
			this.label14.TabIndex = 52;
			this.label14.Text = "制御分解能";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label6.Location = new System.Drawing.Point(14, 102);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 16);
			this.label6.TabIndex = 47;
			this.label6.Text = "バックスッテプ量";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label5.Location = new System.Drawing.Point(14, 55);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 45;
			this.label5.Text = "可動範囲";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label20
			// 
			this.label20.BackColor = System.Drawing.Color.Transparent;
			this.label20.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label20.Location = new System.Drawing.Point(175, 57);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(29, 16);
			this.label20.TabIndex = 55;
			this.label20.Text = "mm";
			// 
			// LCDpanel
			// 
			this.LCDpanel.BackColor = System.Drawing.Color.DarkOliveGreen;
			this.LCDpanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.LCDpanel.Controls.Add(this.MOVING);
			this.LCDpanel.Controls.Add(this.Home);
			this.LCDpanel.Controls.Add(this.label31);
			this.LCDpanel.Controls.Add(this.label33);
			this.LCDpanel.Controls.Add(this.lcdT);
			this.LCDpanel.Controls.Add(this.lcdP);
			this.LCDpanel.Controls.Add(this.lcdAS);
			this.LCDpanel.Controls.Add(this.lcdNF);
			this.LCDpanel.Controls.Add(this.label29);
			this.LCDpanel.Controls.Add(this.label28);
			this.LCDpanel.Controls.Add(this.lcdTEXT);
			this.LCDpanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.LCDpanel.Font = new System.Drawing.Font("ＭＳ ゴシック", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.LCDpanel.ForeColor = System.Drawing.Color.DarkBlue;
			this.LCDpanel.Location = new System.Drawing.Point(0, 0);
			this.LCDpanel.Name = "LCDpanel";
			this.LCDpanel.Size = new System.Drawing.Size(335, 97);
			this.LCDpanel.TabIndex = 3;
			// 
			// MOVING
			// 
			this.MOVING.BackColor = System.Drawing.Color.Transparent;
			this.MOVING.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.MOVING.Location = new System.Drawing.Point(263, 53);
			this.MOVING.Name = "MOVING";
			this.MOVING.Size = new System.Drawing.Size(26, 30);
			this.MOVING.TabIndex = 11;
			this.MOVING.Text = "M";
			this.MOVING.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.MOVING.Visible = false;
			// 
			// Home
			// 
			this.Home.BackColor = System.Drawing.Color.Transparent;
			this.Home.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Home.Location = new System.Drawing.Point(295, 53);
			this.Home.Name = "Home";
			this.Home.Size = new System.Drawing.Size(26, 30);
			this.Home.TabIndex = 10;
			this.Home.Text = "H";
			this.Home.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.Home.Visible = false;
			// 
			// label31
			// 
			this.label31.AutoSize = true;
			this.label31.BackColor = System.Drawing.Color.Transparent;
			this.label31.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label31.Location = new System.Drawing.Point(212, 20);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(48, 25);
			this.label31.TabIndex = 3;
			this.label31.Text = "mm";
			this.label31.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label33
			// 
			this.label33.AutoSize = true;
			this.label33.BackColor = System.Drawing.Color.Transparent;
			this.label33.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label33.Location = new System.Drawing.Point(212, 60);
			this.label33.Name = "label33";
			this.label33.Size = new System.Drawing.Size(34, 25);
			this.label33.TabIndex = 5;
			this.label33.Text = "ﾟC";
			this.label33.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lcdT
			// 
			this.lcdT.BackColor = System.Drawing.Color.Transparent;
			this.lcdT.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lcdT.Location = new System.Drawing.Point(43, 48);
			this.lcdT.Name = "lcdT";
			this.lcdT.Size = new System.Drawing.Size(176, 40);
			this.lcdT.TabIndex = 4;
			this.lcdT.Text = "20.0";
			this.lcdT.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lcdP
			// 
			this.lcdP.BackColor = System.Drawing.Color.Transparent;
			this.lcdP.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lcdP.Location = new System.Drawing.Point(43, 8);
			this.lcdP.Name = "lcdP";
			this.lcdP.Size = new System.Drawing.Size(176, 40);
			this.lcdP.TabIndex = 2;
			this.lcdP.Text = "000.000";
			this.lcdP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lcdAS
			// 
			this.lcdAS.AutoSize = true;
			this.lcdAS.BackColor = System.Drawing.Color.Transparent;
			this.lcdAS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lcdAS.Location = new System.Drawing.Point(263, 23);
			this.lcdAS.Name = "lcdAS";
			this.lcdAS.Size = new System.Drawing.Size(65, 13);
			this.lcdAS.TabIndex = 7;
			this.lcdAS.Text = "FOCUSER";
			this.lcdAS.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lcdNF
			// 
			this.lcdNF.AutoSize = true;
			this.lcdNF.BackColor = System.Drawing.Color.Transparent;
			this.lcdNF.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lcdNF.Location = new System.Drawing.Point(266, 8);
			this.lcdNF.Name = "lcdNF";
			this.lcdNF.Size = new System.Drawing.Size(55, 15);
			this.lcdNF.TabIndex = 6;
			this.lcdNF.Text = "ASCOM";
			this.lcdNF.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label29
			// 
			this.label29.AutoSize = true;
			this.label29.BackColor = System.Drawing.Color.Transparent;
			this.label29.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label29.Location = new System.Drawing.Point(3, 52);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(43, 33);
			this.label29.TabIndex = 1;
			this.label29.Text = "T:";
			this.label29.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label28
			// 
			this.label28.AutoSize = true;
			this.label28.BackColor = System.Drawing.Color.Transparent;
			this.label28.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label28.Location = new System.Drawing.Point(3, 12);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(44, 33);
			this.label28.TabIndex = 0;
			this.label28.Text = "P:";
			this.label28.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lcdTEXT
			// 
			this.lcdTEXT.BackColor = System.Drawing.Color.DarkOliveGreen;
			this.lcdTEXT.Dock = System.Windows.Forms.DockStyle.Top;
			this.lcdTEXT.Font = new System.Drawing.Font("MS UI Gothic", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.lcdTEXT.ForeColor = System.Drawing.Color.DarkBlue;
			this.lcdTEXT.Location = new System.Drawing.Point(0, 0);
			this.lcdTEXT.Name = "lcdTEXT";
			this.lcdTEXT.Size = new System.Drawing.Size(331, 93);
			this.lcdTEXT.TabIndex = 9;
			this.lcdTEXT.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// LCDwatchdog
			// 
			this.LCDwatchdog.Enabled = true;
			this.LCDwatchdog.Interval = 250;
			this.LCDwatchdog.Tick += new System.EventHandler(this.LCDwatchdog_Tick);
			// 
			// firstdelay
			// 
			this.firstdelay.Interval = 250;
			this.firstdelay.Tick += new System.EventHandler(this.firstdelay_Tick);
			// 
			// Controller
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(335, 336);
			this.Controls.Add(this.LCDpanel);
			this.Controls.Add(this.tabControl1);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "Controller";
			this.ShowInTaskbar = false;
			this.Text = "電動フォーカス";
			this.Load += new System.EventHandler(this.Controller_Load);
			this.VisibleChanged += new System.EventHandler(this.Controller_VisibleChanged);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Controller_FormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Controller_FormClosing);
			this.tabControl1.ResumeLayout(false);
			this.Preset.ResumeLayout(false);
			this.updownBox.ResumeLayout(false);
			this.updownBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.updownstep)).EndInit();
			this.presetgroup.ResumeLayout(false);
			this.presetgroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.preset3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.preset2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.preset1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.preset0)).EndInit();
			this.AutoSample.ResumeLayout(false);
			this.AutoSample.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Stride)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.shutter_period)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.scanwidth)).EndInit();
			this.Setting.ResumeLayout(false);
			this.Setting.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.step_unit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.BackStep)).EndInit();
			this.LCDpanel.ResumeLayout(false);
			this.LCDpanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private void Controller_Load(object sender, System.EventArgs e)
		{
			// hrevision is cleared before connecting.
			pForm.PCset.current.hrevision = 0;
			// Connects to the focuser saved in the settings. An empty saved ID returns at once and
			// leaves the window disconnected.
			this.get_controlor( pForm.PCset.current.focuser );
			// oldD is taken only from a confirmed connection, so later reconnects never fall back
			// to an ID that failed.
			if (getdevice) oldD = pForm.PCset.current.focuser;
			// The assignment fires scanwidth_ValueChanged and redraws the sampling plan.
			// NumericUpDown throws if the saved value lies outside 0.1 to 5.
			this.scanwidth.Value=(decimal)pForm.PCset.current.scanwidth;
			// The test-mode box appears only when the debug setting is on.
			checkBox1.Visible = pForm.PCset.debug;
		}

		private void Controller_VisibleChanged(object sender, System.EventArgs e)
		{
			// Reconnects to the last confirmed driver when the window is shown again after losing
			// the device, and restarts the display refresh a user close stopped.
			if (!getdevice) this.get_controlor(oldD);
			if (Visible) LCDwatchdog.Start();
		}

		private void Controller_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// The watchdog is stopped first so that no device poll runs while the window is hidden
			// or closing.
			LCDwatchdog.Stop();
			pForm.setting_menu_control_text(true);
			// The scan width and window position are saved on every close attempt, including one
			// that is then cancelled.
			pForm.PCset.current.scanwidth=(double)scanwidth.Value;
			pForm.PCset.current.Controller_position = Location;

			// A user close only hides the window. Other close reasons let FormClosed release the
			// device.
			if (e.CloseReason == CloseReason.UserClosing) 
			{ 
				 this.Visible=false;
				 e.Cancel=true; 
			}
		}

		internal void Controller_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// FormClosed can be raised from outside the UI thread (it is internal), so it
			// re-enters through Invoke before touching the driver.
			if (this.InvokeRequired) 
			{ 
				 this.Invoke(new FormClosedEventHandler(Controller_FormClosed), new object[] {sender, e}); return;
			}

			// passed makes sure the device is released only once. On Windows shutdown it is not
			// disconnected.
			if ( getdevice && !passed )
			{
				if (e.CloseReason != CloseReason.WindowsShutDown) 
				{
					ASCOMdevice.Connected=false;
					ASCOMdevice.Dispose();
					ASCOMdevice=null;
				}
				passed = true;
			}
		}

		/// <summary>
		/// Connects to the driver with the given ID and returns whether it is connected. An empty
		/// ID returns false without any change. If the same ID is already connected, it returns
		/// true without reconnecting. Any earlier device is disconnected and disposed first, and
		/// getdevice stays false until the new connection is confirmed. Called from another thread
		/// (a move's), it runs on the UI thread.
		/// </summary>
		private bool get_controlor(string ID)
		{
			if (ID=="") { return false; }
			// Invoke returns the bool boxed as an object, hence the cast.
			if (this.InvokeRequired) return (bool)this.Invoke(new Func<string, bool>(get_controlor), new object[] { ID });
			if (getdevice && ASCOMdevice!=null && IDsave==ID && ASCOMdevice.Connected ) return true;

			// A driver object left over from a failed attempt is also torn down, even when
			// getdevice is already false.
			if (getdevice || ASCOMdevice!=null) 
			{
				getdevice=false;
				try 
				{ 
					// Disconnecting may throw if the driver has already lost the device, but the
					// finally block still disposes it.
					ASCOMdevice.Connected=false; 
				} 
				catch {}
				finally
				{
					if (ASCOMdevice!=null) 
					{
						ASCOMdevice.Dispose();
						ASCOMdevice=null;
					}
				}
			}

			try
			{
				// IDsave is set before the driver is created so that the finally block shows this
				// ID even if creation throws.
				IDsave = ID;
				driver_ID.Text=pForm.LC.get_massage("接続中");
				driver_ID.ForeColor= System.Drawing.Color.Red;

				// Creating the ASCOM driver object does not connect it. Connected is set further
				// down.
				ASCOMdevice=new ASCOM.DriverAccess.Focuser( IDsave );
				if ( ASCOMdevice != null )
				{
					myDevice = device.ELSE;

					try
					{
						// Probes SupportedActions to sort the driver into mivoTro, SCOPE11 or ELSE.
						// A failed probe leaves it as ELSE.
						System.Collections.ArrayList sa= ASCOMdevice.SupportedActions;
						if (sa.Contains("Origin"))   myDevice = device.mivoTro;
						else if (sa.Contains("getHome"))  myDevice = device.SCOPE11;
						else myDevice = device.ELSE;
					}
					catch {/* ignore */}
					// The action probe above runs before Connected is set, and a driver that
					// refuses it is simply treated as ELSE.
					ASCOMdevice.Connected=true;

					// Waits up to 100 × 100 ms (about 10 s) for Connected to become true. DoEvents
					// keeps the window responsive while it waits.
					int count = 100;
					while (count>0)
					{
						this.getdevice = ASCOMdevice.Connected;
						if (getdevice) break;
						count--;
						Thread.Sleep(100);
						Application.DoEvents();
					}
				
					if (getdevice)
					{
						// A relative-only device is still accepted. Absolute only warns and shows
						// the Relative label, which move2pos then reads.
						Absolute();
						// get_data1 sets mmpp, span and the presets that the step controls below
						// depend on, so it has to come first.
						this.get_data1();

						this.Setting_ini();
						this.Text=pForm.LC.get_massage("電動フォーカス")+" ["+ID+"]";

						try
						{
							// The minimum is dropped to 0 first so the stored value can be
							// assigned before the real minimum is known.
							updownstep.Minimum=0;

							if (updownstep.Maximum >= (decimal)pForm.PCset.current.updownstep)
							{
								updownstep.Value = (decimal)pForm.PCset.current.updownstep;
							} else
							{
								updownstep.Value = updownstep.Maximum;
							}

							if ( (double)updownstep.Value < mmpp)
							{
								updownstep.Value = (decimal)mmpp;
							}

							// updownstep shows three decimals, so its increment and minimum never
							// go below 0.001. Example: mmpp 0.0005 still gives an increment of
							// 0.001.
							double d = (mmpp<=0.001)? 0.001 : mmpp;
							updownstep.Increment = (decimal)d;
							updownstep.Minimum = (decimal)d;
					
							// The step is rounded up to a whole number of device steps, then
							// capped at the control maximum. Example: with mmpp 0.003 and a value
							// of 0.050, 16.67 rounds up to 17, giving 0.051 mm.
							pForm.PCset.current.updownstep = Math.Ceiling((double)updownstep.Value / mmpp) * mmpp;
							if ( pForm.PCset.current.updownstep > (double)updownstep.Maximum ) pForm.PCset.current.updownstep = (double)updownstep.Maximum;
							updownstep.Value = (decimal)pForm.PCset.current.updownstep;
						}
						catch ( Exception e )
						{
							MessageBox.Show(pForm.LC.get_massage("アップダウン・ステップの調整に失敗しました。" ) );
							// The exception is rethrown to the outer catch, which disposes the
							// device and reports that it is not connected.
							throw e;
						}

						try
						{
							Stride.Minimum=0;

							if (Stride.Maximum >= (decimal)pForm.PCset.current.step_size)
							{
								Stride.Value = (decimal)pForm.PCset.current.step_size;						
							} else
							{
								Stride.Value = Stride.Maximum;
							}

							if ( (double)Stride.Value<mmpp)
							{
								Stride.Value = (decimal)mmpp;
							}
							
							double d = (mmpp<=0.001)? 0.001 : mmpp;
							Stride.Increment = (decimal)d;
							Stride.Minimum = (decimal)d;


							// Same rounding as for updownstep. Example: a step_size of 0.050 with
							// mmpp 0.004 gives 12.5, which rounds up to 13 steps, or 0.052 mm.
							pForm.PCset.current.step_size = Math.Ceiling((double)Stride.Value / mmpp) * mmpp;
							if ( pForm.PCset.current.step_size > (double)Stride.Maximum ) 
								pForm.PCset.current.step_size = (double)Stride.Maximum;
							Stride.Value = (decimal)pForm.PCset.current.step_size;
							
							// Preset 0 is sent to the driver as the "P0" action on every
							// connection. A driver that rejects it is ignored.
							try {ASCOMdevice.Action("P0",pForm.PCset.current.preset[0].ToString() ); } catch {}
						}
						catch ( Exception e )
						{
							MessageBox.Show(pForm.LC.get_massage("サンプル・ステップの調整に失敗しました。" ) );
							throw e;
						}
						// A reconnect made by a move's thread leaves that move's target standing.
						if (move_thread == null || !move_thread.IsAlive) firstdelay.Start();
					}
				} else 
				{
					// Reached only if the driver constructor returns null without throwing.
					MessageBox.Show( pForm.LC.get_massage("コントローラが接続されていません。" ) );
				}
			} 
			catch ( Exception )
			{
				// Any failure during connection or setup leaves no device held and getdevice
				// false.
				getdevice = false;
				if ( ASCOMdevice != null )
				{
					try 
					{ 
						ASCOMdevice.Connected = false;
					} 
					catch {}
					finally
					{
						ASCOMdevice.Dispose();
						ASCOMdevice = null;
					}
				}
				MessageBox.Show( pForm.LC.get_massage("コントローラが接続されていません。" ) );
			}
			finally
			{
				// driver_ID always goes back to the ID that was attempted, replacing the
				// "connecting" text whether or not the connection succeeded.
				driver_ID.Text=IDsave;
				driver_ID.ForeColor= System.Drawing.SystemColors.ControlText;
			}
			return (getdevice);
		}

		private void show_message( string msg)
		{
		}

		/// <summary>
		/// Relative.Visible stays set once shown. Connecting later to an absolute device does not
		/// hide it again.
		/// </summary>
		private void Absolute()
		{
			if (!ASCOMdevice.Absolute)
			{
				MessageBox.Show( pForm.LC.get_massage("相対位置しかサポートしないデバイスです。" ) );
				Relative.Visible=true;
			}
		}

		/// <summary>
		/// Reads the static device values. The position scale mmpp comes from minimum_step in
		/// micrometres divided by 1000. Example: a minimum step of 5 µm gives mmpp 0.005 mm per
		/// step.
		/// </summary>
		private void get_data1() 
		{
			if ( ASCOMdevice != null && ASCOMdevice.Connected )
			{
				 setval.ID = IDsave;

				 // MaxStep is the full travel in steps. It bounds presets, margins and the
				 // sampling plan everywhere else.
				 setval.span           = ASCOMdevice.MaxStep;

				double ss;
				try 
				{ 
					ss =ASCOMdevice.StepSize;
				}
				catch {ss = 0;}
				// When the driver reports a StepSize, it overrides the stored value and step_unit
				// is locked. Otherwise the user must enter it, and any preset still at 0 is set to
				// the current position.
				if (ss > 0) 
				{ 
					pForm.PCset.current.minimum_step = ss; 
					step_unit.Enabled = step_warning.Visible =false;
					step_unit.ReadOnly = true;
				}
				else 
				{
					step_unit.Enabled = step_warning.Visible =true;
					step_unit.ReadOnly = false;
					// The position is read here only when the step size must be entered by hand.
					// It fills any unset preset so that the first move to preset 0 does not go to
					// step 0.
					setval.current_position  = ASCOMdevice.Position;
					for (int i=0; i<4; i++)
						if (pForm.PCset.current.preset[i] ==0) pForm.PCset.current.preset[i] = setval.current_position;
				}


				// MaxIncrement is the largest single move the driver accepts.
				setval.maxstep  = ASCOMdevice.MaxIncrement;

				 mmpp = pForm.PCset.current.minimum_step / 1000.0;
 
                 setval.TempCompAvailable = ASCOMdevice.TempCompAvailable;
				 get_data2();
			}
		}

		/// <summary>
		/// Refreshes the live values shown on the display: temperature, position, moving and home.
		/// It is called every 250 ms by LCDwatchdog.
		/// </summary>
		private void get_data2() 
		{
			if ( ASCOMdevice != null && ASCOMdevice.Connected)
			{
				// 99.9 marks an unknown temperature; SetLCD shows "N/A" for any value of 99.9 or
				// more.
				double temp = 99.9;
				try
				{ 
					temp = ASCOMdevice.Temperature;
					// Readings above 200 are taken as kelvin (minus 273.15). Readings above 400
					// are halved first. Example: 596 becomes 298 − 273 = 25.
					if (temp > 400.0) temp = temp/2 - 273;
					else if (temp > 200.0) temp = temp-273.15;
				}
				catch {}
				setval.Temp = temp;
				// Position is read outside the temperature try block, so a driver that fails on
				// Position throws out of get_data2 to its caller.
				setval.current_position = ASCOMdevice.Position;
				// A move counts as in progress while the driver reports it, or while move_thread
				// is still alive.
				setval.moving=(ASCOMdevice_IsMoving || (move_thread!=null && move_thread.IsAlive));

				setval.Dcurrent_position= step2position( setval.current_position );
				// TempComp is read only when the driver says it is available. Otherwise it is
				// reported as off.
				setval.TempComp = (ASCOMdevice.TempCompAvailable) ? ASCOMdevice.TempComp : false;
                switch (myDevice) {
            		case device.mivoTro:
						// The reply to the "Origin" action must be the text True or False for
						// bool.Parse.
						setval.is_org = bool.Parse(ASCOMdevice.Action("Origin", "")); 
            			break;
            		case device.SCOPE11:
						setval.is_org = bool.Parse(ASCOMdevice.Action("getHome",""));
            			break;
            		default: 
						// A driver with no origin action is always treated as homed.
						setval.is_org= true;
            			break;
                }
			}
		}

		/// <summary>
		/// Converts steps to millimetres and back: mm = step × mmpp − offset. Example: step 2000
		/// with mmpp 0.005 and offset 1 gives 9 mm. position2step truncates toward zero, so a round
		/// trip can come back one step lower.
		/// </summary>
		internal double step2position(int step)
		{
			return step * mmpp - pForm.PCset.current.offset;
		}

		internal int position2step(double position)
		{
			 return (int)((position + pForm.PCset.current.offset)/ mmpp);
		}

		/// <summary>
		/// Returns backstep only when no_margin is set, and 0 otherwise. The upper usable limit is
		/// span minus this value.
		/// </summary>
		internal int margin()
		{
			int m=0;
			if (pForm.PCset.current.no_margin) m= pForm.PCset.current.backstep;
			return m;
		}

		/// <summary>
		/// Takes the preset index from the second character of the checked radio button's name
		/// (P0–P3). If none is checked, it keeps the previous pointer.
		/// </summary>
		private int which_selected()
		{
			foreach (Control c in presetgroup.Controls)
			{
				if (c.GetType().Name == "RadioButton" && ((RadioButton)c).Checked)
				{ 
					pForm.PCset.current.pointer = int.Parse(c.Name.Substring(1,1));
					break;
				}
			}
			return pForm.PCset.current.pointer;
		}

		internal void fill_PositionList()
		{
			// An assignment outside a box's Minimum or Maximum throws, and the catch leaves that
			// one box showing its old value.
			try { preset0.Value = (decimal)step2position( get_preset(0) ); } catch {}
			try { preset1.Value = (decimal)step2position( get_preset(1) ); } catch {}
			try { preset2.Value = (decimal)step2position( get_preset(2) ); } catch {}
			try { preset3.Value = (decimal)step2position( get_preset(3) ); } catch {}

			comment1.Text = pForm.PCset.current.comments[0];
			comment2.Text = pForm.PCset.current.comments[1];
			comment3.Text = pForm.PCset.current.comments[2];
			comment4.Text = pForm.PCset.current.comments[3];
		}

		/// <summary>
		/// Clamps a stored preset to between 0 and span minus margin on the high side. Only the
		/// upper end is limited.
		/// </summary>
		private int get_preset(int no)
		{
			// Example: with span 10000 and margin 200, any stored preset above 9800 comes back as
			// 9800. A negative preset is returned unchanged.
			int upper = setval.span - margin();if (upper<0) upper = 0;
			int preset= pForm.PCset.current.preset[no];
			if (preset > upper) return upper;
			else return preset;
		}

		/// <summary>
		/// Returns 255 when no device is connected, 254 while a move is in progress, and 0
		/// otherwise, including when the user declines the prompt. The move itself runs on
		/// move_thread. moving is set right away so that a second call is refused before the thread
		/// has done anything.
		/// </summary>
		internal byte move_to(int position)
		{
			if (!getdevice) return 255;
			if (setval.moving) return 254;

			if (myDevice == device.mivoTro )
			{
				// For mivoTro, the prompt appears for a target of 0, or for an upward move past span
				// minus margin.
				if ( (setval.span - margin()< position && setval.current_position < position) || position == 0)
				{
					// Both push flags are cleared before the modal prompt.
					if (CWpush)  CWpush  = false;
					if (CCWpush) CCWpush = false;
	
					if ( pForm.LC.MessageBox_Show("機構によっては、失敗する可能性があります。続行しますか？",this.Text, MessageBoxButtons.YesNo)== DialogResult.No ) return 0;
				}
			}

			// The target is stored before the thread starts because move2pos reads it from setval.
			setval.terminal_position= position;
			move_thread = new  Thread(new ThreadStart(this.move2pos));
			move_thread.Start();
			setval.moving=true;
			Light_ON();
			return 0;
		}

		/// <summary>
		/// Runs on its own thread, started by move_to. When the target lies above the current
		/// position and backstep is positive, it overshoots by backstep steps and then comes back
		/// down. Every final approach is therefore made downward. Example: at 1000 with target 1200
		/// and backstep 50, it moves to 1250 and then to 1200.
		/// </summary>
		private void move2pos()
		{
			int terminal_position2, save_position, count; 
			int Repeat = 15;

			// Reconnecting from this worker thread goes through Invoke inside get_controlor, so it
			// runs on the UI thread.
			if ( !getdevice || ASCOMdevice==null || !ASCOMdevice.Connected ) this.get_controlor(oldD);
			if (!getdevice) return;

			// An equal target returns without clearing moving. The next get_data2 tick recomputes
			// moving from IsMoving and from this thread, which has then ended.
			if( setval.terminal_position == setval.current_position ) { 
				return; 
			}

			try
			{
				// An earlier motion must finish before a new Move is issued. If the device is
				// released meanwhile, the thread simply ends.
				while (ASCOMdevice_IsMoving ) 
				{
					Thread.Sleep(Delay);
					if (ASCOMdevice == null) return;
				}

				// save_position is the baseline that start_from compares against to see that
				// motion began, and it is the origin for relative moves.
				save_position = setval.current_position;
				count = Repeat;

				if (save_position < setval.terminal_position && pForm.PCset.current.backstep>0)
				{
					terminal_position2= setval.terminal_position + pForm.PCset.current.backstep;
					// Each Move is retried until start_from sees the position change, up to Repeat
					// (15) times in total. When count reaches 0, the move is treated as failed and
					// the failure message is shown.
					do {
						if ( count <=0 ) break;
						 // A relative-only device is given the distance from the saved position,
						 // and any other device is given the absolute target. Relative.Visible is
						 // the only record of which mode applies.
						 ASCOMdevice.Move(Relative.Visible ? (terminal_position2 - save_position): terminal_position2);
					} while ( !start_from(save_position,ref count) );

					if ( count > 0 && reach_to( terminal_position2, save_position))
					{
						// The pause lets the next position reading settle before it becomes the
						// base for the return leg.
						Thread.Sleep(Delay);
						save_position = setval.current_position;
						count = Repeat;

						terminal_position2 = setval.terminal_position;
						do {
							if ( count <=0 ) break;
							 ASCOMdevice.Move(Relative.Visible ? (terminal_position2 - save_position): terminal_position2);
						} while ( !start_from(save_position,ref count) );
						if ( count > 0 && reach_to( terminal_position2, save_position)) return;
					}
				}
				else if (save_position > setval.terminal_position || pForm.PCset.current.backstep == 0)
				{
					terminal_position2 = setval.terminal_position;
					do {
						if ( count <=0 ) break;
						 ASCOMdevice.Move(Relative.Visible ? (terminal_position2 - save_position): terminal_position2);
					} while ( !start_from(save_position,ref count) );
					if ( count > 0 && reach_to( terminal_position2, save_position)) return;
				}
			}
			catch ( Exception )
			{
			}

			// This is reached only when neither leg returned early, either because a leg never
			// started, never arrived, or threw. Clearing moving here lets later moves be accepted.
			// The message shows on the UI thread.
			this.setval.moving = false;
			this.Invoke(new Func<string, string, DialogResult>(pForm.LC.MessageBox_Show), new object[] { "移動に失敗しました。", this.Text });
		}

		/// <summary>
		/// Each call uses one retry from count. It then waits up to Multe × 100 ms (1 s) for
		/// current_position to move off q. For device.ELSE it always reports true, so a single Move
		/// call is trusted without checking.
		/// </summary>
		private bool start_from(int q, ref int count)
		{

			if (myDevice == device.ELSE) return true;

			
			// The retry is spent before waiting, so the caller's count <= 0 test catches it after
			// Repeat failed attempts.
			count--;
			for (int i=0; i< Multe; i++)
			{
				Thread.Sleep(Delay);
				// current_position is refreshed only by get_data2, which runs on the UI watchdog
				// timer. This loop therefore depends on that timer continuing to tick while it
				// waits.
				if ( q != setval.current_position) return true;
			}
			return false;
		}

        internal bool is_nanofocus
        {
            get
            {
                // True only when the saved focuser ID is exactly this driver's ProgID.
                return ( pForm.PCset.current.focuser == "ASCOM.NanoFocus.Focuser" );
            }
        }

        /// <summary>
        /// Polls IsMoving up to 100 times, sleeping Multe ms after each exception. If every attempt
        /// throws, it reports false.
        /// </summary>
        public bool ASCOMdevice_IsMoving
        {
            get
            {
				bool_ASCOMdevice_IsMoving = false;
				for (int count=100; count>0; count--) 
				{
					try 
					{
						bool_ASCOMdevice_IsMoving = ASCOMdevice.IsMoving;
						break;
					}
					catch
					{
						Thread.Sleep(Multe);
					}
				}
				return bool_ASCOMdevice_IsMoving;
            }
        }

		/// <summary>
		/// Waits until the position is near p and IsMoving has been false for at least three
		/// consecutive polls. For mivoTro and SCOPE11 it also stops early once the position has been
		/// unchanged for Multe polls (about 1 s at Delay 100 ms), for other devices once IsMoving has
		/// been false for Multe polls. The caller gets the final nearness result.
		/// </summary>
		private bool reach_to( int p, int q)
		{
			int count;
			int d_move=0, take_off=0;
			if (myDevice == device.ELSE)
			{
				// For device.ELSE the stall exit is IsMoving staying false for Multe polls, so a
				// device that stops short of p (a limit, or Halt) ends the loop too.
				do {
					Thread.Sleep(Delay);
					Application.DoEvents();
					if (ASCOMdevice_IsMoving) d_move = 0;
					else d_move +=1;
					if (d_move >= Multe) break;
					take_off +=1;
				} while (!Dai1math.is_near(myDevice, p, setval.current_position) || d_move <3);
			}
			else
			{
				// The stall test starts from the position at entry. A reading that changes resets
				// the stall counter to 0.
				int priv_position = setval.current_position;
				count = 0;
				do {
					Thread.Sleep(Delay);
					// Both the stall counter and the IsMoving counter depend on get_data2
					// refreshing setval on the UI timer while this thread sleeps.
					if (priv_position==setval.current_position) count +=1;
					else 
					{
						count = 0;
						priv_position= setval.current_position;
					}
					if (count >= Multe) break;

					if (ASCOMdevice_IsMoving) d_move = 0;
					else d_move +=1;
					take_off +=1;
				} while (!Dai1math.is_near(myDevice, p, setval.current_position) || d_move <3);
			}

			// The result is re-checked after the loop, so a stall exit away from p returns false
			// and move2pos reports failure.
			return Dai1math.is_near(myDevice, p, setval.current_position);
		}

		private bool SCOPE11Connected
		{
			get 
			{
				// All the SCOPE11 accessors below act only when this is true. Otherwise the
				// getters return -1 or false and the setters do nothing.
				return ( ASCOMdevice!=null && ASCOMdevice.Connected && myDevice == device.SCOPE11 ) ; 
			}
		}

		internal int Slit
		{
			get 
			{
				// The driver's reply to "getCover" is parsed as an integer.
				if ( !SCOPE11Connected ) return -1;
				return int.Parse(ASCOMdevice.Action("getCover",""));
			}
			set 
			{
				if ( SCOPE11Connected ) ASCOMdevice.Action("setCover",value.ToString());
			}
		}

		internal int Rotator
		{
			get 
			{
				if ( !SCOPE11Connected ) return -1;
				return int.Parse(ASCOMdevice.Action("getRotator",""));
			}
			set 
			{
				if ( SCOPE11Connected ) ASCOMdevice.Action("setRotator",value.ToString());
			}
		}

		internal bool Fan
		{
			get 
			{
				if ( !SCOPE11Connected ) return false;
				return bool.Parse(ASCOMdevice.Action("getFan",""));
			}
			set 
			{
				if ( SCOPE11Connected ) ASCOMdevice.Action("setFan",value.ToString());
			}
		}

		internal string Temperature
		{
			get 
			{
				// Without a SCOPE11 device, only the driver's own temperature is shown. A SCOPE11
				// device adds two more readings with ".0" appended. Example: 12.3 plus replies 10
				// and 11 gives "12.3 10.0 11.0".
				if ( !SCOPE11Connected ) return ASCOMdevice.Temperature.ToString("#0.0");
				else return ASCOMdevice.Temperature.ToString("#0.0")+" "
					+ASCOMdevice.Action("getTemperature1","")+".0 "
					+ASCOMdevice.Action("getTemperature2","")+".0";
			}
		}

		/// <summary>
		/// SetLCD marshals itself onto the UI thread. An empty text shows position and temperature,
		/// while any other text covers the display with lcdTEXT.
		/// </summary>
		private delegate void SetLCDCallback(string text);

		private void SetLCD( string text)
		{
			if (this.LCDpanel.InvokeRequired)
			{ 
				SetLCDCallback   d = new SetLCDCallback(SetLCD); 
				this.Invoke(d, new object[] { text });
				return;
			}

			if (text=="")
			{
				lcdTEXT.Visible=false;

				// Example: with mmpp 0.005 and offset 1, position 2000 shows as "9.000".
				lcdP.Text = setval.Dcurrent_position.ToString("##0.000");
                if (setval.Temp<99.9) lcdT.Text = setval.Temp.ToString("##0.0"); else lcdT.Text = "N/A";

			} else 
			{
				lcdTEXT.Text= text.Trim();
				// Text made only of spaces trims to empty, so it hides the overlay instead of
				// showing a blank panel.
				if (lcdTEXT.Text == "")
				{
					lcdTEXT.Visible=false;
				} else 
				{
					lcdTEXT.BringToFront();
					lcdTEXT.Visible=true;
					lcdTEXT.Text= text.Trim();
					Light_ON();
				}
			}

		}

		private void UPbutton_Click(object sender, System.EventArgs e)
		{
			// Up and down are refused while a move is running or before the device reports home.
			if (!setval.moving && setval.is_org)
			{
				// Runs on the UI thread and blocks it until the device stops or stalls, so the
				// start position below is settled.
				this.is_stoped();
				start_position = this.setval.current_position;
				// Example: at step 1000 with updownstep 0.050 and mmpp 0.005, get_steps gives 10,
				// so the target is 1010.
				int dest = start_position + get_steps();
				move_to( dest );			
				Light_ON();
			} 
		}

		private void DOWNbutton_Click(object sender, System.EventArgs e)
		{
			if (!setval.moving && setval.is_org)
			{
				this.is_stoped();
				start_position = this.setval.current_position;
				// A down step can compute a negative target near 0. Range checks are left to
				// move_to and the driver.
				int dest = start_position - get_steps();
				move_to( dest );			
				Light_ON();
			} 
		}

		/// <summary>
		/// Waits while the device reports moving, but stops waiting once the position has been
		/// unchanged for 5 polls of 100 ms. It always returns true.
		/// </summary>
		private bool is_stoped()
		{
			int priv_position, takeoff=0, count=0;
			priv_position=setval.current_position;
			while ( ASCOMdevice_IsMoving)
			{
				Thread.Sleep(Delay);
				// The watchdog timer cannot tick while this loop holds the UI thread, so the loop
				// refreshes setval itself.
				get_data2();
				if (priv_position == setval.current_position) count+=1; else { count =0; priv_position = setval.current_position; }
				if (count >=5) break;
				takeoff +=1;
			}		
			return true;
		}

		/// <summary>
		/// Converts updownstep from millimetres into whole steps, with a minimum of 1. Example:
		/// 0.050 mm at mmpp 0.003 gives 16 steps.
		/// </summary>
		private int get_steps()
		{
			// Truncates toward zero, so a step smaller than one device step still moves by 1.
			int step = (int)(pForm.PCset.current.updownstep / mmpp);
			if (step<=0) step=1;
			return step;
		}

		private void updownstep_ValueChanged(object sender, System.EventArgs e)
		{
			// The raw millimetre value is stored here. Rounding to whole device steps happens only
			// on connection in get_controlor.
			pForm.PCset.current.updownstep=(double)updownstep.Value;
		}

		internal void Release_Click(object sender, System.EventArgs e)
		{
			// Release can be triggered from worker threads, so it re-enters on the UI thread.
			if (this.InvokeRequired) { this.Invoke(new EventHandler(Release_Click), new object[] { sender, e }); return; }
		
			// Cleared before any path so that a caller reading it after an unsuccessful release
			// sees false.
			Release_Click_res=false;
			pForm.get_first_image=false;
			string a= pForm.PCset.current.releaseAddin;

			// A new image waiter starts only outside capture and test mode, and any waiter still
			// running is aborted first.
			if (!pForm.capture_start && !test) 
			{
				if (image_wait != null && image_wait.IsAlive) image_wait.Abort();
				image_wait = new Thread(new ThreadStart(pForm.image_wait_worker));
				image_wait.Start();
			}

			// An empty or "none" release add-in counts as an immediate success, with no camera
			// release.
			if ( a=="" || a=="none")
			{
				Release_Click_res= true;
				if (test) Dai1math.shutter_sound();
				this.Light_ON();
				return;
			}

			// aREL is passed by reference so Virtual_shutter can create or replace the release
			// object that Dispose later frees.
			if ( Dai1math.Virtual_shutter( a, pForm.PCset.current.release_time, test, ref aREL ) ) 
			{
				this.Release_Click_res = true;
				this.Light_ON();
			}
		}

		private void Stop_Click(object sender, System.EventArgs e)
		{
			// STOP starts hidden in the designer. Halt asks the driver to stop, and the move
			// thread then sees the motion end.
			ASCOMdevice.Halt();
			this.Light_ON();
		}

		internal void Sample_Start()
		{
			if (this.InvokeRequired) { this.Invoke(new Action(Sample_Start), null); return; }
			// Starts a sequence only when none is running, so unlike the button it never acts as a
			// stop.
			if (release_thread==null || !release_thread.IsAlive) this.Auto_Click( this, new EventArgs()) ;
		}

		/// <summary>
		/// Acts as a toggle. While a sequence runs, it clears sampling_seq and waits for the thread
		/// to end, pumping messages so that UI calls from the thread can complete. When idle, it
		/// starts a new sequence from start_point, running downward unless approach is set.
		/// </summary>
		private void Auto_Click(object sender, System.EventArgs e)
		{
			if (release_thread!=null && release_thread.IsAlive)
			{
				if (relseq!=null)
				{
					relseq.sampling_seq=false;
					// sampling_seq is cleared so the sequence can end by itself. Pumping messages
					// lets any Invoke made by the sequence complete instead of deadlocking.
					while (release_thread != null && release_thread.IsAlive)
					{
						Thread.Sleep(Delay);	Application.DoEvents();
					}
					release_thread=null;
					if (relseq!=null) relseq.Dispose();
					relseq=null;
				}

				// Restores every control that guardit(true) disabled and relabels the button as
				// start.
				guardit(false);
			} else
			{
				// Sampling needs a reference image and a homed device. Test mode skips both
				// checks.
				if ( (pForm.Originalpicture && this.setval.is_org) || test)
				{
					if (!pForm.capture_start)
						pForm.capturestart(sender, e);
					// The start comes from start_point as drawn by draw_LCD, so the plan shown on
					// screen is exactly what runs.
					int a   = position2step(double.Parse( start_point.Text));
					// Example: step_size 0.050 at mmpp 0.005 gives 10 steps, which becomes -10
					// when approach is off.
					int st  = (int)(pForm.PCset.current.step_size / mmpp);

					// A positive step_size scans upward when approach is set, and becomes negative
					// otherwise.
					if (!pForm.PCset.current.approach) st = 0 - st;
					// The sequence gets the start step, the sample count shown in NOofSample, the
					// signed stride and the waiting time.
					relseq  = new releasethread(this, a, int.Parse(NOofSample.Text), st , pForm.PCset.current.waitting_time);
					release_thread = new Thread(new ThreadStart(relseq.sequence));
					release_thread.Start();
					Light_ON();
				} 
				else 
				{
					if(!pForm.Originalpicture)
						MessageBox.Show( pForm.LC.get_massage("基準画像がありません。指定してから起動してください。"),this.Text);
					else
						MessageBox.Show( pForm.LC.get_massage("原点がありません。原点検出を実行してください。"));
				}
			}
		}

		internal delegate void subcall2(string s);

		internal void progress( string s)
		{
			// Worker threads report progress through here. The text always lands on the UI thread.
			if (this.InvokeRequired) { this.Invoke( new subcall2(progress), new object[] { s }); return; }
			proceed.Text = s;
		}

		internal delegate void subcall1(bool auto);

		/// <summary>
		/// guardit_result stays false until the UI-thread run completes. A caller off the UI thread
		/// can read it once Invoke returns.
		/// </summary>
		internal void guardit( bool auto)
		{
			// Cleared before Invoke, so a worker that reads it after Invoke returns sees the
			// result of this call.
			guardit_result = false;

			if (this.InvokeRequired) { this.Invoke( new subcall1(guardit), new object[] { auto}); return; }

			if ( getdevice )
			{
				if (auto)
				{
					SampleStart.Text = pForm.LC.get_massage("サンプル停止");
					SampleStart.ForeColor = System.Drawing.Color.White;
					SampleStart.BackColor = System.Drawing.Color.DarkRed;
					SampleStart.Refresh();

					pForm.eval_success = false;

					// Records the displayed position at the start of sampling. move2focus uses it
					// as the target in test mode.
					test_P = double.Parse(lcdP.Text);
				} else 
				{
					SampleStart.Text = pForm.LC.get_massage("サンプル開始");
					SampleStart.ForeColor = System.Drawing.Color.Black;
					SampleStart.BackColor = System.Drawing.Color.Gainsboro;
					SampleStart.Refresh();
				}
			}

			// On the sampling tab, SampleStart is left enabled because it becomes the stop button
			// while sampling runs.
			foreach (TabPage t in tabControl1.TabPages) 
			{
				if (t.Name != "AutoSample")
				{
					foreach (Control c in t.Controls) c.Enabled = !auto;
				}
				else 
				{
					shutter_period.Enabled = !auto;
					scanwidth.Enabled = !auto;
					Release2.Enabled = !auto;
					move2focus.Enabled = !auto;
					autofocus.Enabled = !auto;
					automove.Enabled = !auto;
					Stride.Enabled = !auto;
				}
			}

			progress("");

			// AUTO is set after the controls are switched, so anything reading it sees the UI
			// already in that mode.
			AUTO = auto;
			guardit_result = true;
		}

		private void automove_CheckedChanged(object sender, System.EventArgs e)
		{
			pForm.PCset.current.automove=automove.Checked;
		}

		/// <summary>
		/// Draws all controls
		/// </summary>
		private void draw_LCD()
		{
			string strT= "";
			// Without a device the overlay shows the translated not-connected text. %r%n is passed
			// as is to get_massage.
			if ( !getdevice)
			{
				strT = pForm.LC.get_massage("*コントローラ*%r%n未接続");
			} else 
			{
				// Example: a scan width of 0.5 mm at mmpp 0.005 spans 100 steps, split 50 on each
				// side of the current position.
				int dist = (int)((double)scanwidth.Value / mmpp);

				// While sampling runs (the button is red), the plan fields are left as they were
				// when the sequence started.
				if (SampleStart.BackColor != System.Drawing.Color.DarkRed)
				{
					int     start = setval.current_position + dist/2;
					int     t = setval.current_position - dist/2;

					if (!pForm.PCset.current.approach)
					{
						start = setval.current_position - dist/2;
						t = setval.current_position + dist/2;
					}

					// Example: at step 2000 with approach on and stride 10, start is 2050 and t is
					// 1950, giving np 10, t 1950 and 11 samples. With approach off, start is 1950
					// and the stride -10 gives t 2050.
					int s = (int)(pForm.PCset.current.step_size / mmpp); if ( s<=0 ) s=1;
					if (!pForm.PCset.current.approach) s = 0 - s;

					// Integer division drops any partial stride, and the terminal point is moved
					// to match.
					int np = (start - t) / s ; 
					t = start - s * np;

					// Endpoints past the usable range are clamped and marked in coral. The sample
					// count keeps the unclamped value.
					if (start > (setval.span - margin()) ) 
					{
						start_point.BackColor = System.Drawing.Color.LightCoral;
						start = setval.span - margin();
					}
					else start_point.BackColor = System.Drawing.Color.Gainsboro;
				
					if (t < 0) 
					{
						terminal_point.BackColor = System.Drawing.Color.LightCoral;
						t = 0;
					}
					else terminal_point.BackColor = System.Drawing.Color.Gainsboro;

					start_point.Text = step2position(start).ToString("##0.000");
					terminal_point.Text = step2position(t).ToString("##0.000");
					NOofSample.Text = (np+1).ToString();
				}
			}

            // An empty strT shows position and temperature, and a non-empty one covers the display
            // with the message.
            SetLCD(strT);

			Home.Visible = setval.is_org;
			MOVING.Visible = setval.moving;

			// Sampling and moving to focus both need a homed device.
			SampleStart.Enabled = setval.is_org;
			move2focus.Enabled = setval.is_org;
		}

		/// <summary>
		/// Brightens the display and restarts the 10 s timer that dims it again.
		/// </summary>
		private void Light_ON()
		{
			// Stopping before starting restarts the full 10 s countdown on every activity.
			LCDtimer.Stop();
			LCDpanel.BackColor = System.Drawing.Color.Olive;
			lcdTEXT.BackColor = System.Drawing.Color.Olive;
			LCDtimer.Start();
		}

		private void LCDtimer_Tick(object sender, System.EventArgs e)
		{
			// The timer stops itself, so each Light_ON produces one dim step.
			LCDpanel.BackColor = System.Drawing.Color.DarkOliveGreen;
			lcdTEXT.BackColor = System.Drawing.Color.DarkOliveGreen;
			LCDtimer.Stop();
		}

		private void shutter_period_ValueChanged(object sender, System.EventArgs e)
		{
			// The cast to byte fits because shutter_period allows only 1 to 99.
			if (pForm.PCset.current.release_time==(byte)shutter_period.Value) return;
			pForm.PCset.current.release_time=(byte)shutter_period.Value;
		}

		private void GoThere_Click(object sender, System.EventArgs e)
		{
			// The stored preset goes to move_to without get_preset's clamp. For mivoTro, move_to
			// prompts before going past span minus margin.
			move_to( pForm.PCset.current.preset[which_selected()] );
		}

		private void PresetHere_Click(object sender, System.EventArgs e)
		{
			// The preset is stored in steps, not millimetres.
			if (MessageBox.Show( pForm.LC.get_massage("変更しても良いですか？"),this.Text,MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				pForm.PCset.current.preset[which_selected()] = this.setval.current_position;
				// Rewrites the boxes from steps, so the box shows the new preset converted back to
				// millimetres.
				this.fill_PositionList();
			}
		}

		/// <summary>
		/// This runs on Validated for any preset box. All four presets are read back and converted
		/// to steps, and preset 0 is also sent to the driver as action "P0"; a failure there is
		/// ignored.
		/// </summary>
		private void PresetNumeric_Click(object sender, System.EventArgs e)
		{
			pForm.PCset.current.preset[0] = position2step((double)preset0.Value);
			pForm.PCset.current.preset[1] = position2step((double)preset1.Value);
			pForm.PCset.current.preset[2] = position2step((double)preset2.Value);
			pForm.PCset.current.preset[3] = position2step((double)preset3.Value);
			// Writing the boxes back shows any truncation or clamp, so each box ends up showing
			// what was stored.
			this.fill_PositionList();
			if ( ASCOMdevice != null )
			{
				try {ASCOMdevice.Action("P0",pForm.PCset.current.preset[0].ToString() ); } catch {}
			}
		}

		private void Preset_Enter(object sender, System.EventArgs e)
		{
			// A span of 0 means no device data has been read yet, so the limits are left
			// unchanged.
			if (setval.span == 0) return;

			// Example: with span 20000, margin 0, mmpp 0.005 and offset 1, the boxes allow -1.000
			// to 99.000 mm.
			decimal maxdot = (decimal)step2position( setval.span - margin()) ;
			decimal mindot = (decimal)step2position( 0);
		
			preset0.Maximum = maxdot;
			preset1.Maximum = maxdot;
			preset2.Maximum = maxdot;
			preset3.Maximum = maxdot;

			preset0.Minimum = mindot;
			preset1.Minimum = mindot;
			preset2.Minimum = mindot;
			preset3.Minimum = mindot;

			this.fill_PositionList();
	
			// A stored step larger than the box allows is cut to its maximum, both in the settings
			// and in the box.
			if ( pForm.PCset.current.updownstep > (double)updownstep.Maximum ) 
				pForm.PCset.current.updownstep = (double)updownstep.Maximum;

			updownstep.Value = (decimal)pForm.PCset.current.updownstep;
		}

		private void Preset_Leave(object sender, System.EventArgs e)
		{
			pForm.PCset.current.comments[0]= comment1.Text;
			pForm.PCset.current.comments[1]= comment2.Text;
			pForm.PCset.current.comments[2]= comment3.Text;
			pForm.PCset.current.comments[3]= comment4.Text;
		}

		private void Setting_Enter(object sender, System.EventArgs e)
		{
			Setting_ini();
		}

		private void setupbtn_Click(object sender, System.EventArgs e)
		{	
			// An empty ID from the chooser leaves the current connection and text unchanged.
			string id = ASCOM.DriverAccess.Focuser.Choose(driver_ID.Text);
			if (id!="")
			{
				// If the new driver fails, the previous connection is restored, but only if one
				// existed before.
				bool sav = getdevice;
				// get_controlor disconnects the current driver before trying the new one, which is
				// why a failure must reconnect to oldD.
				get_controlor(id);
				if (getdevice) { driver_ID.Text=id; oldD=id; }
				else { 
					MessageBox.Show( pForm.LC.get_massage("選択されたフォーカサーを確認出来ませんでした。" ) );
					driver_ID.Text=oldD;
					if (sav) get_controlor(oldD);
				}
			}
		}

		private void setup(object sender, System.EventArgs e)
		{
			// Connects first, or reuses the same connected driver, so the driver's own setup
			// dialog opens on a live device. Errors from the dialog are ignored.
			if (driver_ID.Text!="")
			{
				get_controlor(driver_ID.Text);
				if (getdevice && ASCOMdevice!=null)
					try {ASCOMdevice.SetupDialog(); } catch {}
			}
		}

		private void Tempcomp_Click(object sender, System.EventArgs e)
		{
			// The new state is read back from the driver instead of trusting the toggle, and the
			// button colour is redrawn from it.
			if (getdevice && ASCOMdevice!=null)
			{
				ASCOMdevice.TempComp = !ASCOMdevice.TempComp;
				setval.TempComp = ASCOMdevice.TempComp;
				Setting_ini();
			}
		}

		private void Setting_ini()
		{
			// Does nothing while disconnected, so the Setting tab keeps its old values.
			if (getdevice)
			{
				try 
				{
					driver_ID.Text= oldD;

					 // Example: a span of 20000 steps at mmpp 0.005 shows 100.000.
					 Span.Text      = (setval.span * mmpp).ToString("#0.000");

					// BackStep allows at most 5 mm. A larger backstep throws here, shows the
					// message and rethrows to the caller.
					BackStep.Value = (decimal)(pForm.PCset.current.backstep * mmpp);
					// Setting a different value fires step_unit_ValueChanged, which calls
					// Setting_ini again. The second pass assigns the same value, so the repetition
					// stops.
					step_unit.Value = (decimal)pForm.PCset.current.minimum_step;

					Tempcomp.Visible= setval.TempCompAvailable;
					if (Tempcomp.Visible)
					{
						Tempcomp.BackColor = (setval.TempComp) ? System.Drawing.Color.DarkRed : System.Drawing.Color.WhiteSmoke;
						Tempcomp.ForeColor = (setval.TempComp) ? System.Drawing.Color.WhiteSmoke : System.Drawing.Color.Black;
					}
				} catch ( Exception e )
				{
					MessageBox.Show( pForm.LC.get_massage("ドライブ情報の表示に失敗しました。" ) );
					throw e;
				}
			}
		}

		private void Set1_Click(object sender, System.EventArgs e)
		{
			 if (getdevice)
			 {
				 // Device values and mmpp are re-read first so that the backstep conversion uses
				 // the current scale. Example: 0.025 mm at mmpp 0.005 stores 5 steps.
				 get_data1();
				 pForm.PCset.current.focuser  = driver_ID.Text;
				 // The backstep is converted from the millimetre control into steps, truncating
				 // toward zero.
				 pForm.PCset.current.backstep = (int)((double)BackStep.Value/mmpp);

				 Setting_ini();
			 }
		}

		private void AutoSample_Enter(object sender, System.EventArgs e)
		{
			AutoSample_ini();
		}

		private void Stride_ValueChanged(object sender, System.EventArgs e)
		{
			if (pForm.PCset.current.step_size == (double)Stride.Value) return;
			pForm.PCset.current.step_size= (double)Stride.Value;
		}

		private void tabControl1_Enter(object sender, System.EventArgs e)
		{
			// Entering the tab control refreshes the preset boxes from the stored steps.
			fill_PositionList();
		}

		private void AutoSample_ini()
		{
			decimal val;
			val = new decimal();
			// The assignments run in order, and the first value out of a control's range skips all
			// the ones after it without notice.
			try {
				   Stride.Value = (decimal)pForm.PCset.current.step_size;
				   scanwidth.Value  = (decimal)pForm.PCset.current.scanwidth;
				   val    = (decimal)pForm.PCset.current.release_time;

				   // An old release time outside 1 to 99 is clamped before it is assigned, so it
				   // alone cannot abort the method.
				   if ( val< shutter_period.Minimum ) val=shutter_period.Minimum; 
				   if ( val>shutter_period.Maximum  ) val=shutter_period.Maximum;

				   shutter_period.Value = val;

				   automove.Checked= pForm.PCset.current.automove;
				   autofocus.Checked = pForm.PCset.current.autofocus;

				   } catch {}
		}

		private void move2focus_Click(object sender, System.EventArgs e)
		{
			if (this.InvokeRequired) { this.Invoke(new EventHandler(move2focus_Click), new object[] { sender, e }); return; }
            // No move is made while sampling is running, detected from the button text.
            if (SampleStart.Text == pForm.LC.get_massage("サンプル停止"))  return;

			// In test mode the target is the position recorded when sampling started. Otherwise
			// the focus graph supplies it.
			double v = test_P;

			if (!test)
			{
				if (pForm.Graph == null)
				{
                    MessageBox.Show(pForm.LC.get_massage("フォーカス評価画面が開いていません。") , this.Text);
					return;
				}

				// focusHere is in millimetres and goes through the same offset and mmpp conversion
				// as every preset.
				v = pForm.Graph.focusHere;
			}

			// The best-focus position from the graph, or test_P in test mode, must fall between 0
			// and span minus margin.
			int d = position2step(v);

			if (d<0 || (setval.span - margin()) < d)
			{
				MessageBox.Show( pForm.LC.get_massage("フォーカス位置が不正です。" ) , this.Text);
				return;
			}

            move_to(d);		
		}

		private void scanwidth_ValueChanged(object sender, System.EventArgs e)
		{
			pForm.PCset.current.scanwidth=(double)scanwidth.Value;	
			this.draw_LCD();
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			// Test mode changes Release_Click, Auto_Click and move2focus. The box is only visible
			// in debug.
			test = checkBox1.Checked;
		}


		/// <summary>
		/// Runs in a timer at 250 mSec interval.
		/// If the device is connected, it refreshes the device data and redraws the LCD display.
		/// </summary>
		private void LCDwatchdog_Tick(object sender, System.EventArgs e)
		{
			if (ASCOMdevice!=null && ASCOMdevice.Connected)
			{
				get_data2();
				draw_LCD();
			}
		}

		/// <summary>
		/// Implements PAGE DOWN and PAGE UP functionality in numericUpDown boxes.
		/// </summary>
		private void numericUpDown_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Next || e.KeyCode == System.Windows.Forms.Keys.Prior)
			{ 
				NumericUpDown N = (NumericUpDown)sender;
				// Page Down lowers and Page Up raises the value by Increment. Nothing happens if
				// the result would pass Minimum or Maximum.
				if (e.KeyCode == System.Windows.Forms.Keys.Next) 
				{ if (N.Minimum <= N.Value - N.Increment) N.Value-=N.Increment;}
				else 
				{ if (N.Maximum >= N.Value + N.Increment) N.Value+=N.Increment; }
			}
		}

		/// <summary>
		/// Implements Return key functionality in radiobox controls.
		/// </summary>
		private void radiobutton_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Enter checks the radio button before the current one. From the first in Controls
			// order, it wraps to the last.
			if (e.KeyCode == Keys.Return)
			{ 
				// With P3, P2, P1 and P0 added to the group in that order, Enter on P2 checks P3,
				// Enter on P0 checks P1, and Enter on P3 wraps to P0.
				RadioButton N = (RadioButton)sender;
				Control groupBox = N.Parent;
				RadioButton Rprev=null;

				foreach(Control C in groupBox.Controls)
				{
					if (typeof(RadioButton).Equals(C.GetType()))
					{
						if (N.Name == C.Name && Rprev!=null)
						{
							Rprev.Checked = true;
							return;
						}
						Rprev = (RadioButton)C;
					}
				}
				if (Rprev!=null) Rprev.Checked = true;
			}
		}

		private void autofocus_CheckedChanged(object sender, System.EventArgs e)
		{
			pForm.PCset.current.autofocus= autofocus.Checked;
		}

		private void step_unit_ValueChanged(object sender, System.EventArgs e)
		{
			// Example: 5 µm gives mmpp 0.005.
			pForm.PCset.current.minimum_step = (double)step_unit.Value;
			// Changing the resolution rescales every millimetre conversion; the stored step counts
			// stay the same.
			mmpp = pForm.PCset.current.minimum_step / 1000.0;
			// Refreshes Span and BackStep in the new scale, while the stored step counts stay as
			// they were.
			Setting_ini();
		}
		
		internal void setAutoMode()
		{
			// Setting Checked fires both CheckedChanged handlers, which save the choices to the
			// settings.
			if (this.InvokeRequired) { this.Invoke(new Action(setAutoMode), null); return; }
			autofocus.Checked = true;
			automove.Checked = true;
		}

		/// <summary>
		/// Ready means homed and stopped, within one step of preset 0, with firstdelay's move to
		/// preset 0 no longer pending.
		/// </summary>
		internal bool Ready()
		{
			// Example: with preset 0 at step 1200, a position of 1201 counts as ready and 1202
			// does not.
			bool ready = (Math.Abs(get_preset(0) - setval.current_position)<=1 );
			return (!setval.moving && setval.is_org && ready && !firstdelay.Enabled);
		}

		/// <summary>
		/// Polls until the device is homed and stopped, then stops itself and moves once to preset
		/// 0.
		/// </summary>
		private void firstdelay_Tick(object sender, System.EventArgs e)
		{
			// Armed after each connection unless a move thread is running. It waits for homing
			// before the first move.
			if (!setval.moving && setval.is_org)
			{
				firstdelay.Stop();
				// A short pause on the UI thread before the move.
				Thread.Sleep(250);
				move_to(get_preset(0));
			}
		}

		/// <summary>
		/// mivoTro and SCOPE11 are recognised by the action names their drivers list. Every other
		/// driver is ELSE.
		/// </summary>
		public enum device {mivoTro, SCOPE11, ELSE}
	}
}
