/*
 * Static helpers used across the program: folder locations, a least-squares parabola fit, a
 * distance-based Gaussian weight, byte writes into raw pixel memory, WAV playback, and a release
 * call through an actualrelease object that the caller keeps. The static player field is the only
 * shared state, and Sound stops and disposes the previous player before it starts a new one.
 * Virtual_shutter builds its DLL path with addin_path and can play the shutter sound through
 * Sound.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;

namespace mivoTro
{
    public class Dai1math
    {
		/// <summary>
		/// The one player created by the last Sound call, kept so the next call can stop and
		/// dispose it; null until then and after StopSound.
		/// </summary>
		private static System.Media.SoundPlayer player = null;

        public Dai1math()
        {
        }
        public static string app_path()
        {
            return Application.StartupPath;
        }

        public static string addin_path()
        {
            string a_path = Application.StartupPath;
            // If an addins folder sits beside the executable, it is used; otherwise the last path
            // segment is dropped, so ...\app\bin gives ...\app\bin_dai1\addins.
            if (new DirectoryInfo(a_path + @"\addins").Exists) return a_path + @"\addins";
            a_path = a_path.Substring(0, a_path.LastIndexOf(@"\"));
            return a_path + @"\bin_dai1\addins";
        }

        public static string xml_path()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\b-SGR";
        }

        /// <summary>
        /// Fits y = a·x² + b·x + c to the rows of D by least squares, with column 0 as x and column
        /// 1 as y; D.Length / 2 assumes exactly two columns. The power sums feed the normal
        /// equations, solved by Cramer's rule for a and then back-substituted for b and c. For
        /// example, (-1,1), (0,0) and (1,1) give det 12, a = 1, b = 0 and c = 0.
        /// </summary>
        public static void GLS(double[,] D, out double a, out double b, out double c)
        {
            int i, len = D.Length / 2;
            double x4 = 0.0, x3 = 0.0, x2 = 0.0, x1 = 0.0, x2y = 0.0, xy = 0.0, y = 0.0;
            double a1, a2, a3, b1, b2, b3, det;

            for (i = 0; i < len; i++)
            {
                x4 += Math.Pow(D[i, 0], 4.0);
                x3 += Math.Pow(D[i, 0], 3.0);
                x2 += Math.Pow(D[i, 0], 2.0);
                x1 += D[i, 0];
                x2y += D[i, 1] * Math.Pow(D[i, 0], 2.0);
                xy += D[i, 1] * D[i, 0];
                y += D[i, 1];
            }
            //round-off error が発生している場合はerrorを回避する
            if (Math.Abs(x1) < 0.01 && Math.Abs(x3) < 0.01 && len > 3)
            {
                // When Σx and Σx³ are both under 0.01 and there are more than three rows, every
                // sum is rebuilt without row 0 and len drops by one.
                x4 = 0.0; x3 = 0.0; x2 = 0.0; x1 = 0.0; x2y = 0.0; xy = 0.0; y = 0.0;

                for (i = 1; i < len; i++)
                {
	                x4 += Math.Pow(D[i, 0], 4.0);
	                x3 += Math.Pow(D[i, 0], 3.0);
	                x2 += Math.Pow(D[i, 0], 2.0);
	                x1 += D[i, 0];
	                x2y += D[i, 1] * Math.Pow(D[i, 0], 2.0);
	                xy += D[i, 1] * D[i, 0];
	                y += D[i, 1];
                }
                len--;
            }

            // These are the two normal equations in a and b, after c has been eliminated by
            // multiplying through by len.
            a1 = x4 * len - x2 * x2;
            a2 = x3 * len - x1 * x2;
            a3 = x2y * len - y * x2;
            b1 = x3 * len - x2 * x1;
            b2 = x2 * len - x1 * x1;
            b3 = xy * len - y * x1;

            a = 0.0; b = 0.0; c = 0.0;
            det = a1 * b2 - b1 * a2;
            if (det != 0.0)
            {
                a = (a3 * b2 - b3 * a2) / det;
                if (b2 != 0.0) 
                {
                    b = (b3 - b1 * a) / b2;
                    if (x2 != 0.0)
                        c = (x2y - x4 * a - x3 * b) / x2;
                }
            }
        }

        public static double Gaussian(Point p1, Point p2, double r)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            // A zero r becomes the smallest positive double, so the result is 1 for identical
            // points and 0 for any other distance; e.g. d = 3 with r = 9 normally gives e⁻¹ ≈
            // 0.37.
            if (r == 0.0) r = double.Epsilon;
            return Math.Exp(-(dx * dx + dy * dy) / r);
        }

        /// <summary>
        /// The pixel starts at Stride*y + length*x, where length is bytes per pixel; e.g. Stride
        /// 300, length 3 and (2,1) give offset 306. XOR with 0xff inverts the three bytes, so a
        /// second call restores the pixel.
        /// </summary>
        public unsafe static void aset(byte *iptr, int Stride, int length, int x, int y)
        {
            int dx;
            byte* q;

            dx = Stride * y + length * x;
            q = iptr + dx++; *q = (byte)((*q) ^ 0xff);
            q = iptr + dx++; *q = (byte)((*q) ^ 0xff);
            iptr[dx] = (byte)((iptr[dx]) ^ 0xff);
        }
        public unsafe static void bset(byte* iptr, int Stride, int length, int x, int y)
        {
            int dx;

            dx = Stride * y + length * x;
            iptr[dx++] = 64;
            iptr[dx++] = 64;
            iptr[dx] = 64;
        }
        public unsafe static void rset(byte* iptr, int Stride, int length, int x, int y)
        {
            int dx;

            dx = Stride * y + length * x;
            iptr[dx++] = 0;
            iptr[dx++] = 0;
            iptr[dx] = 128;
        }
        /// <summary>
        /// cb is written in reverse, with cb[2] in the lowest byte, so an R,G,B array fills a
        /// blue-green-red pixel.
        /// </summary>
        public unsafe static void Cset(byte* iptr, int Stride, int length, int x, int y, byte[] cb)
        {
            int dx;

            dx = Stride * y + length * x;
            iptr[dx++] = cb[2];
            iptr[dx++] = cb[1];
            iptr[dx] = cb[0];
        }

        public static void shutter_sound()
        {
            Sound("shutter.wav");
        }
        //WAVファイルを再生する
		public static void Sound(string file)
		{
			if (player != null)
			{
				StopSound();
			}

			try
			{
				// A relative name such as shutter.wav resolves against the working directory; Play
				// returns while the sound plays, and any exception is swallowed.
				player = new System.Media.SoundPlayer(file);
				player.Play();
			}
			catch { }
		}
        private static void StopSound()
        {
			if (player != null)
			{
				player.Stop();
				player.Dispose();
				player = null;
			}
        }

        //SyncRelease Interface
        public static bool Virtual_shutter(string dll, int expose, bool sound, ref actualrelease REL)
        {
            bool ret = false;
            //DLLFileNameが未設定の場合はFalseを返す
            if (dll == "") return false;
            string s = addin_path() + @"\" + dll;

            if(REL == null) REL = new actualrelease("b-SGR", true);
            if (REL.path != s) REL.path = s;

            try
            {
                if (!REL.connect)
                {
                    // After true is assigned, connect is polled while it reads false, up to six
                    // times at 100 ms apart, because waittry counts from 5 down to 0.
                    int waittry = 5;
                    REL.connect = true;
                    while (waittry-- >= 0 && !REL.connect)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                if (!REL.connect)
                {
                    MessageBox.Show(Language.get_string("対象ソフトに接続出来ません。"), Language.get_string("レリーズ"));
                    return false;
                }
                else
                {
                    if(sound) shutter_sound();
                    ret = REL.release(expose);
                }
            }
            catch
            {
                MessageBox.Show((Language.get_string("対象ソフトで異常が発生しました。")), Language.get_string("レリーズ"));
                // On any exception REL is disposed and the caller's reference is cleared through
                // ref, so the next call builds a new object.
                REL.dispose();
                REL = null;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// For SCOPE11, positions within 2 steps count as equal, so 100 and 102 match but 100 and
        /// 103 do not; other devices need exact equality.
        /// </summary>
        public static bool is_near(Controller.device dev, int p1, int p2)
        {
            if(dev == Controller.device.SCOPE11)
            {
                return Math.Abs(p1 - p2) <= 2;
            }
            else
            {
                return p1 == p2;
            }
        }

    }
}
