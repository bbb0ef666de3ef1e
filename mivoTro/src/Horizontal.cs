using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mivoTro
{
	/// <summary>
	/// Graph of Colored Mean Pixel
	/// </summary>
	public class Horizontal : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.PictureBox Hgraph;

		// internal property
		internal byte[,] HP;

		#region Windows_standards
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Drawing.Bitmap lB = null;

		public Horizontal()
		{
			InitializeComponent();
			BackColor=Color.White;
			HelpButton=false;
			// Borderless and half transparent so it can sit beside the loupe.
			FormBorderStyle=System.Windows.Forms.FormBorderStyle.None;
			ClientSize=new System.Drawing.Size(200,64);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// dispose bitmap
				if(lB!=null){
					lB.Dispose() ;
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
			this.Hgraph = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.Hgraph)).BeginInit();
			this.SuspendLayout();
			// 
			// Hgraph
			// 
			this.Hgraph.BackColor = System.Drawing.Color.White;
			this.Hgraph.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Hgraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Hgraph.Location = new System.Drawing.Point(0, 0);
			this.Hgraph.Name = "Hgraph";
			this.Hgraph.Size = new System.Drawing.Size(200, 64);
			this.Hgraph.TabIndex = 4;
			this.Hgraph.TabStop = false;
			// 
			// Horizontal
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(200, 64);
			this.ControlBox = false;
			this.Controls.Add(this.Hgraph);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(1, 1);
			this.Name = "Horizontal";
			this.Opacity = 0.5;
			this.ShowInTaskbar = false;
			this.Text = "Horizontal";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Horizontal_Closing);
			((System.ComponentModel.ISupportInitialize)(this.Hgraph)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// draw pixel graph
		/// </summary>
		/// <param name="HP"></param>
		internal void HorizontalPixel(byte[,] HP)
		{
			this.HP = HP;
			draw(HP, false);
		}

		/// <summary>
		/// Draws the three channel profiles of P across the graph; turned, they run down its height
		/// (drawn on the transposed size through a transposing transform).
		/// </summary>
		protected void draw(byte[,] HP, bool turned)
		{
			Graphics g = null;
			Pen pen = null;
			int width = turned ? Hgraph.Height : Hgraph.Width;
			int height = turned ? Hgraph.Width : Hgraph.Height;

			lB=new Bitmap(Hgraph.Width,Hgraph.Height,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			g=Graphics.FromImage(lB);
			g.Clear(Hgraph.BackColor);//原点ではなくpictureboxのサイズを代入
			if (turned) g.Transform = new System.Drawing.Drawing2D.Matrix(0, 1, 1, 0, 0, 0);
			// Maps the sample index to x. For example, a 200 px box with 400 samples gives 0.5 px
			// per sample.
			double ratioH= (double)width/(double)(HP.Length/3);
			// Maps 0–255 to the height. At 64 px, a value of 255 draws at y = 63 − 63 = 0, the top
			// row.
			double ratioV= (double)height/256;

			for(int i=0;i<3;i++){
				switch (i){
					case 0:
						pen = new Pen(Color.Blue);
						break;
					case 1:
						pen = new Pen(Color.Green);
						break;
					case 2:
						pen = new Pen(Color.Red);
						break;
				}
				// Starts at the first sample so the first segment has zero length.
				Point previous=new Point((int)(ratioH*0),height-1-(int)(HP[0,i]*ratioV));

				for (int j=0;j<HP.Length/3;j++){
					Point current =new Point((int)(ratioH*j),height-1-(int)(HP[j,i]*ratioV));

					g.DrawLine(pen,previous,current);
					previous=current;
				}
				pen.Dispose();
			}
			// The old bitmap is released before the new one replaces it.
			if (Hgraph.Image != null){
				Hgraph.Image.Dispose();
			}
			Hgraph.Image=lB;
			g.Dispose();
		}

		/// <summary>
		/// while closing window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Horizontal_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(lB!=null){
				lB.Dispose() ;
			}
		}
	}
}
