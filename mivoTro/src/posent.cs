/*
 * Shows a small top-most dialog where the user enters a position, and returns the result through
 * pForm.PS_pos. Accepting stores the entered value; Escape, once confirmed, stores
 * double.MaxValue. The starting value is inival, replaced by the controller's current position
 * when an origin is set, and every caption is translated through LC.
 */
namespace mivoTro
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Data;
	using System.Windows.Forms;
	using ASCOM;
	using ASCOM.DriverAccess;

	/// <summary>
	/// Frm_PosEntry の概要の説明です。
	/// </summary>
	public class posent : System.Windows.Forms.Form
	{
	
		// 
		// コントロール変数
		// 
		private Focuser pForm;
		/// <summary>
		/// Shows three decimal places; its minimum is set in InitializeComponent.
		/// </summary>
		private System.Windows.Forms.NumericUpDown pos;
		private System.Windows.Forms.Button accept;
		private System.Windows.Forms.Label label1;

		// 
		// 内部変数
		// 

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;


		public posent(Focuser pForm, double inival)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.pForm=pForm;
			// NumericUpDown throws if the value lies outside its Minimum and Maximum, so inival
			// must fit that range.
			pos.Value = (decimal)inival;
			if (pForm.ctrl != null) {
				settings setval = pForm.ctrl.setval;
				// The controller position replaces inival only once an origin has been detected.
				if (pForm.ctrl!= null && setval.is_org)
					pos.Value = (decimal)setval.Dcurrent_position;
			}
			change_the_world();
		}

		// 
		// 表示文言の切り替え
		/// --------------------------------------------------------------
		private void change_the_world()
		{
			// 親画面のメンバーのためPublicな変数が必要
			// キャプション
			Text = pForm.LC.get_massage(Text);
			// Translates the text of every child control as well as the caption.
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
			this.pos = new System.Windows.Forms.NumericUpDown();
			this.accept = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pos)).BeginInit();
			this.SuspendLayout();
			// 
			// pos
			// 
			this.pos.DecimalPlaces = 3;
			this.pos.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.pos.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.pos.Location = new System.Drawing.Point(1, 12);
			this.pos.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.pos.Name = "pos";
			this.pos.Size = new System.Drawing.Size(104, 31);
			this.pos.TabIndex = 0;
			this.pos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.pos.KeyDown += new System.Windows.Forms.KeyEventHandler(this.posent_KeyDown);
			// 
			// accept
			// 
			this.accept.BackColor = System.Drawing.Color.WhiteSmoke;
			this.accept.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.accept.Location = new System.Drawing.Point(111, 13);
			this.accept.Name = "accept";
			this.accept.Size = new System.Drawing.Size(104, 32);
			this.accept.TabIndex = 2;
			this.accept.Text = "決　定";
			this.accept.UseVisualStyleBackColor = false;
			this.accept.Click += new System.EventHandler(this.accept_Click);
			this.accept.KeyDown += new System.Windows.Forms.KeyEventHandler(this.accept_KeyDown);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(-1, -1);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 14);
			this.label1.TabIndex = 3;
			this.label1.Text = "中止する場合は「Esc」キーを押します";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// posent
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(210)))));
			this.ClientSize = new System.Drawing.Size(216, 46);
			this.ControlBox = false;
			this.Controls.Add(this.accept);
			this.Controls.Add(this.pos);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "posent";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "位置情報入力";
			this.TopMost = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.posent_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pos)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Frm_posent EventHandler

		private void posent_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Return:
					// Enter only moves focus to the accept button; a second Enter, handled by
					// accept_KeyDown, confirms.
					accept.Select();
					break;
				case Keys.Escape:
					if (MessageBox.Show(pForm.LC.get_massage("キャプチャを終了してもいいですか。"),Text, MessageBoxButtons.YesNo) == DialogResult.Yes) {
						// double.MaxValue tells the caller that entry was cancelled rather than
						// given a position.
						pForm.PS_pos = double.MaxValue;
						Close();
					}
					break;
			}
		}

		private void accept_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Return)
				accept_Click(sender, new System.EventArgs());
		}

		private void accept_Click(object sender, System.EventArgs e) {
			// Stores the control's decimal value as a double before closing.
			pForm.PS_pos = (double)pos.Value;
			Close();
		}

		#endregion
	}
}
