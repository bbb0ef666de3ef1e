/*
 * Checks translation of the user interface under an English culture. InEnglish switches the thread
 * culture, builds a main window and hands it to the test. It restores the saved culture in a
 * finally block, so a failing test does not leave later tests in English.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace mivoTro.Tests
{
	public class LanguageTests
	{
		// A main window made on an English system, handed to test.
		private static void InEnglish(Action<Focuser> test)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Focuser F = new Focuser();
				test(F);
				F.Dispose();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}

		[Fact]
		public void EnglishCultureTranslatesFromShippedMessageFile()
		{
			InEnglish(F =>
			{
				Assert.Equal("File", F.Menu.MenuItems[0].Text);
				Assert.Equal("The controller is not connected.", F.LC.get_massage("コントローラが接続されていません。"));
				// A string missing from the message file comes back unchanged.
				Assert.Equal("未登録の文字列", F.LC.get_massage("未登録の文字列"));
			});
		}

		[Fact]
		public void MenuWithSeparatorIsTranslatedPastIt()
		{
			InEnglish(F =>
			{
				ToolStripMenuItem file = new ToolStripMenuItem("ファイル");
				ToolStripMenuItem item = new ToolStripMenuItem("度数分布");
				// The separator comes first, so convert2 has to continue past it to reach and
				// translate item.
				file.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripSeparator(), item });
				ContextMenuStrip menu = new ContextMenuStrip();
				menu.Items.Add(file);
				F.LC.convert2(menu.Items, true);
				Assert.Equal("Histogram", item.Text);
				menu.Dispose();
			});
		}
	}
}
