// SKELETON: to be written (issue 3).
using System.Windows.Forms;
namespace mivoTro
{
	public class circles : Form
	{
		public circles(Focuser pForm) { }
	}
}
