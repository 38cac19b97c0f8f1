/*
 * Static helpers for starting programs and resolving paths on Windows. ExecuteCommandLine3264
 * trims its inputs and chooses the 64-bit target on AMD64, then ExecuteCommandLine expands path
 * tokens with ConvertWithProgramFiles and starts the process from the target's folder.
 * ConvertWithProgramFilesToEnv turns real folders back into tokens. ConvertDMIinParmeter fills
 * %DMI_...% tokens through WMI, GetMUIPath finds a localized file, checkLocalPath tests whether a
 * target exists, and createIconGadget builds a gadget from a type name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace LanteRix
{
	public class Functions
	{
		/*  this function checks whether the system architecture is AMD64
		 */
		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEM_INFO {
			/// <summary>
			/// Win32 processor architecture codes; only AMD64 is compared.
			/// </summary>
			public enum PROCESSOR_ARCHITECTURE : int {
				AMD64 = 9
				, IA64 = 6
				, INTEL = 0
				, UNKNOWN = 0xffff
			}

			/// <summary>
			/// The sequential layout mirrors Win32 SYSTEM_INFO, so these fields must keep their
			/// order and sizes for GetSystemInfo to fill them correctly.
			/// </summary>
			public Int16 wProcessorArchitecture;
			public Int16 wReserved;
			public Int32 dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public IntPtr dwActiveProcessorMask;
			public Int32 dwNumberOfProcessors;
			public Int32 dwProcessorType;
			public Int32 dwAllocationGranularity;
			public Int16 wProcessorLevel;
			public Int16 wProcessorRevision;
		}
		[DllImport("kernel32.dll")]
		private static extern void GetSystemInfo([In,Out] ref SYSTEM_INFO info);
		/// <summary>
		/// Calls GetSystemInfo on every use, reporting the architecture as this process sees it; a
		/// 32-bit process under WOW64 is reported as x86.
		/// </summary>
		public static bool IsAMD64()
		{
			SYSTEM_INFO info = new SYSTEM_INFO();
			GetSystemInfo(ref info);
			return info.wProcessorArchitecture == (Int16)SYSTEM_INFO.PROCESSOR_ARCHITECTURE.AMD64;
		}

		/*  this function executes the command line.
		 */
		public static bool ExecuteCommandLine(string filename,string parameters)
		{
			// Error 1223 is a user cancellation, such as declining an elevation prompt, and counts
			// as success.
			const int ERROR_CANCELLED = 1223;

			if (filename == null) {
				return false;
			}

			// Tokens such as %ProgramFiles% are expanded before the process is started.
			string filename2 = ConvertWithProgramFiles(filename);

			bool ret;
			try {
				ProcessStartInfo p = new ProcessStartInfo(filename2,parameters);
				MyDebug.WriteLine("ExecuteCommandLine [{0}] [{1}]",filename2,parameters);
				try {
					// If the folder cannot be found or parsed, the failure is logged and the
					// process still starts with the default working directory.
					string dirname = System.IO.Path.GetDirectoryName(filename2);
					if(System.IO.Directory.Exists(dirname)) {
						p.WorkingDirectory = dirname;
					} else {
						MyDebug.WriteLine("Directory [{0}] does not exist",dirname);
					}
				} catch(Exception e) {
					MyDebug.WriteLine(e);
				}
				Process.Start(p);
				ret = true;
			} catch (System.ComponentModel.Win32Exception ew) {
				if (ew.NativeErrorCode.ToString() == ERROR_CANCELLED.ToString()) {
					//cancelled
					ret = true;
				} else {
					MyDebug.WriteLine(ew);
					ret = false;
				}
			} catch (Exception ex) {
				MyDebug.WriteLine(ex);
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// On AMD64, a 64-bit filename that is non-empty after trimming is run with parameters64;
		/// otherwise the 32-bit pair runs. Example: " b.exe\r\n" trims to "b.exe". A null 32-bit
		/// filename returns false even when a 64-bit one is set.
		/// </summary>
		public static bool ExecuteCommandLine3264(string filename,string parameters,string filename64,string parameters64)
		{
			char[] charsToTrim = {'\r','\n','\t',' '};

			filename = filename == null ? null : filename.Trim(charsToTrim);
			parameters = parameters == null ? null : parameters.Trim(charsToTrim);
			filename64 = filename64 == null ? null : filename64.Trim(charsToTrim);
			parameters64 = parameters64 == null ? null : parameters64.Trim(charsToTrim);

			MyDebug.WriteLine("ExecuteCommandLine3264: filename [{0}] parameters [{1}] filename64 [{2}] parameters64 [{3}]",filename,parameters,filename64,parameters64);

			if (filename == null) {
				return false;
			}

			if (IsAMD64() && (filename64 != null) && (filename64 != "")) {
				return ExecuteCommandLine(filename64, parameters64);
			} else {
				return ExecuteCommandLine(filename, parameters);
			}
		}
		/// <summary>
		/// Expands tokens in a fixed order: %ProgramFiles%, %ProgramFiles(x86)%, %windir%,
		/// %ProgramFiles32%, and then any %NAME% that matches an environment variable. The early
		/// steps match case-sensitively, and a null path throws.
		/// </summary>
		public static string ConvertWithProgramFiles(string path)
		{
			string path2 = path;

			path2 = path2.Replace(@"%ProgramFiles%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));

			string ProgramFilesX86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			if(ProgramFilesX86 != null) {
				path2 = path2.Replace(@"%ProgramFiles(x86)%", ProgramFilesX86);
			}

			string windir = System.Environment.GetEnvironmentVariable("windir");
			if (windir != null) {
				path2 = path2.Replace(@"%windir%",windir);
			}

			// Still matches only when the windir variable was absent, and then uses the system
			// folder.
			path2 = path2.Replace(@"%windir%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));

			if (IsAMD64()) {
				if (ProgramFilesX86 != null) {
					// On AMD64 %ProgramFiles32% means the x86 folder; otherwise it means the
					// ordinary Program Files folder.
					path2 = path2.Replace(@"%ProgramFiles32%", ProgramFilesX86);
				}
			} else {
				path2 = path2.Replace(@"%ProgramFiles32%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
			}
			
			if(0 <= path2.IndexOf(@"%")) {
				foreach(System.Collections.DictionaryEntry v in System.Environment.GetEnvironmentVariables()) {
					string findstring = string.Format(@"%{0}%",v.Key);
					// The search is case-insensitive, and the text cut at the found position is
					// replaced with its own casing. Example: "%UserProfile%\x" matches variable
					// USERPROFILE, and "%UserProfile%" is replaced with its value.
					int findindex = path2.ToLower().IndexOf(findstring.ToLower());
					if (findindex >= 0) {
						string actualstring = path2.Substring(findindex, findstring.Length);
						path2 = path2.Replace(actualstring,(string)v.Value);
					}
				}
			}
			return path2;
		}
		/// <summary>
		/// Reverses the fixed tokens with exact, case-sensitive substring replacements applied in
		/// this order; a null input throws.
		/// </summary>
		public static string ConvertWithProgramFilesToEnv(string str)
		{
			str = str.Replace(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles),@"%ProgramFiles%");

			string ProgramFilesX86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			if(ProgramFilesX86 != null) {
				str = str.Replace(ProgramFilesX86, @"%ProgramFiles(x86)%");
			}

			string windir = System.Environment.GetEnvironmentVariable("windir");
			if (windir != null) {
				str = str.Replace(windir,@"%windir%");
			}
			
			if (IsAMD64()) {
				if (ProgramFilesX86 != null) {
					str = str.Replace(ProgramFilesX86,@"%ProgramFiles32%");
				}
			} else {
				str = str.Replace(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), @"%ProgramFiles32%");
			}
			return str;
		}

		private const UInt32 MUI_LANGUAGE_ID = 0x00000004;	//	Use with GetThreadPreferredUILanguages(), SetThreadPreferredUILanguages(), GetProcessPreferredUILanguages(), or GetFileMUIPath()
		private const UInt32 MUI_LANGUAGE_NAME = 0x00000008;	//	Use with GetThreadPreferredUILanguages(), SetThreadPreferredUILanguages(), GetProcessPreferredUILanguages(), or GetFileMUIPath()

		private const UInt32 MUI_LANGUAGE_EXACT = 0x00000010;	//	Use GetThreadPreferredUILanguages() with this flag to test if a particular language is configured for the thread.  dwFlags The function succeeds and returns 1 if the specified language is installed.  Otherwise, the function succeeds and returns 0 if the specified language is not installed.  In this latter case, the  pwszLanguagesBuffer parameter points to the next best language that the system recommends.
		private const UInt32 MUI_NON_LANG_NEUTRAL_FILE = 0x00000200;	//	GetFileMUIPath dwFlags

		private const int MAX_PATH = 260;
		private const int LOCALE_NAME_MAX_LENGTH = 85;

		[DllImport("kernel32.dll",CharSet = CharSet.Auto) ]
		static private extern IntPtr GetFileMUIPath(
			uint dwFlags, 
			string filepath,
			System.Text.StringBuilder language, 
			ref uint pcchLanguage,
			System.Text.StringBuilder muipath,
			ref uint pcchFileMUIPath,
			ref UInt64 puluEnumerator
		);

		/// <summary>
		/// Asks Windows for a language-specific copy of path, using language names. The call's
		/// result is treated as a BOOL: zero gives null. Buffers hold MAX_PATH and
		/// LOCALE_NAME_MAX_LENGTH characters, and the enumerator starts at 0, so the first
		/// candidate is returned.
		/// </summary>
		public static string GetMUIPath(string path)
		{
			UInt64 muilang = 0;
			System.Text.StringBuilder muipath = new System.Text.StringBuilder(MAX_PATH);
			UInt32 muipath_length = (uint)MAX_PATH;
			System.Text.StringBuilder language = new System.Text.StringBuilder(LOCALE_NAME_MAX_LENGTH);
			UInt32 language_length = (uint)LOCALE_NAME_MAX_LENGTH;

			IntPtr ret = GetFileMUIPath(
				MUI_LANGUAGE_NAME | MUI_NON_LANG_NEUTRAL_FILE,
				path,
				language,
				ref language_length,
				muipath,
				ref muipath_length,
				ref muilang);
			if(ret == IntPtr.Zero) {
				return null;
			}

			return muipath.ToString();
		}

		/// <summary>
		/// Replaces each of the eight tokens in any letter case. The token's first-found casing is
		/// lowered in the text, because replaceDMI searches for the lower-case form. Example:
		/// "%Dmi_ProductName%" becomes "%dmi_productname%", then the model name. A token with an
		/// empty value stays in lower case.
		/// </summary>
		public static string ConvertDMIinParmeter(string parameter)
		{
			string[] DMI_filters = {
				"%DMI_Manufacturer%",	// 0
				"%DMI_ProductName%",	// 1
				"%DMI_Version%",		// 2
				"%DMI_SerialNumber%",	// 3
				"%DMI_UUID%",			// 4
				"%DMI_OEM1%",			// 5
				"%DMI_OEM2%",			// 6
				"%DMI_OEM3%",			// 7
			};

			string parameter2 = parameter;
			string lowparameter = parameter2.ToLower();
			// Text with no "%dmi_" skips the loop and every WMI query.
			if(0 <= lowparameter.IndexOf("%dmi_")) {
				for(int ii = 0 ; ii < DMI_filters.Count() ; ii++) {
					int findindex = lowparameter.IndexOf(DMI_filters[ii].ToLower());
					if (findindex >= 0) {
						string actualstring = parameter2.Substring(findindex, DMI_filters[ii].Length);
						string actuallowstring = lowparameter.Substring(findindex, DMI_filters[ii].Length);
						parameter2 = parameter2.Replace(actualstring, actuallowstring);
						parameter2 = replaceDMI(parameter2, DMI_filters[ii]);
						// The lowered copy is rebuilt so later indexes match the changed text.
						lowparameter = parameter2.ToLower();
					}
				}
			}
			return parameter2;
		}
		/// <summary>
		/// Maps a token to a WMI class and property, reads that property from the returned objects,
		/// and replaces the lower-case token with it. An unknown token, a WMI exception or an empty
		/// value returns param unchanged.
		/// </summary>
		private static string replaceDMI(string param,string dmi) 
		{
			string ret = param;
			int index = 0;

			string replace_str = "";
			string wmi_cmd = "";
			string wmi_property = "";

			switch(dmi) {
			case "%DMI_Manufacturer%":
				wmi_cmd = "SELECT * from Win32_ComputerSystem";
				wmi_property = "Manufacturer";
				break;
			case "%DMI_ProductName%":
				wmi_cmd = "SELECT * from Win32_ComputerSystem";
				wmi_property = "Model";
				break;
			case "%DMI_Version%":
				wmi_cmd = "SELECT * from Win32_ComputerSystemProduct";
				wmi_property = "Version";
				break;
			case "%DMI_SerialNumber%":
				wmi_cmd = "SELECT * from Win32_ComputerSystemProduct";
				wmi_property = "IdentifyingNumber";
				break;
			case "%DMI_UUID%":
				wmi_cmd = "SELECT * from Win32_ComputerSystemProduct";
				wmi_property = "UUID";
				break;
			case "%DMI_OEM1%":	// 5
				wmi_cmd = "SELECT * from Win32_ComputerSystem";
				wmi_property = "OEMStringArray";
				index = 1;
				break;
			case "%DMI_OEM2%":	// 6
				wmi_cmd = "SELECT * from Win32_ComputerSystem";
				wmi_property = "OEMStringArray";
				index = 2;
				break;
			case "%DMI_OEM3%":	// 7
				wmi_cmd = "SELECT * from Win32_ComputerSystem";
				wmi_property = "OEMStringArray";
				index = 3;
				break;
			}

			if (wmi_property != "") {
				try {
					System.Management.ManagementObjectSearcher ms = new System.Management.ManagementObjectSearcher(wmi_cmd);
					foreach (System.Management.ManagementObject pc in ms.Get()) {
						foreach (System.Management.PropertyData prop in pc.Properties) {
							if (prop.Name == wmi_property) {
								// OEM tokens use the first OEMStringArray entry up to its first
								// comma (all of it when it has none). OEM1 is that whole part,
								// OEM2 is its first six characters, and OEM3 is everything after
								// its seventh. Example:
								// "ABCDEF-GHIJ,x" gives "ABCDEF-GHIJ", "ABCDEF" and "GHIJ".
								if (index > 0) {
									object[] obj = (object[])prop.Value;
									replace_str = obj[0].ToString();
									int commaindex = replace_str.IndexOf(",");
									if (0 < commaindex) replace_str = replace_str.Substring(0,commaindex);

									if (index == 2) {
										replace_str = replace_str.Substring(0,6);
										break;
									} else if (index == 3) {
										replace_str = replace_str.Substring(7);
										break;
									}
								} else {
									replace_str = prop.Value.ToString();
									break;
								}
							}
						}
					}
				} catch(System.Exception e) {
					MyDebug.WriteLine(e);
				}
			}

			if (replace_str != "") {
				ret = param.Replace(dmi.ToLower(), replace_str);
			}

			return ret;
		}

		/// <summary>
		/// Returns false for an empty target, or for a rooted path whose file does not exist; names
		/// with no path root pass unchecked. Help keywords are first mapped to localized help
		/// pages, and a null from GetMUIPath gives false. An exception while checking is logged and
		/// leaves true.
		/// </summary>
		public static bool checkLocalPath(string param)
		{
			bool ret = true;

			param = param.Replace("\"", "");
			param = param.Trim();

			if(param == "bulletin_help") {
				param = LanteRix.Functions.GetMUIPath(System.Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\SOLVIMEX\BulletinBoard\HELP\Home.html"));
			}
			if (param == "timeline_help") {
				param = LanteRix.Functions.GetMUIPath(System.Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\SOLVIMEX\ReelTime\HELP\Home.html"));
			}

			if ((param != null) && (param != "")) {
				try {
					string expParam = System.Environment.ExpandEnvironmentVariables(param);
					if (System.IO.Path.GetPathRoot(expParam) != "") {
						if (File.Exists(expParam) == false) {
							ret = false;
						}
					}
				} catch (System.Exception e) {
					MyDebug.WriteLine(e);
				}
			} else {
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Only "IconGadget2" is recognised, giving a 97 by 97 gadget built from icon; any other
		/// name returns null.
		/// </summary>
		public static UIElement createIconGadget(string param, XElement icon)
		{
			string gadtype = param;

			UIElement sum = null;

			if (gadtype == "IconGadget2") {
				IconGadget.IconGadget2 v = new IconGadget.IconGadget2(icon,97,97);
				sum = v as UIElement;
			}
			return sum;
		}
	}
}
