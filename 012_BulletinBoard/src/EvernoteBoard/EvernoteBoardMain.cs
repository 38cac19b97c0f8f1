/*
 * Connects the bulletin board application to Evernote. It owns the signed-in account's
 * EvernoteCache, turns notebooks into boards, and runs logon, sync, sharing, search and web-clip
 * import. A static dictionary keyed by each board's ComparableString holds every
 * EvernoteBoardInfo. Board creation, deserialization, removal and sync all read or update that
 * dictionary, so it is shared across instances. Logon either reuses a matching cache directory or
 * creates a new one and runs a full download, after which InitializeEvernoteBoards builds the
 * boards. Later syncs are incremental, and notebooks added during a sync are queued until it
 * completes. Cache events are handed to the UI thread before they touch boards or windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using EvernoteLib;
using BulletinBoard.Gadget;
using Microsoft.Win32;
using Evernote.EDAM.Error;
using Evernote.EDAM.Type;
using System.Windows.Threading;
using BulletinBoard;
using BulletinBoard.Vega;
using Evernote.EDAM.NoteStore;
using System.Collections;

namespace BulletinBoard.EvernoteBoard {
    class EvernoteBoardMain {
        /// <summary>
        /// Prefix of personal cache directory names under the user settings root. LogonEvernote
        /// scans for it, and new caches are named from it as Evernote, Evernote0, Evernote1 and so
        /// on.
        /// </summary>
        const string EVERNOTE_CACHE_DIR = "Evernote";
        const string UPGRADE_URL = "https://www.evernote.com/Checkout.action";
        /// <summary>
        /// Height of the label gadget that spans the top of each Evernote board;
        /// EvernoteBoardLabelSize uses it.
        /// </summary>
        public const double EVERNOTE_BAR_HEIGHT = 40.0;
        /// <summary>
        /// Element and child names used by SerializeSettings and DeserializeSettings to store the
        /// note preview size.
        /// </summary>
        const string EVERNOTE_ELM = "EvernoteBoard";
        const string NOTEPREVIEW_WIDTH = "PreviewWidth";
        const string NOTEPREVIEW_HEIGHT = "PreviewHeight";

        /// <summary>
        /// Passed to every EvernoteCache created here, both personal and shared, and chooses the
        /// sandbox registration address.
        /// </summary>
        bool _sandbox;
        /// <summary>
        /// True from the start of an incremental sync until CreateBoardsFromAddedNotebooks runs.
        /// While it is set, Added notebook events are queued in _addedNotebooks instead of making
        /// boards at once.
        /// </summary>
        bool _isSyncing;
        /// <summary>
        /// Null until the first incremental sync starts; SyncIncremental replaces it for each run.
        /// </summary>
        List<NotebookCache> _addedNotebooks;

        BulletinBoardMain _main;
        /// <summary>
        /// Static, so IsLoggedOn and FindCache can read it without an instance. It is null while
        /// logged off or after a failed load in the constructor.
        /// </summary>
        static EvernoteCache _cache;
        RegistrationUrl _registrationUrl = new RegistrationUrl();
        /// <summary>
        /// Created once in the constructor; buttonEvernote_Click shows and hides it.
        /// </summary>
        EvernoteMenuList _evernoteMenuList;
        /// <summary>
        /// Created lazily by UpdateAutoSyncTimer. As a Windows Forms timer, it raises Tick on the
        /// UI thread's message loop.
        /// </summary>
        System.Windows.Forms.Timer _autoSyncTimer;

        public EvernoteBoardMain(BulletinBoardMain main, bool sandbox)
        {
            // Set before any cache is created, so exceptions logged inside EvernoteCache reach the
            // app's debug log.
            EvernoteCache.SetExceptionLogger(MyDebug.ExceptionLogger);

            _main = main;
            _sandbox = sandbox;
            _main.buttonEvernote.Click += new RoutedEventHandler(buttonEvernote_Click);
            _evernoteMenuList = new EvernoteMenuList(this);
            _main.buttonEvernote.ToolTip = App.GetResourceString("EVENOTE_BUTTON_MENU");

            // Deserialize settings
            EvernoteSettings.Initialize(main);
            MyDebug.WriteLine("EvernoteSettings CacheDir: " + EvernoteSettings.Instance.CacheDir);

            try {
                // TryLoadCache
                if (!string.IsNullOrEmpty(EvernoteSettings.Instance.CacheDir)) {
                    // Deserialize Evernote logon information and set to EvernoteCache
                    string cacheDir = System.IO.Path.Combine(_main.UserSettingsStorage.RootDir, EvernoteSettings.Instance.CacheDir);
                    MyDebug.WriteLine("CacheDir: " + cacheDir);
                    EvernoteCache cache = new EvernoteCache(cacheDir, _sandbox);

                    // InitializeCache runs before TryLoadCache, so the static _cache and its event
                    // handlers are already in place while the cache loads.
                    InitializeCache(cache);

                    // A false result is only logged; _cache stays assigned.
                    if (_cache.TryLoadCache()) {
                        // Success to Deserialize Evernote logon information. DownloadNoteContents when needed
                        MyDebug.WriteLine("EvernoteBoardMain: TryLoadCache success");
                    }
                    else {
                        MyDebug.WriteLine("EvernoteBoardMain: TryLoadCache fail");
                    }
                }
                else {
                    MyDebug.WriteLine("CacheDir: Empty");
                }
            }
            catch (Exception ex) {
                MyDebug.WriteLine(ex);

                // On any exception the cache is dropped, so the app starts as logged off.
                if (_cache != null) {
                    _cache.NotebookChanged -= cache_NotebookChanged;
                    _cache = null;
                }
            }
    
            // Registration URLs are prepared even when no account is loaded, because the logon
            // window shows them.
            _registrationUrl.Initialize();
            MyDebug.WriteLine("Registration [{0}] Introduction [{1}]", _registrationUrl.RegistrationPageUrl, _registrationUrl.IntroductionPageUrl);

            // Starts or stops auto sync from the saved interval. NextSyncInterval shortens the
            // first delay by the time already passed since the last sync.
            UpdateAutoSyncTimer();
        }

        public bool IsSandbox { get { return _sandbox;} }

        /// <summary>
        /// Makes cache the static _cache and subscribes to its notebook and thumbnail events. The
        /// constructor and both LogonEvernote paths adopt a cache through this method.
        /// </summary>
        void InitializeCache(EvernoteCache cache)
        {
            _cache = cache;
            cache.NotebookChanged += cache_NotebookChanged;
            cache.NoteThumbnailWritten += cache_NoteThumbnailWritten;
        }

        /// <summary>
        /// Forwards a written thumbnail to the open search window, if there is one, by posting to
        /// the UI thread without waiting. Errors are logged both here and inside the posted action,
        /// so neither thread receives them.
        /// </summary>
        void cache_NoteThumbnailWritten(object sender, EvernoteCache.ThumbnailWrittenEverntArgs e)
        {
            try {
                if (SearchWindow.Instance != null) {
                    Action a = new Action(() =>
                    {
                        try {
                            MyDebug.WriteLine("Search: Note image written [{0}]", e.Note);
                            SearchWindow.Instance.notesViewer.NoteImageWritten(e.Note, e.CacheImagePath);
                        }
                        catch (Exception ex) {
                            MyDebug.WriteLine(ex);
                        }
                    });
                    App.BeginInvokeUiThread(a);
                }
            }
            catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }
        
        /// <summary>
        /// Runs on the UI thread. For Added, the notebook is queued while a sync runs; otherwise a
        /// board is made at once. For Expunged, every Evernote board whose notebook ServiceGuid or
        /// CacheGuid equals the expunged guid is removed.
        /// </summary>
        void NotebookChanged(object sender, EvernoteCache.NotebookChangedEventArg e)
        {
            switch (e.Type) {
            case EvernoteCache.ChangeType.Added:
                MyDebug.WriteLine("cache_NotebookChanged Added [{0}]", e.Notebook);
                if (_isSyncing) {
                    _addedNotebooks.Add(e.Notebook);
                }
                else {
                    CreateBoardFromAddedNotebook(e.Notebook);
                }
                break;
            
            case EvernoteCache.ChangeType.Expunged:
                MyDebug.WriteLine("cache_NotebookChanged Expunged [{0}]", e.ExpungedNotebookGuid);
                // Matching boards are collected first and removed in a second loop, so
                // _main.Boards is not changed while the foreach walks it.
                List<Board> expungedBoards = new List<Board>();
                foreach (Board board in _main.Boards) {
                    if (board.IsEvernoteBoard() && board.EvernoteBoardInfo != null && board.EvernoteBoardInfo.Notebook != null) {
                        if (board.EvernoteBoardInfo.Notebook.ServiceGuid == e.ExpungedNotebookGuid || board.EvernoteBoardInfo.Notebook.CacheGuid == e.ExpungedNotebookGuid) {
                            expungedBoards.Add(board);
                        }
                    }
                }
                foreach (Board expungedBoard in expungedBoards) {
                    MyDebug.WriteLine("Remove board [{0}]", expungedBoard);
                    _main.RemoveBoard(expungedBoard, false);
                }
                break;
            }
        }

        /// <summary>
        /// Entry point for the cache's event. It runs NotebookChanged through App.InvokeUiThread
        /// and logs any exception, so no exception reaches the cache.
        /// </summary>
        void cache_NotebookChanged(object sender, EvernoteCache.NotebookChangedEventArg e)
        {
            App.InvokeUiThread(new Action(() =>
            {
                try {
                    NotebookChanged(sender, e);
                }
                catch (Exception ex) {
                    MyDebug.WriteLine(ex);
                }
            }));
        }

        /// <summary>
        /// Saves only the EvernoteSettings singleton; board contents are serialized elsewhere.
        /// </summary>
        public void Serialize()
        {
            EvernoteSettings.Instance.Serialize();
        }

        /// <summary>
        /// Opens a shared board through OpenSharedBoard with the personal cache. Any failure is
        /// shown as an Evernote error message.
        /// </summary>
        internal void OpenSharedBoard()
        {
            try {
                OpenSharedBoard open = new OpenSharedBoard();
                open.Open(this, _cache);
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_OPEN_SHARED_BOARD", ErrorCode.OpenSharedBoard, ex, null);
            }
        }

        /// <summary>
        /// Asks the cache for a URL that sets the auth token and then redirects to path. It opens
        /// that URL with Process.Start and returns it for logging. AccountInfo, Upgrade and
        /// ShareSetup differ only in the path they pass.
        /// </summary>
        internal static string OpenUrlAfterSetAuthToken(EvernoteCache cache, string path)
        {
            string url = cache.GetSetAuthTokenAndRedirectUrl(path);
            MyDebug.WriteLine("OpenUrlAfterSetAuthToken [{0}]", url);
            System.Diagnostics.Process.Start(url);
            return url;
        }

        internal void AccountInfo()
        {
            string url = OpenUrlAfterSetAuthToken(_cache, "/User.action");
            MyDebug.WriteLine("AccountInfo: URL [{0}]", url);
        }

        internal void Upgrade()
        {
            string url = OpenUrlAfterSetAuthToken(_cache, "/Checkout.action");
            MyDebug.WriteLine("Upgrade: URL [{0}]", url);
        }

        /// <summary>
        /// Static overload for callers that hold a cache but no EvernoteBoardMain.
        /// </summary>
        internal static void Upgrade(EvernoteCache cache)
        {
            string url = OpenUrlAfterSetAuthToken(cache, "/Checkout.action");
            MyDebug.WriteLine("Upgrade: URL [{0}]", url);
        }

        internal void ShareSetup()
        {
            string url = OpenUrlAfterSetAuthToken(_cache, "/Sharing.action");
            MyDebug.WriteLine("ShareSetup: url [{0}]", url);
        }

        /// <summary>
        /// Handles three cases. An Evernote board is shared in place. An editable personal board is
        /// first imported into Evernote, logging on first if needed, and then shared. Any other
        /// board gets the cannot-share message. The method returns early when EvernoteBoardCommon
        /// reports no network.
        /// </summary>
        internal void ShareThisBoard()
        {
            try {
                if (!EvernoteBoardCommon.IsNetworkAvailable()) {
                    return;
                }
                Board board = _main.CurrentBoard;
                if (board.IsEvernoteBoard()) {
                    EvernoteBoardGadget egadget = _main.CurrentBoard.EvernoteBoardGadget;
                    // A board whose cache is already shared, or a grid layout board, cannot be
                    // shared from here and gets the cannot-share message.
                    if (!egadget.EvernoteCache.IsShared && !egadget.IsGridLayout) {
                        ShareEvernoteBoard share = new ShareEvernoteBoard();
                        share.Share(this, _cache, egadget.NotebookCacheGuid, egadget);
                        board.EvernoteBoardGadget.UpdateShareButton();
                    }
                    else {
                        AppMessage.AppMessageBox("EVERNOTE_CANNOT_SHARE", MessageBoxButton.OK);
                    }
                }
                else if (board.IsRunningEdittable()) {
                    if (!IsEvernoteLoggedOn) {
                        MessageBoxResult dr = AppMessage.AppMessageBox("EVERNOTE_SHARE_PERSONAL_BOARD_NOT_LOGGEDON", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (dr == MessageBoxResult.Yes) {
                            LogonEvernote();
                            // Logon can be cancelled or can fail, so IsLoggedOn is checked again
                            // before importing.
                            if (IsLoggedOn) {
                                ImportAndShareBoard(board);
                            }
                        }
                    }
                    else {
                        MessageBoxResult dr = AppMessage.AppMessageBox("EVERNOTE_SHARE_PERSONAL_BOARD", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (dr == MessageBoxResult.Yes) {
                            ImportAndShareBoard(board);
                        }
                    }
                }
                else {
                    AppMessage.AppMessageBox("EVERNOTE_CANNOT_SHARE", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage(null, ErrorCode.EvernoteSearch, ex, null);
            }
        }

        /// <summary>
        /// Import returns null when the user is not logged on, and then nothing is shared.
        /// Otherwise the new board's gadget supplies the notebook to share.
        /// </summary>
        void ImportAndShareBoard(Board board)
        {
            Board newBoard = Import(board);
            if (newBoard != null) {
                EvernoteBoardGadget egadget = newBoard.EvernoteBoardGadget;
                ShareEvernoteBoard share = new ShareEvernoteBoard();
                share.Share(this, _cache, egadget.NotebookCacheGuid, egadget);
                newBoard.EvernoteBoardGadget.UpdateShareButton();
            }
        }

        /// <summary>
        /// When a search window already exists, it is reused: the keyword is set, the search runs
        /// and the window is shown, and notebookGuid is ignored. Otherwise a new window is created,
        /// fitted and centred on the chosen display. A search runs only when a keyword or a
        /// notebook was given.
        /// </summary>
        internal void Search(EvernoteCache cache, string text, string notebookGuid)
        {
            try {
                if (!EvernoteBoardCommon.IsNetworkAvailable()) {
                    return;
                }
                if (SearchWindow.Instance != null) {
                    SearchWindow.Instance.SetKeyword(text);
                    SearchWindow.Instance.Search();
                    SearchWindow.Instance.Visibility = Visibility.Visible;
                }
                else {
                    SearchWindow win = new SearchWindow(cache, _main, this);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    bool secondaryDisplay = false;
                    try {
                        Rect displayWorkArea;
                        // When VegaSettings.IsHome is set, the window is placed on the secondary
                        // display rectangle, and ShowWindow is told so through secondaryDisplay.
                        if (VegaSettings.IsHome) {
                            displayWorkArea = VegaSettings.SecondaryDisplayRect;
                            secondaryDisplay = true;
                        }
                        else {
                            displayWorkArea = SystemParameters.WorkArea;
                        }
                        // The area is clipped to the primary work area. If the overlap is empty or
                        // shorter than the window's MinHeight, ResizeBoard.GetWorkArea() is used
                        // instead.
                        displayWorkArea = Rect.Intersect(displayWorkArea, SystemParameters.WorkArea);
                        if (displayWorkArea.Height < win.MinHeight) {
                            displayWorkArea = ResizeBoard.GetWorkArea();
                        }
                        if (displayWorkArea.Height < win.Height) {
                            MyDebug.WriteLine("Search window height {0} -> {1}", win.Height, displayWorkArea.Height);
                            win.Height = displayWorkArea.Height;
                        }
                        if (displayWorkArea.Width < win.Width) {
                            MyDebug.WriteLine("Search window width {0} -> {1}", win.Width, displayWorkArea.Width);
                            win.Width = displayWorkArea.Width;
                        }
                        win.WindowStartupLocation = WindowStartupLocation.Manual;
                        // Example: a 0,0 1920x1040 area and an 800x600 window give Left =
                        // (1920-800)/2 = 560 and Top = (1040-600)/2 = 220. A 500-high area first
                        // shrinks the height to 500, so Top becomes the area's top.
                        win.Left = displayWorkArea.Left + (displayWorkArea.Width - win.Width) / 2;
                        win.Top = displayWorkArea.Top + (displayWorkArea.Height - win.Height) / 2;
                    }
                    catch (Exception ex) {
                        MyDebug.WriteLine(ex);
                    }

                    win.SetKeyword(text);

                    win.ShowWindow(secondaryDisplay);

                    // With neither a keyword nor a notebook, the window opens without searching. A
                    // given notebook is set before Search runs.
                    if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(notebookGuid)) {
                        if (!string.IsNullOrEmpty(notebookGuid)) {
                            win.SetNotebook(notebookGuid);
                        }

                        win.Search();
                    }

                }
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage(null, ErrorCode.EvernoteSearch, ex, null);
            }
        }

        /// <summary>
        /// Refuses when the 48-board limit is reached. Otherwise it creates the notebook in the
        /// cache and a selected, non-grid board with note gadgets for it.
        /// </summary>
        internal Board AddNotebookAndBoard(string name, bool defaultNotebook)
        {
            if (!CheckCanAddEvernoteBoard()) {
                return null;
            }

            NotebookCache notebook = _cache.AddNewNotebook(name, defaultNotebook);
            // Arguments in order: cache, notebook, no tags, no saved search, create note gadgets,
            // select, no share directory, not grid layout.
            Board board = AddEvernoteBoard(_cache, notebook.CacheGuid, null, null, true, true, null, false);

            return board;
        }

        /// <summary>
        /// The dialog yields either a new notebook name, which takes precedence, or an existing
        /// notebook guid. Only the new-notebook path returns the board; the existing-notebook paths
        /// return null after adding boards.
        /// </summary>
        internal Board AddNewEvernoteBoard()
        {
            try {
                if (!CheckCanAddEvernoteBoard()) {
                    return null;
                }
                AddEvernoteBoardWindow win = new AddEvernoteBoardWindow(this, _cache);
                if (win.ShowWindow()) {
                    if (!string.IsNullOrEmpty(win.NotebookName)) {
                        MyDebug.WriteLine("AddNewEvernoteBoard : new notebook name [{0}]", win.NotebookName);
                        Board board = AddNotebookAndBoard(win.NotebookName, false);
                        return board;
                    }
                    if (!string.IsNullOrEmpty(win.NotebookGuid)) {
                        // An existing notebook with a settings note is rebuilt from that note,
                        // which can produce several boards. If that throws, a single plain board
                        // is made instead. Without a settings note, the notebook is shown as a
                        // grid layout board.
                        NoteCache note = SettingsNote.FindNotebookSettingsNote(_cache, win.NotebookGuid);
                        if (note != null) {
                            try {
                                MyDebug.WriteLine("AddNewEvernoteBoard : Notebook guid [{0}] settings note found", win.NotebookGuid);
                                SettingsNote.CreateEvernoteBoardsFromSettingsNote(_cache, _main, note, false, true);
                            }
                            catch (Exception ex) {
                                MyDebug.WriteLine(ex);
                                MyDebug.WriteLine("CreateEvernoteBoardsFromSettingsNote failed");
                                AddEvernoteBoard(_cache, win.NotebookGuid, null, null, true, true, null, false);
                            }
                        }
                        else {
                            MyDebug.WriteLine("AddNewEvernoteBoard : Notebook guid [{0}]", win.NotebookGuid);
                            AddEvernoteBoard(_cache, win.NotebookGuid, null, null, true, true, null, true);
                        }
                    }
                }
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage(null, ErrorCode.Evernote, ex, null);
            }
            return null;
        }

        /// <summary>
        /// Calls Save(true) on the cache of each known board info when the app closes. Shared
        /// boards hold their own caches, so those are saved as well, and a cache used by several
        /// infos is saved once per info.
        /// </summary>
        public void Closing()
        {
            MyDebug.WriteLine("Closing");
            foreach (KeyValuePair<string, EvernoteBoardInfo> kv in _boardInfos) {
                EvernoteBoardInfo info = kv.Value;
                info.Cache.Save(true);
            }
        }

        /// <summary>
        /// Removes every Evernote board, shared ones included, then rebuilds the boards from the
        /// personal cache.
        /// </summary>
        internal void RefreshEvernoteBoards()
        {
            RemoveEvernoteBoards(true);
            InitializeEvernoteBoards();
        }

        /// <summary>
        /// With removeShared false, boards whose cache IsShared are kept; Logoff uses this so
        /// shared boards remain after the personal account leaves. Boards are gathered first and
        /// removed in a second loop so that _main.Boards is not changed during enumeration.
        /// </summary>
        void RemoveEvernoteBoards(bool removeShared)
        {
            List<Board> boards = new List<Board>();

            foreach (Board board in _main.Boards) {
                if (board.IsEvernoteBoard()) {
                    if (!removeShared && board.EvernoteBoardInfo.Cache.IsShared) {
                        MyDebug.WriteLine("Board [{0}] is shared. skip", board);
                    }
                    else {
                        boards.Add(board);
                    }
                }
            }
            foreach (Board board in boards) {
                MyDebug.WriteLine("Remove evernote board [{0}]", board);
                _main.RemoveBoard(board, false);
            }
        }

        /// <summary>
        /// Order matters here. Boards are removed while _cache is still set, then the cache is
        /// saved. Clearing CacheDir stops the constructor from reloading this account at the next
        /// start.
        /// </summary>
        public void Logoff()
        {
            RemoveEvernoteBoards(false);

            if (_cache != null) {
                // Serialize Evernote logon information
                _cache.Save(true);
            }

            _cache = null;
            EvernoteSettings.Instance.CacheDir = null;
        }

        void menuEvernoteSync_Click(object sender, RoutedEventArgs e)
        {
            Sync(false);
        }

        /// <summary>
        /// True when a notebook-only board exists for the notebook, matched by CacheGuid.
        /// </summary>
        public bool ContainsNotebookBoard(NotebookCache notebook)
        {
            foreach (EvernoteBoardInfo evernoteBoardInfo in _boardInfos.Values) {
                if (evernoteBoardInfo.IsNotebookBoard && evernoteBoardInfo.NotebookCacheGuid == notebook.CacheGuid) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lazily yields the infos whose cache is shared; SyncIncremental gives each one its own
        /// sync entry.
        /// </summary>
        IEnumerable<EvernoteBoardInfo> SharedBoardInfo()
        {
            foreach (EvernoteBoardInfo info in _boardInfos.Values) {
                if (info.Cache.IsShared) {
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Returns early if a sync is already running or the network is down. A manual sync checks
        /// through EvernoteBoardCommon.IsNetworkAvailable, while an auto sync uses the raw
        /// NetworkInterface check and only logs. The current board is then serialized, so its
        /// latest edits are in the caches being synced.
        /// </summary>
        internal void Sync(bool autoSync)
        {
            try {
                if (SyncWithProgress.IsSynchronizing) {
                    MyDebug.WriteLine("IsSynchronizing");
                    return;
                }
                if (!autoSync) {
                    if (!EvernoteBoardCommon.IsNetworkAvailable()) {
                        MyDebug.WriteLine("Network is not available");
                        return;
                    }
                }
                else {
                    // Check Network availability for Auto Sync
                    if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()) {
                        MyDebug.WriteLine("Network is not available");
                        return;
                    }
                }

                _main.CurrentBoard.Serialize();

                // An interrupted initial download must finish before an incremental sync. The
                // download runs on its own thread; only when it completes are the boards built
                // and the incremental sync started, otherwise this sync is abandoned.
                if (_cache != null && !_cache.IsDownloadCompleted) {
                    MyDebug.WriteLine("Sync: Not initialized");
                    SyncFullWithProgress syncFull = new SyncFullWithProgress();
                    syncFull.SyncFullCompleted = true;
                    syncFull.StartSyncWithProgress(_cache, null, () => {
                        InitializeEvernoteBoards();
                        SyncIncremental(autoSync);
                    });
                    return;
                }

                // Normal case: the download is complete, or there is no personal cache and only
                // shared caches are synced.
                SyncIncremental(autoSync);
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_SYNC_ERROR", ErrorCode.Evernote, ex, null);
            }
        }

        /// <summary>
        /// Builds one SyncEvernoteCache for the personal cache covering all board infos, plus one
        /// per shared board info with that info's own cache. _addedNotebooks and _isSyncing are set
        /// before the sync starts, so Added events raised during the sync are queued.
        /// CreateBoardsFromAddedNotebooks runs on completion.
        /// </summary>
        void SyncIncremental(bool autoSync)
        {
            try {
                List<SyncEvernoteCache> syncCaches = new List<SyncEvernoteCache>();
                if (_cache != null) {
                    SyncEvernoteCache syncEvernoteCache = new SyncEvernoteCache(_cache, _boardInfos.Values);
                    syncCaches.Add(syncEvernoteCache);
                }

                foreach (EvernoteBoardInfo info in SharedBoardInfo()) {
                    SyncEvernoteCache syncEvernoteCache = new SyncEvernoteCache(info.Cache, new EvernoteBoardInfo[] { info });
                    syncCaches.Add(syncEvernoteCache);
                }

                // A fresh list for each sync, so notebooks from an earlier run are not processed
                // twice.
                _addedNotebooks = new List<NotebookCache>();
                _isSyncing = true;
                SyncIncrementalWithProgress sync = new SyncIncrementalWithProgress();
                sync.StartSyncWithProgress(syncCaches, autoSync, CreateBoardsFromAddedNotebooks);
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_SYNC_ERROR", ErrorCode.Evernote, ex, null);
            }
        }

        /// <summary>
        /// Completion callback of the incremental sync. It clears _isSyncing first, then makes
        /// boards for queued notebooks that have no notebook board yet. The null check covers a
        /// call made before any incremental sync has set the list.
        /// </summary>
        void CreateBoardsFromAddedNotebooks()
        {
            MyDebug.WriteLine("CreateBoardsFromAddedNotebooks [{0}]", _addedNotebooks.SafeCount());
            _isSyncing = false;
            if (_addedNotebooks != null) {
                foreach (NotebookCache notebook in _addedNotebooks) {
                    // A notebook that already has a notebook-only board is skipped.
                    EvernoteBoardInfo n = FindEvernoteBoardInfoFromNotebook(_cache, notebook.CacheGuid);
                    if (n == null) {
                        // A false result means the board limit was hit and its message already
                        // shown, so the remaining queued notebooks are dropped.
                        if (!CreateBoardFromAddedNotebook(notebook)) {
                            // User shows "Maximum number of notebooks has been reached" and doesn't add any more
                            break;
                        }
                    }
                    else {
                        MyDebug.WriteLine("Board already exists [{0}]", notebook.Name);
                    }
                }
                // Cleared so the queue is empty after each run, in addition to SyncIncremental
                // replacing the list.
                _addedNotebooks.Clear();
            }
        }

        /// <summary>
        /// Returns false only when the 48-board limit is reached. A notebook holding a settings
        /// note is rebuilt from that note, and no extra notebook board is made. Otherwise a grid
        /// layout board is added, marked updated, and a message with a do-not-show-again option is
        /// shown. Errors while scanning the notes are logged, and the grid board is made instead.
        /// </summary>
        private bool CreateBoardFromAddedNotebook(NotebookCache notebook)
        {
            MyDebug.WriteLine("CreateBoardFromAddedNotebook [{0}]", notebook.Name);
            if (!CheckCanAddEvernoteBoard()) {
                return false;
            }
            try {
                // Sync new setting note made by another computer
                foreach (NoteCache note in _cache.GetNotesByNotebook(notebook)) {
                    // The hidden notebook settings note is recognised by its Source value.
                    if (note.Source == "app.SolvimexBulletinBoard.Hidden.NotebookSettings") {
                        MyDebug.WriteLine("Settings note found");
                        List<Board> settingBoards = SettingsNote.CreateEvernoteBoardsFromSettingsNote(_cache, _main, note, false, false);
                        foreach (Board board in settingBoards) {
                            // IsUpdated is set on each board made from the settings note, as it is
                            // on the grid board below.
                            board.EvernoteBoardInfo.IsUpdated = true;
                        }
                        return true;    // Settings note process does not create notebook board
                    }
                }
            }
            catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }

            Board newBoard = AddEvernoteBoard(_cache, notebook.CacheGuid, null, null, true, false, null, true);
            newBoard.EvernoteBoardInfo.IsUpdated = true;
            
            // Show new grid layout message
            MessageBoxWithDoNotShowAgainWindow.ShowMessageBox("EVERNOTE_GRID_LAYOUT_ADDED", "EVERNOTE_GRID_LAYOUT_ADDED", 
                            MessageBoxButton.OK, MessageBoxResult.OK, System.Windows.Application.Current.MainWindow, true);

            return true;
        }

        /// <summary>
        /// Synchronous variant: it serializes the current board and syncs only the personal cache,
        /// without shared caches. It returns the sync's result, or false after showing an error.
        /// </summary>
        internal bool SyncBlocking()
        {
            try {
                _main.CurrentBoard.Serialize();
                List<SyncEvernoteCache> syncCaches = new List<SyncEvernoteCache>();
                if (_cache != null) {
                    SyncEvernoteCache syncEvernoteCache = new SyncEvernoteCache(_cache, _boardInfos.Values);
                    syncCaches.Add(syncEvernoteCache);
                }
                SyncIncrementalBlockingWithProgress sync = new SyncIncrementalBlockingWithProgress();
                return sync.StartSyncWithProgress(syncCaches);
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_SYNC_ERROR", ErrorCode.Evernote, ex, null);
                return false;
            }
        }
        /// <summary>
        /// Instance form of the same test as the static IsLoggedOn.
        /// </summary>
        bool IsEvernoteLoggedOn { get { return _cache != null && _cache.IsLoggedOn; } }

        /// <summary>
        /// Toggles the Evernote menu, so a second click hides it. Before showing, logon counts as
        /// done if any board info exists or the cache is logged on. Refresh is also enabled while
        /// the cache's download is incomplete.
        /// </summary>
        void buttonEvernote_Click(object sender, RoutedEventArgs e)
        {
            if (_evernoteMenuList.IsVisible) {
                _main.HideToolList();
                return;
            }
            bool evernoteLogonButton = 0 < _boardInfos.Count || IsLoggedOn;  // Logon completed
            bool canRefresh = evernoteLogonButton;

            if (_cache != null && !_cache.IsDownloadCompleted) {
                MyDebug.WriteLine("Download is not completed");
                canRefresh = true;
            }

            // Arguments: logged on, can refresh, no sync running, and whether logon is done in
            // either sense.
            _evernoteMenuList.UpdateState(IsEvernoteLoggedOn, canRefresh, !SyncWithProgress.IsSynchronizing, evernoteLogonButton || IsEvernoteLoggedOn);

            _main.ShowToolListAndAdjust(_evernoteMenuList, _main.buttonEvernote, _evernoteMenuList.panel);
        }


        /// <summary>
        /// In sandbox mode a fixed sandbox address is returned; otherwise the registration page
        /// from RegistrationUrl is used.
        /// </summary>
        public string RegisterUrl
        {
            get {
                if (_sandbox) {
                    return "https://sandbox.evernote.com/";
                }
                else {
                    return _registrationUrl.RegistrationPageUrl;
                }
            }
        }

        public string IntroductionUrl
        {
            get
            {
                return _registrationUrl.IntroductionPageUrl;
            }
        }

        /// <summary>
        /// Returns true at once if agreement was saved earlier. Otherwise it shows the dialog and
        /// saves agreement only when the dialog returns true; closing or cancelling it counts as a
        /// denial.
        /// </summary>
        bool ShowDisclaimer()
        {
            if (EvernoteSettings.Instance.IsDisclaimerAgreed) {
                MyDebug.WriteLine("Disclaimer is already agreed");
                return true;
            }
            DisclaimerDialog d = new DisclaimerDialog(App.GetResourceString("EVERNOTE_DISCLAIMER"), App.GetResourceString("EVERNOTE_TRADEMARK"));
            bool? r = d.ShowDialog();
            
            if (r == true) {
                MyDebug.WriteLine("Disclaimer is agreed");
                EvernoteSettings.Instance.IsDisclaimerAgreed = true;
                return true;
            }
            else {
                MyDebug.WriteLine("Disclaimer is denied");
                return false;
            }
        }

        /// <summary>
        /// Holds credentials until the full sync calls Authenticate through the callback passed to
        /// it. The password field is cleared after each attempt, whether it succeeded or not.
        /// Errors are shown to the user here and reported only as false.
        /// </summary>
        class Authentication
        {
            EvernoteCache _cache;
            string _username;
            string _password;

            public Authentication(EvernoteCache cache, string username, string password)
            {
                _cache = cache;
                _username = username;
                _password = password;
            }

            public bool Authenticate()
            {
                try {
                    _cache.Authenticate(_username, _password);
                    _password = "";
                    _password = null;
                    return true;
                }
                catch (Evernote.EDAM.Error.EDAMUserException eux) {
                    // INVALID_AUTH naming the username or password means wrong credentials, which
                    // get their own message and an error log entry. Every other EDAM user error
                    // gets the generic logon failure with the parameter attached.
                    if (eux.ErrorCode == Evernote.EDAM.Error.EDAMErrorCode.INVALID_AUTH) {
                        if (eux.Parameter == @"username" || eux.Parameter == "password") {
                            AppMessage.AppMessageBox("EVERNOTE_LOGON_FAILED_USER", MessageBoxButton.OK, MessageBoxImage.Error);
                            ErrorMessage.WriteErrorLog("INVALID_AUTH", null, eux);
                        }
                        else {
                            EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_LOGON_FAILED", ErrorCode.EvernoteLogon, eux, "EDAMUserException " + eux.Parameter);
                        }
                    }
                    else {
                        EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_LOGON_FAILED", ErrorCode.EvernoteLogon, eux, "EDAMUserException " + eux.Parameter);
                    }
                }
                catch (Exception ex) {
                    EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR", ErrorCode.EvernoteLogon, ex, null);
                }
                _password = "";
                _password = null;
                return false;
            }
        }

        /// <summary>
        /// Shows the logon window and requires the disclaimer. It then looks for an existing cache
        /// directory of the same user and reuses it, or else creates a new directory and runs a
        /// full download that authenticates and then builds boards. A reused cache builds boards at
        /// once only if its download had completed; otherwise the next Sync finishes the download
        /// first.
        /// </summary>
        internal void LogonEvernote()
        {
            EvernoteLogonWindow win = new EvernoteLogonWindow();
            win.RegisterUrl = this.RegisterUrl;
            win.IntroductionUrl = this.IntroductionUrl;
            if (win.ShowWindow()) {
                try {
                    MyDebug.WriteLine("LogonEvernote [{0}]", win.Username);
                    if (!EvernoteSettings.Instance.IsDisclaimerAgreed && !ShowDisclaimer()) {
                        return;
                    }
                    EvernoteCache matchingCache = null;
                    // Only the top-level directories under the settings root are scanned.
                    foreach (string dir in System.IO.Directory.GetDirectories(_main.UserSettingsStorage.RootDir)) {
                        string dirName = System.IO.Path.GetFileName(dir);
                        if (Utility.BeginsWith(dirName, EVERNOTE_CACHE_DIR) && !Utility.BeginsWith(dirName, "EvernoteShare")) {  // Sharing board use "EvernoteShare" and the matched user name can be mounted in multiple drives
                            MyDebug.WriteLine("Try load from cache dir [{0}]", dir);
                            EvernoteCache cache = new EvernoteCache(dir, _sandbox);
                            // A directory matches when its saved auth loads and its user name
                            // equals the entered one, ignoring case. It is then authenticated with
                            // the entered password before its data loads, so a rejected password
                            // throws into the catch blocks below.
                            if (cache.TryLoadAuth() && Utility.IsEqualIgnoreCase(cache.Username, win.Username)) {
                                MyDebug.WriteLine("Cache dir found [{0}] user [{1}]", dir, win.Username);
                                cache.Authenticate(win.Username, win.Password);

                                // If loading fails, the loop moves on to other directories, and a
                                // new cache is made if none loads.
                                if (cache.TryLoadCache()) {
                                    matchingCache = cache;
                                    InitializeCache(cache);
                                    // Only the directory name is saved, matching how the
                                    // constructor recombines it with the root.
                                    EvernoteSettings.Instance.CacheDir = Path.GetFileName(_cache.CacheDir);
                                    if (cache.IsDownloadCompleted) {
                                        // Success to Deserialize Evernote logon information. setup Evernote boards
                                        MyDebug.WriteLine("DownloadNoteContents completed. InitializeCache");
                                        InitializeEvernoteBoards();
                                    }
                                    else {
                                        MyDebug.WriteLine("DownloadNoteContents not completed");
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    if (matchingCache == null) {
                        // Create new cache
                        string cacheDir = System.IO.Path.Combine(_main.UserSettingsStorage.RootDir, EVERNOTE_CACHE_DIR);
                        int index = 0;
                        while (System.IO.Directory.Exists(cacheDir)) {
                            cacheDir = System.IO.Path.Combine(_main.UserSettingsStorage.RootDir, EVERNOTE_CACHE_DIR) + index;
                            index++;
                        }
                        MyDebug.WriteLine("Create cache dir [{0}]", cacheDir);
                        EvernoteCache cache = new EvernoteCache(cacheDir, _sandbox);
                        InitializeCache(cache);
                        EvernoteSettings.Instance.CacheDir = Path.GetFileName(_cache.CacheDir);

                        Authentication auth = new Authentication(_cache, win.Username, win.Password);

                        SyncFullWithProgress syncFull = new SyncFullWithProgress();
                        // Authentication runs inside the full sync, and InitializeEvernoteBoards
                        // is its completion callback, so boards are built after the download
                        // rather than here.
                        syncFull.StartSyncWithProgress(_cache, auth.Authenticate, InitializeEvernoteBoards);
                    }
                }
                catch (EDAMUserException eux) {
                    if (eux.ErrorCode == Evernote.EDAM.Error.EDAMErrorCode.INVALID_AUTH) {
                        if (eux.Parameter == @"username" || eux.Parameter == "password") {
                            AppMessage.AppMessageBox("EVERNOTE_LOGON_FAILED_USER", MessageBoxButton.OK, MessageBoxImage.Error);
                            ErrorMessage.WriteErrorLog("INVALID_AUTH", null, eux);
                        }
                        else {
                            EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_LOGON_FAILED", ErrorCode.EvernoteLogon, eux, "EDAMUserException " + eux.Parameter);
                        }
                    }
                    else {
                        EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_LOGON_FAILED", ErrorCode.EvernoteLogon, eux, "EDAMUserException " + eux.Parameter);
                    }
                }
                catch (Exception ex) {
                    EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR", ErrorCode.EvernoteLogon, ex, null);
                }
            }
        }

        // GUI maximum count is 48
        public bool CheckCanAddEvernoteBoard()
        {
            // Counts boards, not notebooks, so shared boards and several boards on one notebook
            // all count. Example: with 47 Evernote boards another may be added; with 48, the
            // warning is shown and false is returned.
            int count = 0;
            foreach (Board board in _main.Boards) {
                if (board.IsEvernoteBoard()) {
                    ++count;
                }
            }
            MyDebug.WriteLine("Evernote board count [{0}]", count);

            if (48 <= count) {
                AppMessage.AppMessageBox("EVERNOTE_MAXIMUM_NOTEBOOKS_REACHED", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds boards after a download in two passes. First, each settings note found in the
        /// cache recreates its saved boards, stopping at the board limit; failures there are
        /// logged, and the second pass still runs. Then every notebook not yet covered by a board
        /// gets a board of its own.
        /// </summary>
        void InitializeEvernoteBoards()
        {
            try {
                SyncEvernoteCache syncEvernoteCache = new SyncEvernoteCache(_cache, null);
                syncEvernoteCache.FindSettingsNotes();
                if (0 < syncEvernoteCache.SettingNotes.Count) {
                    // Create Evernote Boards recreating from Evernote settings note
                    foreach (NoteCache note in syncEvernoteCache.SettingNotes) {
                        if (!CheckCanAddEvernoteBoard()) {
                            break;
                        }
                        SettingsNote.CreateEvernoteBoardsFromSettingsNote(_cache, _main, note, true, false);
                    }
                    MyDebug.WriteLine("InitializeEvernoteBoards: load from settings on Evernote: count [{0}]", _boardInfos.Count);
                }
            }
            catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }

            {
                // ServiceGuids of notebooks that already have boards, so the second pass skips
                // them.
                List<string> existingNotebooks = new List<string>();
                foreach (EvernoteBoardInfo info in _boardInfos.Values) {
                    if (info.Notebook != null && !string.IsNullOrEmpty(info.Notebook.ServiceGuid)) {
                        existingNotebooks.Add(info.Notebook.ServiceGuid);
                    }
                }
                // Grid layout is used unless the account has exactly one notebook with at most one
                // note. Example: 1 notebook with 1 note gives a plain board; 1 notebook with 2
                // notes, or 2 notebooks, gives grid boards.
                bool mulitple = true;
                if (_cache.Notebooks.Count() == 1 && _cache.Notes.Count() <= 1) {
                    mulitple = false;
                }
                MyDebug.WriteLine("Create as grid layout [{0}] Notebooks [{1}] Notes [{2}]", mulitple, _cache.Notebooks.Count(), _cache.Notes.Count());
                // Create Evernote Boards from Notebooks not exists on Board. 
                bool newGridLayoutAdded = false;
                foreach (NotebookCache notebook in _cache.Notebooks) {
                    // Notebooks flagged Added are skipped and get no board in this pass.
                    if (notebook.Added) {
                        MyDebug.WriteLine("Local notebook. not add as grid layout [{0}]", notebook.Name);
                        continue;
                    }
                    if (!existingNotebooks.Contains(notebook.ServiceGuid)) {
                        if (!CheckCanAddEvernoteBoard()) {
                            break;
                        }
                        MyDebug.WriteLine("Created board from notebook [{0}]", notebook.Name);
                        // The default notebook's board is selected. A plain board gets note
                        // gadgets, while a grid board loads its grid viewer instead.
                        AddEvernoteBoard(_cache, notebook.CacheGuid, null, null, true, notebook.Notebook.DefaultNotebook, null, mulitple);

                        if (mulitple) {
                            newGridLayoutAdded = true;
                        }
                    }
                    else {
                        MyDebug.WriteLine("Created board from setting note [{0}]", notebook.Name);
                    }
                }

                // The message is posted with BeginInvokeUiThread, so it appears after this method
                // returns and the boards are set up.
                if (newGridLayoutAdded) {
                    App.BeginInvokeUiThread(new Action(() =>
                    {
                        // Show new grid layout message
                        MessageBoxWithDoNotShowAgainWindow.ShowMessageBox("EVERNOTE_GRID_LAYOUT_ADDED", "EVERNOTE_GRID_LAYOUT_ADDED",
                                        MessageBoxButton.OK, MessageBoxResult.OK, System.Windows.Application.Current.MainWindow, true);
                    }));
                }
            }
        }

        /// <summary>
        /// Registers a new board info; Dictionary.Add throws if its ComparableString key is already
        /// present. It then creates a board holding an EvernoteBoardGadget label across the top.
        /// Grid boards load the grid viewer; other boards optionally get note gadgets and, for
        /// notebook boards, a settings note made if missing. Finally the board is added,
        /// OnBoardUpdated is called, and the board is selected if asked.
        /// </summary>
        public Board AddEvernoteBoard(EvernoteCache cache, string notebookCacheGuid,
                            List<string> tagsCacheGuid, string searchCacheGuid,
                            bool create, bool select, string shareCacheDirName, bool isGridLayout)
        {
            EvernoteBoardInfo info = new EvernoteBoardInfo(cache, notebookCacheGuid, tagsCacheGuid, searchCacheGuid);
            _boardInfos.Add(info.ComparableString, info);
            
            EvernoteBoardGadget e = new EvernoteBoardGadget(info);
            Board newBoard = _main.CreateNewBoard();    // BulletinBoardMain.AddBoard via gadget.AfterSetObject
            e.SetSize(EvernoteBoardLabelSize, ResizeEdge.None);
            newBoard.AddGadget(e, EvernoteBoardLablePos);

            if (isGridLayout) {
                e.UpdateGridViewerNotes();
            }
            else {
                if (create) {
                    e.CreateNoteGadgets(newBoard, info.Notes);
                }

                if (info.Notebook != null) {
                    // Ensures a non-grid notebook board has a settings note in its notebook;
                    // CreateBoardFromAddedNotebook and InitializeEvernoteBoards rebuild boards
                    // from such notes.
                    NoteCache note = SettingsNote.FindNotebookSettingsNote(cache, notebookCacheGuid);
                    if (note == null) {
                        // Create settings note and put to notebook
                        note = SettingsNote.CreateNotebookSettingsNote(this, cache, info.Notebook);     // NoteCache.SetNotebookCacheGuid
                        MyDebug.WriteLine("Setting note created for notebook [{0}]. [{1}]", info.Notebook, note);
                    }
                    else {
                        MyDebug.WriteLine("Setting note found for notebook [{0}]. [{1}]", info.Notebook, note);
                    }
                }
            }

            // The board is added to the main window only after its gadgets are in place.
            _main.AddBoard(newBoard);
            newBoard.OnBoardUpdated();
            if (select) {
                _main.SetCurrentBoard(newBoard);
            }
            return newBoard;
        }

        /// <summary>
        /// Full board width by EVERNOTE_BAR_HEIGHT. Example: a 1280-wide board gives a 1280 x 40
        /// label.
        /// </summary>
        Size EvernoteBoardLabelSize {
            get {
                Size size = new Size(_main.BoardSize.Width, EVERNOTE_BAR_HEIGHT);
                return size;
            }
        }

        /// <summary>
        /// The board's horizontal centre, one unit down. Example: a 1280-wide board gives (640, 1).
        /// </summary>
        Point EvernoteBoardLablePos
        {
            get {
                Point pos = new Point(0d, 1d);
                return new Point(_main.BoardSize.Width * 0.5 + pos.X, pos.Y);
            }
        }

        public BulletinBoardMain BulletinBoardMain { get { return _main; } }
        public EvernoteCache Cache { get { return _cache; } }

        /// <summary>
        /// Static registry of all board infos, keyed by a ComparableString that
        /// BoardConditionCompare builds from the cache and the notebook, tag and saved-search
        /// condition. Boards with the same condition therefore share one info.
        /// </summary>
        static Dictionary<string, EvernoteBoardInfo> _boardInfos = new Dictionary<string, EvernoteBoardInfo>();

        /// <summary>
        /// Static, so other classes can check logon without an instance.
        /// </summary>
        public static bool IsLoggedOn {
            get { return _cache != null && _cache.IsLoggedOn; }
        }

        // Called from EvernoteBoardGadget.AfterSetObject
        public void EvernoteBoardGadgetAdded(Board board, EvernoteBoardGadget evernoteBoardGadget)
        {
            MyDebug.WriteLine("EvernoteBoardGadgetAdded [{0}] Notebook [{1}] Tag [{2}] SavedSearch [{3}]", board.BoardIndex,
                                evernoteBoardGadget.NotebookToString(), evernoteBoardGadget.TagsToString(), evernoteBoardGadget.SearchToString());

            if (!_boardInfos.ContainsKey(evernoteBoardGadget.BoardInfo.ComparableString)) {     // Not ContainsKey when shared board
                _boardInfos.Add(evernoteBoardGadget.BoardInfo.ComparableString, evernoteBoardGadget.BoardInfo);
            }
            board.SetEvernoteBoardInfo(evernoteBoardGadget.BoardInfo);

            // The label gadget is forced to the top-centre position, full width, 40 high and
            // unrotated, whatever values were saved.
            GadgetBase fe = board.GetGadgetBase(evernoteBoardGadget.GetFrameworkElement());
            fe.Position = EvernoteBoardLablePos;
            fe.SetSize(EvernoteBoardLabelSize, ResizeEdge.None);
            fe.Angle = 0;

            // Gives the gadget a back reference to this object.
            evernoteBoardGadget.Main = this;
        }

        /// <summary>
        /// Writes the note preview width and height under an EvernoteBoard child element.
        /// </summary>
        public void SerializeSettings(XElement xmlElement)
        {
            XElement elm = new XElement(EVERNOTE_ELM);
            xmlElement.Add(elm);
            XmlHelper.WriteElement(elm, NOTEPREVIEW_WIDTH, NoteGadget.PreviewSize.Width);
            XmlHelper.WriteElement(elm, NOTEPREVIEW_HEIGHT, NoteGadget.PreviewSize.Height);
        }

        /// <summary>
        /// If the element is missing, the current preview size is kept. If it is present, each
        /// value is read with a default of 0.
        /// </summary>
        public void DeserializeSettings(XElement xmlElement)
        {
            XElement elm = XmlHelper.SelectSingleNode(xmlElement, EVERNOTE_ELM);
            if (elm != null) {
                NoteGadget.PreviewSize.Width = XmlHelper.ReadElementDouble(elm, NOTEPREVIEW_WIDTH, 0d);
                NoteGadget.PreviewSize.Height = XmlHelper.ReadElementDouble(elm, NOTEPREVIEW_HEIGHT, 0d);
            }
        }

        /// <summary>
        /// When logged off, offers logon and returns null in either case. When logged on,
        /// ImportBoard copies the board into the personal cache and returns the new board.
        /// </summary>
        public Board Import(Board board)
        {
            if (!IsLoggedOn) {
                if (AppMessage.AppMessageBox("EVERNOTE_NEED_LOGON_TO_IMPORT", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    LogonEvernote();
                }
                return null;
            }
            ImportBoard import = new ImportBoard(this, _cache);
            return import.Import(board);
        }

        /// <summary>
        /// Case-insensitive match against the names of all notebooks in the personal cache; _cache
        /// must be set.
        /// </summary>
        public bool NotebookNameExists(string name)
        {
            foreach (NotebookCache notebook in _cache.Notebooks) {
                if (Utility.IsEqualIgnoreCase(notebook.Notebook.Name, name)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens a shared board from a file path; failures are shown as the share-file error
        /// message.
        /// </summary>
        public void AddShareFile(string path)
        {
            try {
                MyDebug.WriteLine("AddShareFile [{0}]", path);
                OpenSharedBoard open = new OpenSharedBoard();
                open.OpenFile(this, _cache, path);
            }
            catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR_OPEN_SHARE_FILE", ErrorCode.EvernoteAddShareFile, ex, null);
            }
        }

        // Called from BulletinBoardMain.RemoveBoard
        public void EvernoteBoardRemoved(Board board)
        {
            try {
                MyDebug.WriteLine("EvernoteBoardRemoved [{0}]", board);
                // Boards without Evernote info are ignored. Exceptions are only logged, so they do
                // not stop the caller's removal.
                if (board.EvernoteBoardInfo != null) {
                    // Remove EvernoteBoardInfo from BulletinBoardMain.SetCurrentBoard
                    MyDebug.WriteLine(" Remove EvernoteBoardInfo [{0}]", board.EvernoteBoardInfo);
                    RemoveBoardInfo(board.EvernoteBoardInfo);
                }
            }
            catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }

        // Called from BulletinBoardMain.UnserializeBoard
        public EvernoteBoardInfo BoardInfoDeserialized(BoardInfo boardInfo)
        {
            // Rebuilds the info for a deserialized board and returns null for boards without
            // Evernote settings. A share directory name means a separate shared cache, loaded with
            // the personal cache's auth token getter when logged on, or with null otherwise; a
            // failed shared load is only logged. The info is then found or added in _boardInfos.
            if (boardInfo.EvernoteBoardSettings == null) {
                return null;
            }

            XElement xmlElement = boardInfo.EvernoteBoardSettings;
            EvernoteCache cache = _cache;
            string notebookGuid;
            string savedSearchGuid;
            List<string> tagsGuid;
            string shareCacheDirName;
            EvernoteBoardGadget.DeserializeBoardInfo(xmlElement, out notebookGuid, out tagsGuid, out savedSearchGuid, out shareCacheDirName);

            if (!string.IsNullOrEmpty(shareCacheDirName)) {
                string shareCacheDir = System.IO.Path.Combine(_main.UserSettingsStorage.RootDir, shareCacheDirName);
                cache = new EvernoteCache(shareCacheDir, IsSandbox);

                GetAuthTokenFunc getAuthToken = null;
                if (_cache != null) {
                    getAuthToken = _cache.GetAuthToken;
                }
                if (!cache.TryLoadCacheShared(getAuthToken)) {
                    MyDebug.WriteLine("Share cache [{0}] TryLoadCache failed", shareCacheDirName);
                }
                else {
                    MyDebug.WriteLine("Share cache [{0}]", shareCacheDirName);
                }
            }

            EvernoteBoardInfo boardInfo2 = FindOrAddEvernoteBoardInfo(cache, xmlElement);
            return boardInfo2;
        }

        /// <summary>
        /// Reuses the info with the same ComparableString, or creates and registers a new one from
        /// the XML. Example: two saved boards with the same notebook and no tags or search resolve
        /// to one info object.
        /// </summary>
        public static EvernoteBoardInfo FindOrAddEvernoteBoardInfo(EvernoteCache cache, XElement xmlElement)
        {
            BoardConditionCompare bcc = new BoardConditionCompare(cache, xmlElement);
            string comparableString = bcc.ComparableString();

            EvernoteBoardInfo info;
            if (_boardInfos.TryGetValue(comparableString, out info)) {
                MyDebug.WriteLine("FindOrAddEvernoteBoardInfo: Found [{0}]", info.Notebook);
                return info;
            }

            info = new EvernoteBoardInfo(cache, xmlElement);
            _boardInfos.Add(info.ComparableString, info);
            MyDebug.WriteLine("FindOrAddEvernoteBoardInfo: Add [{0}]", info.Notebook);
            return info;
        }

        /// <summary>
        /// Looks up the notebook-only board info for a notebook guid. Returns null when the cache
        /// does not know the notebook or no such board exists. Boards that add tags or a saved
        /// search to the notebook have other keys and are not found.
        /// </summary>
        public static EvernoteBoardInfo FindEvernoteBoardInfoFromNotebook(EvernoteCache cache, string notebookGuid)
        {
            NotebookCache notebook;
            if (cache.TryGetNotebookFromGuid(notebookGuid, out notebook)) {
                BoardConditionCompare bcc = new BoardConditionCompare(cache, notebook, (List<TagCache>)null, (SavedSearchCache)null);
                string comparableString = bcc.ComparableString();

                EvernoteBoardInfo boardInfo;
                if (_boardInfos.TryGetValue(comparableString, out boardInfo)) {
                    return boardInfo;
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Removes the info and calls its Finalizer only when it is registered, so a second call
        /// for the same info just logs.
        /// </summary>
        public static void RemoveBoardInfo(EvernoteBoardInfo info)
        {
            try {
                if (_boardInfos.ContainsKey(info.ComparableString)) {
                    MyDebug.WriteLine("RemoveBoardInfo [{0}]", info.Notebook);
                    _boardInfos.Remove(info.ComparableString);
                    info.Finalizer();
                }
                else {
                    MyDebug.WriteLine("RemoveBoardInfo: not contained [{0}]", info.Notebook);
                }
            }
            catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Finds the cache for saved board settings. Without a share directory it returns the
        /// personal cache, which is null when logged off. Otherwise it returns the cache of a
        /// loaded board with that share directory, compared ignoring case, and throws
        /// InvalidOperationException when no loaded board uses it.
        /// </summary>
        public static EvernoteCache FindCache(XElement evernoteBoardSettings)
        {
            string notebookGuid;
            string savedSearchGuid;
            List<string> tagsGuid;
            string shareCacheDirName;
            EvernoteBoardGadget.DeserializeBoardInfo(evernoteBoardSettings, out notebookGuid, out tagsGuid, out savedSearchGuid, out shareCacheDirName);

            if (string.IsNullOrEmpty(shareCacheDirName)) {
                // This board is use personal account
                return _cache;
            }
            else {
                // Shared. find from other board
                foreach (EvernoteBoardInfo boardInfo in _boardInfos.Values) {
                    if (Utility.IsEqualIgnoreCase(shareCacheDirName, boardInfo.ShareCacheDirName)) {
                        MyDebug.WriteLine("FindCache: share [{0}]", shareCacheDirName);
                        return boardInfo.Cache;
                    }
                }
                throw new InvalidOperationException("Share cache not found");
            }
        }

        public static bool IsBoardInfoExists(EvernoteBoardInfo info)
        {
            // Tests membership by key, so a different info with an equal ComparableString also
            // counts.
            return _boardInfos.ContainsKey(info.ComparableString);
        }
        
        /// <summary>
        /// Set while a URL dropped on an Evernote board is being clipped (UrlClip); the clip comes
        /// back as /webclip and goes to ImportWebClip. Set it to null when the clip failed
        /// (/urldropfailed), or no further URL can be dropped.
        /// </summary>
        public URLDropInfo URLDropInfo { get; set; }

        /// <summary>
        /// Makes a note of a web clip (the /webclip file and its page URL). The note of a pending
        /// URL drop goes to the dropped board at the dropped point, and the drop is done; any
        /// other clip goes to the Evernote board shown, or, when the board shown is not an
        /// Evernote board, into the default notebook (its board adds it where there is room).
        /// </summary>
        public void ImportWebClip(string file, string url)
        {
            // The pending drop is taken and cleared before anything can throw, so a failed import
            // never leaves it set.
            URLDropInfo drop = URLDropInfo;
            URLDropInfo = null;
            // Starts as the personal cache and is switched to the target board's cache, so the
            // catch reports errors against the cache the note was going into.
            EvernoteCache cache = _cache;
            try {
                MyDebug.WriteLine("ImportWebClip [{0}] [{1}] drop [{2}]", file, url, drop != null);
                EvernoteBoardGadget gadget = null;
                Point point = new Point();
                Size size = Size.Empty;
                if (drop != null) {
                    gadget = drop.EvernoteBoardGadgetInstance;
                    point = drop.droppedPoint;
                    size = drop.droppedSize;
                }
                else if (_main.CurrentBoard.IsEvernoteBoard()) {
                    gadget = _main.CurrentBoard.EvernoteBoardGadget;
                    // Without a drop, the clip lands at a random add point on the current Evernote
                    // board, and size stays empty until the default is applied below.
                    point = _main.CurrentBoard.GetRandomAddPoint();
                }

                // With no target board, the method requires logon and imports into the default
                // notebook; here this object is passed where the board paths pass the gadget.
                if (gadget == null) {
                    if (!IsLoggedOn) {
                        AppMessage.AppMessageBox("EVERNOTE_REQUIRE_LOGON", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    new WebClip.ImportWebClip().Import(file, url, this, _cache, _cache.DefaultNotebook.CacheGuid);
                    return;
                }

                cache = gadget.EvernoteCache;
                // If the board refuses a new gadget, the clip is not imported.
                if (!gadget.Board.CheckAddGadgetAsync()) {
                    return;
                }
                // Size.Empty, or a zero width or height from the drop, falls back to the board's
                // default gadget size.
                if (size.IsEmpty || size.Width == 0 || size.Height == 0) {
                    size = gadget.Board.DefaultGadgetSize;
                }
                // The note goes to the gadget's notebook for new notes and is then added as a
                // gadget marked as coming from clipping.
                NoteCache note = new WebClip.ImportWebClip().Import(file, url, gadget, cache, gadget.NewNoteNotebookCacheGuid);
                gadget.AddNoteGadget(note, size, point, GadgetAddSource.Clipping, true);
            }
            catch (Exception ex) {
                if (cache != null) {
                    // Note size and quota errors get their own messages.
                    EvernoteBoardCommon.AddNoteErrorMessage(cache, ex);
                }
                else {
                    EvernoteBoardCommon.ShowEvernoteErrorMessage("ERROR_ADD_NOTE", ErrorCode.ImportWebClip, ex, url);
                }
            }
        }
        internal EvernoteMenuList EvernoteMenuList { get { return _evernoteMenuList; } }

        /// <summary>
        /// A positive AutoSyncIntervalMin creates the timer once, sets its first delay from
        /// NextSyncInterval and starts it. Zero or less stops any existing timer. The method can be
        /// called again after a settings change, and the existing timer is reused.
        /// </summary>
        public void UpdateAutoSyncTimer()
        {
            MyDebug.WriteLine("AutoSyncIntervalMin [{0}]", EvernoteSettings.Instance.AutoSyncIntervalMin);
            if (0 < EvernoteSettings.Instance.AutoSyncIntervalMin) {
                if (_autoSyncTimer == null) {
                    _autoSyncTimer = new System.Windows.Forms.Timer();
                    _autoSyncTimer.Tick += new EventHandler(autoSyncTimer_Tick);
                }
                _autoSyncTimer.Interval = NextSyncInterval();
                MyDebug.WriteLine(" Interval [{0}]", _autoSyncTimer.Interval);
                _autoSyncTimer.Start();
            }
            else {
                if (_autoSyncTimer != null) {
                    _autoSyncTimer.Stop();
                }
            }
        }

        void autoSyncTimer_Tick(object sender, EventArgs e)
        {
            // LastSyncTime is stamped before the interval is computed, so the next interval is the
            // full setting; 30 minutes gives 1,800,000 ms. Sync(true) then runs as an auto sync
            // with its quieter network check.
            EvernoteSettings.Instance.LastSyncTime = DateTime.Now;
            _autoSyncTimer.Interval = NextSyncInterval();
            Sync(true);
        }

        /// <summary>
        /// Returns the milliseconds until the next auto sync, counting the time already passed
        /// since LastSyncTime. Example: a setting of 30 with the last sync 12 minutes ago gives 18
        /// min = 1,080,000 ms; 45 minutes ago gives max(30-45, 1) = 1 min = 60,000 ms.
        /// </summary>
        int NextSyncInterval()
        {
            // Use LastSyncTime because app may be closed when Ditigal's Tick invoked.
            TimeSpan ts = DateTime.Now - EvernoteSettings.Instance.LastSyncTime;
            // Whole minutes, truncated toward zero, so 12.9 minutes counts as 12.
            int minSpan = (int)(ts.TotalMilliseconds / (1000 * 60));
            // A LastSyncTime in 1970 or earlier, such as an unset default DateTime, counts as no
            // elapsed time and gives the full interval.
            if (EvernoteSettings.Instance.LastSyncTime.Year <= 1970) {
                MyDebug.WriteLine("LastSyncTime is invalid");
                minSpan = 0;
            }
            // A LastSyncTime in the future gives a negative span, which is also treated as 0.
            if (minSpan < 0) {  // Ticks may be broken
                MyDebug.WriteLine("LastSyncTime is invalid {0}", minSpan);
                minSpan = 0;
            }
            // At least 1 minute, so the timer never gets a zero or negative Interval.
            int interval = Math.Max(EvernoteSettings.Instance.AutoSyncIntervalMin - minSpan, 1);
            MyDebug.WriteLine("NextSyncInterval [{0}] (setting [{1}] span [{2}]", interval, EvernoteSettings.Instance.AutoSyncIntervalMin, minSpan);
            return interval * 60 * 1000;
        }
    }
}
