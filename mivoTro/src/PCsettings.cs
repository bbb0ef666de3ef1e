using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace mivoTro
{
	/// <summary>
	/// Every setting the windows read as PCset.current; saved as XML under Dai1math.xml_path().
	/// </summary>
	public class PCsettings
	{
		// メイン画面
		public Point windowposition { get; set; } = new Point(0, 0);
		public Size windowsize { get; set; } = new Size(800, 600);
		public FormWindowState windowstate { get; set; } = FormWindowState.Normal;
		public int screenNO { get; set; } = 0;
		public bool Controller_ON { get; set; } = false;
		public Point Controller_position { get; set; } = new Point(0, 0);
		public bool graph_ON { get; set; } = false;
		public Point graph_position { get; set; } = new Point(0, 0);
		public Size graph_size { get; set; } = new Size(0, 0);
		public int DEFloupe { get; set; } = 64;
		public bool showgraph { get; set; } = true;
		// キャプチャ
		public string target_folder { get; set; } = "";
		public int filetype { get; set; } = 1;
		public int expiration { get; set; } = 30;
		public bool purgeall { get; set; } = false;
		// リモート
		public bool remote { get; set; } = false;
		public int listenport { get; set; } = 50001;
		public string clientaddress { get; set; } = "";
		// レリーズ
		public string releaseAddin { get; set; } = "";
		public byte release_time { get; set; } = 1;
		public int waitting { get; set; } = 30;
		public int waitting_time { get; set; } = 2;
		// 電動フォーカサー
		public string focuser { get; set; } = "";
		public int backstep { get; set; } = 0;
		public double minimum_step { get; set; } = 1.0;
		public double step_size { get; set; } = 0.05;
		public double scanwidth { get; set; } = 0.5;
		public double updownstep { get; set; } = 0.05;
		public int[] preset { get; set; } = new int[4];
		public string[] comments { get; set; } = new string[] { "", "", "", "" };
		public int pointer { get; set; } = 0;
		public double offset { get; set; } = 0.0;
		public int hrevision { get; set; } = 0;
		public bool no_margin { get; set; } = false;
		public bool approach { get; set; } = true;
		public bool automove { get; set; } = false;
		// 評価
		public bool autofocus { get; set; } = false;
		public bool autolevel { get; set; } = false;
		public int slicelevel { get; set; } = 4;
		public int evalslicelevel { get; set; } = 4;
		public bool darkpoint { get; set; } = false;
		public bool usecentering { get; set; } = true;
		public bool usebrightest { get; set; } = false;
		public double sensitization { get; set; } = 1.0;
		public double radius { get; set; } = 20.0;
		public double darklevel { get; set; } = 0.5;
		public double brightlevel { get; set; } = 0.5;
		public int senselevel { get; set; } = 64;
		public int Hdev { get; set; } = 8;
		public int Vdev { get; set; } = 6;
		public double errorlimit { get; set; } = 10.0;
		public double fiterrlimit { get; set; } = 0.1;
		public double fitscut { get; set; } = 0.0001;
		// 色
		public int[] scopecolor { get; set; } = new int[] { 255, 0, 0 };
		public int[] autocolor { get; set; } = new int[] { 0, 255, 0 };
		public int[] backgroundcolor { get; set; } = new int[] { 0, 0, 64 };
		// ファインダー
		public PointF finder_center { get; set; } = new PointF(0.5F, 0.5F);
		public double finder_dia_in { get; set; } = 0.1;
		public double finder_dia_out { get; set; } = 0.8;
		// ユーザー登録
		public int Key { get; set; } = -1;
		public string Name { get; set; } = "";
		public int ProductID { get; set; } = 0;
	}

	/// <summary>
	/// Loads PCsettings from its XML file at construction (defaults when there is none or it can't
	/// be read) and writes it back with SaveAsXML.
	/// </summary>
	public class PCsetting
	{
		public PCsettings current;
#if DEBUG
		public bool debug = true;
#else
		public bool debug = false;
#endif
		private const string inifile = "mivoTro.xml";

		public PCsetting()
		{
			try
			{
				using (Stream fs = new FileStream(get_file(""), FileMode.Open))
				{
					XmlSerializer ser = new XmlSerializer(typeof(PCsettings));
					XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
					current = (PCsettings)ser.Deserialize(reader);
				}
			}
			catch
			{
				current = new PCsettings();
			}
		}

		/// <summary>
		/// Writes current to the file; an empty name means the default settings file.
		/// </summary>
		public void SaveAsXML(string file)
		{
			try
			{
				string full = get_file(file);
				using (Stream fs = new FileStream(full, FileMode.Create))
				{
					new XmlSerializer(typeof(PCsettings)).Serialize(fs, current);
				}
			}
			catch (Exception E)
			{
				Console.WriteLine(E.ToString());
			}
		}

		private static string get_file(string file)
		{
			if (file != "") return file;
			DirectoryInfo d = new DirectoryInfo(Dai1math.xml_path());
			if (!d.Exists) d.Create();
			return Dai1math.xml_path() + @"\" + inifile;
		}
	}
}
