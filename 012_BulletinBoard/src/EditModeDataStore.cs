/*
 * Sets up edit-mode storage for one language. It makes sure the language folder and its boards
 * folder exist, and fills the language folder from bundled defaults when its Boards.xml is
 * missing. It then exposes three LocalStorage roots through the DataStore overrides. The
 * language-specific default folder is preferred, with the generic default folder as the fallback.
 */
using System;
using System.IO;
using BulletinBoard.Share;

namespace BulletinBoard
{
	class EditModeDataStore : DataStore
	{
		private LocalStorage _userSettingsStorage;
		private LocalStorage _defaultSettingsStorage;
		private LocalStorage _userBoardsStorage;

		private string _langDir;
		private string _boardsFile;
		private string _boardsDir;

		public EditModeDataStore(string lang)
		{
			_langDir = GetDefaultSettingsDirectoryPath(lang);
			Directory.CreateDirectory(_langDir);

			_boardsFile = Path.Combine(_langDir, @"Boards.xml");
			_boardsDir = GetBoardsDir(_boardsFile);
			Directory.CreateDirectory(_boardsDir);


			MyDebug.WriteLine("EditMode: Boards [{0}]", _boardsFile);

			// Boards.xmlがない場合
			if (!File.Exists(_boardsFile))
			{
				var defaultFolder = GetDefaultSettingsDirectoryPath("default");
				bool copied = false;

				// A lang containing "default" skips the language lookup; for example "ja-JP" tries
				// defaultFolder/ja-JP first, while "default" goes straight to
				// defaultFolder/default.
				if (lang.IndexOf("default") < 0)
				{
					// 指定された言語の設定データをコピー
					var langDefaultFolder = Path.Combine(defaultFolder, lang);
					if (Directory.Exists(langDefaultFolder))
					{
						MyDebug.WriteLine("Copy language default setting [{0}] to [{1}]", defaultFolder, _langDir);
						Utility.DirectoryCopy(langDefaultFolder, _langDir, true);
						copied = true;
					}
				}

				// 見つからなければ、defaultをコピー
				if (!copied)
				{
					var def = Path.Combine(defaultFolder, "default");

					MyDebug.WriteLine("Copy default setting [{0}] to [{1}]", def, _langDir);
					Utility.DirectoryCopy(def, _langDir, true);
				}
			}

			// User and default board storages both use this language's boards folder, while user
			// settings use the settings path built from an empty name.
			_userSettingsStorage = new LocalStorage(GetDefaultSettingsDirectoryPath(""));
			_userBoardsStorage = new LocalStorage(_boardsDir);
			_defaultSettingsStorage = new LocalStorage(_boardsDir);
		}

		public string LangDir
		{
			get { return _langDir; }
		}

		public override LocalStorage UserSettingsStorage { get { return _userSettingsStorage; } }
		public override LocalStorage UserBoardsStorage { get { return _userBoardsStorage; } }
		public override LocalStorage DefaultBoardsStorage { get { return _defaultSettingsStorage; } }
	}
}
