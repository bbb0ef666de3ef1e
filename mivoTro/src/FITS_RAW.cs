using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace mivoTro
{
	/// <summary>
	/// Loads FITS and camera RAW files as 24 bpp Bitmaps for getImage. A file that can't be opened
	/// throws, so getImage tries again; a file whose contents can't be read gives null, which
	/// getImage reports as unreadable.
	/// </summary>
	public class FITS_RAW
	{
		private const int block = 2880;
		private const int card = 80;

		/// <summary>
		/// Reads the primary image (the first plane when there are more) as a grey Bitmap. dosuu is
		/// the histogram of the values rounded to whole numbers, dosuu[v - min]; maxmin is
		/// {max, min, upper, lower}, where lower and upper leave out setting.fitscut of the pixels
		/// at each end and the picture is stretched between them.
		/// </summary>
		public static Bitmap get_FITS(string @file, PCsettings setting, out int[] dosuu, out int[] maxmin)
		{
			byte[]		data = File.ReadAllBytes(@file);
			int			bitpix = 0, naxis = 0, width = 0, height = 0;
			double		bzero = 0.0, bscale = 1.0;
			int			p = 0;
			bool		end = false;

			dosuu = new int[0];
			maxmin = new int[4];
			if (data.Length < block || !header_text(data, 0).StartsWith("SIMPLE  =") || header_value(header_text(data, 0)) != "T") return null;
			// The header runs in 80-character cards up to END and is padded to a whole block.
			for (; p + card <= data.Length && !end; p += card)
			{
				string	text = header_text(data, p);
				string	key = text.Substring(0, 8).Trim();
				switch (key)
				{
					case "BITPIX": bitpix = (int)header_number(text); break;
					case "NAXIS": naxis = (int)header_number(text); break;
					case "NAXIS1": width = (int)header_number(text); break;
					case "NAXIS2": height = (int)header_number(text); break;
					case "BZERO": bzero = header_number(text); break;
					case "BSCALE": bscale = header_number(text); break;
					case "END": end = true; break;
				}
			}
			p = (p + block - 1) / block * block;
			int		size = Math.Abs(bitpix) / 8;
			long	count = (long)width * height;
			if (!end || naxis < 2 || width <= 0 || height <= 0 ||
				(bitpix != 8 && bitpix != 16 && bitpix != 32 && bitpix != -32 && bitpix != -64) ||
				p + count * size > data.Length) return null;

			double[]	v = new double[count];
			double		min = double.MaxValue, max = double.MinValue;
			byte[]		b = new byte[size];
			for (long i = 0; i < count; i++)
			{
				v[i] = bzero + bscale * raw_value(data, p + i * size, bitpix, b);
				if (v[i] < min) min = v[i];
				if (v[i] > max) max = v[i];
			}
			if (min > max) return null;
			int		imin = (int)Math.Round(min), imax = (int)Math.Round(max);
			long	total = 0;
			dosuu = new int[imax - imin + 1];
			foreach (double d in v)
			{
				// NaN marks an undefined pixel in floating-point data; it is not counted.
				if (double.IsNaN(d)) continue;
				dosuu[(int)Math.Round(d) - imin]++;
				total++;
			}
			// For 1,000,000 pixels and fitscut 0.0001, the 100 darkest and the 100 brightest
			// pixels lie outside lower..upper.
			long	cut = (long)(total * setting.fitscut);
			long	sum;
			int		lower = 0, upper = dosuu.Length - 1;
			for (sum = dosuu[lower]; sum <= cut && lower < upper; sum += dosuu[lower]) lower++;
			for (sum = dosuu[upper]; sum <= cut && upper > lower; sum += dosuu[upper]) upper--;
			maxmin = new int[] { imax, imin, upper + imin, lower + imin };

			// Rows are stored bottom-up, so the first row of the data is the last row of the picture.
			Bitmap		bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData	bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			byte[]		line = new byte[bmpData.Stride];
			double		scale = 255.0 / (maxmin[2] - maxmin[3]);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Above upper is white, below lower (and NaN) black.
					double	g = (v[(long)(height - 1 - y) * width + x] - maxmin[3]) * scale;
					line[x * 3] = line[x * 3 + 1] = line[x * 3 + 2] = g >= 255.0 ? (byte)255 : g > 0.0 ? (byte)g : (byte)0;
				}
				Marshal.Copy(line, 0, bmpData.Scan0 + y * bmpData.Stride, line.Length);
			}
			bitmap.UnlockBits(bmpData);
			return bitmap;
		}

		/// <summary>
		/// Reads a camera RAW file through the image decoders installed on the system. Null when
		/// none of them reads it.
		/// </summary>
		public static Bitmap get_RAW(string @file)
		{
			using (FileStream fs = new FileStream(@file, FileMode.Open, FileAccess.Read))
			{
				try
				{
					// The decoded image needs its stream, so a copy is returned before it closes.
					using (Bitmap raw = new Bitmap(fs, false))
					{
						return new Bitmap(raw);
					}
				}
				catch (ArgumentException)
				{
					return null;
				}
			}
		}

		private static string header_text(byte[] data, int p)
		{
			return System.Text.Encoding.ASCII.GetString(data, p, card);
		}

		/// <summary>
		/// The value of a card: columns 11 to 80 up to the comment, e.g. "16" from
		/// "BITPIX  =                   16 / bits per pixel".
		/// </summary>
		private static string header_value(string text)
		{
			string	value = text.Substring(10);
			int		slash = value.IndexOf('/');
			if (slash >= 0) value = value.Substring(0, slash);
			return value.Trim();
		}

		private static double header_number(string text)
		{
			// FITS writes double-precision exponents with D, as in 3.2768D+04.
			return double.Parse(header_value(text).Replace('D', 'E'), CultureInfo.InvariantCulture);
		}

		private static double raw_value(byte[] data, long p, int bitpix, byte[] b)
		{
			Array.Copy(data, p, b, 0, b.Length);
			// The data are big-endian.
			if (BitConverter.IsLittleEndian) Array.Reverse(b);
			switch (bitpix)
			{
				case 8: return b[0];
				case 16: return BitConverter.ToInt16(b, 0);
				case 32: return BitConverter.ToInt32(b, 0);
				case -32: return BitConverter.ToSingle(b, 0);
				default: return BitConverter.ToDouble(b, 0);
			}
		}
	}
}
