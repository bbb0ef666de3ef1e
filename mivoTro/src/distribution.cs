/*
 * Tool window that draws a histogram from a Trial. draw_graph copies its counts and range values,
 * and drawgraph_sub chooses the range to draw. The whole view spans min..max with dashed markers
 * at lower and upper, and the limited view spans lower..upper with no markers. Double-clicking
 * switches views, each resize redraws at the new size, and a user close only hides the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace mivoTro
{
    public class distribution : System.Windows.Forms.Form
    {
        private Focuser pForm;
        private Bitmap Gbitmap;
        private Graphics G;
        /// <summary>
        /// mm[0] is max, mm[1] min, mm[2] upper and mm[3] lower; dd[k] is the count for value mm[1]
        /// + k.
        /// </summary>
        private int[] mm = new int[4];
        private int[] dd = new int[0];
        private bool full = true;
        private string title = "";
        private string pos = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox graphbox;

        public distribution(Focuser F)
        {
            pForm = F;
            // 初期化中のリサイズで描画がタイトルを上書きするため、先に取得する
            title = pForm.LC.get_massage("度数分布");
            InitializeComponent();
        }

        private void distribution_Load(object sender, EventArgs e)
        {
            change_the_world();
        }

		private void change_the_world()
		{
			//フォームのタイトルを取得
			this.Text = pForm.LC.get_massage(this.Text);
			//フォームの全コントロール
			pForm.LC.convert(this.Controls, null);
		}

        private void distribution_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.G != null) G.Dispose();
            if (this.Gbitmap != null) Gbitmap.Dispose();
            if (this.dd != null) dd = null;
            if (this.mm != null) mm = null;
        }

        internal void draw_graph(Trial t)
        {
            // The Trial's arrays are copied, so the plot stays as it is until draw_graph runs
            // again.
            this.dd = new int[t.dosuu.Length];
            t.dosuu.CopyTo(this.dd, 0);
            t.maxmin.CopyTo(this.mm, 0);
            this.pos = t.Tposition.ToString("##0.000");
            drawgraph_sub();
        }

        private void drawgraph(int max, int min, int upper, int lower)
        {
            string dname = "Arial";
            string mname = "MS UI Gothic";
            this.Text = this.title + " Position:" + this.pos + (full ? " whole data" : " limited area");
            string mes1 = pForm.LC.get_massage("輝度");
            string mes2 = pForm.LC.get_massage("頻度");
            int i, dmax, x, y, yy, y2, x0, xx;
            Pen p, p1, p2, p3;
            Font f = null;
            SolidBrush b;
            double ty, tx;
            StringFormat sf;

            // dmax is the tallest count, which sets the vertical scale.
            dmax = 0;
            for (i = 0; i < this.dd.Length; i++)
            {
                if (dmax < this.dd[i]) dmax = this.dd[i];
            }

            x = this.graphbox.ClientSize.Width;
            y = this.graphbox.ClientSize.Height;

            if (G != null) G.Dispose();
            if (Gbitmap != null) Gbitmap.Dispose();

            Gbitmap = new Bitmap(x, y);
            G = Graphics.FromImage(Gbitmap);

            G.Clear(this.BackColor);
            p = new Pen(Color.White);
            p1 = new Pen(Color.LightBlue, 2.0f);
            p2 = new Pen(Color.LightSalmon, 2.0f);
            p3 = new Pen(Color.Silver);

            p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
            p1.DashPattern = new float[] { 2.5f, 2.5f };
            p2.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
            p2.DashPattern = new float[] { 2.5f, 2.5f };

            b = new SolidBrush(Color.Silver);
            sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Near;

            // Margins are 5% of each side: the frame runs from xx to x-xx and from yy to y-2yy,
            // and the bottom strip holds labels. For a 446×211 box, yy = 10 and xx = 22, so the
            // frame spans 22..424 by 10..191.
            yy = 5 * y / 100;
            xx = 5 * x / 100;
            y2 = y - yy * 3;
            x0 = x - xx * 2;
            G.DrawLine(p3, new Point(xx, y - yy * 2), new Point(x - xx, y - yy * 2));
            G.DrawLine(p3, new Point(x - xx, y - yy * 2), new Point(x - xx, yy));
            G.DrawLine(p3, new Point(x - xx, yy), new Point(xx, yy));
            G.DrawLine(p3, new Point(xx, yy), new Point(xx, y - yy * 2));
            f = new Font(mname, (float)(yy / 1.5), FontStyle.Bold);
            G.DrawString(mes1, f, b, new Point(x / 2 - (int)(f.Size*4.0f), y - f.Height), sf);
            sf.FormatFlags = StringFormatFlags.DirectionVertical;
            G.DrawString(mes2, f, b, new Point(0, y / 2 - (int)(f.Size*6.0f)), sf);

            // ty maps counts onto y2 = y - 3yy pixels of height and tx maps value steps onto x0 =
            // x - 2xx pixels of width; e.g. 181 px over dmax 362 gives 0.5 px per count.
            ty = y2 / (double)dmax;
            tx = x0 / (double)(max - min);
            sf.FormatFlags = StringFormatFlags.DirectionVertical;
            f.Dispose();
            f = new Font(dname, (float)(yy / 2.5));
            G.DrawString(min.ToString("#0"), f, b, new Point(xx - (int)f.Size, y - yy * 2 + (int)f.Size / 2), sf);
            G.DrawString(max.ToString("#0"), f, b, new Point(x - xx - (int)f.Size, y - yy * 2 + (int)f.Size / 2), sf);
            x = 0;
            // i indexes dd relative to mm[1] while x counts steps from the left edge; each pass
            // joins the count for i-1 to the count for i. In the whole view min equals mm[1], so i
            // starts at 1.
            for (i = min + 1 - mm[1]; i <= max - mm[1]; i++)
            {
                G.DrawLine(p, new Point(xx + (int)(tx * x), y - (yy * 2 + (int)(ty * this.dd[i - 1]))), new Point(xx + (int)(tx * (x + 1)), y - (yy * 2 + (int)(ty * this.dd[i]))));
                x++;
            }
            if (full)
            {
                // Markers are placed by their offset from mm[1], which is the left edge of the
                // whole view.
                G.DrawLine(p1, new Point(xx + (int)(tx * (lower - mm[1])), y - yy * 2), new Point(xx + (int)(tx * (lower - mm[1])), yy));
                G.DrawLine(p2, new Point(xx + (int)(tx * (upper - mm[1])), y - yy * 2), new Point(xx + (int)(tx * (upper - mm[1])), yy));
            }
            p.Dispose(); p1.Dispose(); p2.Dispose(); p3.Dispose(); b.Dispose(); f.Dispose(); sf.Dispose();
            if(graphbox.Image != null) graphbox.Image.Dispose();
            // Gbitmap stays in use as the shown image until the next draw or until the form
            // closes.
            graphbox.Image = Gbitmap;
        }

        private void graphbox_DoubleClick(object sender, EventArgs e)
        {
            this.full = !this.full;
            drawgraph_sub();
        }

        private void drawgraph_sub()
        {
            if (full)
            {
                drawgraph(mm[0], mm[1], mm[2], mm[3]);
            }
            else
            {
                // upper is passed as max and lower as min, so the axis spans lower..upper.
                drawgraph(mm[2], mm[3], mm[2], mm[3]);
            }
        }

        private void distribution_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close is cancelled and turned into hiding; other closes, such as
            // application exit, go on to FormClosed.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Visible = false;
            }
        }

        private void distribution_Resize(object sender, EventArgs e)
        {
            bool resized = false;
            //タスクバーに格納された状態では何もしない
            if (this.WindowState == FormWindowState.Minimized) { return; }
            //共通の位置調整
            this.SuspendLayout();
            Size sz = this.ClientSize;
            
            // The client size is kept at 200×100 or more, so 150×80 becomes 200×100.
            if (this.ClientSize.Width < 200)
            {
                resized = true;
                sz = new Size(200, this.ClientSize.Height);
            }
            if (this.ClientSize.Height < 100)
            {
                resized = true;
                sz = new Size(sz.Width, 100);
            }

            if (resized)
            {
                // The handler is detached while ClientSize is set, so the assignment does not
                // re-enter this method.
                this.Resize -= new EventHandler(distribution_Resize);
                this.ClientSize = sz;
                this.Resize += new EventHandler(distribution_Resize);
            }
            this.ResumeLayout();
            // 最小サイズにしてから描く
            drawgraph_sub();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.graphbox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.graphbox)).BeginInit();
            this.SuspendLayout();
            // 
            // graphbox
            // 
            this.graphbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphbox.Location = new System.Drawing.Point(0, 0);
            this.graphbox.Name = "graphbox";
            this.graphbox.Size = new System.Drawing.Size(446, 211);
            this.graphbox.TabIndex = 0;
            this.graphbox.TabStop = false;
            this.graphbox.DoubleClick += new System.EventHandler(this.graphbox_DoubleClick);
            // 
            // distribution
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(446, 211);
            this.Controls.Add(this.graphbox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "distribution";
            this.ShowInTaskbar = false;
            this.Text = "度数分布";
            this.Load += new System.EventHandler(this.distribution_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.distribution_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.distribution_FormClosing);
            this.Resize += new System.EventHandler(this.distribution_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.graphbox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
