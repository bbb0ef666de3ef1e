using System.Drawing;
using Xunit;

namespace mivoTro.Tests
{
	public class FinderTests
	{
		// Four stars between the finder circles and two outside the outer one (radius 320 around
		// the centre of a 640×480 frame).
		private static readonly Point[] stars = {
			new Point(120, 120), new Point(520, 360), new Point(200, 360), new Point(440, 120),
			new Point(40, 40), new Point(600, 440) };

		[Fact]
		public void AutofocusCaptureMeanFocusNearSharpestPosition()
		{
			Focuser F = Shots.Capture(true, stars, 11.4);
			double error;
			Assert.InRange(F.get_mean_focus(out error), 11.1, 11.7);
			F.Dispose();
		}

		[Fact]
		public void AreasOutsideOuterCircleAreNotPicked()
		{
			Focuser F = new Focuser();
			Finder finder = new Finder(F);
			finder.init(Shots.Frame(640, 480, stars, 2.0));
			Assert.Equal(4, finder.SampleScope.Length);
			foreach (sampleScope scope in finder.SampleScope)
				Assert.True(scope.center.X > 100 && scope.center.X < 540);
			finder.Dispose();
			F.Dispose();
		}
	}
}
