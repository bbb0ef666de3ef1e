// SKELETON: to be written (issue 3).
using System.Windows.Forms;
namespace mivoTro
{
	public class settingform : Form
	{
		public settingform(Focuser pForm) { }
	}
}
