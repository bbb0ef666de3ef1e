/*
 * Form that lists, for a folder the user picks, each .jpg file with its name, the date from
 * PositionIndex.get_File_date, and a position text, passing Dai1math.xml_path to that call. Lines
 * are appended to a read-only box, and closing the form updates a menu item's text on the owning
 * Focuser.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace mivoTro
{
    public class Exifviewer : System.Windows.Forms.Form
    {
        private Focuser pForm;

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// F is kept for the Closing handler; the column header is set after InitializeComponent,
        /// so it replaces the designer text.
        /// </summary>
        public Exifviewer(Focuser F)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            pForm = F;

            this.label1.Text = "     ファイル名           撮影時刻        位置情報";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Exifviewer));
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(0, 424);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(408, 24);
			this.button1.TabIndex = 5;
			this.button1.Text = "フォルダ選択";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBox1
			// 
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Font = new System.Drawing.Font("ＭＳ ゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.textBox1.Location = new System.Drawing.Point(0, 16);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(408, 408);
			this.textBox1.TabIndex = 6;
			this.textBox1.Text = "";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("ＭＳ ゴシック", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(408, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "label1";
			// 
			// Exifviewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(406, 444);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Exifviewer";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "  Exif ビュアー";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Exifviewer_Closing);
			this.ResumeLayout(false);

        }
		#endregion
		private void button1_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();

			// Cancelling keeps the previous listing, because the box is cleared only after a
			// folder is chosen.
			if(fbd.ShowDialog() != DialogResult.OK)
			{
				fbd.Dispose();
				return;
			}
			this.textBox1.Text = "";

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(fbd.SelectedPath);
            fbd.Dispose();
            foreach (System.IO.FileInfo fi in di.GetFiles("*.jpg")) 
            {
                // s starts as "?" and is passed by ref, so the line shows "?" unless get_File_date
                // replaces it.
                string s = "?";
                string record = fi.Name + "  ";
                System.DateTime dt = PositionIndex.get_File_date(fi.FullName, ref s, Dai1math.xml_path());
                record = record + dt.ToString("yyyy/MM/dd HH:mm:ss") + "  ";
                record = record + s + "\r\n";
                this.textBox1.Text += record;
				// Moving the caret to the end after each append keeps the newest line in view.
				this.textBox1.Select(this.textBox1.Text.Length,0);
				this.textBox1.ScrollToCaret();
            }
        }

        private void Exifviewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pForm.setting_menu_control4.Text = pForm.setting_menu_control4_text(true);
        }

    }
}
