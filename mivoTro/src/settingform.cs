/*
 * Lets the user edit the current settings in a property grid and choose a release add-in from the
 * files found in the add-in folder. While the form is open, the owner's controller window is
 * disabled. Closing the form refreshes the owner's menu text, enables that window again and saves
 * the settings as XML.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mivoTro
{
	/// <summary>
	/// settingform の概要の説明です。
	/// </summary>
	public class settingform : System.Windows.Forms.Form
	{
		private Focuser pForm;
		private System.Windows.Forms.PropertyGrid grid;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox addin;
		private System.Windows.Forms.Button addin_setup;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public settingform(Focuser pForm)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.pForm = pForm;
			// The grid edits the current settings object in place, so there is no separate apply
			// step.
			grid.SelectedObject = pForm.PCset.current;
			addin.Items.AddRange(sreach_DLLs.get_list(Dai1math.addin_path(), "").ToArray());
			// Setting the selection raises addin_SelectedIndexChanged, which writes the name back
			// to the settings.
			addin.SelectedItem = pForm.PCset.current.releaseAddin;
			// The controller window stays disabled until settingform_FormClosed enables it again.
			if (pForm.ctrl != null) pForm.ctrl.Enabled = false;
			change_the_world();
		}

		// 
		// 表示文言の切り替え
		/// --------------------------------------------------------------
		private void change_the_world()
		{
			Text = pForm.LC.get_massage(Text);
			pForm.LC.convert(Controls, null);
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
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

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.grid = new System.Windows.Forms.PropertyGrid();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.addin = new System.Windows.Forms.ComboBox();
			this.addin_setup = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// grid
			// 
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.Name = "grid";
			this.grid.Size = new System.Drawing.Size(400, 446);
			this.grid.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.addin);
			this.panel1.Controls.Add(this.addin_setup);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 446);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(400, 34);
			this.panel1.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 14);
			this.label1.TabIndex = 0;
			this.label1.Text = "レリーズ用アドイン";
			// 
			// addin
			// 
			this.addin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.addin.Location = new System.Drawing.Point(106, 6);
			this.addin.Name = "addin";
			this.addin.Size = new System.Drawing.Size(180, 20);
			this.addin.TabIndex = 1;
			this.addin.SelectedIndexChanged += new System.EventHandler(this.addin_SelectedIndexChanged);
			// 
			// addin_setup
			// 
			this.addin_setup.Location = new System.Drawing.Point(292, 5);
			this.addin_setup.Name = "addin_setup";
			this.addin_setup.Size = new System.Drawing.Size(104, 24);
			this.addin_setup.TabIndex = 2;
			this.addin_setup.Text = "アドインの設定";
			this.addin_setup.Click += new System.EventHandler(this.addin_setup_Click);
			// 
			// settingform
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(400, 480);
			this.Controls.Add(this.grid);
			this.Controls.Add(this.panel1);
			this.Name = "settingform";
			this.Text = "設定画面";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.settingform_FormClosed);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void addin_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			pForm.PCset.current.releaseAddin = (string)addin.SelectedItem;
			grid.Refresh();
		}

		private void addin_setup_Click(object sender, System.EventArgs e)
		{
			actualrelease REL = new actualrelease("b-SGR", true);
			// Points the release object at the selected file in the add-in folder before
			// connecting and opening its setup.
			REL.path = Dai1math.addin_path() + @"\" + (string)addin.SelectedItem;
			REL.connect = true;
			REL.setup();
		}

		private void settingform_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			pForm.setting_menu_form_text(true);
			if (pForm.ctrl != null) pForm.ctrl.Enabled = true;
			pForm.PCset.SaveAsXML("");
		}
	}
}
