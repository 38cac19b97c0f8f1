/*
 * Opens a board that another user shared. A share file supplies the share key, the user confirms,
 * and a new cache directory is filled by a full sync that authenticates against the shared
 * notebook. Open asks for the file in a dialog, while OpenFile takes a path directly. OpenBoard
 * saves the new cache, main object and directory name in fields so that AfterSync, called back
 * when the sync ends, can build boards from each notebook's settings note.
 */
using System;
using EvernoteLib;
using BulletinBoard.Gadget;
using System.Windows;
using Evernote.EDAM.Type;
using System.IO;

namespace BulletinBoard.EvernoteBoard
{
	class OpenSharedBoard
	{
		private EvernoteCache _shareCache;
		private string _dirName;
		private EvernoteBoardMain _main;

		public void Open(EvernoteBoardMain main, EvernoteCache cache)
		{
			OpenSharedBoardWindow win = new OpenSharedBoardWindow();
			if (win.ShowDialog() == true)
			{
				string path = win.fileInputBox.FileName;

				if (!Utility.IsNullOrEmpty(path))
				{
					OpenFile(main, cache, path);
				}
			}
		}

		public void OpenFile(EvernoteBoardMain main, EvernoteCache cache, string path)
		{
			EvernoteBoardShareFile shareFile = EvernoteBoardShareFile.LoadEvernoteBoardShareFile(path);
			// The logon check comes before the confirmation prompt, so a share that needs logon is
			// refused without asking. cache is null while no account is logged on.
			if (shareFile.RequireLogon && (cache == null || !cache.IsLoggedOn))
			{
				AppMessage.AppMessageBox("EVERNOTE_REQUIRE_LOGON", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			string message = string.Format(App.GetResourceString("EVERNOTE_ASK_OPEN_FILE"), shareFile.NotebookName);
			MessageBoxResult res = AppMessage.AppMessageBoxText(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (res == MessageBoxResult.Yes)
			{
				// The network check and the board-count check run only after the user answers Yes,
				// and failing either one returns without opening anything.
				if (!EvernoteBoardCommon.IsNetworkAvailable())
					return;
				if (!main.CheckCanAddEvernoteBoard())
					return;
				OpenBoard(main, cache, shareFile.ShareKey);
			}
			else
			{
				MyDebug.WriteLine("OpenFile: Canceled");
			}
		}

		private void OpenBoard(EvernoteBoardMain main, EvernoteCache cache, string shareKey)
		{
			string rootDir = main.BulletinBoardMain.UserSettingsStorage.RootDir;
			// Every open gets its own unique directory under the settings root, so opening the
			// same share twice gives two separate caches.
			string subDir = Utility.CreateUniqueDirectoryName(rootDir, "EvernoteShare");
			string fullpath = System.IO.Path.Combine(rootDir, subDir);
			System.IO.Directory.CreateDirectory(fullpath);

			MyDebug.WriteLine("OpenBoard: dir [{0}]", subDir);

			EvernoteCache shareCache = new EvernoteCache(fullpath, main.IsSandbox);
			// Without a logged-on cache, the token callback passed to the shared-notebook
			// authentication stays null.
			GetAuthTokenFunc getAuthTokenFunc = null;
			if (cache != null)
			{
				getAuthTokenFunc = new GetAuthTokenFunc(cache.GetAuthToken);
			}

			Authentication authentication = new Authentication(shareCache, shareKey, getAuthTokenFunc);
			SyncFullWithProgress sync = new SyncFullWithProgress();

			this._shareCache = shareCache;
			this._main = main;
			this._dirName = subDir;

			sync.StartSyncWithProgress(shareCache, authentication.Authenticate, new Action(AfterSync));
		}

		class Authentication
		{
			private EvernoteCache _cache;
			string _shareInfo;
			private GetAuthTokenFunc _getAuthToken;

			public Authentication(EvernoteCache cache, string shareInfo, GetAuthTokenFunc getAuthToken)
			{
				_cache = cache;
				_shareInfo = shareInfo;
				_getAuthToken = getAuthToken;
			}

			/// <summary>
			/// Used as the sync's authentication step. Errors are shown here and turned into false
			/// instead of being passed on.
			/// </summary>
			public bool Authenticate()
			{
				try
				{
					_cache.AuthenticateToSharedNotebook(_shareInfo, _getAuthToken);
					return true;
				}
				catch (Exception ex)
				{
					EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_OPEN_SHARED_BOARD", ErrorCode.OpenSharedBoard, ex, null);
				}
				return false;
			}
		}

		private void AfterSync()
		{
			try
			{
				// A notebook without a settings note shows an error, but the loop still goes on to
				// the remaining notebooks.
				foreach (NotebookCache notebookCache in _shareCache.Notebooks)
				{
					NoteCache settingsNote = SettingsNote.GetShareSettingsNote(_shareCache, notebookCache);
					if (settingsNote != null)
					{
						MyDebug.WriteLine("OpenBoard: settings note found. " + settingsNote);
						SettingsNote.CreateEvernoteBoardsFromSettingsNote(_shareCache, _main.BulletinBoardMain, settingsNote, false, true);
					}
					else
					{
						ErrorMessage.WriteLog("OpenBoard: settings note not found in " + notebookCache);
						AppMessage.AppMessageBox("EVERNOTE_OPEN_SHARED_BOARD", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
				EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_OPEN_SHARED_BOARD", ErrorCode.OpenSharedBoard, ex, null);
			}
		}
	}
}
