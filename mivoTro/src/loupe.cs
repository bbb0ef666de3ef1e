/*
 * Square magnifier tool window for a Focuser that shows an image stretched in loupeBox, with two
 * graph windows: a Horizontal just below and a Vertical just to the right. Its side is kept
 * between 100 and 500 pixels whether it is dragged, wheeled or resized with PageUp/PageDown. Each
 * wheel or key resize asks the parent to redraw through Scope. The graphs are created on Load,
 * repositioned on every move or resize, shown only while the loupe is visible and the parent's
 * showgraph setting is on, and closed with the loupe.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mivoTro
{
    /// <summary>
    /// for precisefocus and marker view.
    /// </summary>
    public class loupe : System.Windows.Forms.Form
    {
        internal System.Windows.Forms.PictureBox loupeBox;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Owning window; its settings supply the starting size and the showgraph flag.
        /// </summary>
        private Focuser parent = null;

        internal Horizontal Hgraph;
        internal Vertical Vgraph;

        internal bool firsttime = true;

        /// <summary>
        /// Construct magnifing Tool
        /// </summary>
        /// <param name="F"></param>
        public loupe(Focuser F)
        {
            //Required when initialize
            InitializeComponent();
            parent = F;
            this.Visible = false;
            BackColor = Color.Black;
            HelpButton = false;
            // Starts as a square of DEFloupe pixels.
            ClientSize = new System.Drawing.Size(F.PCset.current.DEFloupe, F.PCset.current.DEFloupe);

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.loupeBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.loupeBox)).BeginInit();
            this.SuspendLayout();
            // 
            // loupeBox
            // 
            this.loupeBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loupeBox.Location = new System.Drawing.Point(0, 0);
            this.loupeBox.Name = "loupeBox";
            this.loupeBox.Size = new System.Drawing.Size(198, 198);
            this.loupeBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.loupeBox.TabIndex = 0;
            this.loupeBox.TabStop = false;
            this.loupeBox.DoubleClick += new System.EventHandler(this.loupeBox_DoubleClick);
            this.loupeBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.loupeBox_MouseWheel);
            this.loupeBox.Paint += new System.Windows.Forms.PaintEventHandler(this.loupeBox_Paint);
            // 
            // loupe
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(198, 198);
            this.ControlBox = false;
            this.Controls.Add(this.loupeBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(500, 500);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "loupe";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.loupe_Load);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.loupeBox_MouseWheel);
            this.DoubleClick += new System.EventHandler(this.loupeBox_DoubleClick);
            this.VisibleChanged += new System.EventHandler(this.loupe_VisibleChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.loupe_Closing);
            this.Move += new System.EventHandler(this.loupe_Move);
            this.Resize += new System.EventHandler(this.loupe_Resize);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.loupe_PreviewKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.loupeBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        //内部フラグ
        public bool isOpen
        {
            get
            {
                return Visible;
            }
        }

        #region Event
        private void loupeBox_DoubleClick(object sender, System.EventArgs e)
        {
            // Hides rather than closes, so the form and its graphs stay for reuse.
            this.Hide();
        }

        private void loupe_Resize(object sender, System.EventArgs e)
        {
            this.SuspendLayout();
            // The handler detaches itself while forcing height to equal width, because setting
            // ClientSize raises Resize again and would re-enter this method.
            Resize -= new System.EventHandler(this.loupe_Resize);

            //vertical size changed
            ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Width);
            Resize += new System.EventHandler(this.loupe_Resize);

            this.ResumeLayout();

            graph_resize();
        }

        private void graph_resize()
        {
            if (Hgraph != null)
            {
                Hgraph.SuspendLayout();
                // The horizontal graph sits 5 pixels below the loupe's frame, with its left edge
                // and width inset by the border width on each side.
                Hgraph.Top = Top + Height + 5;
                Hgraph.Left = Left + SystemInformation.BorderSize.Width;
                Hgraph.Width = Width - SystemInformation.BorderSize.Width * 2;
                Hgraph.ResumeLayout();
            }
            if (Vgraph != null)
            {
                Vgraph.SuspendLayout();
                // The vertical graph sits 5 pixels right of the loupe and starts below the
                // tool-window caption, so its height lines up with the picture area.
                Vgraph.Top = Top + SystemInformation.ToolWindowCaptionHeight
                        + SystemInformation.BorderSize.Height * 3;
                Vgraph.Left = Left + Width + 5;
                Vgraph.Height = Height - (SystemInformation.ToolWindowCaptionHeight
                        + SystemInformation.BorderSize.Height * 4);
                Vgraph.ResumeLayout();
            }
        }

        private void loupeBox_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.SuspendLayout();
            int size = ClientSize.Width;
            // A wheel delta of 120 shrinks the side by 12 pixels, and a negative delta enlarges
            // it.
            size -= e.Delta / 10;
            if (size < 100)
            {
                size = 100;
            }
            else if (500 < size)
            {
                size = 500;
            }

            Resize -= new System.EventHandler(this.loupe_Resize);
            ClientSize = new System.Drawing.Size(size, size);
            Resize += new System.EventHandler(this.loupe_Resize);
            this.ResumeLayout();
            graph_resize();

            //re-draw
            parent.Scope();
        }

        //power view
        private void loupeBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (loupeBox.Image != null)
            {
                // The title shows display width over the parent's ss: a 200-pixel box with ss 50
                // reads "power = 4.0".
                double r = (double)loupeBox.Width / (double)parent.ss;
                Text = " power = " + r.ToString("0.0");
            }
        }

        private void loupe_Load(object sender, System.EventArgs e)
        {
            // Places the loupe over the parent's client area, below its caption, menu and
            // toolStrip1.
            this.Top = parent.Top + SystemInformation.CaptionHeight + SystemInformation.MenuHeight
                + SystemInformation.BorderSize.Height * 4 + parent.toolStrip1.Height;
            Left = parent.Left + SystemInformation.BorderSize.Width * 2;

            open_graph();
        }

        private void loupe_Move(object sender, System.EventArgs e)
        {
            graph_resize();
        }

        private void loupe_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            close_graph();
        }

        internal void open_graph()
        {
            Hgraph = new Horizontal();
            Hgraph.Owner = parent;
            // New graphs start visible only when the loupe is visible and showgraph is set.
            Hgraph.Visible = (parent.PCset.current.showgraph && Visible);
            Vgraph = new Vertical();
            Vgraph.Owner = parent;
            Vgraph.Visible = (parent.PCset.current.showgraph && Visible);

            graph_resize();
        }

        internal void close_graph()
        {
            if (Hgraph != null)
            {
                Hgraph.Close();
            }
            if (Vgraph != null)
            {
                Vgraph.Close();
            }
        }

        private void loupe_VisibleChanged(object sender, System.EventArgs e)
        {
            // Graphs follow the loupe's visibility only while showgraph is set; otherwise they
            // stay hidden.
            if (parent.PCset.current.showgraph)
            {
                if (Hgraph != null)
                {
                    Hgraph.Visible = Visible;
                }
                if (Vgraph != null)
                {
                    Vgraph.Visible = Visible;
                }
            }
            else
            {
                if (Hgraph != null)
                {
                    Hgraph.Visible = false;
                }
                if (Vgraph != null)
                {
                    Vgraph.Visible = false;
                }
            }
        }

        //resize by page keys, hide by F2
        private void loupe_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            // Keys are ignored while the loupe is hidden.
            if (!Visible) return;
            switch (e.KeyCode)
            {
                case Keys.PageUp:
                case Keys.PageDown:
                    SuspendLayout();
                    int size = ClientSize.Width;
                    if (e.KeyCode == Keys.PageUp)
                    {
                        // Each press changes the side by 10 pixels, clamped to the same 100 to 500
                        // range as the wheel.
                        size += 10;
                    }
                    else
                    {
                        size -= 10;
                    }
                    if (size < 100)
                    {
                        size = 100;
                    }
                    else if (500 < size)
                    {
                        size = 500;
                    }

                    // Detached as in loupe_Resize so the square size set here is not processed a
                    // second time.
                    Resize -= new System.EventHandler(this.loupe_Resize);
                    ClientSize = new System.Drawing.Size(size, size);
                    Resize += new System.EventHandler(this.loupe_Resize);
                    ResumeLayout();
                    graph_resize();

                    //re-draw
                    parent.Scope();
                    break;
                case Keys.F2:
                    // F2 hides the window, just as a double-click does.
                    Hide();
                    break;
                default:
                    return;
            }

        }
        #endregion

    }
}
