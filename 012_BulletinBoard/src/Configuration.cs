/*
 * Static application settings read from one XML file. The static constructor sets defaults, and
 * Load overrides them only with values that are present and valid. Load keeps the root element so
 * that the other properties read it again on every access. Any exception in Load is logged and
 * leaves the values set so far in place.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;

namespace BulletinBoard {
    internal static class Configuration {
        /// <summary>
        /// Turns seconds into milliseconds: AutoSaveDelaySec 5 becomes 5000.
        /// </summary>
        private const int DELAY_SCALE = 1000;
        public static void Load(string xmlPath) {
            try {
                var xml = XmlHelper.LoadDocument(xmlPath);
                var rootElm = XmlHelper.SelectSingleNode(xml, "Configuration");

                // A missing, zero or negative value keeps the 10000 ms default.
                var delay = XmlHelper.ReadElementInt(rootElm, "AutoSaveDelaySec", 0);
                if(0 < delay) {
                    AutoSaveDelay = delay * DELAY_SCALE;
                }
                var bg = XmlHelper.ReadElementText(rootElm, "DefaultBackground", null);
                if(!string.IsNullOrEmpty(bg)) {
                    DefaultBackgroundBrushName = bg;
                }
                // Unlike the auto-save delay, a missing or non-positive value sets this to 0
                // instead of keeping an earlier value.
                var autoSyncIntervalSec = XmlHelper.ReadElementInt(rootElm, "AutoSyncIntervalSec", 0);
                if(0 < autoSyncIntervalSec) {
                    AutoSyncInterval = autoSyncIntervalSec * DELAY_SCALE;
                }
                else {
                    AutoSyncInterval = 0;
                }

                MaximizedTopMarginPercent = XmlHelper.ReadElementDouble(rootElm, "MaximizedTopMargin", 0);

                MyDebug.WriteLine("Configuration: xml [{0}] \r\n AutoSaveDelay {1} ({2}), DefaultBackgroundBrushName {3} ({4}) MaximizedTopMargin {5}",
                    xmlPath,
                    AutoSaveDelay, delay,
                    DefaultBackgroundBrushName, bg, MaximizedTopMarginPercent);

                // Assigned only after the other reads succeed, so an exception earlier leaves
                // RootElement as it was, null on a first load.
                RootElement = rootElm;

            }
            catch(Exception exp){
                MyDebug.WriteLine(exp);
            }
        }


        private static XElement RootElement { get; set; }
        public static int AutoSaveDelay { get; private set; }
        public static int AutoSyncInterval { get; private set; }
        /// <summary>
        /// Read from RootElement on each access, not cached; false when the element is absent.
        /// </summary>
        public static bool EnableShare { get {
            return XmlHelper.ReadElementBool(RootElement, "EnableShare", false);
        } }
        
        public static bool EnableEvernote { get {
            return XmlHelper.ReadElementBool(RootElement, "EnableEvernote", false);
        } }
        public static string DefaultBackgroundBrushName { get; private set; }
        public static double MaximizedTopMarginPercent { get; private set; }
        static Configuration() {
             AutoSaveDelay = 10000;
             DefaultBackgroundBrushName = "bg_color_5";
             MaximizedTopMarginPercent = 0;
        }

        /// <summary>
        /// Scheme and host that take the place of Box.net's in its URLs, e.g. http://127.0.0.1:8760
        /// for the stand-in server (stubs/BoxNet); empty keeps Box.net.
        /// </summary>
        public static string BoxNetServer { get {
            return XmlHelper.ReadElementText(RootElement, "BoxNetServer", null);
        } }

        /// <summary>
        /// Read on each access; 1 when the element is absent.
        /// </summary>
        public static double MarketPlaceBoardRatio {get {
            return XmlHelper.ReadElementDouble(RootElement, "MarketPlaceBoardRatio", 1);
        }}

        /// <summary>
        /// A non-empty registry value under the local machine key wins. Otherwise the configuration
        /// element's text is trimmed of spaces, CR, LF and tabs, so "  abc\n" gives "abc" and
        /// whitespace-only counts as absent. Absent values and exceptions return defaultValue.
        /// </summary>
        public static string ReadRegistryOrConfigurationString(string key, string defaultValue) {
            try {
                string s = RegistryHelper.ReadLocalMachineBulletinBoardString(key, null);
                if(!string.IsNullOrEmpty(s)) {
                    return s;
                }
                s = XmlHelper.ReadElementText(RootElement, key, null);
                if(!string.IsNullOrEmpty(s)) {
                    s = s.Trim(new char[] { ' ', '\r', '\n', '\t' });
                }
                if(!string.IsNullOrEmpty(s)) {
                    return s;
                }
            }
            catch(Exception exp) {
                MyDebug.WriteLine(exp);
            }
            return defaultValue;
        }

    }
}
