/*
 * Static helpers for the icon gadgets. They launch programs after expanding %...% placeholders and
 * turn known folder paths back into placeholders for storage. They also resolve localized help
 * files with GetFileMUIPath, replace %DMI_...% tokens with WMI system values, check that a local
 * launch path exists, and build icon gadget controls by class name. ExecuteCommandLine and
 * ExecuteCommandLine3264 run every filename through ConvertWithProgramFiles. Each 64-bit choice
 * rests on IsAMD64.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Management;
using System.Runtime.InteropServices;

namespace LanteRix {
	public class Functions {
		/// <summary>
		/// Fixed culture for text that must read the same under any user locale.
		/// </summary>
		internal static readonly System.Globalization.CultureInfo enUSCulture = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// GetSystemInfo reports the architecture the calling process sees, so under WOW64 a 32-bit
        /// process gets INTEL here and this returns false.
        /// </summary>
        public static bool IsAMD64() {
            SYSTEM_INFO si = new SYSTEM_INFO();
            GetSystemInfo(ref si);

            return (si.wProcessorArchitecture == (short)SYSTEM_INFO.PROCESSOR_ARCHITECTURE.AMD64);
        }

		/// <summary>
		/// Returns true when the process started or the user cancelled (Win32 error 1223), and
		/// false for a null filename or any other failure. The working directory is the folder of
		/// the expanded filename.
		/// </summary>
		public static bool ExecuteCommandLine(string filename, string parameters) {
			if (filename == null) return false;

			string cfilename = ConvertWithProgramFiles(filename);
			try {
				ProcessStartInfo psi = new ProcessStartInfo(cfilename, parameters);
				// For a bare name such as "app.exe" this is an empty string, which leaves the
				// working directory at its default.
				string dir = Path.GetDirectoryName(cfilename);
				psi.WorkingDirectory = dir;
				Process.Start(psi);
				return true;
			}
			catch(System.ComponentModel.Win32Exception ex) {
				const string CANCEL = "1223";
				if (ex.NativeErrorCode.ToString() == CANCEL){
					return true;	// ユーザーがキャンセルした場合
				}
				return false;		// ファイルが見つからない場合
			}
			catch {
				return false;		// ファイルが見つからない場合
			}
		}
		/// <summary>
		/// For each element that xPath selects under xmlElement, the text is resolved against the
		/// folder of xmlFilePath and replaced only if that file exists. The element is changed in
		/// place and also returned. Example: with xmlFilePath C:\b\board.xml, the text icon.png
		/// becomes C:\b\icon.png when that file exists.
		/// </summary>
		public static System.Xml.XmlElement setFileMUIPath(System.Xml.XmlElement xmlElement,string xmlFilePath,string xPath) {
            System.Xml.XmlElement elx = xmlElement;
			string dir = Path.GetDirectoryName(xmlFilePath);
            System.Xml.XmlNodeList nodes = elx.SelectNodes(xPath);
            foreach (System.Xml.XmlElement ell in nodes) {
                string file = Path.Combine(dir, ell.InnerText);
                if (File.Exists(file)) {
                    ell.InnerText = file;
                }
            }
            return elx;
		}
		/// <summary>
		/// The 64-bit command is used only on AMD64 with a non-empty filename64. A null filename
		/// returns false even when a 64-bit name is given.
		/// </summary>
		public static bool ExecuteCommandLine3264(string filename, string parameters, string filename64, string parameters64) {
			if (filename == null) return false;

            if (IsAMD64() && filename64 != null && filename64 != "")
                return ExecuteCommandLine(filename64, parameters64);
            else
                return ExecuteCommandLine(filename, parameters);
        }

		/// <summary>
		/// Placeholders are expanded in a fixed order: %ProgramFiles%, then %ProgramFiles(x86)% and
		/// %windir% when those variables exist, then %ProgramFiles32%, and finally any remaining
		/// %NAME% matched case-insensitively against the environment. The fixed tokens use ordinal,
		/// case-sensitive Replace, so only those exact spellings are caught before the generic
		/// pass.
		/// </summary>
		public static string ConvertWithProgramFiles(string path) {
			string ret = path;
			ret = ret.Replace("%ProgramFiles%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
			string env;
			env = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			if (env != null)
				ret = ret.Replace("%ProgramFiles(x86)%", env);
			string windir = System.Environment.GetEnvironmentVariable("windir");
			if (windir != null)
				ret = ret.Replace("%windir%", windir);
			// After the replacement above, this finds matches only when the windir variable is
			// unset.
			ret = ret.Replace("%windir%", Environment.GetFolderPath(Environment.SpecialFolder.System));

			// %ProgramFiles32% means the 32-bit Program Files folder: ProgramFiles(x86) on AMD64,
			// otherwise the plain ProgramFiles folder.
			if (IsAMD64()) {			//環境によって64bitPrograFilesの定義を切り分ける
				if (env != null)
					ret = ret.Replace("%ProgramFiles32%", env);
			} else {
				ret = ret.Replace("%ProgramFiles32%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
			}

			// Lowercasing under a fixed culture keeps the name matching the same under any user
			// locale.
			System.Globalization.CultureInfo ci =
			new System.Globalization.CultureInfo("en-US");

			if(0 <= ret.IndexOf("%")){
				foreach (System.Collections.DictionaryEntry de in
				 System.Environment.GetEnvironmentVariables()){

					string patt = string.Format("%{0}%",de.Key);
				// Example: for "%userprofile%\x.exe", the key USERPROFILE gives the pattern
				// "%USERPROFILE%", which is found at index 0 in lowercase. The original spelling
				// "%userprofile%" is then cut out and replaced with the variable's value.
				int i = ret.ToLower(ci).IndexOf(patt.ToLower(ci));
					if (0 <= i){
						// Replace then swaps every occurrence written with this exact spelling,
						// but occurrences spelled in another case stay.
						string temp = ret.Substring(i,patt.Length);
						ret = ret.Replace(temp,(string)de.Value);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Maps known folder paths in str back to placeholders for storing, in the order
		/// ProgramFiles, ProgramFiles(x86), windir, then %ProgramFiles32%. Each replacement is
		/// ordinal and case-sensitive, so a path written in a different case is left as is.
		/// </summary>
		public static string ConvertWithProgramFilesToEnv(string str) {
			str = str.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "%ProgramFiles%");

			string env;
			env = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			if (env != null)
				str = str.Replace(env, "%ProgramFiles(x86)%");

			string windir = Environment.GetEnvironmentVariable("windir");
			if (windir != null)
				str = str.Replace(windir, "%windir%");

			if (IsAMD64()) {			//64bit定義のREGを定義するか
				if (env != null)
					str = str.Replace(env, "%ProgramFiles32%");
			} else {
				str = str.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "%ProgramFiles32%");
			}
			return str;
		}

		/// <summary>
		/// Mirrors the Win32 SYSTEM_INFO layout field by field, so GetSystemInfo can fill it by
		/// reference; field order and sizes must stay as they are.
		/// </summary>
		private struct SYSTEM_INFO {
			public short wProcessorArchitecture;
			public short wReserved;
			public int dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public IntPtr dwActiveProcessorMask;
			public int dwNumberOfProcessors;
			public int dwProcessorType;
			public int dwAllocationGranularity;
			public short wProcessorLevel;
			public short wProcessorRevision;

			public enum PROCESSOR_ARCHITECTURE {
				AMD64 = 9,
				IA64 = 6,
				INTEL = 0,
				UNKNOWN = 0xFFFF
			}
		}

		[DllImport("kernel32.dll", EntryPoint="GetSystemInfo")]
		private static extern void GetSystemInfo(ref SYSTEM_INFO	info);

        /// <summary>
        /// Flag values for GetFileMUIPath. GetMUIPath passes MUI_LANGUAGE_NAME together with
        /// MUI_NON_LANG_NEUTRAL_FILE.
        /// </summary>
        private const uint MUI_LANGUAGE_ID = 0x04;
        private const uint MUI_LANGUAGE_NAME = 0x08;
        private const uint MUI_LANGUAGE_EXACT = 0x10;
        private const uint MUI_NON_LANG_NEUTRAL_FILE = 0x200;

        private const int MAX_PATH = 260;
        private const int LOCALE_NAME_MAX_LENGTH = 85;

        [DllImport("kernel32.dll", EntryPoint = "GetFileMUIPath", CharSet = CharSet.Auto)]
        private static extern IntPtr GetFileMUIPath(uint dwFlags, string filepath, StringBuilder language, ref uint pcchLanguage, StringBuilder muipath, ref uint pcchFileMUIPath, ref ulong puluEnumerator);
		/// <summary>
		/// Asks Windows for the first language-specific resource file of path, with buffers of 260
		/// and 85 characters. The enumerator starts at 0, so only the first match is read. A zero
		/// return gives null.
		/// </summary>
		public static string GetMUIPath(string path) {
			ulong enumerator = 0;
			StringBuilder sb = new StringBuilder(MAX_PATH);
			uint MUIPath = MAX_PATH;
			StringBuilder user_ui_language = new StringBuilder(LOCALE_NAME_MAX_LENGTH);
			uint ui_language = LOCALE_NAME_MAX_LENGTH;
			IntPtr ret = GetFileMUIPath(MUI_LANGUAGE_NAME | MUI_NON_LANG_NEUTRAL_FILE,
					path, user_ui_language, ref ui_language, sb, ref MUIPath, ref enumerator );
			if(IntPtr.Zero == ret){
				return null;
			}
			return sb.ToString();
		}
        
		/// <summary>
		/// Each %DMI_...% token is found case-insensitively. That spelling is first rewritten in
		/// lowercase so replaceDMI, which replaces only the lowercase token, can match it. target
		/// is then recomputed so later indexes line up with ret. Example: "/s %Dmi_UUID%" becomes
		/// "/s %dmi_uuid%" and then "/s " followed by the UUID. If no value is found, the token
		/// stays in lowercase.
		/// </summary>
		internal static string ConvertDMIinParmeter(string parameter) {
			string[] SearchText = { 
						"%DMI_Manufacturer%",
						"%DMI_ProductName%",
						"%DMI_Version%",
						"%DMI_SerialNumber%",
						"%DMI_UUID%",
						"%DMI_OEM1%",
						"%DMI_OEM2%",
						"%DMI_OEM3%"};
			string ret = parameter;
			string target = ret.ToLower();
			if(target.IndexOf("%dmi_") >= 0) {
				for (int j = 0; j < SearchText.Count(); j++) {
					int dmi = target.IndexOf(SearchText[j].ToLower());
					if (dmi >= 0) {
						string dmiprm = ret.Substring(dmi, SearchText[j].Length);
						string dmiprmlow = target.Substring(dmi, SearchText[j].Length);
						ret = ret.Replace(dmiprm, dmiprmlow);
						ret = replaceDMI(ret, SearchText[j]);
						target = ret.ToLower();
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns true when any descendant element at any depth has this tag name. node must be an
		/// XmlElement or the cast throws.
		/// </summary>
		internal static bool hasXMLElementbyName(XmlNode node, string xmlTagName) {

			// XML Attributeの要素を持っているか
			XmlElement element = (XmlElement)node;
			XmlNodeList infos = element.GetElementsByTagName(xmlTagName);
			if (infos.Count > 0) { return true; }
			return false;
		}

		/// <summary>
		/// Maps the token to a WMI class and property, queries it, and replaces the lowercase token
		/// with the value found. An unknown token, an error (which is logged) or an empty value
		/// leaves param unchanged.
		/// </summary>
		private static string replaceDMI(string param, string dmi) {
			string ret = param;
			int oemStrIndex = 0;
			string buf = "";
			string query = "";
			string stringToReplace = "";
			switch (dmi) {
				case "%DMI_Manufacturer%":
					query = "SELECT * from Win32_ComputerSystem";
					stringToReplace = "Manufacturer";
					break;
				case "%DMI_ProductName%":
					query = "SELECT * from Win32_ComputerSystem";
					stringToReplace = "Model";
					break;
				case "%DMI_Version%":
					query = "SELECT * from Win32_ComputerSystemProduct";
					stringToReplace = "Version";
					break;
				case "%DMI_SerialNumber%":
					query = "SELECT * from Win32_ComputerSystemProduct";
					stringToReplace = "IdentifyingNumber";
					break;
				case "%DMI_UUID%":
					query = "SELECT * from Win32_ComputerSystemProduct";
					stringToReplace = "UUID";
					break;
				case "%DMI_OEM1%":
					query = "SELECT * from Win32_ComputerSystem";
					stringToReplace = "OEMStringArray";
					oemStrIndex = 1;
					break;
				case "%DMI_OEM2%":
					query = "SELECT * from Win32_ComputerSystem";
					stringToReplace = "OEMStringArray";
					oemStrIndex = 2;
					break;
				case "%DMI_OEM3%":
					query = "SELECT * from Win32_ComputerSystem";
					stringToReplace = "OEMStringArray";
					oemStrIndex = 3;
					break;
				default:
					break;
			}
			if (stringToReplace != "") {
				try {
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
					foreach (ManagementObject queryObj in searcher.Get()) {
						// Each break leaves only this property loop, so when the query returns
						// several objects the last one's value is kept.
						foreach (PropertyData propObj in queryObj.Properties) {
							if (propObj.Name == stringToReplace) {
								// All three OEM tokens read the first OEMStringArray entry, cut at
								// its first comma when that comma is past position 0. OEM1 keeps
								// the result as is, OEM2 keeps its first 6 characters, and OEM3
								// keeps everything from index 7. Example: "ABCDEF ZZZZ,x" gives
								// "ABCDEF ZZZZ", then "ABCDEF" for OEM2 or "ZZZZ" for OEM3.
								if (oemStrIndex > 0) {
									object[] ostr = ((object[])propObj.Value);
									buf = ostr[0].ToString();
									int index = buf.IndexOf(",");
									if(0 < index) buf = buf.Substring(0, index);
									if (oemStrIndex == 2) {
										buf = buf.Substring(0, 6);
										break;
									} else if (oemStrIndex == 3) {
										buf = buf.Substring(7);           //本来は重複テーブルだが取りあえず 空白書いてZZZZとして取り扱う
									break;
									}
								} else {
									buf = propObj.Value.ToString();
									break;
								}
							}
						}
					}
				} catch (Exception ex) {
					MyDebug.WriteLine(ex);
				}
			}

			if (buf != "") {
				ret = ret.Replace(dmi.ToLower(), buf);
			}

			return ret;
		}

		/// <summary>
		/// Quotes and surrounding spaces are stripped, and the two help keywords are swapped for
		/// their localized help file. The result is false for a null or empty path, or for a rooted
		/// path whose file does not exist. Paths with no root pass, and an exception is logged and
		/// leaves true.
		/// </summary>
		public static bool checkLocalPath(string param) {
			bool ret = true;
			param = param.Replace("\"", "");
			param = param.Trim();
			if (param == HelpFiles.BULLETIN_HELP) {
				param = GetMUIPath(Environment.ExpandEnvironmentVariables(HelpFiles.BULLETIN_HELP_PATH));
			}
			if (param == HelpFiles.REELTIME_HELP) {
				param = GetMUIPath(Environment.ExpandEnvironmentVariables(HelpFiles.REELTIME_HELP_PATH));
			}

			if (param != null && param != "") {
				try {
					string patharg = Environment.ExpandEnvironmentVariables(param);
					//drive指定があるか
					if (Path.GetPathRoot(patharg) != "") {
						if (!File.Exists(patharg)) {
							ret = false;
						}
					}
				} catch (Exception ex) {
					MyDebug.WriteLine(ex);
				}
			} else {
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// tag is an XPath relative to node. The text of the first match is returned, or an empty
		/// string when nothing matches.
		/// </summary>
		public static string getInterText(XmlNode node,string tag) {
			XmlElement x = (XmlElement)node.SelectSingleNode(tag);
			if (x != null) {
				return x.InnerText;
			}
			return "";
		}

        //アイコンゲージのファクトリーと同一
        public static System.Windows.UIElement createIconGadget(string param, XmlNode icon) {
            // Builds the icon gadget whose class name matches, using a fixed size for each class
            // (IconGadget and IconGadget6/7 get 132x58, IconGadget2 97x97, the others 90x100). Any
            // other name returns null.
            string cls = param;
            System.Windows.UIElement ret = null;

            if (cls == "IconGadget") {
                IconGadget.IconGadget ga = new IconGadget.IconGadget((XmlElement)icon, 132, 58);
                ret = ga;
            } else if (cls == "IconGadget2") {
                IconGadget.IconGadget2 ga = new IconGadget.IconGadget2((XmlElement)icon, 97, 97);
                ret = ga;
            } else if (cls == "IconGadget3") {
                IconGadget.IconGadget3 ga = new IconGadget.IconGadget3((XmlElement)icon, 90, 100);
                ret = ga;
            } else if (cls == "IconGadget4") {
                IconGadget.IconGadget4 ga = new IconGadget.IconGadget4((XmlElement)icon, 90, 100);
                ret = ga;
            } else if (cls == "IconGadget5") {
                IconGadget.IconGadget5 ga = new IconGadget.IconGadget5((XmlElement)icon, 90, 100);
                ret = ga;
			} else if (cls == "IconGadget6") {
				IconGadget.IconGadget6 ga = new IconGadget.IconGadget6((XmlElement)icon, 132, 58);
				ret = ga;
			} else if (cls == "IconGadget7") {
				IconGadget.IconGadget7 ga = new IconGadget.IconGadget7((XmlElement)icon, 132, 58);
				ret = ga;
            }
            return ret;
        }
	}
}
