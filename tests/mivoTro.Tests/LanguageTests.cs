using System.Globalization;
using System.Threading;
using Xunit;

namespace mivoTro.Tests
{
	public class LanguageTests
	{
		[Fact]
		public void EnglishCultureTranslatesFromShippedMessageFile()
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Focuser F = new Focuser();
				Assert.Equal("File", F.Menu.MenuItems[0].Text);
				Assert.Equal("The controller is not connected.", F.LC.get_massage("コントローラが接続されていません。"));
				Assert.Equal("未登録の文字列", F.LC.get_massage("未登録の文字列"));
				F.Dispose();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}
	}
}
