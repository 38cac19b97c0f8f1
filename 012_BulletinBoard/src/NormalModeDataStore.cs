/*
 * Sets up normal-mode storage under the current user's folder and decides where the bundled
 * default boards come from. The constructor resolves the default Boards.xml through a chain of
 * MUI-aware lookups and derives the user and default boards folders. It copies the defaults on
 * first run, and only then builds the three LocalStorage roots. CopyDefaultSettings can also be
 * called later to overwrite the user's files with the defaults.
 */
using System;
using System.IO;
using BulletinBoard.Share;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard
{
    class NormalModeDataStore : DataStore
    {
		// 現在利用しているユーザの設定保存場所
		private LocalStorage _userSettingsStorage;
		// 初期設定場所
		private LocalStorage _defaultSettingsStorage;
		// 現在のBoard保管場所
		private LocalStorage _userBoardsStorage;

		private string _boardsFile;
		private string _defaultBoardsFile;
		private string _boardsDir;
		private string _defBoardsDir;

		public NormalModeDataStore()
        {
			Directory.CreateDirectory(_userDir);

			_boardsFile = Path.Combine(_userDir, @"Boards.xml");

			// MUIに対応したフォルダを取得してみる
			string tryMuiFolders = Path.Combine(_defaultSettingDir, @"Boards.xml");
			// Any exception from the MUI lookup is logged and treated like a null result, so the
			// code falls through to the next candidate.
			try
			{
				_defaultBoardsFile = ApiHelper.GetMUIPath(tryMuiFolders);
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}

			// システム言語優先のフォルダに見つからない場合
			if (_defaultBoardsFile == null)
			{
				var defDir = GetDefaultSettingsDirectoryPath("default");

				// 既存のパスをチェックしてみる
				string tryFolders = Path.Combine(defDir, @"Boards.xml");
				try
				{
					_defaultBoardsFile = ApiHelper.GetMUIPath(tryFolders);
				}
				catch (Exception ex)
				{
					MyDebug.WriteLine(ex);
				}

				// 建前上のシステム言語設定のパスでも見つからない場合
				if (_defaultBoardsFile == null)
				{
					// As a last resort, default/default/Boards.xml is used without checking that
					// it exists; CopyDefaultSettings skips it later if it is absent.
					var lastTriedDir = Path.Combine(defDir, "default");
					_defaultBoardsFile = Path.Combine(lastTriedDir, @"Boards.xml");
				}
			}

			// Boards保存フォルダがなければ作る
			_boardsDir = GetBoardsDir(_boardsFile);
			Directory.CreateDirectory(_boardsDir);

			_defBoardsDir = GetBoardsDir(_defaultBoardsFile);

			var settingFile = GetUserDirectoryPath("Settings.xml");
			// Defaults are copied here only when both the user Boards.xml and Settings.xml are
			// missing, so an existing user setup is left alone by the constructor.
			if (!File.Exists(_boardsFile) && !File.Exists(settingFile))
				CopyDefaultSettings();

			_userSettingsStorage = new LocalStorage(_userDir);
			_userBoardsStorage = new LocalStorage(_boardsDir);
			_defaultSettingsStorage = new LocalStorage(_defBoardsDir);

			MyDebug.WriteLine("NormalMode: UserBoards [{0}], DefaultBoards [{1}]", _boardsFile, _defaultBoardsFile);
		}

		/// <summary>
		/// 初期設定を現在の ユーザー設定にコピーする
		/// </summary>
		public void CopyDefaultSettings()
        {
			// まずはBoards.xml
			if (File.Exists(_defaultBoardsFile))
            {
				var info = new FileInfo(_defaultBoardsFile);
				// The second argument allows overwriting, so an existing user Boards.xml is
				// replaced by the default one.
				info.CopyTo(_boardsFile, true);
				MyDebug.WriteLine("Copy default boards settings [{0}] -> [{1}]", _defaultBoardsFile, _boardsFile);
            }

			// 次にSettings.xml

			CopyToUserDir("Settings.xml");

			// 次にShare.xml

			CopyToUserDir("Share.xml");

			// 次にBoardsディレクトリ
			if (Directory.Exists(_defBoardsDir))
			{
				Utility.DirectoryCopy(_defBoardsDir, _boardsDir, true);
				MyDebug.WriteLine("Copy default boards settings dir [{0}] -> [{1}]", _defBoardsDir, _boardsDir);
			}
		}

		/// <summary>
		/// Copies the file with the given name from the default settings folder into the user
		/// folder, overwriting any existing copy; a missing source is skipped without error.
		/// </summary>
		private void CopyToUserDir(string fileName)
        {
			var userFile = GetUserDirectoryPath(fileName);
			var defFile = GetDefaultSettingsDirectoryPath(fileName);

			if (File.Exists(defFile))
			{
				var info = new FileInfo(defFile);
				info.CopyTo(userFile, true);

				MyDebug.WriteLine("Copy [{0}] -> [{1}]", defFile, userFile);
			}
		}

		public override LocalStorage UserSettingsStorage { get { return _userSettingsStorage;  } }
		public override LocalStorage UserBoardsStorage { get { return _userBoardsStorage; } }
		public override LocalStorage DefaultBoardsStorage { get { return _defaultSettingsStorage; } }
    }
}
