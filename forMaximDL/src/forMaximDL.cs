/*
 * Drives the MaxIm CCD camera through late-bound COM calls and also serves as a small settings
 * dialog for the save folder, the file-name prefix and the binning. The constructor loads saved
 * settings from XML and, when asked, creates the COM object from its ProgID. Each maxim_ wrapper
 * checks that both the type and the object exist before it calls through reflection. release
 * starts a release_thread, which records the current binning, applies the configured binning,
 * exposes with retries, polls until the image is ready, saves it as a timestamped FIT file and
 * then reapplies the recorded binning. setup shows the form and runs a message loop until Accept
 * or Close hides it, and reports whether settings were saved.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace mivoTro
{
    //================================================
    // This core file supports asynchronous
    // exposures by moving the long loop in the original
    // core file to its own thread (if the hardware can
    // support it).  This version is restricted to 
    // MaxIm only
    //================================================

    public class forMaximDL : protoRelease
    {
        private const string progID = "MaxIm.CCDCamera";
        /// <summary>
        /// Assigned to inifile in the constructor before LoadFromXML runs, so settings are read and
        /// saved under this name.
        /// </summary>
        private const string filename = "forMAXimDL.xml";
        //
        private System.Type type;
        /// <summary>
        /// Stays null if creation fails, and dispose sets it back to null after releasing it, so
        /// every wrapper falls back to its default result.
        /// </summary>
        private object COM;
        /// <summary>
        /// The worker started by release; while it is alive, further releases are refused.
        /// </summary>
        private Thread rel_thrd = null;
        private bool make_inst;
        //
        private bool dirty = false;
        internal settings setting = new settings();
        /// <summary>
        /// Passed unchanged as the light argument of every Expose call.
        /// </summary>
        private int light_fram = 1;
        //
        internal int XBIN = 1;
        internal int YBIN = 1;
        private string last_file = "";
        //---
        public forMaximDL(string xmlpath, bool inst)
        {
            InitializeComponent();
            // Form height is the caption height plus three border heights, plus the bottom edge of
            // button2, plus a 20-pixel margin; with a caption of 20 and a border of 1, a is 23,
            // button2 ends at 94 + 23 = 117, and Height becomes 23 + 117 + 20 = 160.
            int a = SystemInformation.ToolWindowCaptionHeight + SystemInformation.BorderSize.Height * 3;
            Height = a + button2.Top + button2.Height + 20;
            //
            dll_folder = xmlpath;
            make_inst = inst;
            inifile = filename;
            // LoadFromXML returns an object of the type passed in, and it replaces the defaults
            // built by the settings constructor.
            setting = (settings)LoadFromXML(setting.GetType());
            //
            if (make_inst)
            {
                // An unknown ProgID or a failed creation is caught here and only a message is
                // shown, leaving COMok false.
                try
                {
                    type = Type.GetTypeFromProgID(progID);
                    COM = Activator.CreateInstance(type);
                }
                catch (Exception) { MessageBox.Show("MaxIm.CCDCamera not found.", this.Text); }
            }
        }
        #region maxim_command
        private bool COMok { get { return (type != null && COM != null); } }
        private bool maxim_linkabled
        {
            get
            {
                if (!COMok) return false;
                // LinkEnabled is read by reflection and unboxed to bool, so the link state is
                // queried fresh on every access.
                return (bool)type.InvokeMember("LinkEnabled", System.Reflection.BindingFlags.GetProperty, null, COM, null);
            }
            set { if (COMok) type.InvokeMember("LinkEnabled", System.Reflection.BindingFlags.SetProperty, null, COM, new object[] { value } ); }
        }
        private bool maxim_hasfilterwheel
        {
            get
            {
                if (!COMok) return false;
                return (bool)type.InvokeMember( "HasFilterWheel", System.Reflection.BindingFlags.GetProperty, null, COM, null );
            }
        }
        private short maxim_binx
        {
            get
            {
                // Without COM this returns 0, which save_binning treats as an invalid binning.
                if (!COMok) return 0;
                return (short)type.InvokeMember( "BinX", System.Reflection.BindingFlags.GetProperty, null, COM, null );
            }
            set
            {
                if (COMok) type.InvokeMember( "BinX", System.Reflection.BindingFlags.SetProperty, null, COM, new object[] { value } );
            }
        }
        private short maxim_biny
        {
            get
            {
                if (!COMok) return 0;
                return (short)type.InvokeMember( "BinY", System.Reflection.BindingFlags.GetProperty, null, COM, null );
            }
            set
            {
                if (COMok) type.InvokeMember( "BinY", System.Reflection.BindingFlags.SetProperty, null, COM, new object[] { value } );
            }
        }
        private bool maxim_xybinning
        {
            get
            {
                if (!COMok) { return false; }
                return (bool)type.InvokeMember("XYBinning", System.Reflection.BindingFlags.GetProperty, null, COM, null);
            }
        }
        private bool maxim_imageready
        {
            get
            {
                if (!COMok) { return false; }
                return (bool)type.InvokeMember("ImageReady", System.Reflection.BindingFlags.GetProperty, null, COM, null);
            }
        }
        /// <summary>
        /// The exposure time is sent as double and the light flag as short, while the filter number
        /// is sent as int.
        /// </summary>
        private bool maxim_expose(int t, int light, int filter)
        {
            if (!COMok) { return false; }
            return (bool)type.InvokeMember("Expose", System.Reflection.BindingFlags.InvokeMethod, null, COM, new object[] { (double)t, (short)light, filter });
        }
        /// <summary>
        /// Used when no filter is selected or the camera reports no filter wheel.
        /// </summary>
        private bool maxim_expose(int t, int light)
        {
            if (!COMok) { return false; }
            return (bool)type.InvokeMember("Expose", System.Reflection.BindingFlags.InvokeMethod, null, COM, new object[] { (double)t, (short)light });
        }
        private bool maxim_savelmage(string file)
        {
            if (!COMok) { return false;}
            return (bool)type.InvokeMember("SaveImage", System.Reflection.BindingFlags.InvokeMethod, null, COM, new object[] { file });
        }
        #endregion
        /// <summary>
        /// Hides the form as soon as it loads, so only setup makes it visible.
        /// </summary>
        private void test_Load(object sender, EventArgs e)
        {
            Visible = false;
        }
        /// <summary>
        /// Stops a running release thread, drops the camera link, releases the COM object and
        /// finally disposes the form.
        /// </summary>
        public override void dispose()
        {
            if ((rel_thrd != null) && (rel_thrd.IsAlive))
            {
                rel_thrd.Abort();
            }
            if (COM != null)
            {
                // Goes through the connect setter, which writes LinkEnabled false on the camera.
                if (connect) connect = false;
                try { System.Runtime.InteropServices.Marshal.ReleaseComObject(COM); }
                catch { }
                COM = null;
            }
            Dispose(true);
        }
        private void pick_file()
        {
            if (last_file != "")
            {
                FileInfo info = new FileInfo(last_file);
                if (info.Exists)
                {
                    FileStream reader = info.OpenRead();
                    Bitmap bmp = new Bitmap(reader);
                    reader.Close();
                    bmp.Dispose();
                }
            }
        }
        #region override_method
        /// <summary>
        /// Passes straight through to filter_no; expose uses the filter-wheel overload only when
        /// this is 0 or more.
        /// </summary>
        public override int filter { get { return filter_no; } set { filter_no = value; } }
        //---
        public override bool release(int sec)
        {
            //
            // at this point need to kick off separate thread
            // to do the REAL work so that ui doesn't get locked up
            //
            if (!connect) return false;
            // Only one exposure may run at a time, so this returns false while the previous worker
            // is alive.
            if ((rel_thrd != null) && (rel_thrd.IsAlive)) return false;
            //
            release_thread rt = new release_thread( this, sec );
            // The work runs on its own thread so the caller is not blocked; true means only that
            // the thread started, not that an image was saved.
            rel_thrd = new Thread( new ThreadStart( rt.do_it ) );
            rel_thrd.Start();
            return true;
        }
        //---
        public override bool connect
        {
            get
            {
                // Each read asks the camera for LinkEnabled and caches the answer in connected;
                // with no COM object it reports false.
                if (COM != null) { connected = maxim_linkabled; }
                else { connected = false; }
                return connected;
            }
            set
            {
                if (COM != null)
                {
                    // The new value is written and then read back, so connected shows the state
                    // the camera accepted.
                    maxim_linkabled = value;
                    connected = maxim_linkabled;
                }
            }
        }
        //---
        public override bool setup()
        {
            // Copies the stored settings into the controls before the form is shown, discarding
            // any edits left from a previous Close.
            set_settings();     // setting -> setting dialog box
            Visible = true;
            //
            if (!mylocation.Equals(new Point(0, 0)))
            {
                //
                //  if mylocation has been set before, use it to position the child
                Location = mylocation;
                //
            }
            // Acts as a modal wait: the message loop is pumped every 100 ms until button1_Click or
            // button2_Click hides the form.
            while (Visible)
            {
                // loop until a button is pressed to make the dialog box close
                Application.DoEvents();     // to avoid "hang up of user interface, issue the system command!"
                Thread.Sleep(100);          // to wait for a while(0.1sec)
            }
            return dirty;
        }
        #endregion
        #region interaction
        private void button1_Click(object sender, EventArgs e)
        {
            // Saves only when a control differs from the stored value, then hides the form, ending
            // the loop in setup.
            save_settings();
            Visible = false;    // break the loop in setup method.
        }
        //---
        private void button2_Click(object sender, EventArgs e)
        {
            Visible = false;    // break the loop in setup method.
        }
        //---
        private void test_Click(object sender, EventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Copies the three controls back into setting, writes the XML and marks dirty only when
        /// is_dirty finds a difference; the binning decimal is cast to int.
        /// </summary>
        private void save_settings()
        {
            if (is_dirty())
            {
                setting.Folder = textBox1.Text;
                setting.Filename = textBox2.Text;
                //
                setting.binning = (int)numericUpDown1.Value;
                SaveAsXML(setting, setting.GetType());
                dirty = true;
            }
        }
        //---
        private void set_settings()
        {
            textBox1.Text = setting.Folder;
            textBox2.Text = setting.Filename;
            //
            numericUpDown1.Value = setting.binning;
        }
        //---
        private bool is_dirty()
        {
            // Returns true when any of the three controls differs from the stored values, for
            // example a binning changed from 1 to 2.
            if (textBox1.Text != setting.Folder ||
                textBox2.Text != setting.Filename ||
                numericUpDown1.Value != setting.binning)
            {
                return true;
            }
            return false;
        }
        //---
        public class settings
        {
            /// <summary>
            /// The default folder is Temp under the Personal folder; it is not created here, but
            /// save_image creates the folder when it is missing.
            /// </summary>
            public string Folder;
            public string Filename;
            public int binning;
            public settings()
            {
                // This class is supposed to be used with the protoRelease.SaveAsXML and LoadFromXML methods,
                // to read and write the application state between running instances.
                Folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Temp";
                Filename = "sample_";
                binning = 1;
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Only an OK result replaces the folder text, and the change is stored only when
            // Accept is pressed.
            if (folderBrowser.ShowDialog() == DialogResult.OK)
                textBox1.Text = folderBrowser.SelectedPath;
        }
        //
        internal bool expose( int sec )
        {
            // With filter_no at -1 the two-argument Expose is used; with filter_no at 2 on a
            // camera that reports a wheel, filter 2 is passed; without COM the result is false.
            if (COM != null)
            {
                if ((filter_no >= 0) && maxim_hasfilterwheel)
                {
                    return maxim_expose( sec, light_fram, filter_no );
                }
                return maxim_expose( sec, light_fram );
            }
            return false;
        }
        //
        internal bool imageready()
        {
            return (COM != null) && maxim_imageready;
        }
        //
        internal bool save_image(string folder, string file)
        {
            if (COM != null)
            {
                DirectoryInfo dirs = new DirectoryInfo(folder);
                if (!dirs.Exists)
                {
                    dirs.Create();
                }
                // The name is the prefix followed by twelve digits of two-digit year, month, day,
                // hour, minute and second, plus ".fit"; two saves within the same second produce
                // the same name.
                string fname = file + DateTime.Now.ToString("yyMMddHHmmss") + ".fit";
                fname = folder + "\\" + fname;
                bool ret = maxim_savelmage(fname);
                if (ret)
                {
                    // last_file records the full path only after SaveImage reports success.
                    last_file = fname;
                }
                return ret;
            }
            return false;
        }

        //
        // The "save_binning" and "restore_binning" methods are
        // required when the desired saved image binning differs
        // from the camera binning in effect before the release.
        internal bool save_binning()
        {
            // Both axes must read above 0 to count as valid; otherwise XBIN and YBIN fall back to
            // 1 and false is returned, which makes release_thread stop before exposing.
            if (COM != null)
            {
                XBIN = maxim_binx;
                YBIN = maxim_biny;
                if ((XBIN > 0) && (YBIN > 0))
                {
                    return true;
                }
                XBIN = YBIN = 1;
                return false;
            }
            return( false );
        }
        //---
        internal void restore_binning( int x, int y )
        {
            if (COM != null)
            {
                // The X binning is always written, while the Y binning is written only when the
                // camera reports XYBinning, meaning the axes can differ.
                maxim_binx = (short)x;
                if (maxim_xybinning)
                {
                    maxim_biny = (short)y;
                }
            }
        }
        //

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.test = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(80, 14);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(180, 21);
            this.textBox1.TabIndex = 0;
            this.textBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Folder";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "File name";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(80, 39);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(180, 21);
            this.textBox2.TabIndex = 2;
            this.textBox2.TabStop = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(80, 94);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "Accept";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(198, 94);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(72, 23);
            this.button2.TabIndex = 7;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // test
            // 
            this.test.Location = new System.Drawing.Point(279, 37);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(59, 23);
            this.test.TabIndex = 25;
            this.test.Text = "test";
            this.test.UseVisualStyleBackColor = true;
            this.test.Visible = false;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(279, 12);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(59, 23);
            this.button3.TabIndex = 26;
            this.button3.TabStop = false;
            this.button3.Text = "select";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(80, 64);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(33, 21);
            this.numericUpDown1.TabIndex = 27;
            this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 66);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 15);
            this.label3.TabIndex = 28;
            this.label3.Text = "Binning";
            // 
            // forMaximDL
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(354, 136);
            this.ControlBox = false;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.test);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "forMaximDL";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Maxim DL control setting";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.test_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private TextBox textBox1;
        private Label label1;
        private Label label2;
        private TextBox textBox2;
        private Button button1;
        private Button button2;
        private Button test;
        private Button button3;
        private FolderBrowserDialog folderBrowser;
        private NumericUpDown numericUpDown1;
        private Label label3;
      
    }
    //
    internal class release_thread
    {
        /// <summary>
        /// Holds the form and the exposure length passed from release, and runs the whole capture
        /// sequence on the worker thread.
        /// </summary>
        private forMaximDL parent;
        private int sec;
        /// <summary>
        /// Outcome of the last step do_it reached; it is false after any early exit.
        /// </summary>
        internal bool result = false;
        internal release_thread( forMaximDL parent, int sec )
        {
            this.parent = parent;
            this.sec = sec;
        }
        //
        internal void do_it()
        {
            //
            // we get here via kick off of new thread from release
            result = false;
            // A length of zero or less, or no camera link, makes the worker do nothing and leaves
            // result false.
            if ((sec > 0) && parent.connect)
            {
                result = parent.save_binning();
                //
                if (!result) return;
                // The configured binning from the settings dialog is applied to both axes for this
                // exposure.
                parent.restore_binning( parent.setting.binning, parent.setting.binning );
                //
                int retry = 5;
                do
                {
                    try
                    {
                        result = parent.expose( sec );
                    }
                    catch
                    {
                        result = false;
                    }
                    retry--;
                    if (!result)
                    {
                        parent.connect = false;
                        Thread.Sleep( 100 );
                        parent.connect = true;
                    }
                }
                while ((!result) && (retry > 0));
                // After five failed attempts the recorded binning is reapplied and the user is
                // told, and no image is awaited.
                if (!result)
                {
                    parent.restore_binning( parent.XBIN, parent.YBIN );
                    // MaxIm is seriously messed up - and there is nothing we can do about it
                    // at this level.  Instead, throw a message box
                    MessageBox.Show( "Driver was disconnected." );
                    return;
                }
                //
                do
                {
                    // The camera is polled every 100 ms until it reports the image ready, or
                    // until its link drops.
                    Thread.Sleep( 100 );
                    Application.DoEvents();
                    result = parent.connect;
                }
                while (result && !parent.imageready());
                // A link that drops while waiting ends the worker at once, so nothing is saved and
                // the recorded binning is not reapplied.
                if (!result) return;
                try
                {
                    // Exceptions from creating the folder or from SaveImage turn into a false
                    // result.
                    result = parent.save_image( parent.setting.Folder, parent.setting.Filename );
                }
                catch
                {
                    result = false;
                }
                // The recorded binning is reapplied whether or not the save succeeded.
                parent.restore_binning( parent.XBIN, parent.YBIN );
            }
        }
    }
}
