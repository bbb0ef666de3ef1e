using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace mivoTro.Tests
{
	public class SequenceTests
	{
		[Fact]
		public void SamplingWithAutomoveEndsAtTheCameraSharpestPosition()
		{
			const string driver = "ASCOM.Sequence.Focuser";
			string folder = Path.Combine(Path.GetTempPath(), "mivoTro_sequence_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string made = SettingsTests.Addin("Camera.dll");
			Settings(new Camera.settings { Folder = folder, Sharpest = 2010, FocuserID = driver });
			// Five samples 10 steps (0.05 mm) apart around preset 0, then up to the graph's estimate
			// past it by the back step (0.25 mm) and down again.
			Focuser F = ControllerTests.Open(driver, 2000, s =>
			{
				s.releaseAddin = "Camera.dll";
				s.target_folder = folder;
				s.scanwidth = 0.2;
				s.automove = true;
				s.backstep = 50;
				s.waitting_time = 0;
			});
			try
			{
				// The first shot becomes the reference frame, as the release button gives it.
				F.ctrl.Release_Click(F, EventArgs.Empty);
				Assert.True(ControllerTests.WaitFor(() => F.Originalpicture, 20000));
				F.ctrl.Sample_Start();
				Assert.True(ControllerTests.WaitFor(() => F.ctrl.release_thread != null && !F.ctrl.release_thread.IsAlive, 60000));
				Assert.Equal(5, F.samples.Count);
				Assert.True(F.eval_success);
				Assert.InRange(F.ctrl.ASCOMdevice.Position, 2007, 2013);
			}
			finally
			{
				ControllerTests.Close(F);
				if (made != null) Directory.Delete(made, true);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// Writes the camera's settings into its XML file, where the add-in reads them.
		/// </summary>
		private static void Settings(Camera.settings settings)
		{
			string xml = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\b-SGR\addinXMLs";
			Directory.CreateDirectory(xml);
			using (FileStream fs = new FileStream(xml + @"\Camera.xml", FileMode.Create))
			{
				new XmlSerializer(typeof(Camera.settings)).Serialize(fs, settings);
			}
		}
	}
}
