using System;
using System.Collections;
using System.Drawing;

namespace mivoTro
{
	/// <summary>
	/// Autofocus finder: measures the stars between the inner and outer finder circles on every
	/// shot and fits each of them, the way analysis does for its grid.
	/// </summary>
	public class Finder
	{
		private Focuser				pForm;
		private Bitmap				BW = null;
		private int					hw;
		private int					round;
		internal sampleScope[]		SampleScope;
		// Keyed round + "-" + area index.
		internal Hashtable			Samples = new Hashtable();
		internal double[]			FitError;
		internal int[]				OptimalLevel;
		internal int				Selected = -1;

		public Finder(Focuser pForm)
		{
			this.pForm = pForm;
		}

		/// <summary>
		/// Picks the sample areas in bitmap and clears the samples. The circles are those Scope
		/// draws: centre as fractions of width and height, diameters as fractions of the diagonal.
		/// </summary>
		internal void init(Bitmap bitmap)
		{
			PCsettings	setting = pForm.PCset.current;
			double		cx = bitmap.Width * setting.finder_center.X;
			double		cy = bitmap.Height * setting.finder_center.Y;
			double		diagonal = Math.Sqrt((double)bitmap.Width * bitmap.Width + (double)bitmap.Height * bitmap.Height);
			double		inner = diagonal * setting.finder_dia_in / 2.0;
			double		outer = diagonal * setting.finder_dia_out / 2.0;

			hw = pForm.ss / 2;
			SampleScope = analysis.make_samples(bitmap, setting.Hdev, setting.Vdev, hw, hw, setting.senselevel, setting,
				p => {
					double r = Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy));
					return inner <= r && r <= outer;
				}, out OptimalLevel, out FitError);
			// Scope indexes FitError and OptimalLevel by no, so no is the index here.
			for (int ix = 0; ix < SampleScope.Length; ix++)
			{
				SampleScope[ix].no = ix;
			}
			Samples.Clear();
			round = 0;
			Selected = SampleScope.Length != 0 ? 0 : -1;
			if (BW != null)
			{
				BW.Dispose();
			}
			BW = new Bitmap(2 * hw, 2 * hw, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
		}

		/// <summary>
		/// Measures every area in a new shot taken at position; from the third round on, fits each
		/// area and sets its focus, OptimalLevel and FitError.
		/// </summary>
		internal void sampling(Bitmap bitmap, double position)
		{
			int[][] sizes = analysis.measure_scopes(bitmap, BW, SampleScope, hw, hw, pForm.PCset.current);

			for (int ix = 0; ix < SampleScope.Length; ix++)
			{
				sample_data data = new sample_data();
				data.position = position;
				data.measuresize = sizes[ix];
				Samples.Add(round.ToString() + "-" + ix.ToString(), data);
			}
			round++;
			if (round <= 2) return;
			analysis.fit_scopes(round, SampleScope, OptimalLevel, FitError,
				(p, index) => (sample_data)Samples[p.ToString() + "-" + index.ToString()]);
		}

		internal void Dispose()
		{
			if (BW != null)
			{
				BW.Dispose();
				BW = null;
			}
			Samples.Clear();
		}
	}

	public class sample_data
	{
		public double	position;
		public int[]	measuresize = new int[9];
	}
}
