/*
 * Draws a focus-evaluation chart for a set of sample positions and picks the slice level whose
 * curve fits best. Each redraw collects nine measured sizes per sample, one per slice level, into
 * a DataTable. The data comes from the owner's sample list, an analysis result or the finder's
 * samples, depending on index and the auto flag. It then fits a quadratic per level, scores it and
 * writes the chosen level back into the owner's settings and samples. It renders measured and
 * estimated curves into a new bitmap shown in the picture box, and the main chart also marks the
 * sample nearest the estimated focus. Resize, move, the context menu and clear_graph all lead into
 * draw_graph.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace mivoTro
{
	public class graph : Form
	{
		/// <summary>
		/// Owner that supplies settings (PCset), text conversion (LC), the sample tables and the
		/// samples_inuse mutex.
		/// </summary>
		private Focuser pForm;
		/// <summary>
		/// View over DATA; draw_graph changes its RowFilter per slice level, so Count depends on
		/// the last filter set.
		/// </summary>
		private DataView dataview;
		/// <summary>
		/// Currently displayed chart; each redraw disposes it and builds a new one.
		/// </summary>
		internal Bitmap Gbitmap=null;

		private PictureBox graphbox;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private IContainer components;
		/// <summary>
		/// Scratch fit score for the level being fitted; overwritten for each level.
		/// </summary>
		private double error=0.0;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem CM10;
		private ToolStripMenuItem CM20;
		private ToolStripMenuItem CM30;
		private ToolStripMenuItem CM40;
		private ToolStripMenuItem CM50;
		private ToolStripMenuItem CM60;
		private ToolStripMenuItem CM70;
		private ToolStripMenuItem CM80;
		private ToolStripMenuItem CM90;
		private ToolStripMenuItem CMall;
		/// <summary>
		/// One row per sample per slice level; the columns are read by position elsewhere, so their
		/// order in InitTable must not change.
		/// </summary>
		private DataTable DATA=new DataTable("DATA");
		/// <summary>
		/// Flags from the last draw_graph call; auto is reused by the event-driven redraws.
		/// </summary>
		private bool All=false,auto=false;
		/// <summary>
		/// Vertex position of the last kept fit; while it is still MinValue, check_nearest does
		/// nothing.
		/// </summary>
		internal double focusHere =double.MinValue;
		/// <summary>
		/// Key of the sample whose border was last raised, so the border can be flattened again.
		/// </summary>
		private string last_nearest="";

		/// <summary>
		/// Chooses the data source: negative uses the owner's sample list, 0 to 999 uses Analysis
		/// entries keyed "ordinal-index", and the finder keys use index-1000.
		/// </summary>
		private int index=-1;
		/// <summary>
		/// Last persent passed to draw_graph; -1 lets the best-fitting level be chosen, and 9 shows
		/// all levels.
		/// </summary>
		internal int CM_now=-1;
		public graph(Focuser	F,int	index)
		{
			//
			// 必要なコンストラクタ呼び出しです。
			//
			InitializeComponent();
			pForm=F;
			this.index=index;
			InitTable();
			HelpButton=false;
			ClientSize=new Size(500,400);
			// A negative index gives the main chart, with a dark red background and a taskbar
			// entry; other charts are dark blue and stay off the taskbar.
			if(index<0){
				BackColor=Color.FromArgb(40,0,0);
			}
			else{
				ShowInTaskbar=false;
				BackColor=Color.FromArgb(00,00,40);
			}
			// Runs after InitializeComponent because it converts the title, controls and menu
			// texts that the designer set.
			change_the_world();
		}
		private void change_the_world()
		{
			this.Text=pForm.LC.get_massage(this.Text);
			pForm.LC.convert(Controls,null);
			pForm.LC.convert2(contextMenu.Items,true);
		}
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
					// DATA and the chart bitmap are released together with the designer
					// components.
					DATA.Dispose();
					if(Gbitmap!=null){Gbitmap.Dispose();}
				}
			}
			base.Dispose( disposing );
		}


		#region Windows フォーム デザイナ generated code
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(graph));
			this.graphbox = new System.Windows.Forms.PictureBox();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.CM10 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM20 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM30 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM40 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM50 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM60 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM70 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM80 = new System.Windows.Forms.ToolStripMenuItem();
			this.CM90 = new System.Windows.Forms.ToolStripMenuItem();
			this.CMall = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.graphbox)).BeginInit();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// graphbox
			// 
			this.graphbox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphbox.Location = new System.Drawing.Point(0, 0);
			this.graphbox.Name = "graphbox";
			this.graphbox.Size = new System.Drawing.Size(492, 366);
			this.graphbox.TabIndex = 0;
			this.graphbox.TabStop = false;
			this.graphbox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.graphbox_MouseClick);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CM10,
            this.CM20,
            this.CM30,
            this.CM40,
            this.CM50,
            this.CM60,
            this.CM70,
            this.CM80,
            this.CM90,
            this.CMall});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(103, 224);
			// 
			// CM10
			// 
			this.CM10.Name = "CM10";
			this.CM10.Size = new System.Drawing.Size(102, 22);
			this.CM10.Text = "10%";
			this.CM10.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM20
			// 
			this.CM20.Name = "CM20";
			this.CM20.Size = new System.Drawing.Size(102, 22);
			this.CM20.Text = "20%";
			this.CM20.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM30
			// 
			this.CM30.Name = "CM30";
			this.CM30.Size = new System.Drawing.Size(102, 22);
			this.CM30.Text = "30%";
			this.CM30.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM40
			// 
			this.CM40.Name = "CM40";
			this.CM40.Size = new System.Drawing.Size(102, 22);
			this.CM40.Text = "40%";
			this.CM40.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM50
			// 
			this.CM50.Name = "CM50";
			this.CM50.Size = new System.Drawing.Size(102, 22);
			this.CM50.Text = "50%";
			this.CM50.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM60
			// 
			this.CM60.Name = "CM60";
			this.CM60.Size = new System.Drawing.Size(102, 22);
			this.CM60.Text = "60%";
			this.CM60.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM70
			// 
			this.CM70.Name = "CM70";
			this.CM70.Size = new System.Drawing.Size(102, 22);
			this.CM70.Text = "70%";
			this.CM70.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM80
			// 
			this.CM80.Name = "CM80";
			this.CM80.Size = new System.Drawing.Size(102, 22);
			this.CM80.Text = "80%";
			this.CM80.Click += new System.EventHandler(this.CM_Click);
			// 
			// CM90
			// 
			this.CM90.Name = "CM90";
			this.CM90.Size = new System.Drawing.Size(102, 22);
			this.CM90.Text = "90%";
			this.CM90.Click += new System.EventHandler(this.CM_Click);
			// 
			// CMall
			// 
			this.CMall.Name = "CMall";
			this.CMall.Size = new System.Drawing.Size(102, 22);
			this.CMall.Text = "全て";
			this.CMall.Click += new System.EventHandler(this.CM_Click);
			// 
			// graph
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(492, 366);
			this.Controls.Add(this.graphbox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "graph";
			this.Text = "フォーカス評価グラフ";
			this.Closed += new System.EventHandler(this.graph_Closed);
			this.Move += new System.EventHandler(this.graph_Move);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.graph_FormClosing);
			this.Resize += new System.EventHandler(this.graph_Resize);
			((System.ComponentModel.ISupportInitialize)(this.graphbox)).EndInit();
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void InitTable()
		{
			// Column order: 0 position, 1 slice level, 2 measured size, 3 fitted value, 4 fit
			// error.
			DataColumn datacolumn=new DataColumn("position",Type.GetType("System.Double"));DATA.Columns.Add(datacolumn);
			datacolumn=new DataColumn("slicelevel",Type.GetType("System.Int32"));DATA.Columns.Add(datacolumn);
			datacolumn=new DataColumn("focus",Type.GetType("System.Int32"));DATA.Columns.Add(datacolumn);
			datacolumn=new DataColumn("approx",Type.GetType("System.Double"));DATA.Columns.Add(datacolumn);
			datacolumn=new DataColumn("error",Type.GetType("System.Double"));DATA.Columns.Add(datacolumn);

			dataview=DATA.DefaultView;
			// Sorting by position makes both the fit input and the drawn polylines run left to
			// right.
			dataview.Sort="position";
		}
		private void graph_Resize(object sender,System.EventArgs e)
		{
			bool adjust=false;
			// No redraw while minimized, when the picture box has no usable area.
			if(WindowState==FormWindowState.Minimized){return;}
			this.SuspendLayout();
			Size sz=this.ClientSize;
			// Enforces a minimum client size of 250x200.
			if(this.ClientSize.Width<250) {adjust=true;sz=new Size(250,this.ClientSize.Height);}
			if(this.ClientSize.Height<200){adjust=true;sz=new Size(sz.Width,200);}
			if(adjust){
				// The handler is detached while ClientSize is set, so that this change does not
				// re-enter graph_Resize.
				Resize-=new System.EventHandler(this.graph_Resize);
				this.ClientSize=sz;
				Resize+=new System.EventHandler(this.graph_Resize);
			}
			this.ResumeLayout();
			// Redraws with the last menu choice and auto flag.
			draw_graph(false,CM_now,auto);
		}
		private void graph_Move(object sender,System.EventArgs e)
		{
			draw_graph(false,CM_now,auto);
		}
		internal void clear_graph()
		{
			// draw_graph clears and rebuilds DATA from its sources anyway, so this redraws from
			// whatever the sources currently hold.
			DATA.Clear();
			draw_graph(false,CM_now,auto);
		}
		internal void draw_graph(bool all,int persent,bool auto)
		{
			// A persent of 9 or more (the CMall item) forces the all-levels display.
			if(persent>=9){all=true;}
			this.All=all;this.auto=auto;
			string massage=pForm.LC.get_massage("フォーカス評価")+" ";
			string massage2=pForm.LC.get_massage("スライスレベル")+"=";

			string ff="MS UI Gothic";
			string massage3=pForm.LC.get_massage("撮影位置")+" (mm)";
			string massage4=pForm.LC.get_massage("実効面積")+" (pixels)";

			string hc=pForm.LC.get_massage("：実測値");
			string hb=pForm.LC.get_massage("：推定値");
			string hr=pForm.LC.get_massage("推定フォーカス位置");
			string hp=pForm.LC.get_massage("平均近似誤差")+" ";
			string adj_over=" "+pForm.LC.get_massage("最小誤差");

			int x_max=graphbox.ClientSize.Width;
			int y_max=graphbox.ClientSize.Height;

			DATA.Clear();
			double XX_max=Double.MinValue,XX_min=Double.MaxValue;
			int center_max=int.MinValue;
			int center_min=int.MaxValue;
			// Per-level extremes start inverted, so the first value sets both the minimum and the
			// maximum.
			int[] YY_max={center_max,center_max,center_max,center_max,center_max,center_max,center_max,center_max,center_max};
			int[] YY_min={center_min,center_min,center_min,center_min,center_min,center_min,center_min,center_min,center_min};
			double focus_a=0.0,focus_b=0.0,focus_c=0.0,focus_d=0.0,focus_e=0.0;

			if(index<0){
				// The mutex is held while the owner's sample table is enumerated.
				pForm.samples_inuse.WaitOne();
				foreach(string tpos_key in pForm.samples.Keys){
					Trial d=(Trial)pForm.samples[tpos_key];
					// Skips positions at or below -90, and the sample whose path equals the file
					// dialog's current file name.
					if(d.Tposition<=-90.0){continue;}
					if(d.Tpath==pForm.filedia.FileName){continue;}
					for(int c=0;c<9;c++){
						DataRow row=DATA.NewRow();
						row[0]=d.Tposition;
						row[1]=c;row[2]=d.Tfsize[c];
						row[3]=Double.MinValue;
						row[4]=0;
						DATA.Rows.Add(row);
						if(XX_max<d.Tposition){XX_max=d.Tposition;}
						if(XX_min>d.Tposition){XX_min=d.Tposition;}
						if(YY_max[c]<d.Tfsize[c]){YY_max[c]=d.Tfsize[c];}
						if(YY_min[c]>d.Tfsize[c]){YY_min[c]=d.Tfsize[c];}
					}
				}
				pForm.samples_inuse.ReleaseMutex();
			}
			else{
				if(pForm.Analysis!=null){
					// Images are keyed by ordinal and samples by "ordinal-index"; an ordinal that
					// lacks either entry is skipped.
					if(index<1000){
						sampleImage simg=null;
						int[] sample=new int[9]{YY_min[0],YY_min[1],YY_min[2],YY_min[3],YY_min[4],YY_min[5],YY_min[6],YY_min[7],YY_min[8]};

						for(int ii=0;ii<pForm.Analysis.images.Count;ii++){
							string find_key1=ii.ToString();
							string find_key2=ii.ToString()+"-"+index.ToString();

							if(pForm.Analysis.images.Contains(find_key1)){simg=(sampleImage)pForm.Analysis.images[find_key1];}
							else{simg=null;}
							if(pForm.Analysis.samples.Contains(find_key2)){sample=(int[])pForm.Analysis.samples[find_key2];}
							if(simg==null){continue;}
							if(!pForm.Analysis.samples.Contains(find_key2)){continue;}

							for(int c=0;c<9;c++){
								DataRow row=DATA.NewRow();
								row[0]=simg.position;
								row[1]=c;row[2]=sample[c];
								row[3]=Double.MinValue;
								row[4]=0;
								DATA.Rows.Add(row);
								if(XX_max<simg.position){XX_max=simg.position;}
								if(XX_min>simg.position){XX_min=simg.position;}
								if(YY_max[c]<sample[c]){YY_max[c]=sample[c];}
								if(YY_min[c]>sample[c]){YY_min[c]=sample[c];}
							}
						}
					}
				}
			}

			// Adds finder samples when auto and autofocus are on. r is Count divided by
			// SampleScope.Length; for example, 30 entries and 3 scopes probe the keys "0-k" to
			// "9-k", where k is index-1000. The title cleared here is reset later only for index<0
			// or when Analysis is set.
			if(auto && pForm.PCset.current.autofocus
			   && pForm.finder!=null && pForm.finder.Samples!=null){
				int r;string key;
				r=pForm.finder.Samples.Count/pForm.finder.SampleScope.Length;
				for(int i=0;i<r;i++){
					key=i+"-"+(index-1000);
					if(pForm.finder.Samples.Contains(key)){
						sample_data m=(sample_data)pForm.finder.Samples[key];
						for(int k=0;k<9;k++){
							DataRow row=DATA.NewRow();
							row[0]=m.position;
							row[1]=k;
							row[2]=m.measuresize[k];
							row[3]=double.MinValue;
							row[4]=0;
							DATA.Rows.Add(row);
							if(XX_max<m.position){XX_max=m.position;}
							if(XX_min>m.position){XX_min=m.position;}
							if(YY_max[k]<m.measuresize[k]){YY_max[k]=m.measuresize[k];}
							if(YY_min[k]>m.measuresize[k]){YY_min[k]=m.measuresize[k];}
						}
					}
				}
				this.Text="";
			}

			double min_error=Double.MaxValue;
			int focus_level=-1;
			for(int cc=0;cc<9;cc++){
				dataview.RowFilter="slicelevel="+cc;

				// A level is fitted only with at least three points and values that are not all
				// equal.
				if(dataview.Count>2 && YY_max[cc]!=YY_min[cc]){
					double[,] val=new double[dataview.Count,2];

					dataview.Sort="position";
					for(short yy=0;yy<dataview.Count;yy++){
						val[yy,0]=double.Parse(dataview[yy][0].ToString());
						val[yy,1]=double.Parse(dataview[yy][2].ToString());
					}

					// The three outputs are used as a, b and c of a*x*x+b*x+c. All three zero
					// means no fit, so that level's rows keep approx MinValue and error 0.
					Dai1math.GLS(val,out focus_a,out focus_b,out focus_c);
					if(focus_a!=0 || focus_b!=0 || focus_c!=0){
						error=0.0;
						for(int yy=0;yy<dataview.Count;yy++){
							double x=val[yy,0];
							double y=focus_a*x*x+focus_b*x+focus_c;
							double e=val[yy,1]-y;
							error+=e*e;
							DataRowView dvr=dataview[yy];
							dvr.BeginEdit();dvr[3]=y;dvr.EndEdit();
						}
						double x_adjust=0.0;
						double focus_check=-focus_b/(2*focus_a);
						// A fit counts only if the parabola opens upward and its minimum lies
						// within the sampled positions; x_adjust is a widening margin, set to
						// zero.
						if(focus_a>0
						   && XX_min-x_adjust<=focus_check && focus_check<=XX_max+x_adjust){
							// Normalizes the residual root by point count and value range; for
							// example, 4 points with a squared sum of 4 and a range of 100 give
							// 2/(4*100)=0.005.
							error=Math.Sqrt(error)/(dataview.Count*(YY_max[cc]-YY_min[cc]));
						}
						else{
							error=Double.MaxValue;
						}
						for(int yy=0;yy<dataview.Count;yy++){
							DataRowView dvr=dataview[yy];
							dvr.BeginEdit();dvr[4]=error;dvr.EndEdit();
						}
						// Tracks the lowest-error level. With persent<0 the best level's
						// coefficients are kept; with 0 to 8 the chosen level's are kept; with 9
						// neither is kept, so focus_d stays 0 and no focus marker is drawn.
						if(error<min_error){
							min_error=error;
							focus_level=cc;
							if(persent<0){
								focus_d=focus_a;focus_e=focus_b;
							}
						}
						if(cc==persent){
							focus_d=focus_a;focus_e=focus_b;
						}
					}
					val=null;
				}
			}

			//スライスレベルの適応
			int use_level;
			// With autolevel, a menu choice wins, then the best-fitting level, then the configured
			// slicelevel; without it, the configured level is the fallback and always becomes
			// evalslicelevel.
			if(pForm.PCset.current.autolevel){
				if(0<=persent && persent<9){
					use_level=persent;
				}
				else{
					use_level=focus_level;
				}
				if(use_level<0){use_level=pForm.PCset.current.slicelevel;}
				pForm.PCset.current.evalslicelevel=use_level;
			}
			else{
				if(0<=persent && persent<9){
					use_level=persent;
				}
				else{
					use_level=pForm.PCset.current.slicelevel;
				}
				pForm.PCset.current.evalslicelevel=pForm.PCset.current.slicelevel;
			}
			CM_now=persent;

			// Keeping the first three characters ("10%") strips the suffix appended on the
			// previous draw.
			CM10.Text=CM10.Text.Substring(0,3);
			CM20.Text=CM20.Text.Substring(0,3);
			CM30.Text=CM30.Text.Substring(0,3);
			CM40.Text=CM40.Text.Substring(0,3);
			CM50.Text=CM50.Text.Substring(0,3);
			CM60.Text=CM60.Text.Substring(0,3);
			CM70.Text=CM70.Text.Substring(0,3);
			CM80.Text=CM80.Text.Substring(0,3);
			CM90.Text=CM90.Text.Substring(0,3);
			CM10.Checked=false;
			CM20.Checked=false;
			CM30.Checked=false;
			CM40.Checked=false;
			CM50.Checked=false;
			CM60.Checked=false;
			CM70.Checked=false;
			CM80.Checked=false;
			CM90.Checked=false;

			// The suffix marks the lowest-error level; no item gets it when no level could be
			// fitted.
			switch(focus_level){
			case 0:
				CM10.Text+=adj_over;
				break;
			case 1:
				CM20.Text+=adj_over;
				break;
			case 2:
				CM30.Text+=adj_over;
				break;
			case 3:
				CM40.Text+=adj_over;
				break;
			case 4:
				CM50.Text+=adj_over;
				break;
			case 5:
				CM60.Text+=adj_over;
				break;
			case 6:
				CM70.Text+=adj_over;
				break;
			case 7:
				CM80.Text+=adj_over;
				break;
			case 8:
				CM90.Text+=adj_over;
				break;
			}
			// The check mark follows the configured slicelevel, not use_level.
			switch(pForm.PCset.current.slicelevel){
			case 0:
				CM10.Checked=true;
				break;
			case 1:
				CM20.Checked=true;
				break;
			case 2:
				CM30.Checked=true;
				break;
			case 3:
				CM40.Checked=true;
				break;
			case 4:
				CM50.Checked=true;
				break;
			case 5:
				CM60.Checked=true;
				break;
			case 6:
				CM70.Checked=true;
				break;
			 case 7:
				CM80.Checked=true;
				break;
			case 8:
				CM90.Checked=true;
				break;
			}

			// Pushes the level in use to every Trial under the mutex.
			pForm.samples_inuse.WaitOne();
			foreach(string title in pForm.samples.Keys){
				((Trial)(pForm.samples[title])).slice_level=use_level;
			}
			pForm.samples_inuse.ReleaseMutex();

			//タイトル文字列生成
			string LF=massage2+((use_level+1)*10)+"%";
			// For example, a use_level of 3 gives the label "40%".
			if(index<0){
				if(0<=persent && persent<9){
					this.Text=massage+LF;
				}
				else{
					this.Text=massage+adj_over+LF;
				}
			}
			else{
				if(pForm.Analysis!=null){
					if(0<=persent && persent<9){
						this.Text="  "+ index+ massage+LF;
					}
					else{
						this.Text= "  "+ index+ massage+adj_over+LF;
					}
				}
			}

			// The bitmap matches the picture box client area.
			if(Gbitmap!=null){Gbitmap.Dispose();}
			this.Gbitmap=new Bitmap(x_max,y_max);
			Graphics gtx=Graphics.FromImage(this.Gbitmap);
			gtx.Clear(this.BackColor);

			Pen pen_wh=new Pen(Color.White);
			Pen pen_share=new Pen(Color.LightGreen,2f);
			Pen pen_guest=new Pen(Color.LightCoral,2f);
			Pen pen_sekai=new Pen(Color.Silver);
			pen_sekai.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
			pen_sekai.DashPattern = new float[] {2.5f,2.5f};

			Font font=null;
			SolidBrush br_wh=new SolidBrush(Color.Silver);
			StringFormat stf=new StringFormat();stf.LineAlignment=StringAlignment.Near;
			// Margins are 5% of each dimension, at least 1 pixel. For example, 500x400 gives
			// X_1=25 and Y_1=20, a frame from x 50 to 475 and y 20 to 340, and plot spans Xmax=425
			// and Ymax=320.
			int Y_1=5*y_max/100,X_1=5*x_max/100;
			if(Y_1==0){Y_1=1;}
			if(X_1==0){X_1=1;}
			int Y_o=Y_1;
			int Ymax=y_max-4*Y_1,Xmax=x_max-3*X_1;
			gtx.DrawLine(pen_wh,new Point(2*X_1,y_max-3*Y_1),new Point(x_max-X_1,y_max-3*Y_1));
			gtx.DrawLine(pen_wh,new Point(x_max-X_1,y_max-3*Y_1),new Point(x_max-X_1,Y_1));
			gtx.DrawLine(pen_wh,new Point(x_max-X_1,Y_1),new Point(2*X_1,Y_1));
			gtx.DrawLine(pen_wh,new Point(2*X_1,Y_1),new Point(2*X_1,y_max-3*Y_1));

			font=new Font(ff,Y_o/2f,FontStyle.Bold);
			gtx.DrawString(massage3,font,br_wh,new Point(x_max/2-(int)(4*font.Size),y_max-1*font.Height),stf);
			stf.FormatFlags=StringFormatFlags.DirectionVertical;
			gtx.DrawString(massage4,font,br_wh,new Point(X_1/2,y_max/2-(int)(6*font.Size)),stf);
			stf.Dispose();stf=new StringFormat();stf.LineAlignment=StringAlignment.Near;
			font.Dispose();font=new Font(ff,Y_o/2f,FontStyle.Bold);
			// The legend shows measured values in green at one third of the width and estimated
			// values in coral at two thirds.
			int mark_y=Y_o/2;int xx=x_max/3-(int)(4*font.Size);
			gtx.DrawString(hc,font,br_wh,new Point(xx,Y_o/4),stf);
			gtx.DrawArc(pen_share,new Rectangle(new Point(xx-(int)font.Size,mark_y),new Size(4,4)),0,360);
			xx=2*x_max/3-(int)(4*font.Size);
			gtx.DrawString(hb,font,br_wh,new Point(xx,Y_o/4),stf);
			gtx.DrawArc(pen_guest,new Rectangle(new Point(xx-(int)font.Size,mark_y),new Size(4,4)),0,360);

			// The view is still filtered to level 8 from the fit loop; because each sample adds
			// rows at all nine levels, a nonzero count means there is any data at all.
			if(dataview.Count>0){
				int adjust_max=int.MinValue;
				int adjust_min=int.MaxValue;
				// The vertical scale spans every level in all-levels mode, otherwise only
				// use_level.
				if(all){
					for(int z=0;z<9;z++){
						if(adjust_max<YY_max[z]){adjust_max=YY_max[z];}
						if(adjust_min>YY_min[z]){adjust_min=YY_min[z];}
					}
				}
				else{
					adjust_max=YY_max[use_level];
					adjust_min=YY_min[use_level];
				}

				// Pixels per unit, with equal bounds divided by 1. For example, values from 1000
				// to 3000 on 320 pixels give 0.16, so 2000 plots at y 340-160=180.
				double Y_zdiv=(double)(Ymax)/(double)(adjust_max!=adjust_min?adjust_max-adjust_min:1);
				double X_zdiv=((double)Xmax)/(double)(XX_max!=XX_min?XX_max-XX_min:1);
				font.Dispose();font=new Font("Arial",Y_o/2f);
				stf.Dispose();stf=new StringFormat();
				string zz;
				zz=adjust_max.ToString("#0");gtx.DrawString(zz,font,br_wh,new Point(2*X_1-(int)(zz.Length*font.Size),Y_o-font.Height/2),stf);
				zz=adjust_min.ToString("#0");gtx.DrawString(zz,font,br_wh,new Point(2*X_1-(int)(zz.Length*font.Size),y_max-3*Y_o-font.Height/2),stf);

				stf.FormatFlags=StringFormatFlags.DirectionVertical;
				font.Dispose();font=new Font("Arial",Y_o/2f);
				bool err_draw=false;
				int loop_start=(all?0:use_level);
				int loop_max=(all?9:use_level+1);
				for(int level=loop_start;level<loop_max;level++){
					Point np=new Point(int.MinValue,int.MinValue);
					Point cp=new Point();
					Point np2=new Point(int.MinValue,int.MinValue);
					Point cp2=new Point();
					err_draw=false;
					dataview.RowFilter="slicelevel="+level;
					dataview.Sort="position";
					for(int yy=0;yy<dataview.Count;yy++){
						double position=(double)dataview[yy][0];
						int	measuredsize=(int)dataview[yy][2];
						double gofsize=(double)dataview[yy][3];
						cp=new Point(2*X_1+(int)((position-XX_min)*X_zdiv),y_max-3*Y_1-(int)((measuredsize-adjust_min)*Y_zdiv));
						// A dashed gridline is drawn at each sample position, except on the frame
						// edges.
						if(!(cp.X==2*X_1 || cp.X==x_max-X_1))
							gtx.DrawLine(pen_sekai,new Point(cp.X,y_max-3*Y_1),new Point(cp.X,Y_1));
						if(np.X!=int.MinValue && np.Y!=int.MinValue){
							gtx.DrawLine(pen_share,np,cp);
						}
						gtx.DrawArc(pen_share,new Rectangle(new Point(cp.X-2,cp.Y-2),new Size(4,4)),0,360);
						gtx.DrawString(position.ToString("##0.000"),font,br_wh,new Point(cp.X-(int)font.Size,y_max-3*Y_1+(int)font.Size/2),stf);
						np=cp;

						// approx exceeds MinValue only on rows of a level that received a fit.
						if(gofsize>double.MinValue){
							cp2=new Point(2*X_1+(int)((position-XX_min)*X_zdiv),y_max-3*Y_1-(int)((gofsize-adjust_min)*Y_zdiv));
							if(np2.X!=int.MinValue && np2.Y!=int.MinValue){
								gtx.DrawLine(pen_guest,np2,cp2);
								// Set only once two fitted points are joined, and reset per level,
								// so after the loop it reflects the last level drawn.
								err_draw=true;
							}
							gtx.DrawArc(pen_guest,new Rectangle(new Point(cp2.X-2,cp2.Y-2),new Size(4,4)),0,360);
							np2=cp2;
						}
					}
				}

				//フォーカス位置と誤差の描画
				if(err_draw && focus_d!=0){
					pen_sekai.Color=Color.LightCoral;
					br_wh.Color=Color.LightCoral;
					// The vertex is computed even when it lies outside the range, and
					// check_nearest uses it either way.
					focusHere=-focus_e/(2*focus_d);
					if(XX_min<=focusHere && focusHere<=XX_max && focus_d>0){
						int focus_pix=2*X_1+(int)((focusHere-XX_min)*X_zdiv);
						gtx.DrawLine(pen_sekai,new Point(focus_pix,y_max-3*Y_1),new Point(focus_pix,Y_1));
						stf.Dispose();stf=new StringFormat();stf.LineAlignment=StringAlignment.Center;
						font.Dispose();font=new Font(ff,(float)(2.0*Y_o/3.3),FontStyle.Bold);
						gtx.DrawString(hr,font,br_wh,new Point(focus_pix-(int)(5*font.Size),y_max/2-(int)(font.Size*2.0f)),stf);
						font.Dispose();font=new Font(ff,(float)(4.0*Y_o/3.3),FontStyle.Bold);
						gtx.DrawString(focusHere.ToString("##0.000"),font,br_wh,new Point(focus_pix-(int)(1.5*font.Size),y_max/2),stf);

						// All rows of a level share one error value, so the first row of use_level
						// is read. Values under 10 show as a percentage with three decimals, for
						// example 0.005 as "0.500"; larger values, including MaxValue for rejected
						// fits, show as asterisks.
						dataview.RowFilter="slicelevel="+use_level;
						DataRowView dx=dataview[0];
						double errorval=(double)dx[4];
						font.Dispose();font=new Font(ff,(float)(2.0*Y_o/3.3),FontStyle.Bold);
						string err=(errorval<10)?(errorval*100).ToString("#0.000"):"*****";
						gtx.DrawString(hp+err,font,br_wh,new Point(focus_pix-(int)(5*font.Size),y_max/2+(int)(font.Size*3.0f)),stf);
					}
				}
			}
			graphbox.Image=Gbitmap;
			gtx.Dispose();
			pen_wh.Dispose();pen_share.Dispose();pen_guest.Dispose();pen_sekai.Dispose();br_wh.Dispose();font.Dispose();stf.Dispose();
			// Only the main chart highlights the sample nearest the focus.
			if(index<0){check_nearest();}
		}
		/// <summary>
		/// Raises or flattens the picture box border of the sample with key; an empty or unknown
		/// key is ignored.
		/// </summary>
		private void draw_Border(bool on,string key)
		{
			if(key=="")return;
			if(pForm.samples.Count==0)return;
			if(!pForm.samples.Contains(key))return;
			Trial sm=(Trial)pForm.samples[key];
			if(on){sm.Tpbox.BorderStyle=BorderStyle.Fixed3D;}
			else{sm.Tpbox.BorderStyle=BorderStyle.None;}
		}
		/// <summary>
		/// Finds the sample position closest to focusHere, excluding the file dialog's current
		/// file. Because the comparison is a strict less-than, a tie keeps the first sample
		/// enumerated. The previous highlight is cleared only when a new nearest sample is found.
		/// </summary>
		private void check_nearest()
		{
			if(focusHere==Double.MinValue){return;}
			double minimum=double.MaxValue;string nearest="";
			pForm.samples_inuse.WaitOne();
			foreach(string title in pForm.samples.Keys){
				Trial sm=(Trial)pForm.samples[title];
				if(sm.Tpath==pForm.filedia.FileName){continue;}
				double span=Math.Abs(sm.Tposition-focusHere);
				if(span<minimum){
					minimum=span;
					nearest=title;
				}
			}
			pForm.samples_inuse.ReleaseMutex();
			if(nearest!=""){
				draw_Border(false,last_nearest);
				draw_Border(true,nearest);
				last_nearest=nearest;
			}
		}
		private void graph_Closed(object sender, System.EventArgs e)
		{
			// Tells the owner to reset its menu text, then drops the highlight.
			pForm.setting_menu_control2_text(true);
			draw_Border(false,last_nearest);
		}
		private void CM_Click(object sender, System.EventArgs e)
		{
			// Maps the item names to levels 0 to 8; CMall passes 9, which selects all levels.
			switch(((ToolStripMenuItem)sender).Name){
				case "CM10":draw_graph(false,0,auto);break; 
				case "CM20":draw_graph(false,1,auto);break; 
				case "CM30":draw_graph(false,2,auto);break; 
				case "CM40":draw_graph(false,3,auto);break; 
				case "CM50":draw_graph(false,4,auto);break; 
				case "CM60":draw_graph(false,5,auto);break; 
				case "CM70":draw_graph(false,6,auto);break; 
				case "CM80":draw_graph(false,7,auto);break; 
				case "CM90":draw_graph(false,8,auto);break; 
				case "CMall":draw_graph(false,9,auto);break; 
			}
		}
		private void graphbox_MouseClick(object sender, MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Right){
				contextMenu.Show(graphbox,e.Location);
			}
		}
		private void graph_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only the main chart saves its location and client size into the current settings.
			if(index<0){
				pForm.PCset.current.graph_position=Location;
				pForm.PCset.current.graph_size=ClientSize;
			}
		}
	}
}
