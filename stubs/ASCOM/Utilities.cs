// Stand-in for the ASCOM platform's driver chooser (ASCOM.Utilities.Chooser): a small modal list of
// the driver IDs the focuser stand-in (DriverAccess.cs) simulates.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASCOM.Utilities
{
	public class Chooser : IDisposable
	{
		private static readonly string[] drivers = { "ASCOM.Simulator.Focuser", "ASCOM.mivoTro.Focuser", "ASCOM.SCOPE11.Focuser" };

		public string DeviceType { get; set; } = "Telescope";

		/// <summary>
		/// Shows the list with the given ID selected; returns the ID picked, or "" on cancel.
		/// </summary>
		public string Choose(string id)
		{
			using (Form form = new Form())
			{
				ListBox list = new ListBox();
				Button ok = new Button();
				Button cancel = new Button();
				list.Items.AddRange(drivers);
				list.SelectedItem = id;
				list.SetBounds(8, 8, 264, 84);
				list.DoubleClick += delegate { if (list.SelectedItem != null) form.DialogResult = DialogResult.OK; };
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(116, 100, 75, 24);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(197, 100, 75, 24);
				form.Text = "ASCOM " + DeviceType + " Chooser";
				form.ClientSize = new Size(280, 132);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				form.Controls.AddRange(new Control[] { list, ok, cancel });
				if (form.ShowDialog() != DialogResult.OK || list.SelectedItem == null) return "";
				return (string)list.SelectedItem;
			}
		}

		public void Dispose() { }
	}
}
