/*
 * Keeps a per-folder, tab-separated index file that maps image file names to their position text.
 * It also holds helpers that read a timestamp and a "Position=[...]" comment from Exif data in a
 * byte array. write adds a file's entry to the index in the image's folder, or in defaultpath when
 * that folder is read-only or a system folder. read looks the name up in the folder's index and
 * falls back to defaultpath's index. The Exif helpers walk TIFF image file directories, with
 * get_int decoding integers in the byte order chosen by the intel flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace mivoTro
{
	/// <summary>
	/// get time stamp from file and Exif
	/// keep Focuser position of each image in index file
	/// </summary>
	public class PositionIndex
	{
		private const string Ptoken = "Position=[";
		/// <summary>
		/// Appended directly to a folder path, so it begins with a backslash.
		/// </summary>
		private const string indexfile = "\\$$index$$.txt";

		#region index
		//byte array method
		/// <summary>
		/// Write Position staff into index.txt
		/// </summary>
		/// <param name="path"></param>
		/// <param name="comment"></param>
		/// <param name="defaultpath"></param>
		/// <returns></returns>
		public static bool write(string path,string comment,string defaultpath){
			// Returns false when the image is missing, and true without touching the index when
			// comment is empty; otherwise it returns true only if a new entry was written, and an
			// existing entry for the file is never replaced.
			if (!File.Exists(path)){
				return false;
			}
			if(comment==""){
				return true;
			}
			string filename =Path.GetFileName(path);
			// The folder part of path, without its trailing separator.
			string busname = path.Substring(0, path.Length-filename.Length-1);
			DirectoryInfo di=new DirectoryInfo(busname);
			if((di.Attributes
				&(FileAttributes.System | FileAttributes.ReadOnly))
				!=0){
				busname=defaultpath;
			}

			string indexname=busname+indexfile;
			Dictionary<string, string> busdic = new Dictionary<string, string>();
			bool exist=false;
			//read index to dictionary from index.txtin bus name path
			if(File.Exists(indexname)){
				FileInfo fi = new FileInfo(indexname);
				System.IO.StreamReader sr=fi.OpenText();
				while(sr.Peek()>0){
					// Each line splits at its first tab, comma, semicolon or colon into name and
					// value; the limit of 2 keeps later separators inside the value. The current
					// file's line is left out, and a name repeated in the file makes Add throw.
					string[] s=sr.ReadLine().Split(new char[]{'\t',',',';',':'},2);
					if(s[0]==filename){
						exist=true;
						continue;
					}
					busdic.Add(s[0],s[1]);
				}
				sr.Close();
				sr.Dispose();
			}

			//if not record this file(with comment),write to index.txt
			if(!exist){
				busdic.Add(filename,comment);
				// The whole index is rewritten from the dictionary as name, tab, value lines.
				StreamWriter sw=File.CreateText(indexname);
				int i=0;
				int index=0;
				if(busname==defaultpath){
					// The shared default index keeps only the last 500 entries in enumeration
					// order: with 520 entries index is 20 and the first 20 are dropped, while a
					// negative index keeps all.
					index=busdic.Count-500;
				}
				foreach (KeyValuePair<string, string> p in busdic){
					if(index <= i){
						sw.WriteLine(p.Key +"\t" + p.Value);
					}
					i++;
				}
				sw.Close();
				sw.Dispose();
			}
			busdic.Clear();
			busdic = null;
			return !exist;
		}

		/// <summary>
		/// read Z position from index.txt
		/// </summary>
		/// <param name="path"></param>
		/// <param name="comment"></param>
		/// <param name="defaultpath"></param>
		/// <returns></returns>
		public static int read(string path,out string comment,string defaultpath){
			// Returns the comment's length, which is 0 when the image or every index is missing,
			// the file is not listed, or its value does not parse as a double.
			comment = "";
			if (!File.Exists(path)){
				return 0;
			}
			string filename =Path.GetFileName(path);
			string busname = path.Substring(0, path.Length-filename.Length-1)
				+indexfile;
			// The default folder's index is used only when the image's folder has none; a name
			// absent from an existing local index is not looked up there.
			if(!File.Exists(busname)){
				busname=defaultpath+indexfile;
			}
			
			//read index to dictionary from index.txtin bus name path
			if(File.Exists(busname)){
				FileInfo fi = new FileInfo(busname);
				System.IO.StreamReader sr=fi.OpenText();
				while(sr.Peek()>0){
					string line=sr.ReadLine();
					string[] s=line.Split(new char[]{'\t',',',';',':'});
					if(s[0]==filename){
						// Takes everything after the name and its one separator character, so
						// "IMG_1.JPG\t 1234" gives "1234" after trimming.
						string t=line.Substring(filename.Length+1
							,line.Length-(filename.Length+1));
						t=t.Trim();
						try{
							// The parse only validates; the trimmed text is stored, not the
							// number.
							double.Parse(t);
							comment=t;
						}catch{
						}
						break;
					}
				}
				sr.Close();
				sr.Dispose();
			}
			return comment.Length;
		}
		#endregion

		#region timestamp&position
		public static DateTime get_File_date(string path,ref string comment
			,string defaultpath){
			// The returned value is the file's creation time; comment is refreshed from the index
			// only when the caller passes a non-empty one.
			FileInfo fi=new FileInfo(path);
			DateTime D = fi.CreationTime;
			if(comment!=""){
				read(path,out comment,defaultpath);
			}
			if(D==DateTime.MinValue){
				D = fi.CreationTime;
			}
			return D;
		}

		/// <summary>
		/// Reads one image file directory at offset p: a 2-byte entry count, then 12-byte entries
		/// of tag, type, count and value, where offsets are relative to start. Returns the 4-byte
		/// next-directory offset stored after the entries, or 0 when p is too near the end of b.
		/// </summary>
		private static int IFDloop(byte[] b,int p, ref DateTime D,ref string comment,int start,bool intel){
			if(p+2>=b.Length){
				return 0;
			}
			int entryCount=get_int(b,p,2,intel);
			for (int i=0;i<entryCount;i++){
				int entryposition=p+2+i*12;
				if(entryposition+12>=b.Length){
					break;
				}
				int tag = get_int(b,entryposition,2,intel);
				int type= get_int(b,entryposition+2,2,intel);
				int count= get_int(b,entryposition+4,4,intel);
				int value= get_int(b,entryposition+8,4,intel);
				// An Exif-pointer tag of LONG type leads to a sub-directory, searched with the
				// same D and comment.
				if(tag==0x8769 && type==4){
					if(start+value+12<b.Length){
						IFDloop(b,start+value,ref D ,ref comment,start,intel);
					}
				}else if(tag==0x0132 && type==2){
					//DateTime
					if(start+value+count<b.Length){
						string DT=System.Text.Encoding.ASCII.GetString(b
							,start+value,count);
						DT = DT.Trim(new char[]{'\0'});
						// Turns the Exif "YYYY:MM:DD HH:MM:SS" form into "YYYY/MM/DD HH:MM:SS" for
						// DateTime.Parse; Substring(8,11) keeps the day and the time.
						DT=DT.Substring(0,4)+"/" +DT.Substring(5,2)
							+"/"+DT.Substring(8,11);

						D = DateTime.Parse(DT);
					}
				}else if(tag==0x9286 &&type==7 && start+value+count<b.Length){
					// The user comment is decoded as Shift-JIS, and the text between Ptoken and
					// the next closing bracket is taken; an empty bracket pair leaves comment
					// unchanged.
					string s=System.Text.Encoding.GetEncoding("shift-jis").GetString(b,start+value,count);
					s=s.Trim(new char[]{'\0'});
					int k=s.IndexOf(Ptoken);
					if(k>=0){
						k+=Ptoken.Length;
						int l=s.IndexOf("]",k);
						if(l>k){
							comment =s.Substring(k,l-k);
						}
					}
				}
				// Stops scanning once both a timestamp and a comment are known.
				if((D!=DateTime.MinValue)&&(comment!="")){
					break;
				}
			}
			return get_int(b,p+2+12*entryCount,4,intel);
		}

		/// <summary>
		/// order true reads little-endian and false reads big-endian: bytes 0x34,0x12 give 0x1234
		/// little-endian and 0x3412 big-endian. Lengths other than 1, 2 or 4 return 0.
		/// </summary>
		private static int get_int(byte[] b,int position,int length,bool order){
			switch (length){
				case 1:
					return b[position];
				case 2:
					if(order){
						return ((b[position+1]<<8) + b[position]);
					}else{
						return ((b[position]<<8) + b[position+1]);
					}
				case 4:
					if(order){
						return ((b[position+1]<<8) + b[position]
							+(((b[position+3]<<8) + b[position+2])<<16));
					}else{
						return (((((b[position]<<8) + b[position+1])<<16)
							+ (b[position+2]<<8)
							+b[position+3]));
					}
				default:
					return 0;
			}
		}

		/// <summary>
		/// Scans for the first index at or after start where the whole token matches within
		/// srclength bytes, returning -1 if none; the loop ends once no full token fits after i.
		/// </summary>
		private static int search(byte[] src,byte[] token,int start,int srclength){
			bool found=false;
			int i,j;
			for(i=start;i<srclength;i++){
				for(j=0;j<token.Length;j++){
					if(i+j>=srclength){
						break;
					}
					if(src[i+j]!=token[j]){
						break;
					}
				}
				if(j==token.Length){
					found =true;
					break;
				}
				if(i+token.Length >=srclength){
					break;
				}
			}
			if(found){
				return i;
			}else{
				return -1;
			}
		}

		/// <summary>
		/// Maps a tag number to its Exif or TIFF field name, or "Unknown" for any number not
		/// listed; some names appear under two numbers.
		/// </summary>
		private string tag_meaning(int id){
			string s="";
			switch(id){
				case 0x1:
					s="InteroperabilityIndex";
					break;
				case 0x2:
					s="InteroperabilityVersion";
					break;
				case 0xfe:
					s = "NewSubfileType";
					break;
				case 0xff:
					s = "SubfileType";
					break;
				case 0x100:
					s = "ImageWidth";
					break;
				case 0x101:
					s = "ImageLength";
					break;
				case 0x102:
					s = "BitsPerSample";
					break;
				case 0x103:
					s = "Compression";
					break;
				case 0x106:
					s = "PhotometricInterpretation";
					break;
				case 0x10E:
					s = "ImageDescription";
					break;
				case 0x10F:
					s = "Make";
					break;
				case 0x110:
					s = "Model";
					break;
				case 0x111:
					s = "StripOffsets";
					break;
				case 0x112:
					s = "Orientation";
					break;
				case 0x115:
					s = "SamplesPerPixel";
					break;
				case 0x116:
					s = "RowsPerStrip";
					break;
				case 0x117:
					s = "StripByteConunts";
					break;
				case 0x11A:
					s = "XResolution";
					break;
				case 0x11B:
					s = "YResolution";
					break;
				case 0x11C:
					s = "PlanarConfiguration";
					break;
				case 0x128:
					s = "ResolutionUnit";
					break;
				case 0x12D:
					s = "TransferFunction";
					break;
				case 0x131:
					s = "Software";
					break;
				case 0x132:
					s = "DateTime";
					break;
				case 0x13B:
					s = "Artist";
					break;
				case 0x13D:
					s = "Predictor";
					break;
				case 0x13E:
					s = "WhitePoint";
					break;
				case 0x13F:
					s = "PrimaryChromaticities";
					break;
				case 0x142:
					s = "TileWidth";
					break;
				case 0x143:
					s = "TileLength";
					break;
				case 0x144:
					s = "TileOffsets";
					break;
				case 0x145:
					s = "TileByteCounts";
					break;
				case 0x14A:
					s = "SubIFDs";
					break;
				case 0x15B:
					s = "JPEGTables";
					break;
				case 0x201:
					s = "JpegInterchangeFormat";
					break;
				case 0x202:
					s = "JpegInterchangeFormatLength";
					break;
				case 0x211:
					s = "YCbCrCoefficients";
					break;
				case 0x212:
					s = "YCbCrSubSampling";
					break;
				case 0x213:
					s = "YCbCrPositioning";
					break;
				case 0x214:
					s = "ReferenceBlackWhite";
					break;
				case 0x1000:
					s = "RelatedImageFileFormat";
					break;
				case 0x1001:
					s = "RelatedImageWidth";
					break;
				case 0x828D:
					s = "CFARepeatPatternDim";
					break;
				case 0x828E:
					s = "CFAPattern";
					break;
				case 0x828F:
					s = "BatteryLevel";
					break;
				case 0x8298:
					s = "Copyright";
					break;
				case 0x829A:
					s = "ExposureTime";
					break;
				case 0x829D:
					s = "FNumber";
					break;
				case 0x83BB:
					s = "IPTC/NAA";
					break;
				case 0x8769:
					s = "ExifIFDPointer";
					break;
				case 0x8773:
					s = "InterColorProfile";
					break;
				case 0x8822:
					s = "ExposureProgram";
					break;
				case 0x8824:
					s = "SpectralSensitivity";
					break;
				case 0x8825:
					s = "GPSInfo";
					break;
				case 0x8827:
					s = "ISOSpeedRatings";
					break;
				case 0x8828:
					s = "OECF";
					break;
				case 0x8829:
					s = "Interlace";
					break;
				case 0x882A:
					s = "TimeZoneOffset";
					break;
				case 0x882B:
					s = "SelfTimerMode";
					break;
				case 0x9000:
					s = "ExifVersion";
					break;
				case 0x9003:
					s = "DateTimeOriginal";
					break;
				case 0x9004:
					s = "DateTimeDigitized";
					break;
				case 0x9101:
					s = "ComponentsConfiguration";
					break;
				case 0x9102:
					s = "CompressedBitsPerPixel";
					break;
				case 0x9201:
					s = "ShutterSpeedValue";
					break;
				case 0x9202:
					s = "ApertureValue";
					break;
				case 0x9203:
					s = "BrightnessValue";
					break;
				case 0x9204:
					s = "ExposureBiasValue";
					break;
				case 0x9205:
					s = "MaxApertureValue";
					break;
				case 0x9206:
					s = "SubjectDistance";
					break;
				case 0x9207:
					s = "MeteringMode";
					break;
				case 0x9208:
					s = "LightSource";
					break;
				case 0x9209:
					s = "Flash";
					break;
				case 0x920A:
					s = "FocalLength";
					break;
				case 0x920B:
					s = "FlashEnergy";
					break;
				case 0x920C:
					s = "SpatialFrequencyResponse";
					break;
				case 0x920D:
					s = "Noise";
					break;
				case 0x9211:
					s = "ImageNumber";
					break;
				case 0x9212:
					s = "SecurityClassification";
					break;
				case 0x9213:
					s = "ImageHistory";
					break;
				case 0x9214:
					s = "SubjectLocation";
					break;
				case 0x9215:
					s = "ExposureIndex";
					break;
				case 0x9216:
					s = "TIFF/EPStandardID";
					break;
				case 0x927C:
					s = "MakerNote";
					break;
				case 0x9286:
					s = "UserComment";
					break;
				case 0x9290:
					s = "SubsecTime";
					break;
				case 0x9291:
					s = "SubsecTimeOriginal";
					break;
				case 0x9292:
					s = "SubsecTimeDigitized";
					break;
				case 0xA000:
					s = "FlashPixVersion";
					break;
				case 0xA001:
					s = "ColorSpace";
					break;
				case 0xA002:
					s = "ExifImageWidth";
					break;
				case 0xA003:
					s = "ExifImageHeight";
					break;
				case 0xA004:
					s = "RelatedSoundFile";
					break;
				case 0xA005:
					s = "InteroperabilityIFDPointer";
					break;
				case 0xA20B:
					s = "FlashEnergy";
					break;
				case 0xA20C:
					s = "SpatialFrequencyResponse";
					break;
				case 0xA20E:
					s = "FocalPlaneXResolution";
					break;
				case 0xA20F:
					s = "FocalPlaneYResolution";
					break;
				case 0xA210:
					s = "FocalPlaneResolutionUnit";
					break;
				case 0xA214:
					s = "SubjectLocation";
					break;
				case 0xA215:
					s = "ExposureIndex";
					break;
				case 0xA217:
					s = "SensingMethod";
					break;
				case 0xA300:
					s = "FileSource";
					break;
				case 0xA301:
					s = "SceneType";
					break;
				case 0xA302:
					s = "CFAPattern";
					break;

				default:
					s = "Unknown";
					break;
			}
			return s;
		}
		#endregion

		/// <summary>
		/// Marker byte sequences kept as tokens for search.
		/// </summary>
		private static byte[] SOI ={0xff,0xd8};
		private static byte[] APP1 ={0xff,0xe1};
		private static byte[] EXIFheader={0x45,0x78,0x69,0x66,0x00,0x00};
	}
}
