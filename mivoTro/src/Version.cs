/*
 * Shows the title, version and registration state in one of two modes. Mode 1 is a splash with no
 * border or registration group, which a 2000 ms timer closes after Load. Mode 0 is centred on the
 * main window and keeps the group. register parses the product ID and key and checks them with
 * check_key. Only on a match does it store them, save the settings and set pForm's UserName and
 * Authorized.
 */
namespace mivoTro
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// バージョン情報。mode 1 は起動時のスプラッシュ（しばらくすると自分で閉じる）、
	/// mode 0 はメイン画面の中央に置くバージョン情報画面で、ユーザー登録もここで行う。
	/// </summary>
	public class Version : System.Windows.Forms.Form
	{
	
		// 
		// コントロール変数
		// 
		private Focuser pForm;
		private System.Windows.Forms.Label title;
		private System.Windows.Forms.Label version;
		private System.Windows.Forms.Label user;
		private System.Windows.Forms.GroupBox regist;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox username;
		private System.Windows.Forms.TextBox productID;
		private System.Windows.Forms.TextBox key;
		private System.Windows.Forms.Button register_button;
		private System.Windows.Forms.Label message;
		private System.Windows.Forms.Timer closetimer;

		// 
		// 内部変数
		// 
		private int mode;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;


		public Version(Focuser pForm, int mode)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.pForm = pForm;
			this.mode = mode;
			if (mode == 1)
			{
				// スプラッシュは枠と登録欄なし
				regist.Visible = false;
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				// Cutting the height at regist.Top (88) drops the hidden group's space, so only
				// the title, version and user lines remain.
				ClientSize = new Size(ClientSize.Width, regist.Top);
			}
			change_the_world();
		}

		// 
		// 表示文言の切り替え
		/// --------------------------------------------------------------
		private void change_the_world()
		{
			// Runs after InitializeComponent, so the designer texts exist to be looked up and
			// converted.
			Text = pForm.LC.get_massage(Text);
			pForm.LC.convert(Controls, null);
			title.Text = pForm.Btitle;
			// Each '=' in the version string is shown as a space.
			version.Text = pForm.get_Version().Replace("=", " ");
			show_user();
		}

		private void show_user()
		{
			// Reads pForm's Authorized and UserName, so calling it again after register shows the
			// new name.
			user.Text = pForm.LC.get_massage("登録ユーザー") + " : " +
				(pForm.Authorized ? pForm.UserName : pForm.LC.get_massage("未登録"));
		}

		/// <summary>
		/// 起動時と登録時の照合。キーが製品IDの符号化と一致するときだけ通す。
		/// </summary>
		internal static bool check_key(int activationKEY, int productID)
		{
			// A key passes only if it equals Authorise.encode of the ID's decimal text; ID 123 is
			// checked against encode("123").
			return activationKEY == Authorise.encode(productID.ToString());
		}

		/// <summary>
		/// キーが一致したときだけ保存して Authorized にする。一致しなければ何も保存しない。
		/// </summary>
		internal bool register(string name, string ID, string activationKEY)
		{
			int	id;
			int	code;

			// The check short-circuits, so check_key only runs when both fields parse as integers.
			if (!int.TryParse(ID, out id) || !int.TryParse(activationKEY, out code) || !check_key(code, id))
			{
				message.Text = pForm.LC.get_massage("アクティベーションキーが正しくありません。");
				return false;
			}
			// PutReg writes into PCset.current before SaveAsXML("") writes the default settings
			// file, so the registration is saved along with it.
			Authorise.PutReg(name, code, id, pForm.PCset.current);
			pForm.PCset.SaveAsXML("");
			pForm.UserName = name;
			pForm.Authorized = true;
			message.Text = pForm.LC.get_massage("登録しました。");
			show_user();
			return true;
		}

		/// <summary>
		/// メイン画面の中央に置く
		/// </summary>
		public void moveTOposition()
		{
			// For a main window 800 wide at Left 100 and this form 320 wide, Left becomes 100 +
			// 240 = 340.
			Location = new Point(pForm.Left + (pForm.Width - Width) / 2,
				pForm.Top + (pForm.Height - Height) / 2);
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
			this.components = new System.ComponentModel.Container();
			this.title = new System.Windows.Forms.Label();
			this.version = new System.Windows.Forms.Label();
			this.user = new System.Windows.Forms.Label();
			this.regist = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.username = new System.Windows.Forms.TextBox();
			this.productID = new System.Windows.Forms.TextBox();
			this.key = new System.Windows.Forms.TextBox();
			this.register_button = new System.Windows.Forms.Button();
			this.message = new System.Windows.Forms.Label();
			this.closetimer = new System.Windows.Forms.Timer(this.components);
			this.regist.SuspendLayout();
			this.SuspendLayout();
			// 
			// title
			// 
			this.title.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.title.Location = new System.Drawing.Point(0, 8);
			this.title.Name = "title";
			this.title.Size = new System.Drawing.Size(320, 32);
			this.title.TabIndex = 0;
			this.title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// version
			// 
			this.version.Location = new System.Drawing.Point(0, 44);
			this.version.Name = "version";
			this.version.Size = new System.Drawing.Size(320, 16);
			this.version.TabIndex = 1;
			this.version.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// user
			// 
			this.user.Location = new System.Drawing.Point(0, 64);
			this.user.Name = "user";
			this.user.Size = new System.Drawing.Size(320, 16);
			this.user.TabIndex = 2;
			this.user.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// regist
			// 
			this.regist.Controls.Add(this.label1);
			this.regist.Controls.Add(this.username);
			this.regist.Controls.Add(this.label2);
			this.regist.Controls.Add(this.productID);
			this.regist.Controls.Add(this.label3);
			this.regist.Controls.Add(this.key);
			this.regist.Controls.Add(this.register_button);
			this.regist.Controls.Add(this.message);
			this.regist.Location = new System.Drawing.Point(8, 88);
			this.regist.Name = "regist";
			this.regist.Size = new System.Drawing.Size(304, 150);
			this.regist.TabIndex = 3;
			this.regist.TabStop = false;
			this.regist.Text = "ユーザー登録";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "ユーザー名";
			// 
			// username
			// 
			this.username.Location = new System.Drawing.Point(136, 20);
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size(160, 19);
			this.username.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 46);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "製品ID";
			// 
			// productID
			// 
			this.productID.Location = new System.Drawing.Point(136, 44);
			this.productID.Name = "productID";
			this.productID.Size = new System.Drawing.Size(160, 19);
			this.productID.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 70);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(128, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "アクティベーションキー";
			// 
			// key
			// 
			this.key.Location = new System.Drawing.Point(136, 68);
			this.key.Name = "key";
			this.key.Size = new System.Drawing.Size(160, 19);
			this.key.TabIndex = 5;
			// 
			// register_button
			// 
			this.register_button.BackColor = System.Drawing.Color.WhiteSmoke;
			this.register_button.Location = new System.Drawing.Point(196, 94);
			this.register_button.Name = "register_button";
			this.register_button.Size = new System.Drawing.Size(100, 26);
			this.register_button.TabIndex = 6;
			this.register_button.Text = "登　録";
			this.register_button.UseVisualStyleBackColor = false;
			this.register_button.Click += new System.EventHandler(this.register_button_Click);
			// 
			// message
			// 
			this.message.Location = new System.Drawing.Point(8, 126);
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(288, 16);
			this.message.TabIndex = 7;
			// 
			// closetimer
			// 
			this.closetimer.Interval = 2000;
			this.closetimer.Tick += new System.EventHandler(this.closetimer_Tick);
			// 
			// Version
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(210)))));
			this.ClientSize = new System.Drawing.Size(320, 246);
			this.Controls.Add(this.title);
			this.Controls.Add(this.version);
			this.Controls.Add(this.user);
			this.Controls.Add(this.regist);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Version";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "バージョン情報";
			this.Load += new System.EventHandler(this.Version_Load);
			this.regist.ResumeLayout(false);
			this.regist.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Version EventHandler

		private void Version_Load(object sender, System.EventArgs e)
		{
			if (mode == 1)
			{
				// return skips centring, so the splash keeps its own position.
				closetimer.Start();
				return;
			}
			moveTOposition();
		}

		private void closetimer_Tick(object sender, System.EventArgs e)
		{
			// Stopping first keeps a second tick from calling Close again.
			closetimer.Stop();
			Close();
		}

		private void register_button_Click(object sender, System.EventArgs e)
		{
			// The result is not used; the message label already shows the outcome.
			register(username.Text, productID.Text, key.Text);
		}

		#endregion
	}
}
