/*
 * Holds the settings file name and the XML element names for the Evernote board's settings: cache
 * folder, auto-sync interval, last sync time and whether the disclaimer was agreed.
 */
using System.Windows;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using BulletinBoard.Vega;
using WinForms = System.Windows.Forms;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// 設定を記録するクラス
    /// </summary>
    class EvernoteSettingsXml
    {
        public const string FILENAME = "EvernoteSettings.xml";
        public const string ROOT = "EvernoteSettings";
        public const string CACHE_DIR = "CacheDir";
        public const string AUTO_SYNC_INTERVAL = "AutoSyncInterval";
        public const string LAST_SYNC_TIME = "LastSyncTime";
        public const string DISCLAIMER_AGREED = "DisclaimerAgreed";
    }
}
