using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mivoTro
{
	/// <summary>
	/// Graph of Colored Mean Pixel
	/// </summary>
	public class Vertical : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox Vgraph;

		// internal property
		internal byte[,] VP;

		#region Windows_standards
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Drawing.Bitmap lB = null;

		public Vertical()
		{
			InitializeComponent();
			BackColor=Color.White;
			HelpButton=false;
			// Borderless and half transparent so it can sit beside the loupe.
			FormBorderStyle=System.Windows.Forms.FormBorderStyle.None;
			ClientSize=new System.Drawing.Size(64,200);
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
					// dispose bitmap
					if(lB!=null){
						lB.Dispose() ;
					}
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
			this.Vgraph = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.Vgraph)).BeginInit();
			this.SuspendLayout();
			// 
			// Vgraph
			// 
			this.Vgraph.BackColor = System.Drawing.Color.White;
			this.Vgraph.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Vgraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Vgraph.Location = new System.Drawing.Point(0, 0);
			this.Vgraph.Name = "Vgraph";
			this.Vgraph.Size = new System.Drawing.Size(64, 200);
			this.Vgraph.TabIndex = 4;
			this.Vgraph.TabStop = false;
			// 
			// Vertical
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(64, 200);
			this.ControlBox = false;
			this.Controls.Add(this.Vgraph);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(1, 1);
			this.Name = "Vertical";
			this.Opacity = 0.5;
			this.ShowInTaskbar = false;
			this.Text = "Vertical";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Vertical_Closing);
			((System.ComponentModel.ISupportInitialize)(this.Vgraph)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// draw pixel graph
		/// </summary>
		/// <param name="VP"></param>
		internal void VerticalPixel(byte[,] VP)
		{
			this.VP = VP;
			Graphics g = null;
			Pen pen = null;

			lB=new Bitmap(Vgraph.Width,Vgraph.Height,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			g=Graphics.FromImage(lB);
			g.Clear(Vgraph.BackColor);//原点ではなくpictureboxのサイズを代入
			// Maps the sample index to x. For example, a 200 px box with 400 samples gives 0.5 px
			// per sample.
			// Maps the sample index to y. For example, a 200 px box with 400 samples gives 0.5 px
			// per sample.
			double ratioV= (double)Vgraph.Height/(double)(VP.Length/3);
			// Maps 0–255 to the width, drawn leftward from the right edge toward the loupe. At
			// 64 px, a value of 255 draws at x = 63 − 63 = 0, the left column.
			double ratioH= (double)Vgraph.Width/256;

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
				Point previous=new Point(Vgraph.Width-1-(int)(VP[0,i]*ratioH),(int)(ratioV*0));

				for (int j=0;j<VP.Length/3;j++){
					Point current =new Point(Vgraph.Width-1-(int)(VP[j,i]*ratioH),(int)(ratioV*j));

					g.DrawLine(pen,previous,current);
					previous=current;
				}
			}
			// The old bitmap is released before the new one replaces it.
			if (Vgraph.Image != null){
				Vgraph.Image.Dispose();
			}
			Vgraph.Image=lB;
			g.Dispose();
		}

		/// <summary>
		/// while closing window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Vertical_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(lB!=null){
				lB.Dispose() ;
			}
		}
	}
}
