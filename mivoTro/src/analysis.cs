/*
 * Estimates a best-focus position for each of a grid of bright (or dark) spots across a series of
 * images taken at different positions. sample_init must run first: it builds a scaled template,
 * finds one spot centre per grid cell and sizes the measuring box. Each later sampling call
 * measures how many pixels in each box pass nine brightness slices and stores them by image and
 * box. From the third image on, it fits a parabola of area against position to locate each box's
 * minimum, then draws the results over the template. Closing by the user writes every measurement
 * to a CSV file. Authorise turns a numeric product ID into an integer key and copies registration
 * fields to and from settings.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace mivoTro
{
	/// <summary>
	/// analysis の概要の説明です
	/// </summary>
	public class analysis : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox originalpicture;
		private System.ComponentModel.Container components = null;
		private Focuser pForm;
		/// <summary>
		/// Copy of the source bitmap, downscaled when wider than 2500 pixels; this form owns it and
		/// each redraw starts from a clone of it.
		/// </summary>
		private Bitmap template = null;
		/// <summary>
		/// Picture measured by the latest sampling call, taken from the main window and not owned
		/// here.
		/// </summary>
		private Bitmap sampleImage = null;
		/// <summary>
		/// Grid columns and rows; sample_init replaces these defaults.
		/// </summary>
		private int Hdev = 8;
		private int Vdev = 6;
		/// <summary>
		/// images maps the image number as a string to its sampleImage; samples maps "image-box"
		/// strings such as "3-5" to that box's nine area counts.
		/// </summary>
		internal Hashtable images = new Hashtable();
		internal Hashtable samples = new Hashtable();
		/// <summary>
		/// Half width and half height of every measuring box, in source-bitmap pixels.
		/// </summary>
		private int hw,hh;
		private sampleScope[] scopes = null;
		/// <summary>
		/// Per box, the slice index 0..8 with the lowest fit error, or -1 while no level has
		/// fitted.
		/// </summary>
		private int[] optimallevel;
		private double[] fiterr;
		/// <summary>
		/// Open graph windows keyed by box index.
		/// </summary>
		private Hashtable graphs = new Hashtable();
		/// <summary>
		/// Last mouse position mapped into source-bitmap pixels, used by the double-click hit test.
		/// </summary>
		private int sx,sy;
		/// <summary>
		/// Stays None until FormClosed records a user close; after that, Closing no longer writes
		/// the CSV.
		/// </summary>
		CloseReason closereason;
		private Bitmap BW = null;
		private string thistext = "";
		/// <summary>
		/// Source width divided by template width; 1 when no downscaling, e.g. 2 for a
		/// 5000-pixel-wide source.
		/// </summary>
		private double rate;

		public analysis(Focuser pForm)
		{
			InitializeComponent();
			this.pForm = pForm;
			this.BackColor = Color.FromArgb(40, 0, 0);
			this.ForeColor = Color.Red;
			this.HelpButton = false;
			// Runs after InitializeComponent so that the controls it translates exist.
			this.change_the_world();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(template != null){
					template.Dispose();
				}
				if(sampleImage != null){
					// sampleImage is the main window's picture (see sampling), so it is only let go.
					sampleImage = null;
				}
				if(BW != null){
					BW.Dispose();
				}
				images.Clear();
				samples.Clear();
				graphs.Clear();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(analysis));
			this.originalpicture = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.originalpicture)).BeginInit();
			this.SuspendLayout();
			// 
			// originalpicture
			// 
			this.originalpicture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.originalpicture.Location = new System.Drawing.Point(0, 0);
			this.originalpicture.Name = "originalpicture";
			this.originalpicture.Size = new System.Drawing.Size(632, 446);
			this.originalpicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.originalpicture.TabIndex = 10;
			this.originalpicture.TabStop = false;
			this.originalpicture.DoubleClick += new System.EventHandler(this.originalpicture_DoubleClick);
			this.originalpicture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.originalpicture_MouseMove);
			// 
			// analysis
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(632, 446);
			this.Controls.Add(this.originalpicture);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "analysis";
			this.Text = "フォーカス解析";
			this.Load += new System.EventHandler(this.analysis_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.analysis_FormClosed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.analysis_Closing);
			this.Resize += new System.EventHandler(this.analysis_Resize);
			((System.ComponentModel.ISupportInitialize)(this.originalpicture)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Resets the whole analysis for a new source bitmap and grid; any earlier samples are
		/// dropped because box indices change.
		/// </summary>
		internal void sample_init(Bitmap BM,int Hdev,int Vdev){
			if(template != null){
				template.Dispose();
			}
			// A 5000×4000 source gives rate 2 and a 2500×2000 template, keeping the aspect ratio.
			if(BM.Width > 2500){
				rate = (double)BM.Width / 2500;
				template = new Bitmap(2500,(int)((double)BM.Height / rate));
				using(Graphics g = Graphics.FromImage(template)){
					g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
					g.DrawImage(BM,new Rectangle(0,0,template.Width,template.Height),new Rectangle(0,0,BM.Width,BM.Height),GraphicsUnit.Pixel);
				}
			}else{
				rate = 1;
				template = new Bitmap(BM);
			}
			this.Hdev = Hdev;
			this.Vdev = Vdev;
			scopes = null;
			if(originalpicture.Image != null){
				originalpicture.Image.Dispose();
			}
			originalpicture.Image = template;
			// Half box starts at half of pForm.ss and is capped so a box fits inside one template
			// grid cell, e.g. width 2500 with Hdev 8 caps hw at 156.
			hw = pForm.ss / 2;
			hh = pForm.ss / 2;
			int maxhw = template.Width / Hdev / 2;
			int maxhh = template.Height / Vdev / 2;
			if(hw > maxhw){
				hw = maxhw;
			}
			if(hh > maxhh){
				hh = maxhh;
			}
			// Centres are found in pForm.mainbitmap, so they are in source coordinates; DrawScope
			// divides them by rate. optimallevel and fiterr come back reset here.
			scopes = make_samples(pForm.mainbitmap,Hdev,Vdev,hw,hh,pForm.PCset.current.senselevel,pForm.PCset.current,null,out optimallevel,out fiterr);
			if(BW != null){
				BW.Dispose();
			}
			// Work bitmap for measure_scopes, sized to one box.
			BW = new Bitmap(2 * hw,2 * hh,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			images.Clear();
			samples.Clear();
			// Fits the window to the template's aspect ratio and draws the grid.
			analysis_Resize(this,new EventArgs());
		}

		private void change_the_world(){
			this.Text = pForm.LC.get_massage(this.Text);
			pForm.LC.convert(this.Controls,null);
		}

		internal void sampling(Trial t){
			// The image number is the count before adding, so numbers run 0, 1, 2… with no gaps,
			// which the fit lambda and the CSV loop rely on.
			sampleImage si = new sampleImage(images.Count,t.Tposition,t.Tpath);
			images.Add(si.no.ToString(),si);
			this.sampleImage = (Bitmap)pForm.originalpicture.BackgroundImage;
			int[][] sizes = measure_scopes(sampleImage,BW,scopes,hw,hh,pForm.PCset.current);
			for(int n=0;n < scopes.Length;n ++){
				// Hashtable.Add throws if the same key is added twice.
				samples.Add(si.no.ToString() + "-" + n.ToString(),sizes[n]);
			}
			// A parabola has three coefficients, so fitting starts with the third image.
			if(images.Count <= 2){
				return;
			}
			// The lambda hands fit_scopes the stored position and area counts of image p for box
			// index.
			fit_scopes(images.Count,scopes,optimallevel,fiterr,(p,index) => {
				sample_data d = new sample_data();
				d.position = ((sampleImage)images[p.ToString()]).position;
				d.measuresize = (int[])samples[p.ToString() + "-" + index.ToString()];
				return d;
			});
			DrawScope(true);
		}

		/// <summary>
		/// Measures every scope's box in sampleImage (moved onto its brightness centre first when
		/// usecentering is set); BW is a work bitmap of the box size. Shared with Finder.
		/// </summary>
		internal static int[][] measure_scopes(Bitmap sampleImage,Bitmap BW,sampleScope[] scopes,int hw,int hh,PCsettings setting){
			int[][] sizes = new int[scopes.Length][];
			int[] stat;
			Graphics g = Graphics.FromImage(BW);
			Rectangle dest = new Rectangle(0,0,2 * hw,2 * hh);
			for(int n=0;n < scopes.Length;n ++){
				// Box of 2hw×2hh centred on the scope centre, in sampleImage pixels.
				Rectangle source = new Rectangle(scopes[n].center.X - hw,scopes[n].center.Y - hh,2 * hw,2 * hh);
				if(setting.usecentering){
					g.DrawImage(sampleImage,dest,source,GraphicsUnit.Pixel);
					// Centroid comes back in BW coordinates; the box is shifted by its offset from
					// the middle, e.g. hw 50 and centroid x 60 moves source.X right by 10. With no
					// centroid (-1) the box stays put.
					Point point = get_center(BW,setting.senselevel,setting,setting.usebrightest,setting.sensitization);
					if(point.X >= 0){
						source.X += point.X - hw;
						source.Y += point.Y - hh;
					}
				}
				// get_focussize clamps a box that the shift pushed past the image edge.
				sizes[n] = get_focussize(sampleImage,source,setting,out stat);
			}
			g.Dispose();
			return sizes;
		}

		/// <summary>
		/// Fits each scope and level over the first count images (sample(p, index) gives image p's
		/// position and areas for scope index) and sets focus, optimallevel and fiterr. Shared with
		/// Finder.
		/// </summary>
		internal static void fit_scopes(int count,sampleScope[] scopes,int[] optimallevel,double[] fiterr,Func<int,int,sample_data> sample){
			sample_data si;
			//
			double[,] data = new double[count,2];
			double minerr,iarea,xx,xy,x,y,err;
			for(int index=0;index < scopes.Length;index ++){
				minerr = double.MaxValue;
				// Each of the nine slice levels is fitted separately and the best one per box is
				// kept.
				for(int level=0; level < 9;level ++){
					double maxpos = double.MinValue, minpos = double.MaxValue;
					int maxarea = int.MinValue, minarea = int.MaxValue;
					for(int p=0;p<count;p++){
						si = sample(p,index);
						int[] a = si.measuresize;
						data[p,0] = si.position;
						data[p,1] = a[level];
						if(maxpos < si.position){
							maxpos = si.position;
						}
						if(minpos > si.position){
							minpos = si.position;
						}
						if(maxarea < a[level]){
							maxarea = a[level];
						}
						if(minarea > a[level]){
							minarea = a[level];
						}
					}
					err = double.MaxValue;
					// Without spread in both position and area no fit is tried and err stays at
					// MaxValue.
					if(maxpos != minpos && maxarea != minarea){
						// The coefficients are used below as y = xx·x² + xy·x + iarea.
						Dai1math.GLS(data, out xx,out xy, out iarea);
						if(xx != 0){
							if(xy != 0 || iarea != 0){
								// Vertex of the parabola, -b/(2a); e.g. xx 2 and xy -8 give 2. It
								// is stored even when the fit is rejected below.
								scopes[index].focus[level] = - xy / (2 * xx);
								err = 0;
								for(int i=0;i<count;i++){
									x = data[i,0];
									y = xx * x * x + xy * x + iarea;
									double diff = data[i,1] - y;
									err += diff * diff;
								}
								double ofst = 0;//looseness
								// Accepted only when the parabola opens upward, so the vertex is
								// an area minimum, and the vertex lies within the sampled
								// positions; ofst widens that range and is 0.
								if(xx > 0 && minpos - ofst <= scopes[index].focus[level] && scopes[index].focus[level] <= maxpos + ofst){
									// Root of the squared residual sum, scaled by image count and
									// area range; e.g. sum 400, 4 images, range 100 gives 20/400 =
									// 0.05.
									err = Math.Sqrt(err) / (count * ((minarea != maxarea)?maxarea - minarea:1));
								}else{
									err = double.MaxValue;
								}
							}
						}
					}
					// Strict comparison keeps the lower level on ties; if every level stays at
					// MaxValue, optimallevel and fiterr keep their earlier values.
					if(minerr > err){
						minerr = err;
						optimallevel[index] = level;
						fiterr[index] = err;
					}
				}
			}
			data = null;
		}

		/// <summary>
		/// Counts the pixels of area at or above each of the nine slice levels (at or below in
		/// darkpoint mode); stat receives the levels. Shared with Trial and Finder.
		/// </summary>
		internal static int[] get_focussize(Bitmap sampleImage,Rectangle area,PCsettings setting,out int[] stat){
			stat = new int[9];
			int[] counts = new int[9];
			// Clamp the rectangle into the bitmap so LockBits gets a valid area.
			if(area.X < 0){
				area.X = 0;
			}
			if(area.Y < 0){
				area.Y = 0;
			}
			if(area.X + area.Width > sampleImage.Width){
				area.Width = sampleImage.Width - area.X;
			}
			if(area.Y + area.Height > sampleImage.Height){
				area.Height = sampleImage.Height - area.Y;
			}
			System.Drawing.Imaging.BitmapData bmpData = null;
			try
			{
				bmpData = sampleImage.LockBits(area,
					System.Drawing.Imaging.ImageLockMode.ReadOnly,
					System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				int max = Int32.MinValue;
				int min = Int32.MaxValue;
				int[] lum = new int[bmpData.Height * bmpData.Width];
				// With slicelevel above 100 no counting happens and all nine counts are zero.
				if(setting.slicelevel <= 100){
					unsafe
					{
						byte* pnt = (byte*)(void*)bmpData.Scan0;
						for(int yi = 0; yi < bmpData.Height; yi++)
						{
							for(int xi = 0; xi < bmpData.Width; xi++)
							{
								try{
									int n = bmpData.Stride * yi + 3 * xi;
									// Luminance is the sum of the three channel bytes, 0..765.
									int l = pnt[n] + pnt[n + 1] + pnt[n + 2];
									if(max < l){
										max = l;
									}
									if(min > l){
										min = l;
									}
									lum[bmpData.Width * yi + xi] = l;
								}catch(Exception e){
									Console.WriteLine(e.ToString());
									// A failed pixel read gives nine zero counts.
									return new int[9];
								}
							}
						}
					}
					if(setting.darkpoint){
						for(int i=0;i<9;i++){
							// Thresholds fall from 90% to 10% of the min–max span; e.g. min 100,
							// max 700 gives 640 at i=0.
							stat[i] = (100 - (i + 1) * 10) * (max - min) / 100 + min;
							for(int j=0;j<lum.Length;j++){
								if(lum[j] <= stat[i]){
									counts[i] ++;
								}
							}
						}
					}else{
						for(int i=0;i<9;i++){
							// Thresholds rise from 10% to 90% of the span, e.g. 160 at i=0 and 640
							// at i=8 for min 100, max 700; index i is the (i+1)·10% level in the
							// CSV.
							stat[i] = (i + 1) * 10 * (max - min) / 100 + min;
							for(int j=0;j<lum.Length;j++){
								if(lum[j] >= stat[i]){
									counts[i] ++;
								}
							}
						}
					}
				}
				lum = null;
			}
			catch{
			}
			finally{
				// Unlock in finally so the bitmap is released even after a failure.
				if(bmpData != null)
					sampleImage.UnlockBits(bmpData);
			}
			return counts;
		}
		
		/// <summary>
		/// Finds one brightness centroid per grid cell of mainbitmap and keeps those whose 2hw×2hh
		/// box fits in the image, that inside accepts (all when null) and that are not within hw of
		/// an earlier one. Shared with Finder.
		/// </summary>
		internal static sampleScope[] make_samples(Bitmap mainbitmap,int Hdev,int Vdev,int hw,int hh,int senselevel,PCsettings setting,Predicate<Point> inside,out int[] optimallevel,out double[] fiterr){
			Point[] Mscopes = new Point[Hdev * Vdev];
			sampleScope[] scopes;
			// Integer cell size; leftover pixels at the right and bottom edges belong to no cell.
			int BWidth = mainbitmap.Width / Hdev;
			int BHeight = mainbitmap.Height / Vdev;

			Size size = new Size(BWidth,BHeight);
			Rectangle dest = new Rectangle(new Point(0,0),size);
			Bitmap pBM = new Bitmap(size.Width,size.Height,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(pBM);
			for(int i = 0;i < Hdev; i ++){
				for(int j = 0;j < Vdev; j ++){
					Rectangle source = new Rectangle(new Point(BWidth * i, BHeight * j),size);
					g.DrawImage(mainbitmap,dest,source,GraphicsUnit.Pixel);
					// Centroid is in cell coordinates and is shifted into bitmap coordinates; a -1
					// result marks the cell empty.
					Point point = get_center(pBM,senselevel,setting,setting.usebrightest,setting.sensitization);
					if(point.X >= 0){
						point.X += BWidth * i;
						point.Y += BHeight * j;
					}
					// Index runs column i plus Hdev per row j.
					Mscopes[i + Hdev * j] = point;
				}
			}
			g.Dispose();
			pBM.Dispose();
			// Squared distance limit, so centres closer than hw to a kept one are dropped.
			double scpitch = (double)hw * hw;
			for(int i=0;i < Hdev * Vdev;i ++){
				if(Mscopes[i].X >= 0){
					// Centres whose box would cross an image edge are dropped.
					if(Mscopes[i].X < hw){
						Mscopes[i] = new Point(-1,-1);
						continue;
					}
					if(mainbitmap.Width - Mscopes[i].X < hw){
						Mscopes[i] = new Point(-1,-1);
						continue;
					}
					if(Mscopes[i].Y < hh){
						Mscopes[i] = new Point(-1,-1);
						continue;
					}
					if(mainbitmap.Height - Mscopes[i].Y < hh){
						Mscopes[i] = new Point(-1,-1);
						continue;
					}
					if(inside != null && !inside(Mscopes[i])){
						Mscopes[i] = new Point(-1,-1);
						continue;
					}
					// Lower-index survivors win; later close neighbours are cleared.
					for(int j = i + 1;j < Hdev * Vdev;j ++){
						if(Mscopes[j].X >= 0){
							int xx = Mscopes[i].X - Mscopes[j].X;
							int yy = Mscopes[i].Y - Mscopes[j].Y;
							if(xx * xx + yy * yy < scpitch){
								Mscopes[j] = new Point(-1,-1);
							}
						}
					}
				}
			}
			int n = 0;
			for(int i=0;i < Hdev * Vdev;i ++){
				if(Mscopes[i].X >= 0){
					n ++;
				}
			}
			// Empty cells are squeezed out; sampleScope.no keeps the original cell index.
			scopes = new sampleScope[n];
			optimallevel = new int[n];
			fiterr = new double[n];
			// Starting each error above fiterrlimit keeps unfitted boxes out of drawing and
			// statistics.
			double maxerr = setting.fiterrlimit + 1;
			for(int i=0;i < n;i ++){
				optimallevel[i] = -1;
				fiterr[i] = maxerr;
			}
			n = 0;
			for(int i=0;i < Hdev * Vdev;i ++){
				if(Mscopes[i].X >= 0){
					scopes[n ++] = new sampleScope(i,Mscopes[i]);
				}
			}
			return scopes;
		}
		
		/// <summary>
		/// Brightness centroid of Tbitmap in its own coordinates, (-1,-1) when no pixel stands out.
		/// Shared with Trial and Finder.
		/// </summary>
		internal static Point get_center(Bitmap Tbitmap,int senselevel,PCsettings setting,bool usebrightest,double sensitization){
			System.Drawing.Imaging.BitmapData bmpData = null;
			if(Tbitmap != null){
				bmpData = Tbitmap.LockBits(new Rectangle(0, 0, Tbitmap.Width, Tbitmap.Height),
					System.Drawing.Imaging.ImageLockMode.ReadOnly,
					System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			}
			// A null bitmap gives (-1,-1).
			if(bmpData == null){
				return new Point(-1,-1);
			}
			int step = 3;
			int Width = bmpData.Width;
			int Height = bmpData.Height;
			double gx = Width / 2;
			double gy = Height / 2;
			double sumx = 0;
			double sumy = 0;
			Point brightest = new Point(0,0);
			Point darkest = new Point(0,0);
			double border = 0;
			double sum1 = 0;
			int sum3;
			int brightpoint = Int32.MinValue;
			int darkpoint = Int32.MaxValue;
			int[] lum = new int[Width * Height];
			unsafe
			{
				try{
					byte* pnt = (byte*)(void*)bmpData.Scan0;
					for(int y = 0; y < Height; y++)
					{
						for(int x = 0; x < Width; x++)
						{
							int n = bmpData.Stride * y + step * x;
							sum3 = pnt[n] + pnt[n + 1] + pnt[n + 2];
							if(sum3 > brightpoint){
								brightpoint = sum3;
							}
							if(sum3 < darkpoint){
								darkpoint = sum3;
							}
							lum[Width * y + x] = sum3;
						}
					}
				}catch(Exception e){
					// A read failure is shown in a message box and the partial data is still used.
					MessageBox.Show(e.ToString());
				}
			}
			if(setting.darkpoint){
				// senselevel is per channel, so it is tripled to compare with three-channel sums;
				// with no pixel dark enough (or bright enough below) there is no centroid.
				if(darkpoint > senselevel * 3){
					Tbitmap.UnlockBits(bmpData);
					bmpData = null;
					return new Point(-1,-1);
				}
				// Border sits at darklevel of the way up the span, e.g. darkest 100, brightest 700
				// and 0.2 gives 220.
				border = (brightpoint - darkpoint) * setting.darklevel + darkpoint;
			}else{
				if(brightpoint < senselevel * 3){
					Tbitmap.UnlockBits(bmpData);
					bmpData = null;
					return new Point(-1,-1);
				}
				border = (brightpoint - darkpoint) * setting.brightlevel + darkpoint;
			}
			int sum2;
			// A 3×3 box sum, repeating edge pixels, finds the smoothed brightest and darkest
			// points used as the weighting centre.
			if(usebrightest){
				brightpoint = Int32.MinValue;
				darkpoint = Int32.MaxValue;
				for(int y = 0; y < Height; y++)
				{
					for(int x = 0; x < Width; x++)
					{
						int x1 = (x == 0 ? x : x - 1);
						int x2 = (x == Width - 1 ? x : x + 1);
						int y1 = (y == 0 ? y : y - 1);
						int y2 = (y == Height - 1 ? y : y + 1);
						sum3 = lum[Width * y1 + x1] + lum[Width * y + x1] + lum[Width * y2 + x1]
							+ lum[Width * y1 + x] + lum[Width * y + x] + lum[Width * y2 + x]
							+ lum[Width * y1 + x2] + lum[Width * y + x2] + lum[Width * y2 + x2];
						if(sum3 > brightpoint){
							brightpoint = sum3;
							brightest = new Point(x,y);
						}
						if(sum3 < darkpoint){
							darkpoint = sum3;
							darkest = new Point(x,y);
						}
					}
				}
			}
			sum1 = 0;
			Point basepnt;
			if(setting.darkpoint){
				basepnt = darkest;
			}else{
				basepnt = brightest;
			}
			// Weighting width is radius percent of the width, e.g. width 200 and radius 10 give 20
			// and sps 400.
			double grad = (double)Width * setting.radius / 100;
			double sps = grad * grad;
			for(int y = 0; y < Height; y++)
			{
				for(int x = 0; x < Width; x++)
				{
					double fchk = 0;
					sum2 = lum[Width * y + x];
					if(setting.darkpoint){
						if(sum2 < border){
							// In dark mode darker pixels weigh more: 765 minus the luminance.
							fchk = (double)(255 * 3 - sum2) * sensitization;
						}
					}else{
						if(sum2 > border){
							fchk = (double)sum2 * sensitization;
						}
					}
					if(fchk > 0){
						if(usebrightest){
							// Weight is multiplied by Dai1math.Gaussian of this pixel against the
							// peak, with sps.
							fchk *= Dai1math.Gaussian(basepnt,new Point(x,y),sps);
						}
						sum1 += fchk;
						sumx += fchk * x;
						sumy += fchk * y;
					}
				}
			}
			lum = null;
			// Weighted mean position, truncated to whole pixels; no weight at all gives (-1,-1).
			if(sum1 > 0){
				gx = sumx / sum1;
				gy = sumy / sum1;
			}else{
				gx = -1;
				gy = -1;
			}
			Tbitmap.UnlockBits(bmpData);
			bmpData = null;
			return new Point((int)gx,(int)gy);
		}
		
		private void analysis_Resize(object sender, System.EventArgs e)
		{
			if(template == null || WindowState == FormWindowState.Minimized){
				return;
			}
			lock(this){
				// Compares the client's aspect ratio with the template's.
				double pictureratio = (double)this.ClientSize.Width / (double)this.ClientSize.Height;
				Size formsize = new Size(this.ClientSize.Width,this.ClientSize.Height);
				Size nowsize = formsize;
				double ratio;
				try{
					Size TSize = template.Size;
					ratio = (double)TSize.Width / (double)TSize.Height;
				}catch{
					return;
				}
				// E.g. template 1.25 and client 632×446 (1.417): width becomes 557. Differences of
				// one pixel or less are left alone so rounding cannot keep resizing.
				if(ratio != pictureratio){
					if(ratio < pictureratio){
						int tmp = (int)(ratio * nowsize.Height);
						if(Math.Abs(tmp - nowsize.Width) > 1){
							formsize = new Size(tmp,nowsize.Height);
						}
					}else{
						int tmp = (int)((double)nowsize.Width / ratio);
						if(Math.Abs(tmp - nowsize.Height) > 1){
							formsize = new Size(nowsize.Width,tmp);
						}
					}
				}
				DrawScope(true);
				if(nowsize != formsize && this.WindowState == FormWindowState.Normal){
					// Handler is detached so setting ClientSize does not re-enter this method.
					this.Resize -= new System.EventHandler(this.analysis_Resize);
					this.ClientSize = formsize;
					this.Resize += new System.EventHandler(this.analysis_Resize);
				}
			}
		}

		private void DrawScope(bool draw){
			if(originalpicture.Image == null){
				return;
			}
			if(scopes == null){
				return;
			}
			if(this.WindowState == FormWindowState.Minimized){
				return;
			}
			if(!draw){
				return;
			}

			int n;
			// Drawing on a clone keeps the template unmarked for later redraws.
			Bitmap TBitmap = (Bitmap)template.Clone();
			Graphics g = Graphics.FromImage(TBitmap);
			// calc line width
			n = TBitmap.Width / originalpicture.Width;
			if(n <= 0){
				n = 1;
			}
			n ++;
			Pen p = new Pen(Color.Gray);
			p.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
			p.DashPattern = new float[]{5f,5f};
			p.Width = n;
			// Draw Grid
			int BWidth = TBitmap.Width / Hdev;
			int BHeight = TBitmap.Height / Vdev;
			for(int i=1;i<Hdev;i++){
				g.DrawLine(p,new Point(BWidth * i,0),new Point(BWidth * i,TBitmap.Height));
			}
			for(int i=1;i<Vdev;i++){
				g.DrawLine(p,new Point(0,BHeight * i),new Point(TBitmap.Width,BHeight * i));
			}
			p.Dispose();
			p = new Pen(Color.White);
			p.Width = TBitmap.Width / 56;
			if(p.Width == 0){
				p.Width = 1;
			}
			Pen pR = new Pen(pForm.get_defcolor(),n);
			// Font size scales with the template, e.g. 2500 wide gives 44.
			n = TBitmap.Width / 56;
			if(n == 0){
				n = 1;
			}
			Font f = new Font("Arial",n);
			SolidBrush sb = new SolidBrush(Color.White);
			double μ,σ;
			Distribution(scopes,out μ, out σ);
			for(int i=0;i<scopes.Length;i++){
				if(scopes[i] == null){
					break;
				}
				int xx = scopes[i].center.X;
				int yy = scopes[i].center.Y;
				// Draw scope
				g.DrawRectangle(pR,new Rectangle(new Point((int)((xx - hw) / rate),(int)((yy - hh) / rate)),new Size((int)(2*hw/rate),(int)(2*hh/rate))));
				// Draw Numbers
				float xf = (float)((xx + hw) / rate);
				float yf = (float)((yy - 2 * hh) / rate);
				g.DrawString(i.ToString(), f, sb, xf, yf);
				// Uses the fitted level with autolevel, else the fixed slicelevel; an unfitted -1
				// falls back to slicelevel.
				int level = pForm.PCset.current.autolevel ? optimallevel[i] : pForm.PCset.current.slicelevel;
				if(level < 0){
					level = pForm.PCset.current.slicelevel;
				}
				// Only boxes fitted within fiterrlimit get a deviation bar and value.
				if(fiterr.Length > i && fiterr[i] < pForm.PCset.current.fiterrlimit){
					// Deviation from the mean focus: light colours within 3σ, strong colours
					// beyond; positive is pink or red, negative is blue.
					double dif = (μ == double.MinValue) ? 0 : scopes[i].focus[level] - μ;
					if(dif >= 0){
						if(dif < 3 * σ){
							p.Color = Color.LightPink;
						}else{
							p.Color = Color.Red;
						}
					}else{
						if(dif > -3 * σ){
							p.Color = Color.LightSkyBlue;
						}else{
							p.Color = Color.Blue;
						}
					}
					// Bar length is hh per σ of deviation, drawn upward for positive deviation,
					// e.g. hh 50 and 2σ give 100 source pixels.
					int len = (int)(hh * dif / (1 * σ));
					try{
						g.DrawLine(p,new Point((int)((xx - 2 * hw) / rate),(int)(scopes[i].center.Y / rate)),new Point((int)((xx - 2 * hw) / rate),(int)((yy - len) / rate)));
					}
					catch{
						len = 0;
					}
					xf = (float)((xx - 2 * hw / 3) / rate);
					yf = (float)((scopes[i].center.Y + hh) / rate);
					double d = scopes[i].focus[level];
					// Focus values of 25 or more are not printed.
					if(d < 25){
						g.DrawString(d.ToString("#0.000"), f, sb, xf, yf);
					}
				}
			}
			g.Dispose();
			p.Dispose();
			pR.Dispose();
			f.Dispose();
			sb.Dispose();
			// Assignment is retried until it succeeds, with a pause and a collection between
			// tries. The picture it replaces is disposed, unless it is the template itself.
			Image old = originalpicture.Image;
			while(true){
				try{
					originalpicture.Image = TBitmap;
				}
				catch(Exception){
					Thread.Sleep(500);
					GC.Collect();
					Thread.Sleep(500);
					continue;
				}
				break;
			}
			if(old != null && old != template){
				old.Dispose();
			}
			// Blank statistics when no box has a valid fit.
			string aveS = (μ != double.MinValue) ? μ.ToString("#0.000") : "     ";
			string sdS = (μ != double.MinValue) ? σ.ToString("#0.000") : "     ";
			Text = thistext + " AVE = " + aveS + " SD = " + sdS; 
		}
		
		/// <summary>
		/// Mean and population standard deviation of focus over boxes with a level of at least 0
		/// and a fit error under the limit; e.g. 1.0, 2.0, 3.0 give 2.0 and about 0.816. MinValue
		/// for the mean means none qualified.
		/// </summary>
		private void Distribution(sampleScope[] scopes,out double μ,out double σ){
			μ = 0;
			σ = 0;
			double sum = 0;
			int cnt = 0;
			for(int i=0;i<scopes.Length;i++){
				int level = pForm.PCset.current.autolevel ? optimallevel[i] : pForm.PCset.current.slicelevel;
				if(level >= 0 && fiterr.Length > i && fiterr[i] < pForm.PCset.current.fiterrlimit){
					sum += scopes[i].focus[level];
					cnt ++;
				}
			}
			if(cnt == 0){
				μ = double.MinValue;
				return;
			}
			μ = sum / cnt;
			sum = 0;
			cnt = 0;
			for(int i=0;i<scopes.Length;i++){
				int level = pForm.PCset.current.autolevel ? optimallevel[i] : pForm.PCset.current.slicelevel;
				if(level >= 0 && fiterr.Length > i && fiterr[i] < pForm.PCset.current.fiterrlimit){
					sum += Math.Pow(μ - scopes[i].focus[level],2);
					cnt ++;
				}
			}
			σ = Math.Sqrt(sum / cnt);
		}
		
		private void analysis_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs the export only before a user close has been recorded.
			if(closereason != CloseReason.None){
				return;
			}
			if(scopes != null){
				string folder = string.Empty;
				// Writes next to the last chosen file, else into the settings' target folder; with
				// neither, nothing is written.
				if(pForm.filedia.FileName != string.Empty){
					FileInfo fs = new FileInfo(pForm.filedia.FileName);
					folder = fs.DirectoryName;
				}else{
					folder = pForm.PCset.current.target_folder;
				}
				if(folder != string.Empty){
					string file = folder + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
					sampleImage si = null;
					int[] sample;
					Stream stm = new FileStream(file, FileMode.Create);
					StreamWriter dest;
					// Language.key selects a Japanese header in Shift_JIS; any other language gets
					// an English header in ASCII.
					if(pForm.LC.current_language != Language.key){
						dest = new StreamWriter(stm, Encoding.ASCII);
						dest.WriteLine("\"sample\",\"Xaxis\",\"Yaxis\",\"imageID\",\"position\",\"10%area\",\"20%area\",\"30%area\",\"40%area\",\"50%area\",\"60%area\",\"70%area\",\"80%area\",\"90%area\",\"10%focus\",\"20%focus\",\"30%focus\",\"40%focus\",\"50%focus\",\"60%focus\",\"70%focus\",\"80%focus\",\"90%focus\",\"optimal level\",\"fit error\"");
					}else{
						dest = new StreamWriter(stm, Encoding.GetEncoding("Shift_JIS"));
						dest.WriteLine("\"サンプルID\",\"X座標\",\"Y座標\",\"画像ID\",\"測定位置\",\"10%面積\",\"20%面積\",\"30%面積\",\"40%面積\",\"50%面積\",\"60%面積\",\"70%面積\",\"80%面積\",\"90%面積\",\"10%焦点\",\"20%焦点\",\"30%焦点\",\"40%焦点\",\"50%焦点\",\"60%焦点\",\"70%焦点\",\"80%焦点\",\"90%焦点\",\"最適レベル\",\"適合誤差\"");
					}
					// One row per box and image; images are looked up by number 0..Count-1 and
					// missing areas are written as zeros.
					for(int i = 0; i < scopes.Length; i ++){
						for(int j = 0; j < images.Count; j ++){
							sample = new int[9];
							string skey = j.ToString();
							string gkey = j.ToString() + "-" + i.ToString();
							if(images.Contains(skey)){
								si = (sampleImage)images[skey];
							}else{
								si = null;
							}
							if(samples.Contains(gkey)){
								sample = (int[])samples[gkey];
							}
							if(si != null){
								dest.Write("{0},{1},{2},{3},{4},",i,scopes[i].center.X,scopes[i].center.Y,si.no,si.position);
								for(int n = 0; n < 9; n ++){
									dest.Write("{0},",sample[n]);
								}
								for(int n = 0; n < 9; n ++){
									dest.Write("{0},",scopes[i].focus[n]);
								}
								// Optimal level is written as a percentage, e.g. index 3 as 40 and
								// -1 as 0.
								dest.WriteLine("{0},{1}",(optimallevel[i] + 1) * 10,fiterr[i]);
							}
						}
					}
					double tmpr = 0;
					if(pForm.ctrl != null){
						tmpr = pForm.ctrl.setval.Temp;
					}
					// Trailer line with time, template size and the controller temperature, or 0
					// without a controller.
					dest.WriteLine("\"DATE\",{0},\"X-RESOLUTION\",{1},\"Y-RESOLUTION\",{2},\"TEMPERATURE\",{3}",DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),template.Width,template.Height,tmpr);
					dest.Close();
					stm.Close();
				}
			}
			foreach(int i in graphs.Keys){
				((graph)graphs[i]).Close();
			}
		}

		private void analysis_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// Acts only on the first user close: records it, then calls the main form's
			// setting_menu_control5 text and click handlers.
			if(e.CloseReason == CloseReason.UserClosing && closereason != e.CloseReason){
				closereason = e.CloseReason;
				pForm.setting_menu_control5_text(false);
				pForm.setting_menu_control5_Click(sender,new EventArgs());
			}
		}

		private void originalpicture_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(template != null){
				// Maps picture coordinates to source pixels; the first part uses integer division,
				// e.g. x 316 on a 632-wide picture of a 2500-wide template with rate 2 gives 2500.
				sx = (int)(e.X * template.Width / originalpicture.Width * rate);
				sy = (int)(e.Y * template.Height / originalpicture.Height * rate);
			}
		}

		private void originalpicture_DoubleClick(object sender, System.EventArgs e)
		{
			if(template == null){
				return;
			}
			int i=0;
			// Takes the first box whose square of half side hh, on both axes, contains the point.
			for(i=0; i < scopes.Length;i ++){
				if(scopes[i] == null){
					return;
				}
				int x = scopes[i].center.X;
				int y = scopes[i].center.Y;
				if(x - hh <= sx && sx <= x + hh && y - hh <= sy && sy <= y + hh){
					break;
				}
			}
			if(i >= scopes.Length){
				return;
			}
			graph g = null;
			// A box's graph is always recreated, closing any earlier window for it.
			if(!graphs.ContainsKey(i)){
				g = get_graph(i);
				graphs.Add(i,g);
			}else{
				g = (graph)graphs[i];
				g.Close();
				g = get_graph(i);
				graphs[i] = g;
			}
			g.Show();
			g.Focus();
			g.draw_graph(false,-1,false);
		}

		private graph get_graph(int i){
			graph result = new graph(pForm,i);
			// Graph windows cascade 10 pixels per box index from this form.
			pForm.MoveToScreen(result,pForm.get_screen(this),new Point(this.Left + 10 * i,this.Top + 25 + 10 * i),result.ClientSize);
			result.Owner = this;
			return result;
		}

		private void analysis_Load(object sender, System.EventArgs e)
		{
			// Keeps the translated caption as the prefix for the AVE/SD text.
			thistext = Text;
		}
	}
	
	/// <summary>
	/// One measuring box: no is its grid cell index, center is in source pixels, and focus holds
	/// one fitted position per slice level, MaxValue until fitted.
	/// </summary>
	public class sampleScope{
		public int no;
		public Point center;
		public double[] focus;
		
		// Constructor
		public sampleScope(int no,Point center){
			this.no = no;
			this.center = center;
			double d = double.MaxValue;
			focus = new double[]{d,d,d,d,d,d,d,d,d};
		}
	}

	/// <summary>
	/// One sampled image: no is its order of arrival and position the value the fit uses as x.
	/// </summary>
	public class sampleImage{
		public int no;
		public double position;
		public string path;
		public sampleImage(int no,double position,string path){
			this.no = no;
			this.position = position;
			this.path = path;
		}
	}

	public class Authorise
	{
		public Authorise()
		{
		}
		/// <summary>
		/// Returns -1 for an empty or non-integer ID; otherwise scales the ID, puts it through a
		/// fixed polynomial-plus-sine expression, and returns the fractional part scaled by 1e8 and
		/// rounded.
		/// </summary>
		static public int encode(string productID){
			int P;
			if(productID.Length == 0){
				return -1;
			}else{
				try{
					P = int.Parse(productID);
				}
				catch{
					return -1;
				}
			}
			double temp = P / 10000000.0;
			double temp2 = Math.Abs(temp * temp * temp + 8 * temp * temp + 4 * temp + Math.Sin(3.1415926535e+06 * temp));
			double chk = (temp2 - Math.Floor(temp2)) * 1e+08 + 0.5;
			return (int)Math.Floor(chk);
		}
		
		/// <summary>
		/// PutReg stores registration values into settings; GetReg reads the same three fields
		/// back.
		/// </summary>
		static public void PutReg(string username, int ActivationKEY, int productID, PCsettings s){
			s.Key = ActivationKEY;
			s.Name = username;
			s.ProductID = productID;
		}
		
		static public void GetReg(out string username, out int ActivationKEY, out int productID, PCsettings s){
			username = s.Name;
			ActivationKEY = s.Key;
			productID = s.ProductID;
		}
	}
}
