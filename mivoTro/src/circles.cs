/*
 * Edits the finder circle settings: the centre as fractions of width and height, and the diameters
 * as fractions of the diagonal. The constructor loads PCset.current into four boxes that run 0 to
 * 1 with three decimals and a step of 0.01. OK copies them back into memory only; Cancel leaves
 * the settings unchanged. Finder.init reads the values the next time it runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mivoTro
{
	/// <summary>
	/// ファインダーの円（中心・内径・外径）を設定するダイアログです。
	/// 中心は画像の幅と高さ、径は画像の対角線に対する比です。
	/// </summary>
	public class circles : System.Windows.Forms.Form
	{
		private Focuser pForm;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown centerX;
		private System.Windows.Forms.NumericUpDown centerY;
		private System.Windows.Forms.NumericUpDown dia_in;
		private System.Windows.Forms.NumericUpDown dia_out;
		private System.Windows.Forms.Button accept;
		private System.Windows.Forms.Button cancel;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public circles(Focuser pForm)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.pForm = pForm;
			// NumericUpDown throws for a value outside its 0 to 1 range, so a stored setting above
			// 1 fails here.
			centerX.Value = (decimal)pForm.PCset.current.finder_center.X;
			centerY.Value = (decimal)pForm.PCset.current.finder_center.Y;
			dia_in.Value = (decimal)pForm.PCset.current.finder_dia_in;
			dia_out.Value = (decimal)pForm.PCset.current.finder_dia_out;
			// Translation runs after the values are set, and only changes the texts.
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.centerX = new System.Windows.Forms.NumericUpDown();
			this.centerY = new System.Windows.Forms.NumericUpDown();
			this.dia_in = new System.Windows.Forms.NumericUpDown();
			this.dia_out = new System.Windows.Forms.NumericUpDown();
			this.accept = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.centerX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.centerY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dia_in)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dia_out)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(150, 14);
			this.label1.TabIndex = 0;
			this.label1.Text = "中心の横位置（幅の比）";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(150, 14);
			this.label2.TabIndex = 2;
			this.label2.Text = "中心の縦位置（高さの比）";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 68);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(150, 14);
			this.label3.TabIndex = 4;
			this.label3.Text = "内径（対角線の比）";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(150, 14);
			this.label4.TabIndex = 6;
			this.label4.Text = "外径（対角線の比）";
			// 
			// centerX
			// 
			this.centerX.DecimalPlaces = 3;
			this.centerX.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.centerX.Location = new System.Drawing.Point(164, 8);
			this.centerX.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.centerX.Name = "centerX";
			this.centerX.Size = new System.Drawing.Size(80, 19);
			this.centerX.TabIndex = 1;
			// 
			// centerY
			// 
			this.centerY.DecimalPlaces = 3;
			this.centerY.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.centerY.Location = new System.Drawing.Point(164, 36);
			this.centerY.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.centerY.Name = "centerY";
			this.centerY.Size = new System.Drawing.Size(80, 19);
			this.centerY.TabIndex = 3;
			// 
			// dia_in
			// 
			this.dia_in.DecimalPlaces = 3;
			this.dia_in.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.dia_in.Location = new System.Drawing.Point(164, 64);
			this.dia_in.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.dia_in.Name = "dia_in";
			this.dia_in.Size = new System.Drawing.Size(80, 19);
			this.dia_in.TabIndex = 5;
			// 
			// dia_out
			// 
			this.dia_out.DecimalPlaces = 3;
			this.dia_out.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.dia_out.Location = new System.Drawing.Point(164, 92);
			this.dia_out.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.dia_out.Name = "dia_out";
			this.dia_out.Size = new System.Drawing.Size(80, 19);
			this.dia_out.TabIndex = 7;
			// 
			// accept
			// 
			this.accept.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.accept.Location = new System.Drawing.Point(56, 124);
			this.accept.Name = "accept";
			this.accept.Size = new System.Drawing.Size(88, 24);
			this.accept.TabIndex = 8;
			this.accept.Text = "ＯＫ";
			this.accept.Click += new System.EventHandler(this.accept_Click);
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(156, 124);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(88, 24);
			this.cancel.TabIndex = 9;
			this.cancel.Text = "キャンセル";
			// 
			// circles
			// 
			this.AcceptButton = this.accept;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(252, 156);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.centerX);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.centerY);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.dia_in);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.dia_out);
			this.Controls.Add(this.accept);
			this.Controls.Add(this.cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "circles";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ファインダー設定";
			((System.ComponentModel.ISupportInitialize)(this.centerX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.centerY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dia_in)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dia_out)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The values are stored as entered, without saving to a file. With dia_in above dia_out,
		/// Finder.init's test inner &lt;= r &lt;= outer matches no point.
		/// </summary>
		private void accept_Click(object sender, System.EventArgs e)
		{
			// Cast to float because PointF holds single-precision coordinates.
			pForm.PCset.current.finder_center = new PointF((float)centerX.Value, (float)centerY.Value);
			pForm.PCset.current.finder_dia_in = (double)dia_in.Value;
			pForm.PCset.current.finder_dia_out = (double)dia_out.Value;
		}
	}
}
