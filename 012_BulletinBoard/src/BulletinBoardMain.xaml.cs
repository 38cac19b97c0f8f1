using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using BulletinBoard.Input;
using BulletinBoard.Share;
using BulletinBoard.Vega;

namespace BulletinBoard
{
	/// <summary>
	/// The main view inside MainWindow: the boards, the toolbar and the tools. It keeps the user's
	/// data through a DataStore: Boards.xml (the boards and the recycle bin), a folder per board
	/// (Boards\&lt;board guid&gt;), Settings.xml (the window, the current board, the Evernote
	/// part's settings) and Share.xml (the user's guid, which marks this user's changes to
	/// shared boards). Changes are saved by AutoSave a while after the last one, and on closing.
	/// This part holds the start, the window hooks and the saving; the boards, the tools and the
	/// command line are in the other parts.
	/// </summary>
	public partial class BulletinBoardMain : UserControl
	{
		const string SETTINGS_FILE_NAME = "Settings.xml";
		const string SETTINGS_ROOT = "Settings";
		const string SETTINGS_WINDOW_RECT = "WindowRect";
		const string SETTINGS_MAXIMIZED = "Maximized";
		const string SETTINGS_CURRENT_BOARD = "CurrentBoard";
		const string SHARE_FILE_NAME = "Share.xml";
		const string SHARE_ROOT = "Share";
		const string SHARE_USER_GUID = "UserGuid";

		DataStore _dataStore;
		GadgetFactories _gadgetFactories;
		ResizeBoard _resizeBoard;
		AutoSave _autoSave;
		TaskbarThumbnails _taskbarThumbnails;
		AppBarNotify _appBarNotify = new AppBarNotify();
		WheelZoomHandler _wheelZoomHandler;
		Guid _userGuid;
		bool _isClosed;
		/// <summary>
		/// The boards changed since they were saved.
		/// </summary>
		readonly HashSet<Board> _changedBoards = new HashSet<Board>();

		public BulletinBoardMain()
		{
			InitializeComponent();

			Window window = LocalApp.GetMainWindow();
			_resizeBoard = new ResizeBoard(window);
			_resizeBoard.MaximizedChanged += resizeBoard_MaximizedChanged;

			_dataStore = App.IsEditting ? (DataStore)new EditModeDataStore(App.EditLanguage) : new NormalModeDataStore();
			MessageBoxWithDoNotShowAgainWindow.SettingPath = UserSettingsStorage.GetPath(MessageBoxWithDoNotShowAgainWindow.FILE_NAME);

			_gadgetFactories = new GadgetFactories();
			_autoSave = new AutoSave(Serialize, Configuration.AutoSaveDelay);
			_taskbarThumbnails = new TaskbarThumbnails(this);
			_appBarNotify.AppBarPosChanged += () => _resizeBoard.WorkareaChanged();
			_wheelZoomHandler = new WheelZoomHandler(this);
			InitializeToolbar();

			window.SourceInitialized += (sender, e) =>
			{
				Load();
				_appBarNotify.Register(window);
			};
			// Alt shows the preview of the file gadget under the pointer at once.
			window.PreviewKeyDown += (sender, e) =>
			{
				if (e.Key == System.Windows.Input.Key.System && (e.SystemKey == System.Windows.Input.Key.LeftAlt || e.SystemKey == System.Windows.Input.Key.RightAlt))
				{
					FileGadgetPreview.ShowPreviewNow();
				}
			};
			Loaded += BulletinBoardMain_Loaded;
		}

		/// <summary>
		/// The gadget factories, the settings and the boards are read once the window has its
		/// handle (before it is shown, or at /hide): the messages of what cannot be read are
		/// child windows owned by it (BulletinBoardChildWindow), which a window without a handle
		/// cannot own.
		/// </summary>
		void Load()
		{
			try
			{
				_gadgetFactories.InitializeGadgetFactories();
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage(null, ErrorCode.FailedToLoadGadgetFactory, ex);
			}
			BoxNet.BoxNetStorageFactory.LoadStorageSettings(this, UserSettingsStorage.RootDir);

			// Before the boards: the Evernote boards look up its caches.
			InitializeEvernoteBoardMain(false);

			Guid currentBoardGuid = DeserializeSettings();
			DeserializeBoards(currentBoardGuid);
		}

		void BulletinBoardMain_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= BulletinBoardMain_Loaded;
			// The previews of the file gadgets run on a thread of their own, over the shown window.
			FileGadgetPreview.StartDispatchThread(LocalApp.GetMainWindow());
			_taskbarThumbnails.InitializeTaskbarThumbnail();
			UpdateShareButtonState();
		}

		#region Properties

		internal DataStore DataStore { get { return _dataStore; } }
		internal LocalStorage UserSettingsStorage { get { return _dataStore.UserSettingsStorage; } }
		internal LocalStorage UserBoardsStorage { get { return _dataStore.UserBoardsStorage; } }
		internal GadgetFactories GadgetFactories { get { return _gadgetFactories; } }
		public ResizeBoard ResizeBoard { get { return _resizeBoard; } }

		/// <summary>
		/// Marks the changes this user makes to shared boards.
		/// </summary>
		public Guid UserGuid { get { return _userGuid; } }

		/// <summary>
		/// The size of a board, in the units of this view (the window scales it).
		/// </summary>
		public Size BoardSize
		{
			get { return new Size(Globals.DEFAULT_BOARD_WIDTH, Globals.DEFAULT_BOARD_HEIGHT); }
		}

		/// <summary>
		/// The size of the board area that the swipe animation slides.
		/// </summary>
		public Size BoardPreviewSize
		{
			get { return BoardSize; }
		}

		/// <summary>
		/// How much bigger the window shows this view than its own units.
		/// </summary>
		public double BoardScale
		{
			get
			{
				Window window = LocalApp.GetMainWindow();
				if (ActualWidth <= 0 || !window.IsAncestorOf(this))
				{
					return 1;
				}
				return TransformToAncestor(window).TransformBounds(new Rect(0, 0, ActualWidth, ActualHeight)).Width / ActualWidth;
			}
		}

		/// <summary>
		/// The room the maximized window keeps around the board frame: the boards strip takes the
		/// bottom of it. None otherwise.
		/// </summary>
		public Thickness MainFrameMargin
		{
			get
			{
				if (!_resizeBoard.IsMaximized)
				{
					return new Thickness(0);
				}
				return ResizeBoard.GetWorkArea().Width < NETBOOK_WORK_AREA_WIDTH ? Globals.NETBOOK_MAIN_FRAME_MARGIN : Globals.MAIN_FRAME_MARGIN;
			}
		}

		/// <summary>
		/// A work area narrower than this (in WPF units) is a netbook's: the side margins shrink.
		/// </summary>
		const double NETBOOK_WORK_AREA_WIDTH = 1100;

		/// <summary>
		/// The window on the screen, in screen pixels.
		/// </summary>
		public Rect VisibleWindowRect
		{
			get
			{
				Window window = LocalApp.GetMainWindow();
				return new Rect(window.PointToScreen(new Point(0, 0)), window.PointToScreen(new Point(window.ActualWidth, window.ActualHeight)));
			}
		}

		#endregion Properties

		#region Window hooks

		public void BulletinBoardMain_Closing(object sender, CancelEventArgs e)
		{
			if (_isClosed)
			{
				return;
			}
			// An Evernote sync that runs asks first; the window closes once it has stopped.
			bool cancel;
			EvernoteBoard.SyncWithProgress.OnApplicationClosing(out cancel);
			if (cancel)
			{
				e.Cancel = true;
				return;
			}
			_isClosed = true;
			try
			{
				EvernoteBoard.SearchWindow.CloseSearchWindow();
				HideToolList();
				CloseToolOnToolbar();
				foreach (Board board in _boards)
				{
					board.OnBulletinBoardClosing();
					// The folders of the gadgets deleted for good are freed.
					board.ClearUndoStack();
				}
				Serialize();
				_evernoteBoardMain.Closing();
				_taskbarThumbnails.Close();
				_appBarNotify.Unregister();
				FileGadgetPreview.StopDispatchThread();
				if (_browserHost != null)
				{
					_browserHost.Close();
				}
				if (_previewMode != null)
				{
					_previewMode.Close();
				}
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.SerializeSettings, ex);
			}
		}

		public void BulletinBoardMain_StateChanged(object sender, EventArgs e)
		{
			_taskbarThumbnails.RestoreProxyWindowState();
			if (LocalApp.IsMinimized())
			{
				HideToolList();
			}
		}

		public void BulletinBoardMain_Activated(object sender, EventArgs e)
		{
			_taskbarThumbnails.UpdateActiveTab();
		}

		public void BulletinBoardMain_Deactivated(object sender, EventArgs e)
		{
			// A drop-down list closes when another program takes the foreground (checked once the
			// activation has settled); the program's own dialogs keep it, and so does the recycle
			// bin, which its tool closes.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
			{
				if (_recycleBinTool == null && !IsOwnWindowActive())
				{
					HideToolList();
				}
			}));
		}

		static bool IsOwnWindowActive()
		{
			foreach (Window w in Application.Current.Windows)
			{
				if (w.IsActive)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// WM_MOUSEWHEEL: the high word of wParam is the wheel delta.
		/// </summary>
		public void OnMouseWheel(IntPtr wParam, IntPtr lParam)
		{
			if (_currentBoard == null || _toolOnToolbar != null)
			{
				return;
			}
			short delta = (short)((wParam.ToInt64() >> 16) & 0xFFFF);
			_wheelZoomHandler.OnMouseWheel(delta, _currentBoard);
		}

		/// <summary>
		/// The device turns the screen: what is on the way is put away.
		/// </summary>
		public void OnBeginRotation()
		{
			HideToolList();
			if (_resizeBoard.IsResizing)
			{
				_resizeBoard.EndResizing();
			}
			if (_currentBoard != null)
			{
				_currentBoard.DeselectItem();
			}
		}

		public void SetForegroundWindow()
		{
			LocalApp.SetForegroundWindow();
		}

		void resizeBoard_MaximizedChanged()
		{
			buttonMaximize.Content = _resizeBoard.IsMaximized ? "[=]" : "[ ]";
			ShowFullScreenBoardsList(_resizeBoard.IsMaximized);
			_autoSave.SettingChanged();
		}

		#endregion Window hooks

		#region Save and load

		/// <summary>
		/// Saves everything: each board changed, Boards.xml, Settings.xml and the Evernote settings.
		/// </summary>
		public void Serialize()
		{
			foreach (Board board in new List<Board>(_changedBoards))
			{
				SerializeSingleBoard(board, false);
			}
			SerializeBoardsList();
			SerializeSettings();
			try
			{
				_evernoteBoardMain.Serialize();
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.SerializeSettings, ex);
			}
		}

		/// <summary>
		/// Saves one board (its file, and the cache bitmap the boards list shows of it until it
		/// is loaded at the next start); with serializeList also Boards.xml.
		/// </summary>
		public void SerializeSingleBoard(Board board, bool serializeList)
		{
			try
			{
				_changedBoards.Remove(board);
				board.Serialize();
				board.SaveCacheBitmap();
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.SerializeBoard, ex, board.FileName);
			}
			if (serializeList)
			{
				SerializeBoardsList();
			}
		}

		void SerializeBoardsList()
		{
			try
			{
				List<BoardInfo> infos = new List<BoardInfo>();
				foreach (Board board in _boards)
				{
					infos.Add(CreateBoardInfo(board));
				}
				SaveXml(_dataStore.BoardsFilePath, BoardsXmlFile.Serialize(infos, _recycleBinBoards), true);
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.SerializeRecycleBin, ex);
			}
		}

		void SerializeSettings()
		{
			try
			{
				XElement root = new XElement(SETTINGS_ROOT);
				Rect rect = _resizeBoard.NormalRect;
				root.WriteElement(SETTINGS_WINDOW_RECT, rect.ToString(CultureInfo.InvariantCulture));
				root.WriteElement(SETTINGS_MAXIMIZED, _resizeBoard.IsMaximized);
				if (_currentBoard != null)
				{
					root.WriteElement(SETTINGS_CURRENT_BOARD, _currentBoard.Guid.ToString());
				}
				_evernoteBoardMain.SerializeSettings(root);
				SaveXml(UserSettingsStorage.GetPath(SETTINGS_FILE_NAME), new XDocument(root), true);
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.SerializeSettings, ex);
			}
		}

		/// <summary>
		/// Reads Settings.xml and Share.xml, places the window, and returns the guid of the board
		/// that was current (empty when none).
		/// </summary>
		Guid DeserializeSettings()
		{
			Guid currentBoardGuid = Guid.Empty;
			Rect rect = Rect.Empty;
			bool maximized = false;
			try
			{
				string path = UserSettingsStorage.GetPath(SETTINGS_FILE_NAME);
				if (File.Exists(path) || File.Exists(path + Globals.BACKUP_EXT))
				{
					XElement root = LoadXml(path, true).SelectSingleNode(SETTINGS_ROOT);
					string rectText = root.ReadElementText(SETTINGS_WINDOW_RECT, null);
					if (!string.IsNullOrEmpty(rectText))
					{
						rect = Rect.Parse(rectText);
					}
					maximized = root.ReadElementBool(SETTINGS_MAXIMIZED, false);
					string guid = root.ReadElementText(SETTINGS_CURRENT_BOARD, null);
					if (!string.IsNullOrEmpty(guid))
					{
						currentBoardGuid = new Guid(guid);
					}
					_evernoteBoardMain.DeserializeSettings(root);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("READ_SETTING_ERROR", ErrorCode.DeserializeSettings, ex);
			}
			_resizeBoard.Initialize(rect, maximized, new Size(mainGrid.Width, mainGrid.Height));

			_userGuid = ReadUserGuid();
			return currentBoardGuid;
		}

		/// <summary>
		/// The user's guid from Share.xml, made and saved the first time (not into the defaults,
		/// which every new user copies).
		/// </summary>
		Guid ReadUserGuid()
		{
			string path = UserSettingsStorage.GetPath(SHARE_FILE_NAME);
			try
			{
				if (File.Exists(path) || File.Exists(path + Globals.BACKUP_EXT))
				{
					string guid = LoadXml(path, true).SelectSingleNode(SHARE_ROOT).ReadElementText(SHARE_USER_GUID, null);
					if (!string.IsNullOrEmpty(guid))
					{
						return new Guid(guid);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorMessage.WriteErrorLog("Share.xml cannot be read", path, ex);
			}
			Guid userGuid = Guid.NewGuid();
			if (App.IsEditting)
			{
				return userGuid;
			}
			try
			{
				SaveXml(path, new XDocument(new XElement(SHARE_ROOT, new XElement(SHARE_USER_GUID, userGuid.ToString()))), true);
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.SerializeSettings, ex, path);
			}
			return userGuid;
		}

		/// <summary>
		/// Something to save changed: it is saved a while after the last change.
		/// </summary>
		public void SettingChanged()
		{
			if (!_isClosed)
			{
				_autoSave.SettingChanged();
			}
		}

		#endregion Save and load

		#region XML files

		public XDocument LoadXml(string path, bool useBackup)
		{
			return SafeXmlFile.Load(path, useBackup);
		}

		public XDocument LoadXml(IBoardStorage storage, string fileName, bool useBackup)
		{
			return SafeXmlFile.Load(storage, fileName, useBackup);
		}

		public XDocument LoadXmlRemote(IBoardStorage storage, string fileName)
		{
			return SafeXmlFile.LoadRemote(storage, fileName);
		}

		public void SaveXml(string path, XDocument doc, bool useBackup)
		{
			SafeXmlFile.Save(path, doc, useBackup);
		}

		public void SaveXml(IBoardStorage storage, string fileName, XDocument doc, bool useBackup)
		{
			SafeXmlFile.Save(storage, fileName, doc, useBackup);
		}

		public void SaveXmlRemote(IBoardStorage storage, string fileName, XDocument doc)
		{
			SafeXmlFile.SaveRemote(storage, fileName, doc);
		}

		/// <summary>
		/// Where the files dropped as contents (mail attachments) are kept.
		/// </summary>
		public string GetCopiesDir(bool create)
		{
			string dir = UserSettingsStorage.GetPath(XmlSpec.FileSpec.FILE_COPY_DIR);
			if (create)
			{
				Directory.CreateDirectory(dir);
			}
			return dir;
		}

		#endregion XML files
	}
}
