using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace mivoTro.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SavedSettingsComeBackInANewPCsetting()
		{
			PCsetting S = new PCsetting();
			S.current.target_folder = "/tmp/shots";
			S.current.preset[2] = 1234;
			S.SaveAsXML("");
			PCsetting T = new PCsetting();
			Assert.Equal("/tmp/shots", T.current.target_folder);
			Assert.Equal(1234, T.current.preset[2]);
		}

		[Fact]
		public void BrokenFileGivesTheDefaults()
		{
			Directory.CreateDirectory(Dai1math.xml_path());
			File.WriteAllText(Dai1math.xml_path() + @"\mivoTro.xml", "<PCsettings><listenport>x");
			PCsetting S = new PCsetting();
			Assert.Equal(new PCsettings().listenport, S.current.listenport);
			Assert.Equal(4, S.current.preset.Length);
		}

		[Fact]
		public void SettingScreenListsTheAddinsAndSetsTheChosenOne()
		{
			string made = Addin("forMaximDL.dll");
			Focuser F = new Focuser();
			try
			{
				F.PCset.current.releaseAddin = "";
				settingform form = new settingform(F);
				form.Show();
				ComboBox addin = (ComboBox)form.Controls.Find("addin", true)[0];
				Assert.Contains("forMaximDL.dll", addin.Items.Cast<object>());
				addin.SelectedItem = "forMaximDL.dll";
				Assert.Equal("forMaximDL.dll", F.PCset.current.releaseAddin);
				form.Close();
			}
			finally
			{
				F.Dispose();
				if (made != null) Directory.Delete(made, true);
			}
		}

		/// <summary>
		/// Dai1math.addin_path() is the addins folder beside Application.StartupPath, which under
		/// the test host is the host's own folder; the add-in built by the solution goes there.
		/// Returns that folder when this call made it (to delete afterwards), else null.
		/// </summary>
		internal static string Addin(string dll)
		{
			string addins = Path.Combine(Application.StartupPath, "addins");
			bool made = !Directory.Exists(addins);
			Directory.CreateDirectory(addins);
			File.Copy("../../../../build/addins/" + dll, Path.Combine(addins, dll), true);
			return made ? addins : null;
		}
	}
}
