// SKELETON: to be written (issue 4).
using System.Windows.Forms;
namespace mivoTro
{
	public class Version : Form
	{
		public Version(Focuser pForm, int mode) { if (mode == 1) Load += (s, e) => Close(); }
		public void moveTOposition() { }
	}
}
