/*
 * Holds only string and integer constants. They cover XML tag names for icon data and the
 * GettingStarted list, help keywords and their install paths, registry key and value names, XPath
 * strings, relative file paths and tooltip timings. Nothing here runs. Functions.checkLocalPath
 * compares paths against the HelpFiles keywords and expands their paths.
 */
using System;

namespace LanteRix {
	public class IconElementName {
		/// <summary>
		/// Tag names inside an icon's XML. The 32- and 64-bit launch item and parameter pairs match
		/// the two filename and parameter pairs that Functions.ExecuteCommandLine3264 chooses
		/// between.
		/// </summary>
		public const string NUMBER = "No";
        public const string CONTENT = "Content";
        public const string LAUNCHITEM32 = "LaunchItem";
        public const string LAUNCHITEM64 = "LaunchItem64";
		public const string PARAMETERS32 = "Parameters";
		public const string PARAMETERS64 = "Parameters64";
		public const string TOOLTIP = "ToolTip";
		public const string IMAGEFILE = "ImageFile";
        public const string BACKGROUND = "Background";
		public const string TYPE = "Type";
		public const string ICONDATA = "IconData";

		/// <summary>
		/// Tag names for the GettingStarted gadget's saved list, rooted at GettingStartedData with
		/// one Item per entry.
		/// </summary>
		public const string GS_ROOT = "GettingStartedData";
        public const string ITEM = "Item";
        public const string ID = "Id";
        public const string CHECK = "Check";
        public const string AFTERLAUNCH = "AfterLaunch";
        public const string CONDITION = "Condition";
        public const string TITLE = "Title";
	}
    public class HelpFiles {
        /// <summary>
        /// These keywords are compared against a trimmed, unquoted launch parameter in
        /// Functions.checkLocalPath, which then resolves the matching path.
        /// </summary>
        public const string BULLETIN_HELP = "Bulletin_Help";
        public const string REELTIME_HELP = "timeline_help";
        /// <summary>
        /// The %ProgramFiles% in these paths is expanded with
        /// Environment.ExpandEnvironmentVariables before GetFileMUIPath looks for a localized copy.
        /// </summary>
        public const string BULLETIN_HELP_PATH = "%ProgramFiles%\\SOLVIMEX\\BulletinBoard\\HELP\\Home.html";
        public const string REELTIME_HELP_PATH = "%ProgramFiles%\\SOLVIMEX\\ReelTime\\HELP\\Home.html";
    }

    public class ShowRegistry {
        public const string ELEMENT_ROOT    = "ShowRegistry";
        public const string TARGET_KEY      = "Key";
        public const string VALUE_NAME      = "ValueName";
        public const string VALUE           = "Value";
        public const string DEFINE_ACTION   = "Action";
    }

    /// <summary>
    /// WebSliceと拡張エレメント名に関する固定文字列
    /// </summary>
    public class WebSliceElementName {
        public const string ELEMENT_ROOT = "WebSlice";
        public const string WIDTH = "Width";
        /// <summary>
        /// HIGHT is the constant's name, but its value is "Height".
        /// </summary>
        public const string HIGHT = "Height";
        public const string URL = "URL";

    }

    /// <summary>
    /// 集計タグで用いるリッチテキストと拡張エレメント名に関する固定文字列
    /// </summary>
    public class RTFElementName {
        public const string ELEMENT_ROOT = "RTF";
        public const string RTF_WIDTH = "Width";
        public const string RTF_HIGHT = "Height";
        public const string RTF_NAME = "Name";
    }


    public class FixedStrings {
        /// <summary>
        /// Absolute path with a %ProgramFiles% placeholder, which has to be expanded before use.
        /// </summary>
        public const string SHOW_ALLICONS = "%ProgramFiles%\\SOLVIMEX\\BulletinBoard\\Gadgets\\LanteRix\\ShowAllIcons.txt";

        //アイコンのツールチップパラメータ
        public const int TOOLTIP_SHOWNTIME = 20000; //単位mmモード
        /// <summary>
        /// Value in milliseconds, so 1500 is 1.5 seconds.
        /// </summary>
        public const int TOOLTIP_VIEWER_HIDETIME = 1500; //1.5秒
    }

    /// <summary>
    /// 付属ファイルの名前を取得するためのＸＰｔａｈのリスト
    /// </summary>
    public class XPathforAffiliateFiles {
        /// <summary>
        /// Relative XPaths that select below an icon element's IconData child, in the form
        /// Functions.setFileMUIPath takes as xPath.
        /// </summary>
        public const string IMAGE               = "IconData/ImageFile";
        public const string RTF                 = "IconData/RTF/Name";
    }
    public class GARLALIN {
        /// <summary>
        /// Relative paths. Each temp path mirrors its non-temp one under GarlaLin_up, and each XML
        /// path is the folder plus the matching FILENAME_ constant.
        /// </summary>
        public const string PATH = "GarlaLin";
        public const string PATH_TEMP = @"GarlaLin_up";
        public const string PATH_XML = @"GarlaLin/SOLVIMEXGadgetInfo.xml";
        public const string PATH_TEMP_XML = @"GarlaLin_up/SOLVIMEXGadgetInfo.xml";
        public const string PATH_SUM = @"GarlaLin/Summary.xml";
        public const string PATH_TEMP_SUM = @"GarlaLin_up/Summary.xml";
        public const string FILENAME_GARLALININFO = "SOLVIMEXGadgetInfo.xml";
        public const string FILENAME_SUMMARY = "Summary.xml";
    }
    public class SUMMAY_TAGNAME {
        /// <summary>
        /// Tag names of the summary XML, rooted at SUM_INFO.
        /// </summary>
        public const string ROOT    = "SUM_INFO";
        public const string REV     = "REV";
        public const string SUMURL  = "SUM_URL";
        public const string DATAURL = "DATA_URL";
    }

    public class NETWORK_REG {
        /// <summary>
        /// Subkey path without a hive, plus the value names read under it.
        /// </summary>
        public const string KEY = @"SOFTWARE\SOLVIMEX\BulletinBoard";
        public const string VALUE_UPDATE = "NetworkUpdate";
        public const string VALUE_REQ = "NetworkAccessRequired";
    }


}
