/*
 * Main window of an image-based focusing tool. The user loads a reference image and places a
 * square scope on it. Starting capture freezes the scope, and a 500 ms timer then takes each newer
 * file in the same folder in name order, loads it and cuts a Trial around the frozen scope. It
 * gives that Trial a focuser position from the file's index comment, the controller or a prompt,
 * and adds it as a tile on the capture panel. The samples hashtable is shared with the graph and
 * analysis windows and guarded by samples_inuse; tile placement is serialized by layout_inuse. A
 * reference image must be loaded by file_menu_input_Click before capturestart does anything, and
 * every setting is read from PCset.current and saved back when the window closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace mivoTro
{
/// <summary>
/// One window owns the reference image, the capture tiles and the child windows (controller,
/// graphs, analysis, settings, loupe); they reach back into it through its internal members.
/// </summary>
public class Focuser : System.Windows.Forms.Form
{
	internal Language		LC;
	internal bool			Authorized;
	/// <summary>
	/// Held in a static field for the whole run, so a second process's zero-timeout WaitOne on the
	/// same name fails.
	/// </summary>
	private static System.Threading.Mutex mymutex;
	/// <summary>
	/// Scope size used for capture frames; Scope draws with it instead of ss while capture_start is
	/// set, and stopping capture copies it back into ss.
	/// </summary>
	private int				wss;
	private DataView		fileview;
	private loupe			Loupe;
	/// <summary>
	/// Loupe visibility saved at capture start; capturepanel_VisibleChanged restores it when the
	/// tile panel is hidden.
	/// </summary>
	private bool			LoupeON;
	private Version			Verform;
	internal graph			Graph;
	private Exifviewer		Exif;
	private settingform		Setting;
	internal Controller		ctrl;
	internal analysis		Analysis;
	internal bool			capture_start;
	/// <summary>
	/// Set by add_graph and cleared by clear_graph and delete_pictures; the context menu uses it to
	/// pick which graph entry to offer.
	/// </summary>
	private bool			addgraph;
	/// <summary>
	/// Latest capture frame; after add_samples it is also originalpicture.BackgroundImage, so the
	/// timer disposes it only when it is not the bitmap on screen.
	/// </summary>
	private Bitmap			workbitmap;
	/// <summary>
	/// Reference image; pc and ss are in its pixel coordinates, and the control shows a copy of it.
	/// </summary>
	internal Bitmap			mainbitmap;
	/// <summary>
	/// Copy of mainbitmap kept while a tile's own file is shown by open_original; close_original
	/// copies it back.
	/// </summary>
	private Bitmap			refbitmap;
	/// <summary>
	/// Re-entrancy guard for Focuser_Resize, which itself changes ClientSize.
	/// </summary>
	private bool			sizeChageing;
	internal PCsetting		PCset;
	/// <summary>
	/// Scope square side in image pixels; the wheel and PageUp/PageDown step it by 10, clamp it to
	/// 10..500 and refuse a size that would cross the image edge around pc.
	/// </summary>
	internal int			ss;
	internal DateTime		Autostart;
	/// <summary>
	/// Read by set_info after the posent dialog closes; double.MaxValue there makes set_info stop
	/// capture instead of assigning a position.
	/// </summary>
	internal double			PS_pos;
	/// <summary>
	/// Last position given to a Trial; passed to the next posent dialog as its starting value.
	/// </summary>
	private double			lastposition;
	/// <summary>
	/// True while Scope redraws; Scope pumps messages, so mouse moves during a redraw are dropped
	/// instead of starting a nested one.
	/// </summary>
	private bool			Scopebusy;
	/// <summary>
	/// Last client size Focuser_Resize handled; reset_this_size zeroes it to force a full relayout.
	/// </summary>
	private Size			OSIZE;
	internal distribution	dist;
	internal bool			eval_success;
	internal Finder			finder;
	internal bool			get_first_image;
	private Remote			remote;
	/// <summary>
	/// Copied into remote_label.Visible on every timer tick.
	/// </summary>
	internal bool			remote_ON;

	internal System.Windows.Forms.PictureBox originalpicture;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.MainMenu mainMenu1;
	internal System.Windows.Forms.ContextMenu contextMenu1;
	private System.Windows.Forms.MenuItem file_menu;
	private System.Windows.Forms.MenuItem file_menu_input;
	private System.Windows.Forms.MenuItem setting_menu;
	private System.Windows.Forms.MenuItem version_menu;
	private System.Windows.Forms.MenuItem file_menu_exit;
	internal System.Windows.Forms.MenuItem setting_menu_control;
	internal System.Windows.Forms.MenuItem setting_menu_control2;
	internal System.Windows.Forms.MenuItem setting_menu_control4;
	private System.Windows.Forms.MenuItem folder_clear;
	internal System.Windows.Forms.MenuItem setting_menu_form;
	internal System.Windows.Forms.MenuItem setting_menu_control5;
	private System.Windows.Forms.Panel capturepanel;
	private System.Windows.Forms.PictureBox _scope_;
	private System.Windows.Forms.MenuItem menuItem1;
	private System.Windows.Forms.ToolStripButton toolStripButton1;
	private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
	private System.Windows.Forms.ToolStripButton toolStripButton6;
	private System.Windows.Forms.ToolStripButton toolStripButton2;
	private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
	private System.Windows.Forms.ToolStripButton toolStripButton3;
	private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
	private System.Windows.Forms.ToolStripButton toolStripButton4;
	private System.Windows.Forms.ToolStripButton toolStripButton5;
	private System.Windows.Forms.ToolStripButton toolStripButton7;
	private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
	private System.Windows.Forms.ToolStripTextBox toolStripTextBox2;
	private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
	internal System.Windows.Forms.ToolStripLabel remote_label;
	internal System.Windows.Forms.ToolStrip toolStrip1;
	private System.Windows.Forms.Timer Scan_interval;

	/// <summary>
	/// Single-instance entry point: the named mutex is created unowned and polled with a zero
	/// timeout, so a running instance makes this one show a message and return without opening a
	/// window.
	/// </summary>
	[STAThread]
	private static void Main()
	{
		mymutex = new System.Threading.Mutex(false, "β-SGR for ASCOM");
		if (!mymutex.WaitOne(0, false))
		{
			MessageBox.Show(Language.get_string("二重起動は禁止されています。"),
				Language.get_string("β-SGR for ASCOM"));
			return;
		}
		Application.Run(new Focuser());
	}

	/// <summary>
	/// Replaced in the constructor by get_configuration.
	/// </summary>
	internal byte		OEMid = 15;
	internal string		UserName = "";
	internal string		Btitle = "TITLE";
	/// <summary>
	/// Scope centre in reference-image pixels; kept at least ss/2 from every edge by the mouse, key
	/// and double-click handlers.
	/// </summary>
	private Point		pc = new Point(0, 0);
	/// <summary>
	/// Loupe view size, passed to Trial as the output size.
	/// </summary>
	internal Size		wb = new Size(0, 0);
	/// <summary>
	/// Scope centre frozen at capture start; every capture frame is cut around it, and stopping
	/// capture restores pc from it.
	/// </summary>
	private Point		wc = new Point(0, 0);
	/// <summary>
	/// Maps a file path (Trial.Tpath) to its Trial; each Trial's order field is its tile index on
	/// the capture panel.
	/// </summary>
	internal Hashtable	samples = new Hashtable();
	/// <summary>
	/// Candidate image files for get_new: path, name, creation time and the date from the position
	/// index, sorted by name through fileview.
	/// </summary>
	private DataTable	FILES = new DataTable("FILES");
	private string		currentfile = "";
	/// <summary>
	/// Path of the tile last double-clicked, loaded by open_original.
	/// </summary>
	private string		pickupfile = "";
	/// <summary>
	/// Set by image_wait_worker when a new file appears; a timer tick outside capture loads it as
	/// the reference and clears it.
	/// </summary>
	private string		new_file = "";
	private string		input_file = "";
	/// <summary>
	/// Greatest same-extension path sorting after input_file when capture started; set_info
	/// compares later files against it.
	/// </summary>
	private string		thelastfile = "";
	private Point		srlsav = new Point(0, 0);
	/// <summary>
	/// Serializes tile placement in add_samples with the full relayout and with tile deletion.
	/// </summary>
	private System.Threading.Mutex layout_inuse = new System.Threading.Mutex();
	internal System.Threading.Mutex samples_inuse = new System.Threading.Mutex();
	internal OpenFileDialog filedia = new OpenFileDialog();
	private Size		loupeDEFsize = new Size(0, 0);
	/// <summary>
	/// Filled by FITS_RAW.get_FITS through out parameters on every FITS load; FIT_pixcels copies it
	/// and maxmin into the Trial of that file.
	/// </summary>
	private int[]		dosuu = new int[0];
	private int[]		maxmin = new int[4];
	/// <summary>
	/// Per-scope graph windows opened by double-clicking in autofocus mode, keyed by finder scope
	/// index.
	/// </summary>
	private Hashtable	graphs = new Hashtable();

	/// <summary>
	/// Builds the controls first, because everything after it sizes and colors them. The message
	/// file is looked for in the working folder, then in ..\common; when neither exists, no
	/// messages are loaded. The window is placed from saved settings but left minimized and hidden
	/// until Focuser_Load finishes the splash.
	/// </summary>
	public Focuser()
	{
		InitializeComponent();
		LC = new Language();
		string msgfile = "message.dat";
		if (!File.Exists(msgfile))
		{
			msgfile = "..\\common\\" + msgfile;
		}
		if (File.Exists(msgfile))
		{
			LC.load_massage(msgfile);
		}
		PCset = new PCsetting();
		int key, productID;
		Authorise.GetReg(out UserName, out key, out productID, PCset.current);
		// Authorized gates FITS/RAW loading, the controller and the analysis window throughout
		// this form.
		Authorized = Version.check_key(key, productID);
		OEMid = get_configuration();
		this.BackColor = Color.FromArgb(0, 0, 0);
		this.ForeColor = Color.Silver;
		HelpButton = false;
		this.Visible = false;
		MoveToScreen(this, PCset.current.screenNO, PCset.current.windowposition, PCset.current.windowsize);
		OSIZE = ClientSize;
		WindowState = FormWindowState.Minimized;
		originalpicture.Visible = true;
		originalpicture.BackColor = this.BackColor;
		capturepanel.Visible = false;
		capturepanel.BackColor = this.BackColor;
		// Both views fill the client height below the toolbar; the capture panel stays hidden
		// until capture starts.
		capturepanel.Height = ClientSize.Height - toolStrip1.Height;
		originalpicture.Height = ClientSize.Height - toolStrip1.Height;
		// _scope_ covers the same area as originalpicture but sits behind it, with the scope color
		// as its background.
		_scope_.Location = originalpicture.Location;
		_scope_.Size = originalpicture.Size;
		_scope_.SendToBack();
		_scope_.BackColor = get_defcolor();
		InitGrid();
		loupeDEFsize = new Size(PCset.current.DEFloupe, PCset.current.DEFloupe);
		ss = PCset.current.DEFloupe;
		// The loupe exists for the form's whole life; open_loupe, capturestart and
		// capturepanel_VisibleChanged use it without a null check.
		Loupe = new loupe(this);
		Loupe.Owner = this;
		wb = loupeDEFsize;
		// Runs last so the title, every control, the menu and the toolbar items have their final
		// text before LC's conversions run on them.
		change_the_world();
	}

	/// <summary>
	/// Each BringToFront puts its control on top, so capturepanel ends topmost, then
	/// originalpicture, then the toolbar; Focuser_Resize calls this after docking originalpicture
	/// again.
	/// </summary>
	internal void Stack_controls()
	{
		toolStrip1.BringToFront();
		originalpicture.BringToFront();
		capturepanel.BringToFront();
	}

	private void change_the_world()
	{
		this.Text = LC.get_massage(this.Text);
		LC.convert(this.Controls, null);
		LC.convert3(mainMenu1.MenuItems, true);
		LC.convert2(toolStrip1.Items, false);
	}

	/// <summary>
	/// Places form on screen screenNo at the same offset from the working-area corner that P has
	/// from the corner of the screen it lies on. For example, P = (2020,100) on a screen starting
	/// at x = 1920 gives offset (100,100), so on a target screen at (0,0) the form goes to
	/// (100,100). A zero S keeps the current client size, a negative offset is clamped to 0, and an
	/// out-of-range screenNo (including the screens.Length that get_screen returns when nothing
	/// matches) falls back to the first screen.
	/// </summary>
	internal void MoveToScreen(Form form, int screenNo, Point P, Size S)
	{
		Screen[]	screens;
		Screen		target;
		Screen		current;
		Point		offset;

		form.StartPosition = FormStartPosition.Manual;
		form.Location = P;
		if (!S.Equals(new Size(0, 0)))
		{
			form.ClientSize = S;
		}
		screens = Screen.AllScreens;
		try
		{
			target = screens[screenNo];
		}
		catch
		{
			target = screens[0];
		}
		current = Screen.FromControl(form);
		offset = new Point(form.Bounds.X - current.Bounds.X, form.Bounds.Y - current.Bounds.Y);
		offset.X = offset.X < 0 ? 0 : offset.X;
		offset.Y = offset.Y < 0 ? 0 : offset.Y;
		form.SetBounds(target.WorkingArea.X + offset.X, target.WorkingArea.Y + offset.Y, 0, 0, BoundsSpecified.Location);
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Cleans up only on an explicit dispose; delete_pictures still needs layout_inuse, so that
		// mutex is closed after it.
		if( disposing && components != null )
		{
			components.Dispose();
			if (workbitmap != null) workbitmap.Dispose();
			if (mainbitmap != null) mainbitmap.Dispose();
			if (refbitmap != null) refbitmap.Dispose();
			if (filedia != null) filedia.Dispose();
			delete_pictures();
			FILES.Dispose();
			layout_inuse.Close();
		}
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Focuser));
		this.contextMenu1 = new System.Windows.Forms.ContextMenu();
		this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
		this.file_menu = new System.Windows.Forms.MenuItem();
		this.file_menu_input = new System.Windows.Forms.MenuItem();
		this.folder_clear = new System.Windows.Forms.MenuItem();
		this.file_menu_exit = new System.Windows.Forms.MenuItem();
		this.setting_menu = new System.Windows.Forms.MenuItem();
		this.setting_menu_form = new System.Windows.Forms.MenuItem();
		this.setting_menu_control = new System.Windows.Forms.MenuItem();
		this.setting_menu_control2 = new System.Windows.Forms.MenuItem();
		this.setting_menu_control4 = new System.Windows.Forms.MenuItem();
		this.setting_menu_control5 = new System.Windows.Forms.MenuItem();
		this.version_menu = new System.Windows.Forms.MenuItem();
		this.menuItem1 = new System.Windows.Forms.MenuItem();
		this.originalpicture = new System.Windows.Forms.PictureBox();
		this.Scan_interval = new System.Windows.Forms.Timer(this.components);
		this.capturepanel = new System.Windows.Forms.Panel();
		this._scope_ = new System.Windows.Forms.PictureBox();
		this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
		this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
		this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
		this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
		this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
		this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
		this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
		this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
		this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
		this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
		this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
		this.toolStripTextBox2 = new System.Windows.Forms.ToolStripTextBox();
		this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
		this.remote_label = new System.Windows.Forms.ToolStripLabel();
		this.toolStrip1 = new System.Windows.Forms.ToolStrip();
		((System.ComponentModel.ISupportInitialize)(this.originalpicture)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._scope_)).BeginInit();
		this.toolStrip1.SuspendLayout();
		this.SuspendLayout();
		// 
		// contextMenu1
		// 
		this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
		// 
		// mainMenu1
		// 
		this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.file_menu,
			this.setting_menu,
			this.version_menu,
			this.menuItem1});
		// 
		// file_menu
		// 
		this.file_menu.Index = 0;
		this.file_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.file_menu_input,
			this.folder_clear,
			this.file_menu_exit});
		this.file_menu.Text = "ファイル";
		// 
		// file_menu_input
		// 
		this.file_menu_input.Index = 0;
		this.file_menu_input.Text = "ファイル入力";
		this.file_menu_input.Click += new System.EventHandler(this.file_menu_input_Click);
		// 
		// folder_clear
		// 
		this.folder_clear.Index = 1;
		this.folder_clear.Text = "フォルダを空にする";
		this.folder_clear.Click += new System.EventHandler(this.folder_clear_Click);
		// 
		// file_menu_exit
		// 
		this.file_menu_exit.Index = 2;
		this.file_menu_exit.Text = "終了";
		this.file_menu_exit.Click += new System.EventHandler(this.file_menu_exit_Click);
		// 
		// setting_menu
		// 
		this.setting_menu.Index = 1;
		this.setting_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.setting_menu_form,
			this.setting_menu_control,
			this.setting_menu_control2,
			this.setting_menu_control4,
			this.setting_menu_control5});
		this.setting_menu.Text = "機能";
		// 
		// setting_menu_form
		// 
		this.setting_menu_form.Index = 0;
		this.setting_menu_form.Text = "設定画面を開く";
		this.setting_menu_form.Click += new System.EventHandler(this.setting_menu_form_Click);
		// 
		// setting_menu_control
		// 
		this.setting_menu_control.Index = 1;
		this.setting_menu_control.Text = "電動フォーカスI/Fを開く";
		this.setting_menu_control.Click += new System.EventHandler(this.setting_menu_control_Click);
		// 
		// setting_menu_control2
		// 
		this.setting_menu_control2.Index = 2;
		this.setting_menu_control2.Text = "フォーカス評価を開く";
		this.setting_menu_control2.Click += new System.EventHandler(this.setting_menu_control2_Click);
		// 
		// setting_menu_control4
		// 
		this.setting_menu_control4.Index = 3;
		this.setting_menu_control4.Text = "エグジフ・ビュアーを開く";
		this.setting_menu_control4.Visible = false;
		this.setting_menu_control4.Click += new System.EventHandler(this.setting_menu_control4_Click);
		// 
		// setting_menu_control5
		// 
		this.setting_menu_control5.Index = 4;
		this.setting_menu_control5.Text = "フォーカス解析を開く";
		this.setting_menu_control5.Click += new System.EventHandler(this.setting_menu_control5_Click);
		// 
		// version_menu
		// 
		this.version_menu.Index = 2;
		this.version_menu.Text = "バージョン";
		this.version_menu.Click += new System.EventHandler(this.version_menu_Click);
		// 
		// menuItem1
		// 
		this.menuItem1.Index = 3;
		this.menuItem1.Text = "";
		// 
		// originalpicture
		// 
		this.originalpicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
		this.originalpicture.ContextMenu = this.contextMenu1;
		this.originalpicture.Dock = System.Windows.Forms.DockStyle.Top;
		this.originalpicture.Location = new System.Drawing.Point(0, 0);
		this.originalpicture.Name = "originalpicture";
		this.originalpicture.Size = new System.Drawing.Size(632, 53);
		this.originalpicture.TabIndex = 9;
		this.originalpicture.TabStop = false;
		this.originalpicture.DoubleClick += new System.EventHandler(this.originalpicture_DoubleClick);
		this.originalpicture.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.originalpicture_MouseWheel);
		this.originalpicture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.originalpicture_MouseMove);
		this.originalpicture.MouseDown += new System.Windows.Forms.MouseEventHandler(this.originalpicture_MouseDown);
		// 
		// Scan_interval
		// 
		this.Scan_interval.Enabled = true;
		this.Scan_interval.Interval = 500;
		this.Scan_interval.Tick += new System.EventHandler(this.Scan_interval_Tick);
		// 
		// capturepanel
		// 
		this.capturepanel.Dock = System.Windows.Forms.DockStyle.Top;
		this.capturepanel.Location = new System.Drawing.Point(0, 77);
		this.capturepanel.Name = "capturepanel";
		this.capturepanel.Size = new System.Drawing.Size(632, 58);
		this.capturepanel.TabIndex = 11;
		this.capturepanel.Visible = false;
		this.capturepanel.VisibleChanged += new System.EventHandler(this.capturepanel_VisibleChanged);
		// 
		// _scope_
		// 
		this._scope_.Enabled = false;
		this._scope_.Location = new System.Drawing.Point(416, 172);
		this._scope_.Name = "_scope_";
		this._scope_.Size = new System.Drawing.Size(32, 32);
		this._scope_.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
		this._scope_.TabIndex = 12;
		this._scope_.TabStop = false;
		// 
		// toolStripButton1
		// 
		this.toolStripButton1.BackColor = System.Drawing.Color.Black;
		this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
		this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton1.Name = "toolStripButton1";
		this.toolStripButton1.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton1.Text = "ファイル入力";
		this.toolStripButton1.Click += new System.EventHandler(this.file_menu_input_Click);
		// 
		// toolStripSeparator3
		// 
		this.toolStripSeparator3.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
		this.toolStripSeparator3.Name = "toolStripSeparator3";
		this.toolStripSeparator3.Size = new System.Drawing.Size(6, 24);
		// 
		// toolStripButton6
		// 
		this.toolStripButton6.BackColor = System.Drawing.Color.Black;
		this.toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton6.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton6.Image")));
		this.toolStripButton6.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton6.Name = "toolStripButton6";
		this.toolStripButton6.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton6.Text = "ルーペを開く";
		this.toolStripButton6.Click += new System.EventHandler(this.open_loupe);
		// 
		// toolStripButton2
		// 
		this.toolStripButton2.BackColor = System.Drawing.Color.Black;
		this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
		this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton2.Name = "toolStripButton2";
		this.toolStripButton2.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton2.Text = "キャプチャ開始";
		this.toolStripButton2.Click += new System.EventHandler(this.capturestart);
		// 
		// toolStripSeparator1
		// 
		this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
		this.toolStripSeparator1.Name = "toolStripSeparator1";
		this.toolStripSeparator1.Size = new System.Drawing.Size(6, 24);
		// 
		// toolStripButton3
		// 
		this.toolStripButton3.BackColor = System.Drawing.Color.Black;
		this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton3.Image")));
		this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton3.Name = "toolStripButton3";
		this.toolStripButton3.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton3.Text = "設定画面を開く";
		this.toolStripButton3.Click += new System.EventHandler(this.setting_menu_form_Click);
		// 
		// toolStripSeparator2
		// 
		this.toolStripSeparator2.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
		this.toolStripSeparator2.Name = "toolStripSeparator2";
		this.toolStripSeparator2.Size = new System.Drawing.Size(6, 24);
		// 
		// toolStripButton4
		// 
		this.toolStripButton4.BackColor = System.Drawing.Color.Black;
		this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton4.Image")));
		this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton4.Name = "toolStripButton4";
		this.toolStripButton4.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton4.Text = "電動フォーカスI/Fを開く";
		this.toolStripButton4.Click += new System.EventHandler(this.setting_menu_control_Click);
		// 
		// toolStripButton5
		// 
		this.toolStripButton5.BackColor = System.Drawing.Color.Black;
		this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton5.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton5.Image")));
		this.toolStripButton5.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton5.Name = "toolStripButton5";
		this.toolStripButton5.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton5.Text = "フォーカス評価グラフを開く";
		this.toolStripButton5.Click += new System.EventHandler(this.setting_menu_control2_Click);
		// 
		// toolStripButton7
		// 
		this.toolStripButton7.BackColor = System.Drawing.Color.Black;
		this.toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.toolStripButton7.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton7.Image")));
		this.toolStripButton7.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.toolStripButton7.Name = "toolStripButton7";
		this.toolStripButton7.Size = new System.Drawing.Size(23, 21);
		this.toolStripButton7.Text = "フォーカス解析を開く";
		this.toolStripButton7.Click += new System.EventHandler(this.setting_menu_control5_Click);
		// 
		// toolStripTextBox1
		// 
		this.toolStripTextBox1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		this.toolStripTextBox1.BackColor = System.Drawing.SystemColors.Desktop;
		this.toolStripTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.toolStripTextBox1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
		this.toolStripTextBox1.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
		this.toolStripTextBox1.Name = "toolStripTextBox1";
		this.toolStripTextBox1.ReadOnly = true;
		this.toolStripTextBox1.Size = new System.Drawing.Size(110, 24);
		// 
		// toolStripTextBox2
		// 
		this.toolStripTextBox2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		this.toolStripTextBox2.BackColor = System.Drawing.SystemColors.Desktop;
		this.toolStripTextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.toolStripTextBox2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
		this.toolStripTextBox2.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
		this.toolStripTextBox2.Name = "toolStripTextBox2";
		this.toolStripTextBox2.ReadOnly = true;
		this.toolStripTextBox2.Size = new System.Drawing.Size(100, 24);
		// 
		// toolStripSeparator4
		// 
		this.toolStripSeparator4.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
		this.toolStripSeparator4.Name = "toolStripSeparator4";
		this.toolStripSeparator4.Size = new System.Drawing.Size(6, 24);
		// 
		// remote_label
		// 
		this.remote_label.AutoSize = false;
		this.remote_label.BackColor = System.Drawing.Color.Transparent;
		this.remote_label.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Bold);
		this.remote_label.ForeColor = System.Drawing.Color.Red;
		this.remote_label.Name = "remote_label";
		this.remote_label.Size = new System.Drawing.Size(62, 21);
		this.remote_label.Text = "REMOTE";
		this.remote_label.Click += new System.EventHandler(this.remocon_Click);
		// 
		// toolStrip1
		// 
		this.toolStrip1.AutoSize = false;
		this.toolStrip1.BackColor = System.Drawing.SystemColors.Desktop;
		this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButton1,
			this.toolStripSeparator3,
			this.toolStripButton6,
			this.toolStripButton2,
			this.toolStripSeparator1,
			this.toolStripButton3,
			this.toolStripSeparator2,
			this.toolStripButton4,
			this.toolStripButton5,
			this.toolStripButton7,
			this.toolStripTextBox1,
			this.toolStripTextBox2,
			this.toolStripSeparator4,
			this.remote_label});
		this.toolStrip1.Location = new System.Drawing.Point(0, 53);
		this.toolStrip1.Name = "toolStrip1";
		this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
		this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
		this.toolStrip1.RightToLeft = System.Windows.Forms.RightToLeft.No;
		this.toolStrip1.Size = new System.Drawing.Size(632, 24);
		this.toolStrip1.TabIndex = 10;
		this.toolStrip1.Text = "ツールバー";
		// 
		// Focuser
		// 
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.BackColor = System.Drawing.SystemColors.Control;
		this.ClientSize = new System.Drawing.Size(632, 425);
		this.ContextMenu = this.contextMenu1;
		this.Controls.Add(this._scope_);
		this.Controls.Add(this.capturepanel);
		this.Controls.Add(this.toolStrip1);
		this.Controls.Add(this.originalpicture);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Menu = this.mainMenu1;
		this.MinimumSize = new System.Drawing.Size(320, 240);
		this.Name = "Focuser";
		this.Text = "β-SGR for ASCOM";
		this.Load += new System.EventHandler(this.Focuser_Load);
		this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.originalpicture_MouseWheel);
		this.Move += new System.EventHandler(this.Focuser_Move);
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Focuser_FormClosing);
		this.Resize += new System.EventHandler(this.Focuser_Resize);
		this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.originalpicture_PreviewKeyDown);
		((System.ComponentModel.ISupportInitialize)(this.originalpicture)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._scope_)).EndInit();
		this.toolStrip1.ResumeLayout(false);
		this.toolStrip1.PerformLayout();
		this.ResumeLayout(false);
	}
	#endregion

	/// <summary>
	/// get_new writes rows by column index (0 path, 1 name, 2 creation time, 3 photo date), so the
	/// column order here must not change; sorting the view by name gives the order get_new scans.
	/// </summary>
	private void InitGrid()
	{
		DataColumn	col;

		col = new DataColumn("path", System.Type.GetType("System.String"));
		FILES.Columns.Add(col);
		col = new DataColumn("name", System.Type.GetType("System.String"));
		FILES.Columns.Add(col);
		col = new DataColumn("date", System.Type.GetType("System.DateTime"));
		FILES.Columns.Add(col);
		col = new DataColumn("photo", System.Type.GetType("System.DateTime"));
		FILES.Columns.Add(col);
		fileview = FILES.DefaultView;
		fileview.Sort = "name";
	}

	/// <summary>
	/// Shows the splash as a modal dialog centred on the saved window rectangle, then shows the
	/// main window, reopens the controller and graph windows that were open at last exit, starts
	/// the remote link if enabled, and empties the image folder when purgeall is set.
	/// </summary>
	private void Focuser_Load(object sender, System.EventArgs e)
	{
		string	version;
		Version	splash;
		Point	position;
		Size	size;

		this.Visible = false;
		version = get_Version();
		version_menu.Text = version.Substring(0, version.LastIndexOf("."));
		WindowState = FormWindowState.Minimized;
		splash = new Version(this, 1);
		position = PCset.current.windowposition;
		size = PCset.current.windowsize;
		// Centring example: saved position (100,100) and size 800×600 with a 400×300 splash give
		// (100+200, 100+150) = (300,250).
		MoveToScreen(splash, get_screen(this),
			new Point(position.X + (size.Width - splash.Width) / 2,
				position.Y + (size.Height - splash.Height) / 2),
			splash.ClientSize);
		splash.ShowDialog();
		try
		{
			// A failure to show the window here is swallowed so the optional windows below still
			// open.
			this.Visible = true;
		}
		catch
		{
		}
		if (PCset.current.Controller_ON)
		{
			setting_menu_control_Click(sender, e);
		}
		if (PCset.current.graph_ON)
		{
			setting_menu_control2_Click(sender, e);
		}
		if (PCset.current.remote)
		{
			remote = new Remote(this);
		}
		purge_images();
	}

	/// <summary>
	/// True once an image is on screen as originalpicture's background.
	/// </summary>
	internal bool Originalpicture
	{
		get
		{
			return originalpicture.BackgroundImage != null;
		}
	}

	/// <summary>
	/// An assembly full name is "Name, Version=..., Culture=..., PublicKeyToken=..."; the second
	/// comma-separated part, trimmed, is returned.
	/// </summary>
	internal string get_Version()
	{
		return Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' })[1].Trim();
	}

	/// <summary>
	/// Reads the AssemblyConfiguration attribute and parses its characters 2 and 3 as a hex byte;
	/// for example "xx0Fyy" gives 15. Without the attribute, the default "01" gives 1.
	/// </summary>
	private byte get_configuration()
	{
		string	config = "01";

		foreach (object attr in Assembly.GetExecutingAssembly().GetCustomAttributes(true))
		{
			if (attr.GetType() == typeof(AssemblyConfigurationAttribute))
			{
				config = ((AssemblyConfigurationAttribute)attr).Configuration.Substring(2, 2);
				break;
			}
		}
		return byte.Parse(config, System.Globalization.NumberStyles.HexNumber);
	}

	/// <summary>
	/// Runs only when purgeall is set and a target folder is configured. Deletes the listed image
	/// types and the $$index$$.txt file from the top level of the folder and returns how many files
	/// went.
	/// </summary>
	private int purge_images()
	{
		int				count = 0;
		DirectoryInfo	folder;

		if (!PCset.current.purgeall) return count;
		if (PCset.current.target_folder == string.Empty) return count;
		folder = new DirectoryInfo(PCset.current.target_folder);
		if (folder.Exists)
		{
			count += purge(folder, "*.bmp");
			count += purge(folder, "*.jpg");
			count += purge(folder, "*.jpeg");
			count += purge(folder, "*.tif");
			count += purge(folder, "*.tiff");
			count += purge(folder, "*.png");
			count += purge(folder, "*.fits");
			count += purge(folder, "*.fts");
			count += purge(folder, "*.fit");
			count += purge(folder, "*.cr2");
			count += purge(folder, "*.crw");
			count += purge(folder, "*.nef");
			count += purge(folder, "*.dng");
			count += purge(folder, "$$index$$.txt");
		}
		return count;
	}

	/// <summary>
	/// Deletes every top-level file matching query and counts them; an exception from Delete goes
	/// to the caller.
	/// </summary>
	private int purge(DirectoryInfo d, string query)
	{
		int			count = 0;
		FileInfo[]	files;

		files = d.GetFiles(query, SearchOption.TopDirectoryOnly);
		if (files.Length != 0)
		{
			foreach (FileInfo fi in files)
			{
				fi.Delete();
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Asks for confirmation; No cancels the close. Window state and screen are saved only when not
	/// minimized, and position and size only in Normal state, so maximized bounds never overwrite
	/// the normal ones. Open child windows, the scope size and the settings are then written to
	/// XML, and the finder, scope graphs and remote link are shut down.
	/// </summary>
	private void Focuser_FormClosing(object sender, FormClosingEventArgs e)
	{
		string	question;

		// The phrase goes before the title when the current language differs from Language.key,
		// and after it otherwise.
		question = LC.current_language != Language.key
			? LC.get_massage("を終了しますか？") + " " + this.Text + "?"
			: this.Text + " " + LC.get_massage("を終了しますか？");
		if (MessageBox.Show(question, this.Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
		{
			if (WindowState != FormWindowState.Minimized)
			{
				PCset.current.windowstate = WindowState;
				if (WindowState == FormWindowState.Normal)
				{
					PCset.current.windowposition = Location;
					PCset.current.windowsize = ClientSize;
				}
				PCset.current.screenNO = get_screen(this);
			}
			PCset.current.Controller_ON = ctrl != null && ctrl.Visible;
			PCset.current.graph_ON = Graph != null && Graph.Visible;
			PCset.current.DEFloupe = ss;
			PCset.SaveAsXML("");
			if (finder != null)
			{
				finder.Dispose();
			}
			grapfs_clear();
			if (remote != null)
			{
				remote.abort();
			}
			remote = null;
			return;
		}
		e.Cancel = true;
	}

	/// <summary>
	/// Finds the index in Screen.AllScreens whose device name starts with the first 12 characters
	/// of the form's screen's name. When none matches, the loop ends at screens.Length, which
	/// MoveToScreen turns into the first screen.
	/// </summary>
	internal int get_screen(Form F)
	{
		int			index;
		Screen		current;
		Screen[]	screens;
		string		device;

		current = Screen.FromControl(F);
		screens = Screen.AllScreens;
		device = current.DeviceName;
		device = device.Length > 12 ? device.Substring(0, 12) : device;
		for (index = 0; index < screens.Length; index++)
		{
			if (screens[index].DeviceName.StartsWith(device))
				break;
		}
		return index;
	}

	/// <summary>
	/// Returns the path of the first file, in name order, that sorts after currentfile, or "" when
	/// there is none. The file must be in input_file's folder, share its extension and have a name
	/// not below input_file's. On the first call (currentfile == input_file) the table is reset to
	/// the reference row. Any candidate whose index date is DateTime.MinValue ends the scan with ""
	/// for this call. Example: input a003.jpg, current a005.jpg and files a003 to a007 give
	/// a006.jpg.
	/// </summary>
	private string get_new()
	{
		string			comment;
		FileInfo		input;
		FileInfo		current;
		DirectoryInfo	folder;
		DataRow			R = null;
		int				ix;

		if (input_file == "" || currentfile == "") return string.Empty;
		comment = "?";
		input = new FileInfo(input_file);
		current = new FileInfo(currentfile);
		// When the current file has no date in the position index, no next file is offered.
		if (PositionIndex.get_File_date(currentfile, ref comment, Dai1math.xml_path()) == DateTime.MinValue)
			return "";
		folder = input.Directory;
		if (currentfile == input_file)
		{
			FILES.Clear();
			R = FILES.NewRow();
			R[0] = current.FullName;
			R[1] = current.Name;
			R[2] = current.CreationTime;
			FILES.Rows.Add(R);
		}
		foreach (FileInfo fi in folder.GetFiles("*" + input.Extension))
		{
			// The path filter doubles single quotes so the DataTable expression stays valid, and a
			// path already in the table is not added again.
			if (fi.Name.CompareTo(input.Name) >= 0 &&
				FILES.Select("path='" + fi.FullName.Replace("'", "''") + "'").Length == 0)
			{
				DateTime photo = PositionIndex.get_File_date(fi.FullName, ref comment, Dai1math.xml_path());
				if (photo == DateTime.MinValue) return "";
				R = FILES.NewRow();
				R[0] = fi.FullName;
				R[1] = fi.Name;
				R[2] = fi.CreationTime;
				R[3] = photo;
				FILES.Rows.Add(R);
			}
		}
		// The view is sorted by name, so the first row naming a file after the current one is the
		// next to load; rows with a null name are passed over.
		for (ix = 0; ix < fileview.Count; ix++)
		{
			R = fileview[ix].Row;
			if (R[1] != System.DBNull.Value && R[1].ToString().CompareTo(current.Name) > 0)
				break;
		}
		if (ix < fileview.Count) return R[0].ToString();
		return string.Empty;
	}

	/// <summary>
	/// Waits until the file length stays the same for three 200 ms polls in a row, at least 600 ms,
	/// so a file still being written is not read. A length change restarts the count, and a
	/// vanished file or any exception gives false.
	/// </summary>
	private bool check_file_stable(FileInfo FI)
	{
		int		stable = 0;
		long	length;

		try
		{
			length = FI.Length;
			while (stable < 3)
			{
				System.Threading.Thread.Sleep(200);
				Application.DoEvents();
				FI.Refresh();
				if (!FI.Exists) return false;
				if (length == FI.Length)
				{
					stable++;
				}
				else
				{
					length = FI.Length;
					stable = 0;
				}
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Loads file as a Bitmap, or returns null after a message. After the stability wait it makes
	/// up to 50 attempts 200 ms apart, about 10 seconds, to ride out a file still locked by its
	/// writer. Kind 2 (FITS) also refreshes dosuu and maxmin, kind 3 goes to the RAW reader, and
	/// everything else, including any file when not Authorized, goes through GDI+ with embedded
	/// color management off and image validation on.
	/// </summary>
	internal Bitmap getImage(string @file)
	{
		Bitmap		bitmap = null;
		int			retry = 50;
		int			kind = 0;
		FileStream	fs = null;
		FileInfo	fi = null;
		string		message;

		if (!File.Exists(@file))
		{
			MessageBox.Show(@file + "\r\n" + LC.get_massage("指定されたファイルがありません。"), Btitle);
			return null;
		}
		try
		{
			fi = new FileInfo(@file);
		}
		catch (Exception ex)
		{
			MessageBox.Show(@file + "\r\n" + ex.Message, Btitle);
			return null;
		}
		if (!check_file_stable(fi)) return null;
		toolStripTextBox1.Text = LC.get_massage("画像ロード中");
		Application.DoEvents();
		while (true)
		{
			try
			{
				kind = what_kind(fi);
				switch (kind)
				{
					case 2:
						bitmap = FITS_RAW.get_FITS(@file, PCset.current, out dosuu, out maxmin);
						break;
					case 3:
						bitmap = FITS_RAW.get_RAW(@file);
						break;
					default:
						fs = new FileStream(@file, FileMode.Open, FileAccess.Read);
						// The decoded image is copied into a new Bitmap before it is disposed.
						using (Image image = Image.FromStream(fs, false, true)) bitmap = new Bitmap(image);
						break;
				}
				break;
			}
			catch
			{
				System.Threading.Thread.Sleep(200);
				Application.DoEvents();
				retry--;
				if (retry > 0) continue;
				bitmap = null;
				break;
			}
			finally
			{
				// The stream is closed on every attempt. A GDI+ bitmap built from a stream can
				// need that stream, so the default branch keeps a copy made before it closes.
				if (fs != null) fs.Close();
				toolStripTextBox1.Clear();
				Application.DoEvents();
			}
		}
		// The message is picked by kind, so a failed FITS, RAW or ordinary image each gets its own
		// text.
		if (bitmap == null)
		{
			switch (kind)
			{
				case 2:
					message = LC.get_massage("このFITSファイルは読込み不能です。");
					break;
				case 3:
					message = LC.get_massage("このRAW画像は読込み不能です。") + "\r\n" +
						LC.get_massage("該当するCODECがインストールされている事を確認してください。");
					break;
				default:
					message = LC.get_massage("この画像ファイルの読込みに失敗しました。");
					break;
			}
			MessageBox.Show(@file + "\r\n" + message, Btitle);
		}
		return bitmap;
	}

	/// <summary>
	/// Every 500 ms (250 ms right after a sample). Outside capture it loads a file found by
	/// image_wait_worker as the new reference, with "AUTO" as sender. During capture it advances
	/// currentfile to the next file, loads it, cuts a Trial around the frozen centre wc, gives it a
	/// position and adds it as a sample. The timer is stopped while work runs, because the message
	/// pumping inside it could otherwise start a nested tick.
	/// </summary>
	private void Scan_interval_Tick(object sender, System.EventArgs e)
	{
		remote_label.Visible = remote_ON;
		if (!capture_start)
		{
			if (new_file != "")
			{
				Scan_interval.Stop();
				file_menu_input_Click("AUTO", e);
				Scan_interval.Start();
			}
			return;
		}
		if (input_file == "") return;
		Scan_interval.Stop();
		try
		{
			string next = get_new();
			if (next != "")
			{
				// currentfile moves on before the load, so a file that fails to load is passed
				// over on the next tick instead of retried.
				currentfile = next;
				if (workbitmap != null && workbitmap != originalpicture.BackgroundImage) workbitmap.Dispose();
				workbitmap = getImage(currentfile);
				if (workbitmap != null)
				{
					// wss is refreshed from ss for each frame, so a scope size changed during
					// capture applies from the next file.
					wss = ss;
					Trial T = get_Trial(workbitmap, wc, wss, wb, currentfile, PCset.current);
					FIT_pixcels(currentfile, T);
					if (set_info(T))
					{
						add_samples(T);
						realease_wait();
						// A shorter interval right after a sample takes up files that are already
						// waiting sooner; with no new file it goes back to 500 ms.
						Scan_interval.Interval = 250;
					}
					else
					{
						Scan_interval.Interval = 500;
					}
				}
				else
				{
					string message = LC.get_massage("画像の取得に失敗しました。");
					MessageBox.Show(currentfile + "\r\n" + message, Btitle);
				}
			}
			else
			{
				Scan_interval.Interval = 500;
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.ToString());
		}
		finally
		{
			Scan_interval.Start();
		}
	}

	/// <summary>
	/// Only for FITS extensions: copies the arrays filled by the latest getImage call into the
	/// Trial, so it must run right after loading that same file; t.maxmin must already hold at
	/// least four elements for the CopyTo.
	/// </summary>
	private void FIT_pixcels(string @file, Trial t)
	{
		FileInfo	fi = new FileInfo(@file);
		string		ext = fi.Extension.ToLower();

		if (ext == ".fits" || ext == ".fit" || ext == ".fts")
		{
			t.dosuu = new int[dosuu.Length];
			dosuu.CopyTo(t.dosuu, 0);
			maxmin.CopyTo(t.maxmin, 0);
		}
	}

	/// <summary>
	/// Cuts a width×width square centred on position, for example centre (500,400) and width 60
	/// give corner (470,370). With centering on, a first Trial finds the centre of mass, which is
	/// taken as the new centre, and a second Trial is cut around it: a found centre (510,405) moves
	/// the corner to (480,375).
	/// </summary>
	internal Trial get_Trial(Bitmap bitmap, Point position, int width, Size size, string @file, PCsettings setting)
	{
		Point	corner = position;
		Trial	T;

		corner.Offset(-width / 2, -width / 2);
		T = new Trial(bitmap, new Rectangle(corner, new Size(width, width)), size, @file, setting, false);
		if (setting.usecentering)
		{
			corner = T.get_center(setting.usebrightest, setting.sensitization);
			corner.Offset(-width / 2, -width / 2);
			T.Dispose();
			T = new Trial(bitmap, new Rectangle(corner, new Size(width, width)), size, @file, setting, false);
		}
		return T;
	}

	/// <summary>
	/// Gives the Trial a focuser position in this order: the controller's previous position while
	/// its release sequence waits and the file sorts after thelastfile; else the Trial's comment
	/// parsed as a number; else the controller's current position when a device is attached and
	/// is_org is set; else the user's entry in the posent dialog. Returns false only when that
	/// dialog comes back with double.MaxValue. Values at or below -90 count as unset: they are not
	/// written to the index, show as asterisks and are replaced by the sample count in add_samples.
	/// </summary>
	private bool set_info(Trial t)
	{
		lock (this)
		{
			string		comment = "";
			settings	setval = ctrl != null ? ctrl.setval : new settings();

			if (ctrl != null && ctrl.relseq != null && ctrl.relseq.isWait &&
				thelastfile.CompareTo(currentfile) < 0)
			{
				t.Tposition = setval.Dprevious_position;
			}
			else
			{
				comment = t.comment;
				if (comment != "")
				{
					t.Tposition = double.Parse(comment);
				}
				else if (ctrl != null && ctrl.getdevice && setval.is_org)
				{
					t.Tposition = setval.Dcurrent_position;
				}
				else
				{
					posent entry = new posent(this, lastposition);
					MoveToScreen(entry, get_screen(this),
						new Point(this.Left + (this.Width - entry.Width) / 2, this.Top + 100),
						entry.ClientSize);
					entry.Owner = this;
					entry.ShowDialog();
					entry = null;
					if (PS_pos == double.MaxValue)
					{
						// When capture is running from a timer tick, this stops it. When called
						// from capturestart itself, the capture button is still disabled, so the
						// nested call returns at once and the caller handles the false.
						capturestart(this, new EventArgs());
						return false;
					}
					t.Tposition = PS_pos;
				}
			}
			lastposition = t.Tposition;
			// Only a position that did not already come from the file's own comment is written
			// back to the index.
			if (comment == "" && t.Tposition > -90.0)
			{
				PositionIndex.write(currentfile, t.Tposition.ToString("##0.000"), Dai1math.xml_path());
			}
			return true;
		}
	}

	/// <summary>
	/// Called after each stored sample, so a controller step sequence waiting for the next image
	/// can continue.
	/// </summary>
	private void realease_wait()
	{
		if (ctrl == null) return;
		if (ctrl.relseq == null) return;
		if (ctrl.relseq.isWait)
		{
			ctrl.relseq.Releasewait();
		}
	}

	/// <summary>
	/// Stores t under its path and returns it; a path already present is ignored. A new sample gets
	/// the next tile index and, without a focuser device, an unset position becomes its 1-based
	/// sample number. Its tile is placed, the graph is redrawn, the new frame replaces the
	/// displayed background, and the finder and the analysis window get the sample.
	/// </summary>
	private Trial add_samples(Trial t)
	{
		if (!samples.Contains(t.Tpath))
		{
			samples_inuse.WaitOne();
			samples.Add(t.Tpath, t);
			samples_inuse.ReleaseMutex();
			t.order = samples.Count - 1;
			if (ctrl == null || (ctrl != null && !ctrl.getdevice))
			{
				if (t.Tposition < -90.0)
				{
					t.Tposition = samples.Count;
				}
			}
			layout_inuse.WaitOne();
			layout_picture(t.Tpath);
			layout_inuse.ReleaseMutex();
			if (Graph != null)
			{
				Graph.draw_graph(false, -1, false);
			}
			if (workbitmap != null)
			{
				if (originalpicture.BackgroundImage != null)
				{
					// The old background is disposed and GC.Collect run so large GDI+ bitmaps are
					// freed now instead of piling up over a long capture.
					originalpicture.BackgroundImage.Dispose();
					GC.Collect();
				}
				originalpicture.BackgroundImage = workbitmap;
				if (PCset.current.autofocus && finder != null)
				{
					finder.sampling(workbitmap, t.Tposition);
					Scope();
				}
			}
			if (Analysis != null)
			{
				Analysis.sampling(t);
			}
		}
		return t;
	}

	/// <summary>
	/// Places one tile by its order in a grid with 10 px gaps and a 5 px margin. Example: panel 632
	/// wide with 140 px tiles gives 632/150 = 4 columns, so order 5 lands at column 1, row 1, x =
	/// 155. The scroll offset, negative when scrolled, is added so the tile lands in content
	/// coordinates. The file name, position and, when positive, the focus size at the current slice
	/// level are overlaid as labels, and autoscroll is turned on once a tile extends below the
	/// visible area.
	/// </summary>
	private void layout_picture(string key)
	{
		Point	scroll = new Point(0, 0);
		Trial	T;
		int		order;
		Size	area;
		int		columns;
		int		x, y;
		int		poswidth = 44;
		Label	filelabel;
		Label	poslabel;
		Label	focuslabel = null;
		FileInfo fi;

		if (capturepanel.AutoScroll)
		{
			scroll = capturepanel.AutoScrollPosition;
		}
		capturepanel.SuspendLayout();
		T = (Trial)samples[key];
		order = T.order;
		// The scrollbar width is added back while AutoScroll is on, so the column count stays the
		// same once the scrollbar appears.
		area = new Size(capturepanel.ClientSize.Width +
			(capturepanel.AutoScroll ? SystemInformation.VerticalScrollBarWidth : 0),
			capturepanel.ClientSize.Height);
		columns = area.Width / (T.Tpbox.Width + 10);
		if (columns == 0) columns = 1;
		x = order % columns * (T.Tpbox.Width + 10) + 5 + scroll.X;
		y = order / columns * (T.Tpbox.Height + 10) + 5 + scroll.Y;
		T.Tpbox.Location = new Point(x, y);
		// Handlers are attached here, and this runs once per new sample, so each tile gets each
		// handler once.
		T.Tpbox.DoubleClick += new EventHandler(PBox_DoubleClick);
		T.Tpbox.MouseClick += new MouseEventHandler(PBox_MouseClick);

		filelabel = new Label();
		fi = new FileInfo(T.Tpath);
		filelabel.Text = fi.Name;
		filelabel.Size = new Size(T.Tpbox.Width - poswidth + 3, 25);
		filelabel.TextAlign = ContentAlignment.MiddleRight;
		filelabel.BackColor = Color.Transparent;
		filelabel.ForeColor = Color.FromArgb(200, 0, 0);
		filelabel.Name = "tryalfile" + T.Tposition.ToString();

		poslabel = new Label();
		if (T.Tposition > -90.0)
			poslabel.Text = T.Tposition.ToString("##0.000");
		else
			poslabel.Text = "*******";
		poslabel.Size = new Size(poswidth, 15);
		poslabel.TextAlign = ContentAlignment.MiddleRight;
		poslabel.BackColor = Color.Transparent;
		poslabel.ForeColor = Color.Silver;
		poslabel.Name = "tryalpulse" + T.Tposition.ToString();

		if (T.Tfsize[PCset.current.slicelevel] > 0)
		{
			focuslabel = new Label();
			focuslabel.Text = T.Tfsize[PCset.current.slicelevel].ToString("###0");
			focuslabel.Size = new Size(30, 15);
			focuslabel.TextAlign = ContentAlignment.MiddleRight;
			focuslabel.BackColor = Color.Transparent;
			focuslabel.ForeColor = Color.Silver;
			focuslabel.Name = "focus" + T.Tposition.ToString();
		}
		T.Tpbox.Controls.Add(filelabel);
		filelabel.Location = new Point(poswidth - 3, 0);
		T.Tpbox.Controls.Add(poslabel);
		poslabel.Location = new Point(0, 0);
		if (focuslabel != null)
		{
			T.Tpbox.Controls.Add(focuslabel);
			focuslabel.Location = new Point(T.Tpbox.Width - 30, T.Tpbox.Height - 15);
		}
		capturepanel.Controls.Add(T.Tpbox);
		capturepanel.ResumeLayout(false);
		if (y + T.Tpbox.Height > capturepanel.ClientSize.Height)
		{
			capturepanel.AutoScroll = true;
			capturepanel.ScrollControlIntoView(T.Tpbox);
		}
	}

	/// <summary>
	/// Re-places every tile after a resize, using the first sample's tile size to get the column
	/// count. Scrolling is reset, tile index ix is found by a linear search over the samples, and
	/// the timer is paused and restarted only if it was running. It takes layout_inuse before
	/// samples_inuse, the same order as delete_pictures.
	/// </summary>
	private void layout_pictures()
	{
		IDictionaryEnumerator	en;
		Trial	T;
		int		bottom = 0;
		Size	area;
		int		columns;

		if (samples.Count == 0) return;
		en = samples.GetEnumerator();
		en.MoveNext();
		T = (Trial)en.Value;
		area = capturepanel.ClientSize;
		columns = area.Width / (T.Tpbox.Width + 10);
		if (columns == 0) columns = 1;
		layout_inuse.WaitOne();
		bool ticking = Scan_interval.Enabled;
		Scan_interval.Stop();
		capturepanel.SuspendLayout();
		capturepanel.AutoScrollPosition = new Point(0, 0);
		capturepanel.AutoScroll = false;
		for (int ix = 0; ix < samples.Count; ix++)
		{
			int x, y;

			samples_inuse.WaitOne();
			foreach (string key in samples.Keys)
			{
				T = (Trial)samples[key];
				if (T.order == ix) break;
			}
			samples_inuse.ReleaseMutex();
			x = ix % columns * (T.Tpbox.Width + 10) + 5;
			y = ix / columns * (T.Tpbox.Height + 10) + 5;
			T.Tpbox.Location = new Point(x, y);
			if (bottom < y) bottom = y;
			Application.DoEvents();
		}
		capturepanel.ResumeLayout(false);
		if (bottom + T.Tpbox.Height > capturepanel.ClientSize.Height)
		{
			capturepanel.AutoScroll = true;
			capturepanel.ScrollControlIntoView(T.Tpbox);
		}
		layout_inuse.ReleaseMutex();
		if (ticking) Scan_interval.Start();
	}

	/// <summary>
	/// Removes every tile from the panel, disposes its Trial and empties samples, holding both
	/// mutexes so no tile can be placed meanwhile.
	/// </summary>
	private void delete_pictures()
	{
		layout_inuse.WaitOne();
		capturepanel.SuspendLayout();
		samples_inuse.WaitOne();
		foreach (string key in samples.Keys)
		{
			Trial T = (Trial)samples[key];
			capturepanel.Controls.Remove(T.Tpbox);
			T.Dispose();
			T = null;
		}
		samples.Clear();
		samples_inuse.ReleaseMutex();
		layout_inuse.ReleaseMutex();
		capturepanel.AutoScroll = false;
		capturepanel.ResumeLayout(false);
		addgraph = false;
	}

	/// <summary>
	/// Keeps the picture area in the image's aspect ratio. Example: client 800×624 with a 24 px
	/// toolbar has ratio 800/600 = 1.33; a 1600×1000 image (1.6) is wider, so the height becomes
	/// 800/1.6 + 24 = 524. A difference of 2 px or less is left alone, so rounding does not keep
	/// resizing. Afterwards the capture panel is resized, the tiles are re-placed while capturing,
	/// and the version window is moved with the form.
	/// </summary>
	private void Focuser_Resize(object sender, System.EventArgs e)
	{
		Size	newsize;
		Size	oldsize;
		int		barheight;

		if (sizeChageing || WindowState == FormWindowState.Minimized) return;
		newsize = ClientSize;
		if (!newsize.Equals(OSIZE))
		{
			sizeChageing = true;
			this.SuspendLayout();
			// oldsize keeps the size before the aspect fix, so the later test can tell that the
			// fix narrowed the window.
			oldsize = newsize;
			barheight = toolStrip1.Height;
			if (mainbitmap != null && originalpicture.Visible)
			{
				if (!ClientSize.Equals(new Size(0, 0)) && mainbitmap != null)
				{
					double windowratio = (double)ClientSize.Width / (double)(ClientSize.Height - barheight);
					double imageratio = (double)mainbitmap.Width / (double)mainbitmap.Height;
					if (imageratio != windowratio)
					{
						if (imageratio < windowratio)
						{
							int width = (int)(imageratio * (newsize.Height - barheight));
							if (Math.Abs(width - newsize.Width) > 2)
								newsize = new Size(width, newsize.Height);
						}
						else
						{
							int height = (int)(newsize.Width / imageratio) + barheight;
							if (Math.Abs(height - newsize.Height) > 2)
								newsize = new Size(newsize.Width, height);
						}
					}
					if (WindowState == FormWindowState.Normal)
					{
						// The handler is detached while ClientSize is set, so this assignment does
						// not re-enter it.
						this.Resize -= new EventHandler(Focuser_Resize);
						ClientSize = newsize;
						this.Resize += new EventHandler(Focuser_Resize);
						this.Invalidate();
					}
					// When the fix narrowed the window, or when maximized, the picture is undocked
					// and placed right under the toolbar; otherwise it is docked to the bottom
					// again and the z-order restored.
					if (oldsize.Width > newsize.Width || WindowState == FormWindowState.Maximized)
					{
						originalpicture.Dock = DockStyle.None;
						originalpicture.Size = new Size(newsize.Width, newsize.Height - barheight);
						originalpicture.Top = barheight;
					}
					else
					{
						if (originalpicture.Dock == DockStyle.None)
						{
							originalpicture.Dock = DockStyle.Bottom;
							Stack_controls();
						}
						originalpicture.Size = new Size(newsize.Width, newsize.Height - barheight);
					}
					if (originalpicture.Image != null)
					{
						originalpicture.Image.Dispose();
						GC.Collect();
					}
					// The overlay gets a fresh copy at the new size; Scope then draws the scope
					// marks over it.
					originalpicture.Image = new Bitmap(mainbitmap);
					_scope_.Location = originalpicture.Location;
					_scope_.Size = originalpicture.Size;
					Scope();
				}
			}
			if (WindowState == FormWindowState.Normal)
			{
				oldsize = newsize;
			}
			capturepanel.Size = new Size(oldsize.Width, oldsize.Height - barheight);
			if (capture_start)
			{
				layout_pictures();
			}
			OSIZE = newsize;
			this.ResumeLayout();
			sizeChageing = false;
		}
		if (Verform != null && Verform.Visible)
		{
			Verform.moveTOposition();
		}
	}

	/// <summary>
	/// Kinds match the authorized file-dialog filter order: 1 ordinary image, 2 FITS, 3 RAW, 4
	/// anything else. Without authorization every file is kind 1, so it is read through GDI+.
	/// </summary>
	private int what_kind(FileInfo fi)
	{
		if (!Authorized) return 1;
		switch (fi.Extension.ToLower())
		{
			case ".bmp":
			case ".jpg":
			case ".jpeg":
			case ".tif":
			case ".tiff":
			case ".png":
				return 1;
			case ".fits":
			case ".fts":
			case ".fit":
				return 2;
			case ".cr2":
			case ".crw":
			case ".nef":
			case ".dng":
				return 3;
			default:
				return 4;
		}
	}

	/// <summary>
	/// Polls the target folder every 500 ms for up to the configured expiration in seconds. A new
	/// file is noticed only when the file count rises above the starting snapshot; the first new
	/// name with a supported extension goes into new_file, with FITS and RAW accepted only when
	/// Authorized. A timer tick outside capture then loads it.
	/// </summary>
	internal void image_wait_worker()
	{
		string[]	before;
		string[]	after;
		int			limit;

		new_file = "";
		if (PCset.current.target_folder == "") return;
		before = Directory.GetFiles(PCset.current.target_folder);
		limit = Environment.TickCount + PCset.current.expiration * 1000;
		while (limit > Environment.TickCount)
		{
			System.Threading.Thread.Sleep(500);
			after = Directory.GetFiles(PCset.current.target_folder);
			if (before.Length < after.Length)
			{
				foreach (string name in after)
				{
					bool found = false;
					foreach (string old in before)
					{
						if (old == name)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						FileInfo fi = new FileInfo(name);
						switch (fi.Extension.ToLower())
						{
							case ".bmp":
							case ".jpg":
							case ".jpeg":
							case ".tif":
							case ".tiff":
							case ".png":
								new_file = name;
								return;
							case ".fits":
							case ".fts":
							case ".fit":
							case ".cr2":
							case ".crw":
							case ".nef":
							case ".dng":
								if (Authorized)
								{
									new_file = name;
									return;
								}
								break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Loads a new reference image, from the dialog or, with sender "AUTO", from new_file. The
	/// disabled toolbar button doubles as a re-entrancy guard and, since block_buttons(false)
	/// disables it, also blocks loading during capture. Capture state, tiles, graphs and the file
	/// table are cleared first, and the scope keeps its relative position: pc (400,300) on an
	/// 800×600 image becomes (800,600) on a 1600×1200 one. The folder and file kind are remembered
	/// for the next dialog.
	/// </summary>
	private void file_menu_input_Click(object sender, System.EventArgs e)
	{
		string		comment;
		double		xrate, yrate;
		FileInfo	fi;

		if (!toolStripButton1.Enabled) return;
		toolStripButton1.Enabled = false;
		if (sender.ToString() == "AUTO" && new_file != "")
		{
			input_file = new_file;
			new_file = "";
		}
		else
		{
			string filter = string.Empty;
			if (Authorized)
				filter = "Image files(*.BMP;*.JPG)|*.bmp;*.jpg;*.jpeg;*.tif;*.tiff;*.png|FITS files(*.FITS)|*.fits;*.fit;*.fts|RAW files(*.CR2;*.NEF)|*.cr2;*.crw;*.nef;*.dng|All files (*.*)|*.*";
			else
				filter = "Image files(*.BMP;*.JPG)|*.bmp;*.jpg;*.jpeg;*.tif;*.tiff;*.png|All files (*.*)|*.*";
			filedia.Filter = filter;
			if (input_file != "")
				filedia.FilterIndex = what_kind(new FileInfo(input_file));
			else
				filedia.FilterIndex = PCset.current.filetype;
			if (Directory.Exists(PCset.current.target_folder))
			{
				filedia.InitialDirectory = PCset.current.target_folder;
			}
			filedia.Multiselect = false;
			filedia.Title = LC.get_massage("基準になる画像を選択して下さい。");
			if (filedia.ShowDialog() != DialogResult.OK)
			{
				toolStripButton1.Enabled = true;
				return;
			}
			input_file = filedia.FileName;
		}
		grapfs_clear();
		FILES.Clear();
		delete_pictures();
		capturepanel.AutoScroll = false;
		capturepanel.Visible = false;
		originalpicture.Visible = true;
		comment = "";
		capture_start = false;
		capturepanel.AutoScroll = false;
		clear_graph(sender, e);
		originalpicture.Visible = true;
		if (dist != null)
		{
			dist.Close();
			dist = null;
		}
		xrate = 0.5;
		yrate = 0.5;
		if (originalpicture.BackgroundImage != null)
		{
			xrate = (double)pc.X / (double)originalpicture.BackgroundImage.Width;
			yrate = (double)pc.Y / (double)originalpicture.BackgroundImage.Height;
		}
		currentfile = input_file;
		pickupfile = "";
		fi = new FileInfo(currentfile);
		Autostart = PositionIndex.get_File_date(fi.FullName, ref comment, Dai1math.xml_path());
		Application.DoEvents();
		if (mainbitmap != null) mainbitmap.Dispose();
		mainbitmap = getImage(currentfile);
		if (mainbitmap == null)
		{
			toolStripButton1.Enabled = true;
			return;
		}
		PCset.current.target_folder = fi.DirectoryName;
		PCset.current.filetype = what_kind(fi);
		if (PCset.current.autofocus)
		{
			if (finder == null)
			{
				finder = new Finder(this);
			}
			// In autofocus mode the scope is capped at a tenth of the image height: height 480
			// with ss 60 gives 48, which adjust_scope makes 40.
			if (mainbitmap.Height / 10 < ss)
			{
				ss = adjust_scope(mainbitmap.Height / 10);
			}
			finder.init(mainbitmap);
		}
		if (originalpicture.BackgroundImage != null)
		{
			originalpicture.BackgroundImage.Dispose();
			GC.Collect();
		}
		// The control shows its own copy, so mainbitmap and the displayed background are disposed
		// on their own.
		originalpicture.BackgroundImage = new Bitmap(mainbitmap);
		write_title();
		pc = new Point((int)(originalpicture.BackgroundImage.Width * xrate),
			(int)(originalpicture.BackgroundImage.Height * yrate));
		reset_this_size();
		block_buttons(true);
		if (Analysis != null)
		{
			Analysis.sample_init(mainbitmap, PCset.current.Hdev, PCset.current.Vdev);
		}
		if (Graph != null)
		{
			Graph.clear_graph();
		}
		toolStripButton1.Enabled = true;
		get_first_image = true;
	}

	/// <summary>
	/// With the left button down, moves the scope centre to the cursor. Control coordinates are
	/// scaled to image pixels (e.X 10 on an 800 px control showing a 1600 px image gives 20), then
	/// clamped to [ss/2, size-1-ss/2], so with ss 60 that 20 becomes 30. In finder mode the first
	/// sample scope whose centre lies within ss/2 of the cursor becomes the selected one.
	/// </summary>
	private void originalpicture_MouseMove(object sender, MouseEventArgs e)
	{
		int	x, y;
		int	halfx, halfy;

		if (mainbitmap == null || Scopebusy) return;
		if (originalpicture.BackgroundImage == null) return;
		if (e.Button == MouseButtons.Left)
		{
			x = e.X * originalpicture.BackgroundImage.Width / originalpicture.Width;
			y = e.Y * originalpicture.BackgroundImage.Height / originalpicture.Height;
			halfx = ss / 2;
			halfy = halfx;
			if (x - halfx < 0)
				x = halfx;
			else if (originalpicture.BackgroundImage.Width <= x + halfx)
				x = originalpicture.BackgroundImage.Width - 1 - halfx;
			if (y - halfy < 0)
				y = halfy;
			else if (originalpicture.BackgroundImage.Height <= y + halfy)
				y = originalpicture.BackgroundImage.Height - 1 - halfy;
			pc = new Point(x, y);
			if (finder != null && finder.SampleScope != null && finder.SampleScope.Length != 0)
			{
				int radius2 = halfx * halfx;
				sampleScope[] scopes = finder.SampleScope;
				for (int ix = 0; ix < scopes.Length; ix++)
				{
					int dx = x - scopes[ix].center.X;
					int dy = y - scopes[ix].center.Y;
					if (dx * dx + dy * dy < radius2)
					{
						finder.Selected = ix;
						break;
					}
				}
			}
			Scope();
		}
	}

	/// <summary>
	/// A click alone moves the scope, the same as a drag.
	/// </summary>
	private void originalpicture_MouseDown(object sender, MouseEventArgs e)
	{
		originalpicture_MouseMove(sender, e);
	}

	/// <summary>
	/// One notch (Delta 120) changes the size by 12 before it is cut down to a multiple of 10: ss
	/// 60 goes to 48, then 40, one way, and to 72, then 70, the other. The result is clamped to
	/// 10..500 and refused if the square would cross the image edge around pc.
	/// </summary>
	private void originalpicture_MouseWheel(object sender, MouseEventArgs e)
	{
		int	size;
		int	halfx, halfy;

		if (mainbitmap == null) return;
		size = ss;
		size -= e.Delta / 10;
		size = size / 10 * 10;
		if (size < 10) size = 10;
		if (size > 500) size = 500;
		halfx = size / 2;
		halfy = halfx;
		if (pc.X - halfx < 0 || mainbitmap.Width <= pc.X + halfx ||
			pc.Y - halfy < 0 || mainbitmap.Height <= pc.Y + halfy)
		{
			size = ss;
		}
		if (ss != size)
		{
			ss = size;
			write_title();
			Scope();
		}
	}

	/// <summary>
	/// Disposes every per-scope graph window and forgets them.
	/// </summary>
	private void grapfs_clear()
	{
		foreach (DictionaryEntry entry in graphs)
		{
			((graph)entry.Value).Dispose();
		}
		graphs.Clear();
	}

	/// <summary>
	/// Ids from 1000 up keep these windows apart from the main graph (-1); each one is offset 10 px
	/// further down and right.
	/// </summary>
	private graph graph_get(int i)
	{
		graph g = new graph(this, i + 1000);
		MoveToScreen(g, get_screen(this), new Point(this.Left + 10 * i, this.Top + 25 + 10 * i), g.ClientSize);
		g.Owner = this;
		return g;
	}

	/// <summary>
	/// In finder mode, opens a graph for the selected sample scope, closing and replacing any
	/// window already open for it. Otherwise, with centering on, moves pc to the centre of mass
	/// found in the ss square around it and clamps it inside the image.
	/// </summary>
	private void originalpicture_DoubleClick(object sender, System.EventArgs e)
	{
		if (PCset.current.autofocus && finder != null)
		{
			if (finder.Selected >= 0)
			{
				graph g = null;
				if (!graphs.ContainsKey(finder.Selected))
				{
					g = graph_get(finder.Selected);
					graphs.Add(finder.Selected, g);
				}
				else
				{
					g = (graph)graphs[finder.Selected];
					g.Close();
					g = graph_get(finder.Selected);
					graphs[finder.Selected] = g;
				}
				g.Show();
				g.Focus();
				g.draw_graph(false, -1, true);
			}
		}
		else
		{
			if (!PCset.current.usecentering || mainbitmap == null) return;
			if (Loupe != null && Loupe.loupeBox != null)
				wb = Loupe.loupeBox.Size;
			else
				wb = loupeDEFsize;
			Point corner = pc;
			corner.Offset(-ss / 2, -ss / 2);
			Trial T = new Trial(mainbitmap, new Rectangle(corner, new Size(ss, ss)), wb, "", PCset.current, false);
			pc = T.get_center(PCset.current.usebrightest, PCset.current.sensitization);
			T.Dispose();
			T = null;
			int halfx = ss / 2;
			int halfy = halfx;
			if (pc.X - halfx < 0)
				pc.X = halfx;
			else if (mainbitmap.Width <= pc.X + halfx)
				pc.X = mainbitmap.Width - 1 - halfx;
			if (pc.Y - halfy < 0)
				pc.Y = halfy;
			else if (mainbitmap.Height <= pc.Y + halfy)
				pc.Y = mainbitmap.Height - 1 - halfy;
			Scope();
		}
	}

	/// <summary>
	/// F1 to F7 run the toolbar actions whether or not an image is loaded. With an image, Ctrl
	/// toggles between the tile panel (only when it has tiles) and the original. PageUp/PageDown
	/// change ss by 10 under the same limits as the wheel. Arrows move the scope 1 px, or 10 px
	/// with Ctrl, clamped inside the image.
	/// </summary>
	private void originalpicture_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
	{
		int	halfx, halfy;
		int	size;
		int	x, y, step;

		switch (e.KeyCode)
		{
			case Keys.F1:
				file_menu_input_Click(sender, new EventArgs());
				return;
			case Keys.F2:
				open_loupe(sender, new EventArgs());
				return;
			case Keys.F3:
				capturestart(sender, new EventArgs());
				return;
			case Keys.F4:
				setting_menu_form_Click(sender, new EventArgs());
				return;
			case Keys.F5:
				setting_menu_control_Click(sender, new EventArgs());
				return;
			case Keys.F6:
				setting_menu_control2_Click(sender, new EventArgs());
				return;
			case Keys.F7:
				setting_menu_control5_Click(sender, new EventArgs());
				return;
		}
		if (mainbitmap == null) return;
		if (e.KeyCode == Keys.ControlKey)
		{
			if (capturepanel.Visible)
			{
				capturepanel.Visible = false;
				originalpicture.Visible = true;
				Scope();
				return;
			}
			if (capturepanel.Controls.Count == 0) return;
			capturepanel.Visible = true;
			originalpicture.Visible = false;
			return;
		}
		if (!originalpicture.Visible) return;
		if (e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown)
		{
			size = ss;
			if (e.KeyCode == Keys.PageUp)
				size += 10;
			else
				size -= 10;
			if (size < 10) size = 10;
			if (size > 500) size = 500;
			halfx = size / 2;
			halfy = halfx;
			if (pc.X - halfx < 0 || mainbitmap.Width <= pc.X + halfx ||
				pc.Y - halfy < 0 || mainbitmap.Height <= pc.Y + halfy)
			{
				size = ss;
			}
			if (ss != size)
			{
				ss = size;
				write_title();
				Scope();
			}
			return;
		}
		if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Up &&
			e.KeyCode != Keys.Right && e.KeyCode != Keys.Down)
			return;
		x = pc.X;
		y = pc.Y;
		step = e.Control ? 10 : 1;
		if (e.KeyCode == Keys.Up)
			y -= step;
		else if (e.KeyCode == Keys.Down)
			y += step;
		else if (e.KeyCode == Keys.Left)
			x -= step;
		else
			x += step;
		halfx = ss / 2;
		halfy = halfx;
		if (x - halfx < 0)
			x = halfx;
		else if (originalpicture.BackgroundImage.Width <= x + halfx)
			x = originalpicture.BackgroundImage.Width - 1 - halfx;
		if (y - halfy < 0)
			y = halfy;
		else if (originalpicture.BackgroundImage.Height <= y + halfy)
			y = originalpicture.BackgroundImage.Height - 1 - halfy;
		pc = new Point(x, y);
		Scope();
	}

	/// <summary>
	/// Zeroing OSIZE makes Focuser_Resize see a changed size and redo the full layout even when the
	/// window size did not change.
	/// </summary>
	private void reset_this_size()
	{
		OSIZE = new Size(0, 0);
		this.OnResize(new EventArgs());
	}

	/// <summary>
	/// Averages, over the finder's sample scopes, the focus value at each scope's optimal level. A
	/// scope counts only when its fit error ×100 is within errorlimit and it has a level (≥ 0);
	/// with limit 3, errors 0.01 and 0.05 give 1 and 5, so only the first counts. The mean error
	/// comes back through error, and both stay double.MinValue when no scope qualifies or the
	/// finder data is missing.
	/// </summary>
	internal double get_mean_focus(out double error)
	{
		double	mean = double.MinValue;

		error = double.MinValue;
		if (finder != null && finder.SampleScope != null &&
			finder.FitError != null && finder.OptimalLevel != null)
		{
			double	focussum = 0.0;
			double	errorsum = 0.0;
			int		count = 0;

			for (int ix = 0; ix < finder.SampleScope.Length; ix++)
			{
				if (finder.FitError[ix] * 100.0 <= PCset.current.errorlimit &&
					finder.OptimalLevel[ix] >= 0)
				{
					focussum += finder.SampleScope[ix].focus[finder.OptimalLevel[ix]];
					errorsum += finder.FitError[ix] * 100.0;
					count++;
				}
			}
			if (count > 0)
			{
				mean = focussum / count;
				error = errorsum / count;
			}
		}
		return mean;
	}

	/// <summary>
	/// Draws the scope marks on a bitmap the size of the control, cleared to the background color
	/// and then made transparent there, so only the marks show over the image. rate maps image
	/// pixels to control pixels: an 800 px control showing a 1600 px image gives 0.5, so ss 60
	/// draws as a 30 px square. In finder mode it draws the finder rings and every sample scope
	/// instead of the single square. Any drawing exception just ends the redraw; the finally always
	/// clears Scopebusy.
	/// </summary>
	internal void Scope()
	{
		if (originalpicture.BackgroundImage == null || mainbitmap == null) return;
		Scopebusy = true;
		Graphics	g = null;
		Bitmap		overlay = null;
		Pen			pen = null;
		try
		{
			Rectangle	rect;
			Point		pt;
			Color		background;
			Color		autocolor;
			Color		scopecolor;
			int			selected = -1;
			double		rate;
			int			scopesize;

			background = get_backgroundcolor();
			autocolor = get_defcolor2();
			scopecolor = get_defcolor();
			overlay = new Bitmap(originalpicture.Width, originalpicture.Height, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(overlay);
			g.Clear(background);
			pen = new Pen(autocolor, 1f);
			rate = (double)originalpicture.Width / (double)mainbitmap.Width;
			scopesize = (int)(capture_start ? wss * rate : ss * rate);
			if (PCset.current.autofocus && finder != null)
			{
				pt = new Point((int)(originalpicture.Width * PCset.current.finder_center.X),
					(int)(originalpicture.Height * PCset.current.finder_center.Y));
				double diagonal = Math.Sqrt((double)(originalpicture.Height * originalpicture.Height +
					originalpicture.Width * originalpicture.Width));
				// Ring radii are fractions of the control diagonal: an 800×600 control has
				// diagonal 1000, so finder_dia_out 0.8 gives an outer radius of 400.
				int inner = (int)(diagonal * PCset.current.finder_dia_in / 2.0);
				int outer = (int)(diagonal * PCset.current.finder_dia_out / 2.0);
				rect = new Rectangle(pt.X - outer, pt.Y - outer, outer * 2, outer * 2);
				g.DrawArc(pen, rect, 0f, 360f);
				if (inner > 0)
				{
					rect = new Rectangle(pt.X - inner, pt.Y - inner, inner * 2, inner * 2);
					g.DrawArc(pen, rect, 0f, 360f);
				}
				if (finder.SampleScope != null && finder.SampleScope.Length != 0)
				{
					using (Font bigfont = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold))
					using (Font smallfont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Bold))
					{
						// Finder samples divided by scope count gives the rounds completed; focus
						// and error numbers appear only after more than two.
						int rounds = finder.Samples.Count / finder.SampleScope.Length;
						foreach (sampleScope scope in finder.SampleScope)
						{
							if (scope.center.X > 0 && scope.center.Y > 0)
							{
								double fiterror = finder.FitError[scope.no] * 100.0;
								// A scope whose fit error exceeds the limit is drawn gray, and the
								// selected one brighter; the pen is reset to the finder color
								// after each scope.
								if (fiterror > PCset.current.errorlimit)
								{
									pen.Color = Color.Gray;
								}
								if (scope.no == finder.Selected)
								{
									pen.Color = grow_some(pen.Color, 100);
								}
								Brush brush = new SolidBrush(pen.Color);
								pt = new Point((int)(scope.center.X * rate) - scopesize / 2 + 1,
									(int)(scope.center.Y * rate) - scopesize / 2 + 1);
								rect = new Rectangle(pt, new Size(scopesize, scopesize));
								g.DrawRectangle(pen, rect);
								pt.Offset(0, -14);
								g.DrawString((scope.no + 1).ToString(), bigfont, brush, pt);
								if (rounds > 2 && finder.OptimalLevel[scope.no] >= 0)
								{
									int level = finder.OptimalLevel[scope.no];
									double focus = scope.focus[level];
									pt.Offset(scopesize / 4, scopesize + 16);
									g.DrawString(focus.ToString("#0.000"), bigfont, brush, pt);
									pt.Offset(10, 13);
									g.DrawString(fiterror.ToString("#0.000"), smallfont, brush, pt);
								}
								pen.Color = autocolor;
								brush.Dispose();
							}
						}
						if (rounds > 2)
						{
							double meanerror;
							double meanfocus = get_mean_focus(out meanerror);
							pt = new Point((int)(originalpicture.Width * PCset.current.finder_center.X),
								(int)(originalpicture.Height * PCset.current.finder_center.Y));
							Color textcolor = meanfocus != double.MinValue ? Color.LightCoral : Color.Gray;
							string focustext = meanfocus != double.MinValue ? meanfocus.ToString("#0.000") : "*****";
							string errortext = meanfocus != double.MinValue ? meanerror.ToString("#0.000") : "*****";
							using (Brush brush = new SolidBrush(textcolor))
							{
								pt.Offset(-30, -20);
								g.DrawString("AVERAGE", bigfont, brush, pt);
								pt.Offset(15, 20);
								g.DrawString(focustext, bigfont, brush, pt);
								pt.Offset(10, 13);
								g.DrawString(errortext, smallfont, brush, pt);
							}
						}
					}
				}
				selected = finder.Selected;
			}
			else
			{
				pt = new Point((int)(pc.X * rate) - scopesize / 2 + 1, (int)(pc.Y * rate) - scopesize / 2 + 1);
				rect = new Rectangle(pt, new Size(scopesize, scopesize));
				g.DrawRectangle(pen, rect);
			}
			// Turns the background color transparent, so no overlay color may match a mark color.
			overlay.MakeTransparent(background);
			if (originalpicture.Image != null)
			{
				originalpicture.Image.Dispose();
				GC.Collect();
			}
			originalpicture.Image = overlay;
			Application.DoEvents();
			if (Loupe != null && Loupe.Visible)
			{
				Loupe_Image(scopecolor, selected);
			}
		}
		catch (Exception)
		{
			return;
		}
		finally
		{
			if (g != null) g.Dispose();
			if (pen != null) pen.Dispose();
			Scopebusy = false;
		}
	}

	/// <summary>
	/// Adds some to each channel, capped at 255: (200,50,0) with 100 gives (255,150,100).
	/// </summary>
	private Color grow_some(Color c, byte some)
	{
		int	r = c.R + some;
		int	gr = c.G + some;
		int	b = c.B + some;

		if (r > 255) r = 255;
		if (gr > 255) gr = 255;
		if (b > 255) b = 255;
		return Color.FromArgb((byte)r, (byte)gr, (byte)b);
	}

	/// <summary>
	/// Fills the loupe from the same ss square, centred on pc or on sample scope no, cut from the
	/// bitmap on screen, which during capture is the latest frame. Nearest-neighbour scaling with a
	/// half-pixel offset keeps each source pixel a sharp block. Tick marks a quarter of the view
	/// long point from each edge to the centre, and the profile graphs are refreshed when shown.
	/// </summary>
	private void Loupe_Image(Color c, int no)
	{
		Point		corner;
		Trial		T;
		Bitmap		view;
		Graphics	g;
		int			markw, markh;
		Pen			pen;

		wb = Loupe.loupeBox.Size;
		if (no < 0 || finder == null || finder.SampleScope == null || finder.SampleScope.Length == 0)
			corner = pc;
		else
			corner = finder.SampleScope[no].center;
		corner.Offset(-ss / 2, -ss / 2);
		T = new Trial((Bitmap)originalpicture.BackgroundImage, new Rectangle(corner, new Size(ss, ss)),
			wb, currentfile, PCset.current, true);
		view = new Bitmap(wb.Width, wb.Height);
		g = Graphics.FromImage(view);
		g.PixelOffsetMode = PixelOffsetMode.Half;
		g.InterpolationMode = InterpolationMode.NearestNeighbor;
		g.DrawImage(T.Tbitmap, new Rectangle(0, 0, view.Width, view.Height),
			new Rectangle(0, 0, T.Tbitmap.Width, T.Tbitmap.Height), GraphicsUnit.Pixel);
		markw = view.Width / 4;
		markh = view.Height / 4;
		pen = new Pen(c, 1f);
		g.DrawLine(pen, 0, view.Height / 2, markw, view.Height / 2);
		g.DrawLine(pen, view.Width - markw, view.Height / 2, view.Width, view.Height / 2);
		g.DrawLine(pen, view.Width / 2, 0, view.Width / 2, markh);
		g.DrawLine(pen, view.Width / 2, view.Height - markh, view.Width / 2, view.Height);
		g.Dispose();
		pen.Dispose();
		if (Loupe.loupeBox.Image != null)
		{
			Loupe.loupeBox.Image.Dispose();
		}
		Loupe.loupeBox.Image = view;
		if (Loupe.Hgraph.Visible)
		{
			Loupe.Hgraph.HorizontalPixel(T.HP);
		}
		if (Loupe.Vgraph.Visible)
		{
			Loupe.Vgraph.VerticalPixel(T.VP);
		}
		// On the loupe's first use with graphs shown, it is hidden and shown once and the vertical
		// profile drawn again.
		if (Loupe.Vgraph.Visible && Loupe.firsttime)
		{
			Loupe.firsttime = false;
			Application.DoEvents();
			Loupe.Hide();
			Application.DoEvents();
			Loupe.Show();
			Loupe.Vgraph.VerticalPixel(T.VP);
		}
		T.Dispose();
	}

	private void file_menu_exit_Click(object sender, System.EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Rebuilt on each popup from the current state, so open/close and on/off pairs share one
	/// handler and only the valid action is offered.
	/// </summary>
	private void contextMenu1_Popup(object sender, System.EventArgs e)
	{
		contextMenu1.MenuItems.Clear();
		if (mainbitmap != null && originalpicture.Visible)
		{
			if (PCset.current.autofocus && !capture_start)
			{
				contextMenu1.MenuItems.Add(LC.get_massage("ファインダー設定"), new EventHandler(open_finder));
			}
			if (Loupe == null || (Loupe != null && !Loupe.Visible))
			{
				contextMenu1.MenuItems.Add(LC.get_massage("ルーペを開く"), new EventHandler(open_loupe));
			}
			if (Loupe != null && Loupe.Visible)
			{
				contextMenu1.MenuItems.Add(LC.get_massage("ルーペを閉じる"), new EventHandler(open_loupe));
				if (!PCset.current.showgraph)
					contextMenu1.MenuItems.Add(LC.get_massage("ルーペにグラフ付ける"), new EventHandler(graph_onoff));
				else
					contextMenu1.MenuItems.Add(LC.get_massage("ルーペにグラフ付けない"), new EventHandler(graph_onoff));
				if (!PCset.current.usecentering)
				{
					contextMenu1.MenuItems.Add(LC.get_massage("センタリングを使用"), new EventHandler(use_cetering));
				}
				else
				{
					contextMenu1.MenuItems.Add(LC.get_massage("センタリングを使用しない"), new EventHandler(use_cetering));
					if (PCset.current.darkpoint)
						contextMenu1.MenuItems.Add(LC.get_massage("輝点を使用"), new EventHandler(dark_point));
					else
						contextMenu1.MenuItems.Add(LC.get_massage("暗点を使用"), new EventHandler(dark_point));
					if (PCset.current.usebrightest)
						contextMenu1.MenuItems.Add(LC.get_massage("単純輝度重心"), new EventHandler(brightest_point));
					else
						contextMenu1.MenuItems.Add(LC.get_massage("最輝点周りの輝度重心"), new EventHandler(brightest_point));
				}
			}
			if (mainbitmap != null && !capture_start)
			{
				contextMenu1.MenuItems.Add(LC.get_massage("キャプチャ開始"), new EventHandler(capturestart));
			}
		}
		if (capture_start)
		{
			contextMenu1.MenuItems.Add(LC.get_massage("キャプチャ終了"), new EventHandler(capturestart));
			if (addgraph)
				contextMenu1.MenuItems.Add(LC.get_massage("付加グラフの消去"), new EventHandler(clear_graph));
			else
				contextMenu1.MenuItems.Add(LC.get_massage("グラフの付加"), new EventHandler(add_graph));
			if (originalpicture.Visible)
			{
				contextMenu1.MenuItems.Add(LC.get_massage("元画像を閉じる"), new EventHandler(close_original));
			}
		}
	}

	/// <summary>
	/// After the modal finder settings dialog, re-initializes the finder on the reference image
	/// with the scope capped at a tenth of the image height, then redraws.
	/// </summary>
	private void open_finder(object sender, System.EventArgs e)
	{
		circles dialog = new circles(this);
		dialog.ShowDialog();
		if (PCset.current.autofocus && mainbitmap != null)
		{
			if (mainbitmap.Height / 10 < ss)
			{
				ss = adjust_scope(mainbitmap.Height / 10);
			}
			if (finder == null)
			{
				finder = new Finder(this);
			}
			finder.init(mainbitmap);
		}
		Scope();
	}

	/// <summary>
	/// Rounds down to a multiple of 10, minimum 10: 48 gives 40 and 7 gives 10.
	/// </summary>
	private int adjust_scope(int size)
	{
		int tens = size / 10;
		if (tens == 0) tens = 1;
		return tens * 10;
	}

	private void open_loupe(object sender, System.EventArgs e)
	{
		if (!Loupe.Visible)
		{
			Loupe.Show();
			Scope();
			toolStripButton6.Text = LC.get_massage("ルーペを閉じる");
			return;
		}
		Loupe.Hide();
		toolStripButton6.Text = LC.get_massage("ルーペを開く");
	}

	/// <summary>
	/// Flips the setting; the loupe is redrawn only when graphs are turned on.
	/// </summary>
	private void graph_onoff(object sender, System.EventArgs e)
	{
		PCset.current.showgraph = !PCset.current.showgraph;
		if (Loupe != null)
		{
			if (!PCset.current.showgraph)
			{
				Loupe.close_graph();
				return;
			}
			Loupe.open_graph();
			Scope();
		}
	}

	private void use_cetering(object sender, System.EventArgs e)
	{
		PCset.current.usecentering = !PCset.current.usecentering;
	}

	private void dark_point(object sender, System.EventArgs e)
	{
		PCset.current.darkpoint = !PCset.current.darkpoint;
	}

	private void brightest_point(object sender, System.EventArgs e)
	{
		PCset.current.usebrightest = !PCset.current.usebrightest;
	}

	/// <summary>
	/// Toggles capture. Calls from other threads are sent to the UI thread, and the disabled
	/// capture button plus the static lock turn away a second call while one runs. Start needs a
	/// loaded reference. It freezes the scope centre and size, the loupe state and the loupe size,
	/// finds thelastfile, and resolves the reference's position through set_info; stopping capture
	/// reloads the reference, restores pc and ss and relayouts. Any exception leaves capture off
	/// with the timer running.
	/// </summary>
	internal void capturestart(object sender, System.EventArgs e)
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new EventHandler(capturestart), new object[] { sender, e });
			return;
		}
		if (!toolStripButton2.Enabled) return;
		lock (capturelock)
		{
			toolStripButton2.Enabled = false;
			try
			{
				string comment = "";
				if (!capture_start)
				{
					// This return still runs the finally, so the capture button comes back.
					if (mainbitmap == null || input_file == "") return;
					string[] files = Directory.GetFiles(PCset.current.target_folder);
					FileInfo input = new FileInfo(input_file);
					string ext = input.Extension.ToLower();
					thelastfile = input_file;
					ArrayList later = new ArrayList();
					Trial T;
					// thelastfile ends as the greatest same-extension path sorting after
					// input_file among files already present: with a004 and a005 beside a003 it is
					// a005; with none it stays input_file.
					for (int ix = 0; ix < files.Length; ix++)
					{
						FileInfo fi = new FileInfo(files[ix]);
						if (fi.Extension.ToLower() == ext && files[ix].CompareTo(input_file) > 0)
						{
							later.Add(files[ix]);
						}
					}
					if (later.Count > 0)
					{
						later.Sort();
						foreach (object name in later)
						{
							thelastfile = name.ToString();
						}
					}
					later.Clear();
					capture_start = true;
					LoupeON = Loupe.Visible;
					wb = Loupe.loupeBox.Size;
					if (PCset.current.autofocus)
					{
						// In finder mode the frozen centre is the selected sample scope's centre.
						if (finder != null && finder.SampleScope.Length != 0)
						{
							pc = finder.SampleScope[finder.Selected].center;
						}
						grapfs_clear();
						if (finder == null) finder = new Finder(this);
						finder.init(mainbitmap);
					}
					else if (Graph == null || (Graph != null && !Graph.Visible))
					{
						setting_menu_control2_Click(sender, e);
					}
					if (dist != null)
					{
						dist.Close();
						dist = null;
					}
					currentfile = input_file;
					capturepanel.AutoScroll = false;
					FILES.Clear();
					delete_pictures();
					wc = pc;
					wss = ss;
					T = get_Trial(mainbitmap, wc, wss, wb, currentfile, PCset.current);
					FIT_pixcels(currentfile, T);
					PositionIndex.read(currentfile, out comment, Dai1math.xml_path());
					// No index comment gives -90, the unset position.
					T.Tposition = comment == "" ? -90.0 : double.Parse(comment);
					FILES.Clear();
					delete_pictures();
					// Run while currentfile equals input_file, so the file table starts from the
					// reference row before the first tick.
					get_new();
					// The timer is stopped because set_info may show a modal dialog.
					Scan_interval.Stop();
					if (set_info(T))
					{
						if (workbitmap != null)
						{
							workbitmap.Dispose();
							workbitmap = null;
						}
						if (!PCset.current.autofocus)
						{
							originalpicture.Visible = false;
							capturepanel.Visible = true;
						}
						toolStripButton2.Text = LC.get_massage("キャプチャ停止");
						toolStripTextBox2.Text = LC.get_massage("キャプチャ中");
						block_buttons(false);
					}
					else
					{
						capture_start = false;
					}
					Scan_interval.Start();
				}
				else
				{
					new_file = "";
					capture_start = false;
					currentfile = input_file;
					if (mainbitmap != null) mainbitmap.Dispose();
					mainbitmap = getImage(currentfile);
					try
					{
						if (originalpicture.BackgroundImage != null)
						{
							originalpicture.BackgroundImage.Dispose();
							GC.Collect();
						}
						originalpicture.BackgroundImage = new Bitmap(mainbitmap);
					}
					catch
					{
					}
					if (!PCset.current.autofocus)
					{
						capturepanel.Visible = false;
						originalpicture.Visible = true;
					}
					pc = wc;
					ss = wss;
					reset_this_size();
					toolStripButton2.Text = LC.get_massage("キャプチャ開始");
					toolStripTextBox2.Clear();
					block_buttons(true);
					Scope();
				}
			}
			catch (Exception ex)
			{
				capture_start = false;
				Scan_interval.Start();
				MessageBox.Show(ex.Message, Btitle);
			}
			finally
			{
				toolStripButton2.Enabled = true;
				write_title();
			}
		}
	}

	/// <summary>
	/// block true enables the input controls and false disables them. The capture button depends
	/// only on whether an image is loaded, so capture can always be stopped, and without
	/// authorization the controller and analysis controls stay off.
	/// </summary>
	internal void block_buttons(bool block)
	{
		toolStripButton1.Enabled = block;
		file_menu_input.Enabled = block;
		folder_clear.Enabled = block;
		if (mainbitmap != null)
		{
			toolStripButton6.Enabled = block;
			toolStripButton2.Enabled = true;
		}
		else
		{
			toolStripButton6.Enabled = false;
			toolStripButton2.Enabled = false;
		}
		toolStripButton3.Enabled = block;
		setting_menu_form.Enabled = block;
		toolStripButton7.Enabled = block;
		setting_menu_control5.Enabled = block;
		if (!Authorized)
		{
			toolStripButton4.Enabled = false;
			setting_menu_control.Enabled = false;
			toolStripButton7.Enabled = false;
			setting_menu_control5.Enabled = false;
		}
	}

	/// <summary>
	/// The loupe is hidden while tiles are shown and returns to its state from capture start
	/// afterwards.
	/// </summary>
	private void capturepanel_VisibleChanged(object sender, System.EventArgs e)
	{
		if (capturepanel.Visible)
		{
			Loupe.Visible = false;
			return;
		}
		Loupe.Visible = LoupeON;
	}

	/// <summary>
	/// Shows the file of a double-clicked tile in place of the reference, keeping a copy of the
	/// current image in refbitmap for close_original and drawing the scope at its frozen position
	/// and size.
	/// </summary>
	private void open_original(object sender, System.EventArgs e)
	{
		if (pickupfile != "")
		{
			if (refbitmap != null) refbitmap.Dispose();
			refbitmap = new Bitmap(mainbitmap);
			if (mainbitmap != null) mainbitmap.Dispose();
			mainbitmap = getImage(pickupfile);
			if (mainbitmap != null)
			{
				if (originalpicture.BackgroundImage != null)
				{
					originalpicture.BackgroundImage.Dispose();
					GC.Collect();
				}
				originalpicture.BackgroundImage = new Bitmap(mainbitmap);
			}
			capturepanel.Visible = false;
			originalpicture.Visible = true;
			pc = wc;
			ss = wss;
			reset_this_size();
			toolStripButton6.Enabled = true;
		}
	}

	/// <summary>
	/// Puts the kept image back into mainbitmap, returns to the tile panel and closes the loupe.
	/// </summary>
	private void close_original(object sender, System.EventArgs e)
	{
		if (refbitmap != null)
		{
			if (mainbitmap != null) mainbitmap.Dispose();
			mainbitmap = new Bitmap(refbitmap);
			refbitmap.Dispose();
			refbitmap = null;
			GC.Collect();
		}
		originalpicture.Visible = false;
		capturepanel.Visible = true;
		reset_this_size();
		toolStripButton6.Enabled = false;
		toolStripButton2.Enabled = true;
		if (Loupe.Visible)
		{
			open_loupe(sender, e);
		}
	}

	private void show_dist(object sender, System.EventArgs e)
	{
		if (dist != null)
		{
			dist.Close();
			dist = null;
			return;
		}
		dist = new distribution(this);
		dist.Owner = this;
		dist.Show();
	}

	/// <summary>
	/// Title shows image size, scope size and folder; with no image it returns "" and leaves the
	/// title as it is.
	/// </summary>
	private string write_title()
	{
		string	folder = "";
		string	title;

		if (input_file != "")
		{
			FileInfo fi = new FileInfo(input_file);
			folder = " Folder=" + fi.DirectoryName;
		}
		title = "";
		if (mainbitmap != null)
		{
			title = Btitle + "  Image size = " + mainbitmap.Width.ToString() + "×" +
				mainbitmap.Height.ToString() + "  Scope Size = " + ss.ToString() + "  " + folder;
			this.Text = title;
		}
		return title;
	}

	/// <summary>
	/// The tile's Name is read as a five-character prefix followed by the file path, and the path
	/// is the samples key.
	/// </summary>
	private void PBox_DoubleClick(object sender, System.EventArgs e)
	{
		string name = ((PictureBox)sender).Name;
		pickupfile = name.Substring(5, name.Length - 5);
		open_original(sender, e);
	}

	/// <summary>
	/// Opens the distribution window only for Trials with histogram data, which FIT_pixcels gives
	/// to FITS files; one window is reused for later clicks.
	/// </summary>
	private void PBox_MouseClick(object sender, MouseEventArgs e)
	{
		string	name = ((PictureBox)sender).Name;
		Trial	T;

		name = name.Substring(5, name.Length - 5);
		T = (Trial)samples[name];
		if (T.dosuu.Length == 0) return;
		if (dist == null)
		{
			dist = new distribution(this);
			MoveToScreen(dist, get_screen(this), new Point(this.Left + 100, this.Top + 100), dist.ClientSize);
			dist.Owner = this;
		}
		dist.draw_graph(T);
		dist.Show();
	}

	/// <summary>
	/// Puts a bottom strip (a quarter of the height) with the horizontal profile and a right strip
	/// (a quarter of the width) with the vertical profile on every tile. The Hgraph/Vgraph name
	/// prefixes are what clear_graph looks for.
	/// </summary>
	private void add_graph(object sender, System.EventArgs e)
	{
		samples_inuse.WaitOne();
		foreach (string key in samples.Keys)
		{
			Trial		T = (Trial)samples[key];
			PictureBox	box = T.Tpbox;
			Label		hlabel = new Label();
			hlabel.Size = new Size(box.ClientSize.Width, box.ClientSize.Height / 4);
			hlabel.BackColor = Color.Transparent;
			hlabel.Name = "Hgraph" + T.Tposition;
			hlabel.Top = box.ClientSize.Height - box.ClientSize.Height / 4;
			hlabel.Left = 0;
			hlabel.Image = HorizontalPixel(T, hlabel);
			Label		vlabel = new Label();
			vlabel.Size = new Size(box.ClientSize.Width / 4, box.ClientSize.Height);
			vlabel.BackColor = Color.Transparent;
			vlabel.Name = "Vgraph" + T.Tposition;
			vlabel.Top = 0;
			vlabel.Left = box.ClientSize.Width - box.ClientSize.Width / 4;
			vlabel.Image = VerticalPixel(T, vlabel);
			box.Controls.Add(vlabel);
			box.Controls.Add(hlabel);
			hlabel.BringToFront();
			Application.DoEvents();
		}
		samples_inuse.ReleaseMutex();
		addgraph = true;
	}

	/// <summary>
	/// A second pass over each tile picks up a graph label skipped when removing the one before it
	/// shifted the collection under the foreach.
	/// </summary>
	private void clear_graph(object sender, System.EventArgs e)
	{
		samples_inuse.WaitOne();
		foreach (string key in samples.Keys)
		{
			PictureBox box = ((Trial)samples[key]).Tpbox;
			for (int pass = 0; pass < 2; pass++)
			{
				foreach (Control ctl in box.Controls)
				{
					if (ctl != null)
					{
						if (ctl.Name.Substring(0, 6) == "Hgraph" || ctl.Name.Substring(0, 6) == "Vgraph")
						{
							ctl.Visible = false;
							box.Controls.Remove(ctl);
							ctl.Dispose();
						}
					}
				}
			}
			Application.DoEvents();
		}
		samples_inuse.ReleaseMutex();
		addgraph = false;
	}

	/// <summary>
	/// Draws the tile's horizontal profile over the bottom quarter of its image. Each row of HP
	/// holds three values, plotted as their sum for the middle half of the rows: 100 rows give rows
	/// 25 to 75. Sums are scaled by height/768, so with a 40 px strip a sum of 384 sits 20 px up. A
	/// dashed line marks the slice value at the current level, and the focus size is printed
	/// right-aligned by 6 px per missing digit.
	/// </summary>
	private Bitmap HorizontalPixel(Trial t, Control lab)
	{
		Graphics	g = null;
		Pen			pen = null;
		PictureBox	box = t.Tpbox;
		Bitmap		image = (Bitmap)box.Image;
		Bitmap		result = new Bitmap(lab.Width, lab.Height, PixelFormat.Format24bppRgb);
		int			strip;
		int			count, from, to;
		double		xrate, yrate;
		int			value;
		Point		p1, p2;
		int			level, slice;
		string		text;
		SolidBrush	brush;
		Font		font;
		int			indent;

		g = Graphics.FromImage(result);
		strip = box.ClientSize.Height / 4 * image.Height / box.ClientSize.Height;
		g.DrawImage(image, new Rectangle(0, 0, result.Width, result.Height),
			new Rectangle(0, image.Height - strip, image.Width, strip), GraphicsUnit.Pixel);
		count = t.HP.Length / 3;
		from = count / 4;
		to = count - from;
		xrate = (double)lab.Width / (double)count;
		yrate = lab.Height / 768.0;
		pen = new Pen(PCset.current.darkpoint ? Color.DarkGray : Color.Silver);
		value = t.HP[from, 0] + t.HP[from, 1] + t.HP[from, 2];
		p1 = new Point((int)(xrate * from), lab.Height - 1 - (int)(value * yrate));
		p2 = p1;
		for (int ix = from; ix <= to; ix++)
		{
			value = t.HP[ix, 0] + t.HP[ix, 1] + t.HP[ix, 2];
			p2 = new Point((int)(xrate * ix), lab.Height - 1 - (int)(value * yrate));
			g.DrawLine(pen, p1, p2);
			p1 = p2;
		}
		level = PCset.current.autolevel ? PCset.current.evalslicelevel : PCset.current.slicelevel;
		slice = t.slice[level];
		p1 = new Point((int)(xrate * from), lab.Height - 1 - (int)(slice * yrate));
		p2 = new Point((int)(xrate * to), lab.Height - 1 - (int)(slice * yrate));
		pen.Dispose();
		pen = new Pen(get_defcolor());
		pen.DashStyle = DashStyle.Custom;
		pen.DashPattern = new float[] { 2.5f, 2.5f };
		g.DrawLine(pen, p1, p2);
		text = t.Tfsize[level].ToString("###0");
		brush = new SolidBrush(Color.Silver);
		font = new Font("Arial", 9f);
		indent = (4 - text.Length) * 6;
		g.DrawString(text, font, brush, new Point(lab.Width - 30 + indent, lab.Height - 17));
		g.Dispose();
		pen.Dispose();
		brush.Dispose();
		font.Dispose();
		return result;
	}

	/// <summary>
	/// Mirror of HorizontalPixel for VP over the right quarter of the tile: rows run down the strip
	/// and values grow leftward from the right edge.
	/// </summary>
	private Bitmap VerticalPixel(Trial t, Control lab)
	{
		Graphics	g = null;
		Pen			pen = null;
		PictureBox	box = t.Tpbox;
		Bitmap		image = (Bitmap)box.Image;
		Bitmap		result = new Bitmap(lab.Width, lab.Height, PixelFormat.Format24bppRgb);
		int			strip;
		int			count, from, to;
		double		yrate, xrate;
		int			value;
		Point		p1, p2;
		int			level, slice;

		strip = box.ClientSize.Width / 4 * image.Width / box.ClientSize.Width;
		g = Graphics.FromImage(result);
		g.DrawImage(image, new Rectangle(0, 0, result.Width, result.Height),
			new Rectangle(image.Width - strip, 0, strip, image.Height), GraphicsUnit.Pixel);
		count = t.VP.Length / 3;
		from = count / 4;
		to = count - from;
		yrate = (double)lab.Height / (double)count;
		xrate = lab.Width / 768.0;
		pen = new Pen(PCset.current.darkpoint ? Color.DarkGray : Color.Silver);
		value = t.VP[from, 0] + t.VP[from, 1] + t.VP[from, 2];
		p1 = new Point(lab.Width - 1 - (int)(value * xrate), (int)(yrate * from));
		p2 = p1;
		for (int ix = from; ix <= to; ix++)
		{
			value = t.VP[ix, 0] + t.VP[ix, 1] + t.VP[ix, 2];
			p2 = new Point(lab.Width - 1 - (int)(value * xrate), (int)(yrate * ix));
			g.DrawLine(pen, p1, p2);
			p1 = p2;
		}
		level = PCset.current.autolevel ? PCset.current.evalslicelevel : PCset.current.slicelevel;
		slice = t.slice[level];
		p1 = new Point(lab.Width - 1 - (int)(slice * xrate), (int)(yrate * from));
		p2 = new Point(lab.Width - 1 - (int)(slice * xrate), (int)(yrate * to));
		pen.Dispose();
		pen = new Pen(get_defcolor());
		pen.DashStyle = DashStyle.Custom;
		pen.DashPattern = new float[] { 2.5f, 2.5f };
		g.DrawLine(pen, p1, p2);
		g.Dispose();
		pen.Dispose();
		return result;
	}

	internal Color get_defcolor()
	{
		return Color.FromArgb(PCset.current.scopecolor[0], PCset.current.scopecolor[1],
			PCset.current.scopecolor[2]);
	}

	internal Color get_defcolor2()
	{
		return Color.FromArgb(PCset.current.autocolor[0], PCset.current.autocolor[1],
			PCset.current.autocolor[2]);
	}

	private Color get_backgroundcolor()
	{
		return Color.FromArgb(PCset.current.backgroundcolor[0], PCset.current.backgroundcolor[1],
			PCset.current.backgroundcolor[2]);
	}

	/// <summary>
	/// The comparison reads the old menu text before setting_menu_control_text(true) overwrites it
	/// with the open text, so the branch follows the state before the click. The controller window
	/// is created once and then only shown or hidden, and it opens disabled while the settings
	/// window is visible.
	/// </summary>
	private void setting_menu_control_Click(object sender, System.EventArgs e)
	{
		if (setting_menu_control.Text == setting_menu_control_text(true))
		{
			if (ctrl == null)
			{
				ctrl = new Controller(this);
				MoveToScreen(ctrl, get_screen(this), PCset.current.Controller_position, ctrl.ClientSize);
				ctrl.Owner = this;
			}
			if (Setting != null && Setting.Visible)
			{
				ctrl.Enabled = false;
			}
			ctrl.Show();
			setting_menu_control_text(false);
			return;
		}
		if (ctrl != null)
		{
			ctrl.Hide();
		}
		setting_menu_control_text(true);
	}

	internal string setting_menu_control_text(bool open)
	{
		string text = LC.get_massage(open ? "電動フォーカスI/Fを開く" : "電動フォーカスI/Fを閉じる");
		setting_menu_control.Text = text;
		toolStripButton4.Text = text;
		return text;
	}

	/// <summary>
	/// The graph window is created new on each open and closed and dropped on close, unlike the
	/// controller.
	/// </summary>
	private void setting_menu_control2_Click(object sender, System.EventArgs e)
	{
		if (setting_menu_control2.Text == setting_menu_control2_text(true))
		{
			Graph = new graph(this, -1);
			MoveToScreen(Graph, get_screen(this), PCset.current.graph_position, PCset.current.graph_size);
			Graph.Owner = this;
			Graph.Show();
			setting_menu_control2_text(false);
			return;
		}
		if (Graph != null)
		{
			Graph.Close();
			Graph = null;
		}
		setting_menu_control2_text(true);
	}

	internal string setting_menu_control2_text(bool open)
	{
		string text = LC.get_massage(open ? "フォーカス評価を開く" : "フォーカス評価を閉じる");
		setting_menu_control2.Text = text;
		toolStripButton5.Text = text;
		return text;
	}

	/// <summary>
	/// setting_menu_control4_text only returns the text, so this handler assigns it to the menu
	/// itself.
	/// </summary>
	private void setting_menu_control4_Click(object sender, System.EventArgs e)
	{
		if (setting_menu_control4.Text == setting_menu_control4_text(true))
		{
			Exif = new Exifviewer(this);
			Exif.Owner = this;
			Exif.Show();
			setting_menu_control4.Text = setting_menu_control4_text(false);
			return;
		}
		if (Exif != null)
		{
			Exif.Close();
			Exif = null;
		}
		setting_menu_control4.Text = setting_menu_control4_text(true);
	}

	internal string setting_menu_control4_text(bool open)
	{
		return LC.get_massage(open ? "エグジフ・ビュアーを開く" : "エグジフ・ビュアーを閉じる");
	}

	/// <summary>
	/// A new analysis window starts from the reference image when one is loaded.
	/// </summary>
	internal void setting_menu_control5_Click(object sender, System.EventArgs e)
	{
		if (setting_menu_control5.Text == setting_menu_control5_text(true))
		{
			Analysis = new analysis(this);
			MoveToScreen(Analysis, get_screen(this), new Point(this.Left + 75, this.Top + 100 + 50), Analysis.ClientSize);
			Analysis.Show();
			if (mainbitmap != null)
			{
				Analysis.sample_init(mainbitmap, PCset.current.Hdev, PCset.current.Vdev);
			}
			setting_menu_control5_text(false);
			return;
		}
		if (Analysis != null)
		{
			Analysis.Close();
			Analysis = null;
		}
		setting_menu_control5_text(true);
	}

	internal string setting_menu_control5_text(bool open)
	{
		string text = LC.get_massage(open ? "フォーカス解析を開く" : "フォーカス解析を閉じる");
		setting_menu_control5.Text = text;
		toolStripButton7.Text = text;
		return text;
	}

	/// <summary>
	/// Only one version window at a time.
	/// </summary>
	private void version_menu_Click(object sender, System.EventArgs e)
	{
		if (Verform != null && Verform.Visible) return;
		Verform = new Version(this, 0);
		Verform.Owner = this;
		Verform.Show();
	}

	private void Focuser_Move(object sender, System.EventArgs e)
	{
		if (Verform != null && Verform.Visible)
		{
			Verform.moveTOposition();
		}
	}

	/// <summary>
	/// After confirmation, deletes every top-level file except .csv files in the target folder; a
	/// file that cannot be deleted is passed over.
	/// </summary>
	private void folder_clear_Click(object sender, System.EventArgs e)
	{
		DirectoryInfo	folder = new DirectoryInfo(PCset.current.target_folder);
		FileInfo[]		files;

		if (!folder.Exists) return;
		if (MessageBox.Show(folder.ToString() + " " + LC.get_massage("全てのファイルを削除して良いですか？"),
			Btitle, MessageBoxButtons.YesNo) != DialogResult.Yes)
			return;
		files = folder.GetFiles("*.*", SearchOption.TopDirectoryOnly);
		for (int ix = 0; ix < files.Length; ix++)
		{
			if (files[ix].Extension.ToLower() != ".csv")
			{
				try
				{
					files[ix].Delete();
				}
				catch
				{
				}
			}
		}
	}

	private void setting_menu_form_Click(object sender, System.EventArgs e)
	{
		if (setting_menu_form.Text == setting_menu_form_text(true))
		{
			Setting = new settingform(this);
			MoveToScreen(Setting, get_screen(this), new Point(this.Left + 100, this.Top + 100 + 75), Setting.ClientSize);
			Setting.Owner = this;
			Setting.Show();
			setting_menu_form_text(false);
			return;
		}
		if (Setting != null)
		{
			Setting.Close();
			Setting = null;
		}
		setting_menu_form_text(true);
	}

	internal string setting_menu_form_text(bool open)
	{
		string text = LC.get_massage(open ? "設定画面を開く" : "設定画面を閉じる");
		setting_menu_form.Text = text;
		toolStripButton3.Text = text;
		return text;
	}

	/// <summary>
	/// Only stores the flag; the next timer tick shows or hides the remote label from it.
	/// </summary>
	internal void remote_state(bool ON)
	{
		remote_ON = ON;
	}

	private void remocon_Click(object sender, System.EventArgs e)
	{
		if (remote == null) return;
		remote.show_client();
	}

	/// <summary>
	/// Opens the controller only when it is not visible, because the toggle handler would otherwise
	/// close it.
	/// </summary>
	internal void Control_Form_Open()
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(Control_Form_Open));
			return;
		}
		if (ctrl == null || (ctrl != null && !ctrl.Visible))
		{
			setting_menu_control_Click(this, new EventArgs());
		}
	}

	/// <summary>
	/// Close goes through Focuser_FormClosing, so the exit confirmation still appears.
	/// </summary>
	internal void Focuser_Close()
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(Focuser_Close));
			return;
		}
		if (ctrl != null)
		{
			ctrl.Dispose();
		}
		Close();
	}

	/// <summary>
	/// Opens the graph only when none exists, for the same reason as Control_Form_Open.
	/// </summary>
	internal void Graph_Form_Open()
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(Graph_Form_Open));
			return;
		}
		if (Graph == null)
		{
			setting_menu_control2_Click(this, new EventArgs());
		}
	}

	internal void Minimized()
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(Minimized));
			return;
		}
		WindowState = FormWindowState.Minimized;
	}

	internal void Normal()
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(Normal));
			return;
		}
		WindowState = FormWindowState.Normal;
	}

	/// <summary>
	/// Static, so capture toggles are serialized across every Focuser instance.
	/// </summary>
	private static object capturelock = new object();
}
}
