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
			F.Dispose();
		}
	}
}
