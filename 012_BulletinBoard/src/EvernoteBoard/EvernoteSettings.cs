/*
 * Holds the Evernote board settings as a single instance created by Initialize and stored with the
 * user settings in EvernoteSettings.xml. Initialize must run first, because both file methods
 * build their path from the main object it stores. Deserialize fills the backing fields directly,
 * while each property setter writes the whole file again through Serialize. Setting the sync
 * interval also asks the board to update its auto-sync timer.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.IO;

namespace BulletinBoard.EvernoteBoard {
	class EvernoteSettings {

		const string TAG_SETTINGS = "EvernoteSettings";
		const string TAG_CACHEDIR = "CacheDir";
		const string TAG_AUTOSYNCINTERVAL = "AutoSyncInterval";
		const string TAG_LASTSYNCTIME = "LastSyncTime";
		const string TAG_DISCLAIMERAGREED = "DisclaimerAgreed";

		public string CacheDir {
			get { return _cacheDir; }
			set {
				_cacheDir = value;
				Serialize();
			}
		}
		string _cacheDir;

		/// <summary>
		/// 1 * 60 gives 60, the interval used when the file or its element is missing.
		/// </summary>
		const int AUTO_SYNC_INTERVAL_DEFAULT = 1 * 60;

		public int AutoSyncIntervalMin {
			get { return _autoSyncIntervalMin; }
			set {
				_autoSyncIntervalMin = value;
				Serialize();
				_main.EvernoteBoardMain.UpdateAutoSyncTimer();
			}
		}
		int _autoSyncIntervalMin = AUTO_SYNC_INTERVAL_DEFAULT;

		public DateTime LastSyncTime {
			get { return _lastSyncTime; }
			set {
				_lastSyncTime = value;
				Serialize();
			}
		}
		DateTime _lastSyncTime;

		public bool IsDisclaimerAgreed {
            get { return _isDisclaimerAgreed; }
			set { 
				_isDisclaimerAgreed = value;
				Serialize();
			}
		}
        bool _isDisclaimerAgreed;

		/// <summary>
		/// Set by Initialize; the setters and both file methods dereference it.
		/// </summary>
		BulletinBoardMain _main;

		public static EvernoteSettings Instance {
			get;
			private set;
		}

		public static void Initialize(BulletinBoardMain main) {
			EvernoteSettings.Instance = new EvernoteSettings();
			Instance._main = main;
			Instance.Deserialize();
		}

		/// <summary>
		/// Writes fields rather than properties, so loading neither rewrites the file nor touches
		/// the sync timer. A missing file keeps the defaults, and any exception is only written to
		/// the debug log.
		/// </summary>
		void Deserialize() {
			MyDebug.WriteLine("EvernoteSettings.Deserialize");
			try {
				string xmlPath = Path.Combine(_main.UserSettingsStorage.RootDir, "EvernoteSettings.xml");
				if (!File.Exists(xmlPath)) {
					MyDebug.WriteLine("Evernote setting xml not found [{0}]", xmlPath);
					return;
				}

				XDocument doc = _main.LoadXml(xmlPath, true);
				XElement eSettings = XmlHelper.SelectSingleNode(doc, TAG_SETTINGS);
				_cacheDir = XmlHelper.ReadElementText(eSettings, TAG_CACHEDIR);
				_autoSyncIntervalMin = XmlHelper.ReadElementInt(eSettings, TAG_AUTOSYNCINTERVAL, AUTO_SYNC_INTERVAL_DEFAULT);
				string lastSyncTime = XmlHelper.ReadElementText(eSettings, TAG_LASTSYNCTIME);
				// An empty value keeps DateTime.MinValue, and a value that fails to parse also
				// yields MinValue, because TryParse sets its out argument on failure.
				if (!string.IsNullOrEmpty(lastSyncTime)) {
					DateTime.TryParse(lastSyncTime, out _lastSyncTime);
				}
                _isDisclaimerAgreed = XmlHelper.ReadElementBool(eSettings, TAG_DISCLAIMERAGREED, false);
			} catch (Exception err) {
				MyDebug.WriteLine(err);
			}
		}

		/// <summary>
		/// Writes every setting on each call, so one change rewrites the whole file; the time is
		/// stored with DateTime.ToString and read back with DateTime.TryParse, both using the
		/// current culture.
		/// </summary>
		public void Serialize() {
			MyDebug.WriteLine("EvernoteSettings.Serialize");

			XElement element = new XElement(TAG_SETTINGS);
			XmlHelper.WriteElement(element, TAG_CACHEDIR, CacheDir);
			XmlHelper.WriteElement(element, TAG_AUTOSYNCINTERVAL, AutoSyncIntervalMin);
			XmlHelper.WriteElement(element, TAG_LASTSYNCTIME, LastSyncTime.ToString());
            XmlHelper.WriteElement(element, TAG_DISCLAIMERAGREED, IsDisclaimerAgreed);
			
			XDocument doc = new XDocument(element);

			string xmlPath = Path.Combine(_main.UserSettingsStorage.RootDir, "EvernoteSettings.xml");
			_main.SaveXml(xmlPath, doc, true);
		}
	}
}
