using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mivoTro.Tests
{
	public class FocuserTests
	{
		[Fact]
		public void MainWindowIsBuiltLoadedAndDisposed()
		{
			Focuser F = new Focuser();
			F.Show();
			Application.DoEvents();
			Assert.NotNull(F.PCset.current);
			Assert.True(F.Visible);
			F.Dispose();
		}
	}
}
