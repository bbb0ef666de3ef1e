// SKELETON: to be written (issue 5).
using System.Windows.Forms;
namespace mivoTro
{
	public class Vertical : Form
	{
		public void VerticalPixel(byte[,] VP) { }
	}
}
