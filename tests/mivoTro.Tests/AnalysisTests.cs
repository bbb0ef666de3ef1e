using System.Drawing;
using Xunit;

namespace mivoTro.Tests
{
	public class AnalysisTests
	{
		[Fact]
		public void CaptureAnalysisMeanNearSharpestPosition()
		{
			// One star gives one area, fewer than the slice level number (4).
			Focuser F = Shots.Capture(false, new[] { new Point(320, 240) }, 11.4, analysis: true);
			string text = F.Analysis.Text;
			double ave = double.Parse(text.Substring(text.IndexOf("AVE = ") + 6).Split(' ')[0]);
			Assert.InRange(ave, 11.1, 11.7);
			F.Analysis.Dispose();
			// The last shot stays the main window's picture after the analysis window goes.
			Assert.Equal(640, F.originalpicture.BackgroundImage.Width);
			F.Dispose();
		}

		[Fact]
		public void ScopeGraphLeavesOutImagesWithoutItsSample()
		{
			Focuser F = new Focuser();
			F.Analysis = new analysis(F);
			// Images at 10 .. 13; scope 0 has sizes 200, 100, 200 for the first three only.
			for (int p = 0; p < 4; p++)
			{
				F.Analysis.images.Add(p.ToString(), new sampleImage(p, 10 + p, ""));
				int size = p == 1 ? 100 : 200;
				if (p < 3) F.Analysis.samples.Add(p + "-0", new[] { size, size, size, size, size, size, size, size, size });
			}
			graph g = new graph(F, 0);
			g.draw_graph(false, -1, false);
			Assert.Equal(11, g.focusHere, 6);
			g.Dispose();
			F.Analysis.Dispose();
			F.Dispose();
		}
	}
}
