/*
 * Translates user-interface text between the key language "ja" and the thread's current culture,
 * using a two-column table loaded from a message file. When the culture is not the key language,
 * it also shrinks fonts and vertical layout. load_massage fills the table, and until it has rows
 * get_massage returns its input with only "%r%n" replaced. The convert methods and the
 * MessageBox_Show wrappers all pass text through get_massage, and the convert methods walk
 * control, tool-strip and menu trees recursively.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Drawing;

namespace mivoTro
{
	/// <summary>
	/// Summary description for language.
	/// </summary>
	public class Language
	{
		#region Fields
		/// <summary>
		/// Two-letter language code of the interface, set from the current culture in the
		/// constructor; compared with key to pick the lookup direction and whether to scale.
		/// </summary>
		private string lang="";
		/// <summary>
		/// Column 0 holds the key-language text and is the primary key, so it is unique; column 1
		/// holds the translation.
		/// </summary>
		private DataTable table;
		#endregion
			
		// some flags.

		public const string key="ja";
		/// <summary>
		/// Factor applied to font sizes, control tops and heights, and form height when the
		/// language is not the key one; a 9 pt font becomes 7.74 pt.
		/// </summary>
		const float shlinkrate=0.86F;
		const string orgfontname="MS UI Gothic";
		const string fontname="Microsoft Sans Serif Regular";

		#region Property
		/// <summary>
		/// Interface Language.
		/// </summary>
		public string current_language
		{
			get
			{
				return lang;
			}
			set
			{
				lang=value;
			}
		}

		/// <summary>
		/// massage data count.
		/// </summary>
		public int contentsOfTable{
			get{
				return table.Rows.Count;
			}
		}
		#endregion

		/// <summary>
		/// Replaces each control's text and, when tc is given, any non-empty tooltip, then recurses
		/// into child controls; fonts named orgfontname become fontname at the reduced size unless
		/// the language is the key one.
		/// </summary>
		public void convert(Control.ControlCollection cs,ToolTip tc){
			foreach (Control c in cs){
				c.Text=this.get_massage(c.Text);
				if((lang!=key)&&(c.Font.Name==orgfontname)){
					c.Font=new Font(fontname,c.Font.Size*shlinkrate,c.Font.Style);
				}
				if(tc!=null){
					string message=tc.GetToolTip(c);
					if(message!=""){
						tc.SetToolTip(c,get_massage(message));
					}
				}
				if(c.HasChildren){
					convert(c.Controls,tc);
				}
			}
		}

		/// <summary>
		/// With menu true, the drop-downs of menu items are translated too, and separators pass
		/// through. That branch never changes fonts.
		/// </summary>
		public void convert2(ToolStripItemCollection ts,bool menu){
			if(menu){
				foreach(ToolStripItem t in ts){
					t.Text=this.get_massage(t.Text);
					if((t is ToolStripMenuItem)&&((ToolStripMenuItem)t).HasDropDownItems){
						convert2(((ToolStripMenuItem)t).DropDownItems,true);
					}
				}
			}else{
				foreach(ToolStripItem t in ts){
					t.Text=this.get_massage(t.Text);
					if((lang!=key) && (t.Font.Name==orgfontname)){
						t.Font=new Font(fontname,t.Font.Size*shlinkrate,t.Font.Style);
					}
				}
			}
		}

		/// <summary>
		/// With menu false nothing is translated.
		/// </summary>
		public void convert3(Menu.MenuItemCollection ts,bool menu){
			if(menu){
				foreach(MenuItem t in ts){
					t.Text=this.get_massage(t.Text);
					if(t.MenuItems.Count>0){
						this.convert3(t.MenuItems,true);
					}
				}
			}
		}

		public Language()
		{
			// The culture is read once here; setting current_language later changes the lookup
			// direction but not the table already loaded.
			lang=current_culture();
			#region DataTable
			//DataTableをインスタンス化
			table=new DataTable("language");

			//DataColumnをインスタンス化
			DataColumn dc;
			DataColumn[] keys=new DataColumn[1];
			//key of table
			dc=new DataColumn();
			dc.DataType=System.Type.GetType("System.String");
			dc.ColumnName="key";
			table.Columns.Add(dc);
			keys[0]=dc;
			//contents in table
			dc=new DataColumn();
			dc.DataType=System.Type.GetType("System.String");
			dc.ColumnName="conv";
			table.Columns.Add(dc);
			//set column constraints
			table.PrimaryKey=keys;
			#endregion
		}
		
		~Language(){
			table.Dispose();
		}

		/// <summary>
		/// A culture name "ja-JP" yields "ja".
		/// </summary>
		public static string current_culture(){
			return major(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
		}

		/// <summary>
		/// Static lookup for a few fixed messages that needs no loaded table; it returns the
		/// argument unchanged under the key culture and an empty string for any text not listed.
		/// </summary>
		public static string get_string(string massage){
			if(current_culture()==key){
				return massage;
			}
			switch(massage){
				#region error_messages
				case("二重起動は禁止されています。"):
					return "Duplicate activation was inhibitied.";
				case("β-SGR"):
					return "b-SGR";
				case("対象ソフトで異常が発生しました。"):
					return "Addin-exposure rise error.";
				case("対象ソフトに接続出来ません。"):
					return "Addin-exposure was not available.";
				case("レリーズ"):
					return "Exposure";
				#endregion
				default:
					return "";
			}
		}

		/// <summary>
		/// Cuts at the first hyphen, so "en-US" becomes "en"; a name with no hyphen, or starting
		/// with one, is only trimmed.
		/// </summary>
		private static string major(string language){
			string ret= language.Trim();
			int i=ret.IndexOf('-');
			if(i>0){
				ret=ret.Substring(0,i);
			}
			return ret;
		}

		public string get_massage(string massage){
			string ret=massage;
			#region replace_message
			//replace massage
			if(table.Rows.Count>0){
				if(lang!=key){
					// Single quotes are doubled so the text fits inside the Select filter literal,
					// e.g. it's becomes 'it''s'; the first matching row wins.
					DataRow[] rows=table.Select("key = '"+ret.Replace("'","''")+"'");
					if(rows.Length != 0 ) 
					{
						ret=rows[0][1].ToString();
					}
				}else{
					// Under the key language the lookup runs backwards, from translation to key
					// text.
					DataRow[] rows=table.Select("conv = '"+ret.Replace("'","''")+"'");
					if(rows.Length != 0 ) 
					{
						ret=rows[0][0].ToString();
					}
				}
			}
			// Applied whether or not a row matched, so entries can encode line breaks as %r%n.
			ret=ret.Replace("%r%n","\r\n");
			#endregion
			return ret;
		}
		
		public void do_it_form(Form F){
			if(lang!=key){
				if(F.HasChildren){
					do_it_controls(F.Controls);
				}
				Size s=F.ClientSize;
				// A 300-pixel-high client area becomes 258.
				s.Height=(int)(s.Height*shlinkrate);
				F.ClientSize=s;
			}
		}

		public void do_it_controls(Control.ControlCollection cs){
			if(lang==key){
				return ;
			}
			foreach (Control c in cs){
				do_one(c);
				if(c.HasChildren){
					this.do_it_controls(c.Controls);
				}
			}
		}

		public void do_one(Control c){
			if(lang!=key){
				c.Top=(int)(c.Top*shlinkrate);
				c.Height=(int)(c.Height*shlinkrate);
			}
		}

		/// <summary>
		/// The first non-blank line not starting with # is a header of language codes split on
		/// commas or semicolons; its first code must be the key language, and the column matching
		/// the interface language is used, column 1 if none matches. Data lines are split on
		/// semicolons only.
		/// </summary>
		public void load_massage(string path){
			if(lang==key){
				return;
			}
			if(!File.Exists(path)){
				return;
			}
			string line="#";
			using(StreamReader sr=new StreamReader(path)){
				//read 1 line.
				//if this line is comment line,the loop will be repeated(find dat-top)
				//else convert to Array and check target language
				//if correct language line,  set index.
				while(( line.Trim().Length == 0)||(line.Substring(0,1)=="#")){
					if(sr.EndOfStream){
						// Reached when the file holds only blank or comment lines.
						throw new Exception("Data dose not exist.");
					}
					line=sr.ReadLine();
				}
				string[] item=line.Split(new char[] {',',';'});
				if((key==major(item[0]))&&(item.Length>=2)){
					int index=1;
					for (int i=1;i<item.Length;i++){
						// For a header "ja;en;de" and language "de", index becomes 2.
						if(lang ==major(item[i])){
							index=i;
							break;
						}
					}
					// Old entries are dropped only once a valid header is found; a header for
					// another key language leaves the table as it was.
					table.Clear();

					//read other lines
					string localline;
					while(( localline=sr.ReadLine())!=null){
						if((localline.Trim().Length==0)||(localline.Substring(0,1)=="#")){
							continue;
						}
						string[] p=localline.Split(new char[] {';'});
						// Lines with fewer fields than the chosen column are skipped.
						if(p.Length<=index){
							continue;
						}
						DataRow dr;
						try{
							dr=table.NewRow();
							dr[0]=p[0].TrimStart(new char[] {});
							dr[1]=p[index].TrimStart(new char[] {});
							table.Rows.Add(dr);
						}catch {
							MessageBox.Show("\"" + p[0].TrimStart(new char[]{}) + "\" - rejected");
						}
					}
				}
				sr.Close();
			}
		}
		#region MessageBox_show
		/// <summary>
		/// Each overload translates message and caption before showing them.
		/// </summary>
		public DialogResult MessageBox_Show(string message){
			return MessageBox.Show(get_massage(message));
		}
		
		public DialogResult MessageBox_Show(string message,string caption){
			return MessageBox.Show(get_massage(message),get_massage(caption));
		}

		public DialogResult MessageBox_Show(string message,string caption
			,MessageBoxButtons buttons){
			return MessageBox.Show(get_massage(message),
				get_massage(caption),buttons);
		}

		public DialogResult MessageBox_Show(string message,string caption
			,MessageBoxButtons buttons,MessageBoxIcon icon){
			return MessageBox.Show(get_massage(message),
				get_massage(caption),buttons,icon);
		}
		#endregion
	}
}
