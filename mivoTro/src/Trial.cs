using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace mivoTro
{
	/// <summary>
	/// One star measurement: the scope square of an image, its nine slice-level areas, its middle
	/// row and column and, for a shot, the thumbnail and the stored focuser position.
	/// </summary>
	public class Trial
	{
		public Bitmap		Tbitmap;
		public PictureBox	Tpbox;
		public string		Tpath = "";
		// -90 is the "position unknown" marker.
		public double		Tposition = -90.0;
		public string		comment = "";
		public int			order;
		public int			slice_level;
		public int[]		Tfsize = new int[9];
		public int[]		slice = new int[9];
		public byte[,]		HP = new byte[0, 3];
		public byte[,]		VP = new byte[0, 3];
		public int[]		dosuu = new int[0];
		public int[]		maxmin = new int[4];
		private Rectangle	rect;
		private PCsettings	setting;

		/// <summary>
		/// loupe true is the loupe's throw-away measure: no thumbnail and no position look-up.
		/// </summary>
		public Trial(Bitmap bitmap, Rectangle rect, Size size, string @file, PCsettings setting, bool loupe)
		{
			Graphics	g;
			BitmapData	data;

			this.rect = rect;
			this.setting = setting;
			Tpath = @file;
			slice_level = setting.slicelevel;
			// Parts of rect outside the image stay black.
			Tbitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
			g = Graphics.FromImage(Tbitmap);
			g.DrawImage(bitmap, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
			g.Dispose();
			Tfsize = analysis.get_focussize(Tbitmap, new Rectangle(0, 0, rect.Width, rect.Height), setting, out slice);
			HP = new byte[rect.Width, 3];
			VP = new byte[rect.Height, 3];
			data = Tbitmap.LockBits(new Rectangle(0, 0, rect.Width, rect.Height), ImageLockMode.ReadOnly,
				PixelFormat.Format24bppRgb);
			unsafe
			{
				byte* pnt = (byte*)(void*)data.Scan0;
				for (int x = 0; x < rect.Width; x++)
				{
					for (int c = 0; c < 3; c++)
					{
						HP[x, c] = pnt[data.Stride * (rect.Height / 2) + 3 * x + c];
					}
				}
				for (int y = 0; y < rect.Height; y++)
				{
					for (int c = 0; c < 3; c++)
					{
						VP[y, c] = pnt[data.Stride * y + 3 * (rect.Width / 2) + c];
					}
				}
			}
			Tbitmap.UnlockBits(data);
			if (loupe) return;
			PositionIndex.read(@file, out comment, Dai1math.xml_path());
			Tpbox = new PictureBox();
			Tpbox.Size = size;
			Tpbox.SizeMode = PictureBoxSizeMode.StretchImage;
			Tpbox.Image = Tbitmap;
			// PBox_DoubleClick and PBox_MouseClick cut the 5-character prefix to find the sample.
			Tpbox.Name = "Tpbox" + @file;
		}

		/// <summary>
		/// The brightness centre of the square in image coordinates, the square's centre when
		/// nothing stands out.
		/// </summary>
		public Point get_center(bool usebrightest, double sensitization)
		{
			Point	center;

			center = analysis.get_center(Tbitmap, setting.senselevel, setting, usebrightest, sensitization);
			if (center.X < 0)
			{
				center = new Point(rect.Width / 2, rect.Height / 2);
			}
			center.Offset(rect.X, rect.Y);
			return center;
		}

		public void Dispose()
		{
			if (Tpbox != null)
			{
				Tpbox.Image = null;
				Tpbox.Dispose();
			}
			if (Tbitmap != null)
			{
				Tbitmap.Dispose();
			}
		}
	}
}
