using System.Drawing;

namespace mivoTro
{
	/// <summary>
	/// Graph of Colored Mean Pixel down the loupe's right side: Horizontal's graph turned, so that
	/// the rows run down its height and the peaks point toward the loupe.
	/// </summary>
	public class Vertical : Horizontal
	{
		// internal property
		internal byte[,] VP;

		public Vertical()
		{
			ClientSize=new System.Drawing.Size(64,200);
			this.Name = "Vertical";
			this.Text = "Vertical";
		}

		/// <summary>
		/// draw pixel graph
		/// </summary>
		/// <param name="VP"></param>
		internal void VerticalPixel(byte[,] VP)
		{
			this.VP = VP;
			draw(VP, true);
		}
	}
}
