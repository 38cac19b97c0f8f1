using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EvernoteLib.Serializer;

using Evernote.EDAM.Type;

namespace EvernoteLib
{
    /// <summary>
    /// EvernoteCache
    /// </summary>
    public class EvernoteCache
    {
#if DEBUG
        /// <summary>
        /// Consumer key of client application. GIVE YOUR API KEY
        /// </summary>
        private const string consumerKey = "YOUR_CONSUMER_KEY";
        /// <summary>
        /// Consumer secret of client application. GIVE YOUR API SECRET
        /// </summary>
        private const string consumerSecret = "YOUR_CONSUMER_SECRET";
#else
        private const string consumerKey = "YOUR_CONSUMER_KEY";
        private const string consumerSecret = "YOUR_CONSUMER_SECRET";
#endif

        private const string SANDBOX_EDAM_BASE_URL = "https://sandbox.evernote.com";
        private const string EDAM_BASE_URL = "https://www.evernote.com";

        private const string NOTEBOOKS_SERIALIZE_FILENAME = "Notebooks.xml";
        public const string NOTE_CONTENT_FILENAME = "content.xml";
        public const string NOTE_HTML_FILENAME = "note.html";
        public const string NOTE_THUMBNAIL_FILENAME = "thumbnail.png";

        class ResourcesXml
        {
            public const string FILENAME = "Resoruces.xml";
            public const string ROOT = "Resources";
        }

        class NotesXml
        {
            public const string FILENAME = "Notes.xml";
            public const string ROOT = "Notes";
        }

        class TagsXml
        {
            public const string FILENAME = "Tags.xml";
            public const string ROOT = "Tags";
        }

        class SearchesXml
        {
            public const string FILENAME = "SavedSearches.xml";
            public const string ROOT = "SavedSearches";
        }

        class SharedNotebooksXml
        {
            public const string FILENAME = "SharedNotebooks.xml";
            public const string ROOT = "SharedNotebooks";
        }

        class SyncXml
        {
            public const string FILENAME = "Sync.xml";
            public const string ROOT = "Sync";
            public const string LAST_SYNC_TIME = "LastSyncTime";
            public const string LAST_SYNC_USN = "LastSyncUSN";

            public static void Save(string dir, int usn, long time)
            {
                var elm = new System.Xml.Linq.XElement(ROOT,
                    new System.Xml.Linq.XAttribute(LAST_SYNC_TIME, time),
                    new System.Xml.Linq.XAttribute(LAST_SYNC_USN, usn));
                string path = Path.Combine(dir, FILENAME);
                XmlHelper.SaveRootElement(elm, path);
            }
        }

        class NotebooksXml
        {
            public const string FILENAME = "Notebooks.xml";
            public const string ROOT = "Notebooks";
        }

        private const string ALTERNATEDATA_FILENAME = "AlternateData.xml";
        private const string RECOGNITION_FILENAME = "Recognition.xml";

        private const string NOTES_DIR = "Notes";
        private const string DEFAULT_RESOURCE_FILENAME = "resoruce";
        private const string RESOURCE_COPY_DIR = "Copy";

        private const int SYNC_FULL_MAX_ENTRIES = 1000;
        private const int SYNC_MAX_ENTRIES = 1000;

        private string _cacheDir;
        private Evernote.EDAM.NoteStore.NoteStore.Client _noteStore;
        private readonly string _edamBaseUrl;

        private AuthBase _auth;

        internal const int DEFAULT_READ_WRITE_TIMEOUT = 1000 * 60 * 5;
        internal const int DEFAULT_CONNECTION_TIMEOUT = 1000 * 100;

        private const int MAX_READ_WRITE_TIMEOUT = 1000 * 60 * 80;

        private const int MAX_RETRY_COUNT = 3;

        private int _readWriteTimeout = DEFAULT_READ_WRITE_TIMEOUT;
        private int _connectionTimeout = DEFAULT_CONNECTION_TIMEOUT;
        private int _retryCount = 0;

        private bool? _isDownloadNoteContentsCompleted = null;

        private const string UNIQUE_NAME_FORMAT = "{0} ({1})";

        private bool _cancelSync;

        private Exception _lastException;

        private string _logFileName;

        private const string LOG_DIR = "log";

        private NoteThumbnail _noteThumbnail;

        private const int MAX_PATH = 255;

        private Exception _lastDownloadResourceException;

        public const string EN_NOTE = "en-note";
        public const string EN_MEDIA = "en-media";
        public const string EN_MEDIA_HASH = "hash";
        public const string EN_TODO = "en-todo";
        public const string EN_TODO_CHECKED = "checked";

        private const char SHARE_KEY_SEPARATOR = ':';

        public enum ChangeType
        {
            None = 0,
            Added = 1,
            Modified = 2,
            Expunged = 3,
            Deleted = Expunged,
        }

        public class NoteChangedEventArg
        {
            public NoteChangedEventArg(NoteCache note, ChangeType type, bool isContentChanged)
            {
                Note = note;
                Type = type;
                IsContentChanged = isContentChanged;
            }

            public NoteCache Note
            {
                get;
                private set;
            }

            public ChangeType Type
            {
                get;
                private set;
            }

            public bool IsContentChanged
            {
                get;
                private set;
            }

            public override string ToString()
            {
                return string.Format("NoteChangedEventArg(Note [{0}] Type [{1}] IsContentChanged [{2}])",
                                     Note.Title, Type, IsContentChanged);
            }
        }

        public class NotebookChangedEventArg : EventArgs
        {
            public NotebookChangedEventArg(NotebookCache notebook, ChangeType type)
            {
                Notebook = notebook;
                Type = type;
            }

            public NotebookChangedEventArg(string expungedNotebookGuid)
            {
                ExpungedNotebookGuid = expungedNotebookGuid;
                Type = ChangeType.Expunged;
            }

            public NotebookCache Notebook
            {
                get;
                private set;
            }

            public string ExpungedNotebookGuid
            {
                get;
                private set;
            }

            public ChangeType Type
            {
                get;
                private set;
            }

        }

        public class ThumbnailWrittenEverntArgs : EventArgs
        {
            public ThumbnailWrittenEverntArgs(NoteCache note, string cacheImagePath, int queueCount)
            {
                Note = note;
                CacheImagePath = cacheImagePath;
                QueueCount = queueCount;
            }

            public NoteCache Note { get; set; }
            public string CacheImagePath { get; set; }
            public int QueueCount { get; set; }
        }

        public class NoteContentConflictedEventArgs : EventArgs
        {
            public NoteCache Note { get; set; }
            public string OriginalContent { get; set; }
            public string LocalContent { get; set; }
            public string RemoteContent { get; set; }
            public string MergedContent { get; set; }
        }

        public delegate void NoteChangedEventHandler(object sender, NoteChangedEventArg arg);


        /// <summary>
        /// EdamBaseUrl
        /// </summary>
        public string EdamBaseUrl
        {
            get { return _edamBaseUrl; }
        }

        /// <summary>
        /// CacheDir
        /// </summary>
        public string CacheDir
        {
            get { return _cacheDir; }
        }

        /// <summary>
        /// Is Sandbox
        /// </summary>
        public bool IsSandbox
        {
            get;
            private set;
        }


        /// <summary>
        /// Created new instance of EvernoteCache class.
        /// </summary>
        /// <param name="cacheDir">cache directory path</param>
        /// <param name="sandbox">sandbox or not</param>
        public EvernoteCache(string cacheDir, bool sandbox)
        {
            _cacheDir = cacheDir;
            if (sandbox)
            {
                _edamBaseUrl = SANDBOX_EDAM_BASE_URL;
            }
            else
            {
                _edamBaseUrl = EDAM_BASE_URL;
            }

            IsSandbox = sandbox;

            System.IO.Directory.CreateDirectory(_cacheDir);
            MyDebug.WriteLine("EvernoteCache: Cache dir " + _cacheDir + ". Base URL " + _edamBaseUrl);
        }

        public bool IsShared
        {
            get
            {
                return _auth is ShareAuth;
            }
        }

        public bool IsModifiable
        {
            get
            {
                if (IsShared)
                {
                    var shareAuth = (ShareAuth)_auth;
                    return shareAuth.IsModifiable;
                }
                else
                {
                    return true;
                }
            }
        }

        private int SafeCount<T>(List<T> list)
        {
            if (list != null)
            {
                return list.Count;
            }
            else
            {
                return 0;
            }
        }

        public bool TryLoadAuth()
        {
            _auth = new EvernoteAuth(_cacheDir, _edamBaseUrl);
            if (_auth.TryLoadAuth())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryLoadCache()
        {
            if (_auth == null)
            {
                _auth = new EvernoteAuth(_cacheDir, _edamBaseUrl);
            }

            if (_auth.TryLoadAuth())
            {
                LoadCache();
                return true;
            }
            return false;
        }

        public bool TryLoadCacheShared(GetAuthTokenFunc getAuthToken)
        {
            _auth = new ShareAuth(_cacheDir, _edamBaseUrl, getAuthToken);
            if (_auth.TryLoadAuth())
            {
                LoadCache();
                return true;
            }

            return false;
        }


        public void Authenticate(string username, string password)
        {
            EvernoteAuth auth = new EvernoteAuth(_cacheDir, _edamBaseUrl);
            auth.Authenticate(username, password);
            _auth = auth;
        }

        public void DeleteAuthInfo()
        {
            // _authがnullの場合はTryLoadAuthが呼び出されていない
            if (_auth != null)
            {
                _auth.DeleteAuth();
            }
            // NotebookStoreとUserStoreのCloseは、ここでは行わない
        }

        public bool IsPremium
        {
            get
            {
                return _auth.IsPremium;
            }
        }


        public Evernote.EDAM.NoteStore.NoteStore.Client NoteStore
        {
            get
            {
                if (_noteStore == null)
                {
                    _noteStore = _auth.CreateNoteStore(this._connectionTimeout, this._readWriteTimeout);
                    MyDebug.WriteLine("NoteStore: Timeout [{0}] ReadWriteTimeout [{1}]", _connectionTimeout, _readWriteTimeout);
                }
                return _noteStore;
            }
        }

        private void ResetTimeout()
        {
            _readWriteTimeout = DEFAULT_READ_WRITE_TIMEOUT;
            _connectionTimeout = DEFAULT_CONNECTION_TIMEOUT;
            _retryCount = 0;

            _noteStore = null;
        }

        private void IncreaseTimeout()
        {
            _readWriteTimeout *= 2;
            _connectionTimeout *= 2;

            _noteStore = null;

            MyDebug.WriteLine("IncreaseTimeout: Timeout [{0}] ReadWriteTimeout [{1}]", _connectionTimeout, _readWriteTimeout);
        }

        /// <summary>
        /// 例外がタイムアウトならタイムアウトを延長してリトライする
        /// </summary>
        private bool TryIncreaseTimeout(Exception ex)
        {
            // ネットワークがdisconnectならリトライしてもしょうがないので、リトライしない
            if (!IsNetworkAvailable())
            {
                MyDebug.WriteLine("Network is not available");
                return false;
            }

            // タイムアウトなら、延長してリトライ
            var wex = ex as System.Net.WebException;
            if (wex != null)
            {
                if (wex.Status == System.Net.WebExceptionStatus.Timeout ||
                    wex.Status == System.Net.WebExceptionStatus.RequestCanceled)
                {
                    if (_readWriteTimeout <= MAX_READ_WRITE_TIMEOUT)
                    {
                        IncreaseTimeout();
                        return true;
                    }
                    else
                    {
                        MyDebug.WriteLine("TryIncreaseTimeout: timeout max. Timeout [{0}] ReadWriteTimeout [{1}]", _connectionTimeout, _readWriteTimeout);
                        return false;
                    }
                }
            }

            // ノート数が上限でエラーなら、リトライしない
            var udex = ex as Evernote.EDAM.Error.EDAMUserException;
            if (udex != null)
            {
                MyDebug.WriteLine("TryIncreaseTimeout: do not retry. EDAMUserException [{0}]", udex);
                return false;
            }

            // 3回までリトライ
            if (_retryCount < MAX_RETRY_COUNT)
            {
                MyDebug.WriteLine("TryIncreaseTimeout: Retry count [{0}]", _retryCount);
                ++_retryCount;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the AuthWnToken.
        /// </summary>
        public string GetAuthToken()
        {
            return this.AuthToken;
        }

        /// <summary>
        /// Gets the AuthWnToken.
        /// </summary>
        public string AuthToken
        {
            get
            {
                // 空なら、取得されていないので、戻る
                if (Utility.IsNullOrEmpty(_auth.AuthToken)) return _auth.AuthToken;

                // 期限切れなら、再認証
                if (_auth.IsExpired)
                {
                    MyDebug.WriteLine("AuthToken: expired. AuthenticateFromSavedInfo");
                    _auth.AuthenticateFromSavedInfo();
                    WriteLogTime("AuthenticateFromSavedInfo");
                    _noteStore = null;
                }
                // 期限が近づいていたら、リフレッシュするか、再認証
                if (_auth.IsExpiring)
                {
                    MyDebug.WriteLine("AuthToken: expired. RefreshOrLoadAuth");
                    if (_auth.RefreshAuth())
                    {
                        WriteLogTime("refreshAuthentication");
                    }
                    else
                    {
                        _auth.AuthenticateFromSavedInfo();
                        WriteLogTime("AuthenticateFromSavedInfo");
                    }
                    _noteStore = null;
                }

                return _auth.AuthToken;
            }
        }

        public string BaseUrl
        {
            get
            {
                return _edamBaseUrl;
            }
        }

        public void AuthenticateFromSavedInfo()
        {
            _auth.AuthenticateFromSavedInfo();
            WriteLogTime("AuthenticateFromSavedInfo");
            _noteStore = null;
        }


        private void MergeSyncChunk(Evernote.EDAM.NoteStore.SyncChunk chunk, Evernote.EDAM.NoteStore.SyncChunk add)
        {
            chunk.ChunkHighUSN = add.ChunkHighUSN;
            chunk.CurrentTime = add.CurrentTime;
            chunk.UpdateCount = add.UpdateCount;

            if (add.Notebooks != null)
            {
                if (chunk.Notebooks == null) chunk.Notebooks = add.Notebooks;
                else chunk.Notebooks.AddRange(add.Notebooks);
            }

            if (add.Notes != null)
            {
                if (chunk.Notes == null) chunk.Notes = add.Notes;
                else chunk.Notes.AddRange(add.Notes);
            }

            if (add.Tags != null)
            {
                if (chunk.Tags == null) chunk.Tags = add.Tags;
                else chunk.Tags.AddRange(add.Tags);
            }

            if (add.Resources != null)
            {
                if (chunk.Resources == null) chunk.Resources = add.Resources;
                else chunk.Resources.AddRange(add.Resources);
            }

            if (add.Searches != null)
            {
                if (chunk.Searches == null) chunk.Searches = add.Searches;
                else chunk.Searches.AddRange(add.Searches);
            }

            if (add.ExpungedNotebooks != null)
            {
                if (chunk.ExpungedNotebooks == null) chunk.ExpungedNotebooks = add.ExpungedNotebooks;
                else chunk.ExpungedNotebooks.AddRange(add.ExpungedNotebooks);
            }

            if (add.ExpungedNotes != null)
            {
                if (chunk.ExpungedNotes == null) chunk.ExpungedNotes = add.ExpungedNotes;
                else chunk.ExpungedNotes.AddRange(add.ExpungedNotes);
            }

            if (add.ExpungedTags != null)
            {
                if (chunk.ExpungedTags == null) chunk.ExpungedTags = add.ExpungedTags;
                else chunk.ExpungedTags.AddRange(add.ExpungedTags);
            }

            if (add.ExpungedSearches != null)
            {
                if (chunk.ExpungedSearches == null) chunk.ExpungedSearches = add.ExpungedSearches;
                else chunk.ExpungedSearches.AddRange(add.ExpungedSearches);
            }
        }

        // 同期後、前回の同期時間から、その期間の変更点をすべて取得する

        private Evernote.EDAM.NoteStore.SyncChunk GetIncrementalSyncChunk(int lastSyncUSN)
        {
            // UpdateCountがEDAM_SYNC_CHUNK_MAX_ENTRIESよりも大きい場合は
            // EDAM_SYNC_CHUNK_MAX_ENTRIESごとに何回かに分けて取得する

            Evernote.EDAM.NoteStore.SyncChunk sc = new Evernote.EDAM.NoteStore.SyncChunk();
            sc.ChunkHighUSN = lastSyncUSN;

            Evernote.EDAM.NoteStore.SyncChunk scFromService;
            do
            {
                scFromService = NoteStore.getSyncChunk(AuthToken, sc.ChunkHighUSN, SYNC_MAX_ENTRIES, false);
                WriteLogTime("SyncChunk " + ChunkToString(scFromService));
                MergeSyncChunk(sc, scFromService);
            } while (scFromService.ChunkHighUSN != scFromService.UpdateCount);

            WriteLogTime("GetIncrementalSyncChunk " + ChunkToString(sc));

            return sc;
        }


        // 期限が切れていたりしてUSNに連続性がなかった場合等は全データの取得が必要

        private Evernote.EDAM.NoteStore.SyncChunk GetFullSyncChunkUpdated()
        {
            var scAll = GetFullSyncChunk();
            var sc = GetSyncChunkFromAllObjects(scAll.Notebooks, scAll.Notes, scAll.Tags, scAll.Searches);

            sc.UpdateCount = scAll.UpdateCount;
            sc.CurrentTime = scAll.CurrentTime;
            sc.ChunkHighUSN = scAll.ChunkHighUSN;

            WriteLogTime("GetFullSyncChunkUpdated " + ChunkToString(sc));

            return sc;
        }


        private Evernote.EDAM.NoteStore.SyncChunk GetFullSyncChunk()
        {
            // UpdateCountがEDAM_SYNC_CHUNK_MAX_ENTRIESよりも大きい場合は
            // EDAM_SYNC_CHUNK_MAX_ENTRIESごとに何回かに分けて取得する

            Evernote.EDAM.NoteStore.SyncChunk chunk = new Evernote.EDAM.NoteStore.SyncChunk();

            chunk.ChunkHighUSN = 0;

            Evernote.EDAM.NoteStore.SyncChunk chunkFromService;
            do
            {
                chunkFromService = NoteStore.getSyncChunk(AuthToken, chunk.ChunkHighUSN, SYNC_FULL_MAX_ENTRIES, true);
                WriteLogTime("SyncFull: getSyncChunk first " + ChunkToString(chunkFromService));
                chunk.ChunkHighUSN = chunkFromService.ChunkHighUSN;
                chunk.CurrentTime = chunkFromService.CurrentTime;
                chunk.UpdateCount = chunkFromService.UpdateCount;
                MergeSyncChunk(chunk, chunkFromService);
            } while (chunkFromService.ChunkHighUSN != chunkFromService.UpdateCount);

            return chunk;
        }

        // Notebook, Tag, Notes, Resources


        private Evernote.EDAM.NoteStore.SyncChunk GetShareFullSyncChunk()
        {
            Evernote.EDAM.NoteStore.SyncChunk chunk = new Evernote.EDAM.NoteStore.SyncChunk();
            chunk.ChunkHighUSN = 0;
            chunk.CurrentTime = EvernoteUtility.CurrentTime();

            int usn = 0;

            var shareAuth = (ShareAuth)_auth;
            var shared = shareAuth.SharedNotebook;
            MyDebug.WriteLine("SharedNoetbook [{0}]", shared);
            var ns = _auth.CreateNoteStore();

            var notebook = ns.getNotebook(AuthToken, shared.NotebookGuid);
            WriteLogTime("getNotebook " + EvernoteUtility.NotebookToString(notebook));

            chunk.Notebooks = new List<Notebook>();

            chunk.Notebooks.Add(notebook);
            usn = Math.Max(usn, notebook.UpdateSequenceNum);

            // Notebookに関する全てのタグ
            chunk.Tags = ns.listTagsByNotebook(AuthToken, shared.NotebookGuid);
            WriteLogTime("listTagsByNotebook " + SafeCount(chunk.Tags));

            Evernote.EDAM.NoteStore.NoteFilter filter = new Evernote.EDAM.NoteStore.NoteFilter();
            filter.NotebookGuid = shared.NotebookGuid;

            Evernote.EDAM.NoteStore.NoteList noteList = ns.findNotes(AuthToken, filter, 0, SYNC_FULL_MAX_ENTRIES);
            WriteLogTime("findNotes " + SafeCount(noteList.Notes));

            chunk.Notes = new List<Note>();

            foreach (var note in noteList.Notes)
            {
                chunk.Notes.Add(note);
                usn = Math.Max(usn, note.UpdateSequenceNum);
            }

            chunk.ChunkHighUSN = usn;
            chunk.UpdateCount = usn;

            return chunk;
        }

        /// <summary>
        /// Full sync with server.
        /// Download all notes and resources
        /// </summary>
        public void SyncFull()
        {
            _isDownloadNoteContentsCompleted = null;
            _cancelSync = false;

            var state = new SyncProgressState();

            UpdateLogFileName();

            ResetTimeout();

            WriteLogTime("SyncFull: Start");

            if (SyncCallback != null)
            {
                SyncCallback(SyncProgress.GetInformation, state, null);
            }

            Evernote.EDAM.NoteStore.SyncChunk chunk;

            // 共有ノートブック
            if (IsShared)
            {
                chunk = GetShareFullSyncChunk();
                WriteLogTime("SyncFull: GetShareFullSyncChunk " + ChunkToString(chunk));
            }
            // 通常のノートブック
            else
            {
                chunk = GetFullSyncChunk();
                WriteLogTime("SyncFull: GetFullSyncChunk " + ChunkToString(chunk));
            }

            #region Notebook
            if (chunk.Notebooks != null)
            {
                foreach (var n in chunk.Notebooks)
                {
                    WriteLogData("SyncFull", EvernoteUtility.NotebookToString(n));
                    try
                    {
                        _notebooks.AddBaseType(n, this);
                    }
                    catch (Exception ex)
                    {
                        WriteLogError(ex, "Failed to add notebook");
                    }
                }
            }
            #endregion

            #region Tag
            if (chunk.Tags != null)
            {
                foreach (var t in chunk.Tags)
                {
                    WriteLogData("SyncFull", EvernoteUtility.TagToString(t));
                    try
                    {
                        _tags.AddBaseType(t, this);
                    }
                    catch (Exception ex)
                    {

                        WriteLogError(ex, "Failed to add tag");
                    }
                }
            }
            #endregion

            #region Note
            List<NoteCache> noteCacheList = new List<NoteCache>();
            if (chunk.Notes != null)
            {
                foreach (var n in chunk.Notes)
                {
                    WriteLogData("SyncFull", EvernoteUtility.NoteToString(n));

                    try
                    {
                        NoteCache nc = _notes.AddBaseType(n, this);
                        noteCacheList.Add(nc);
                        nc.IsThumbnailDirty = true;

                        if (NoteChanged != null)
                        {
                            NoteChanged(this, new NoteChangedEventArg(nc, ChangeType.Added, true));
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogError(ex, "Failed to add note");
                    }
                }
            }
            #endregion

            #region Search
            if (chunk.Searches != null)
            {
                foreach (var s in chunk.Searches)
                {
                    WriteLogData("SyncFull", EvernoteUtility.SearchToString(s));

                    try
                    {
                        _searches.AddBaseType(s, this);
                    }
                    catch (Exception ex)
                    {
                        WriteLogError(ex, "Failed to add search");
                    }
                }
            }
            #endregion

            #region Write
            SaveNotebooks();
            SaveNotes();
            SaveResources();
            SaveTags();
            SaveSearches();

            SyncXml.Save(_cacheDir, chunk.ChunkHighUSN, chunk.CurrentTime);
            #endregion

            // 共有ノートブックでない場合のみ更新
            if (!IsShared)
            {
                UpdateSharedNotebooks();
            }


            WriteLogTime("SyncFull: End");
        }

        private bool IsDownloadNoteContentsCompleted()
        {
            foreach (var nc in Notes)
            {
                // サービス上にあり、ローカルにダウンロードしていない場合はfalse
                if (!string.IsNullOrEmpty(nc.ServiceGuid) && !nc.IsDownloaded)
                {
                    MyDebug.WriteLine("IsDownloadNoteContentsCompleted: false " + nc);
                    return false;
                }
            }
            MyDebug.WriteLine("IsDownloadNoteContentsCompleted: true ");
            return true;
        }

        public bool GetIsDownloadCompleted()
        {
            _isDownloadNoteContentsCompleted = null;
            return IsDownloadCompleted;
        }

        public bool IsDownloadCompleted
        {
            get
            {
                if (_isDownloadNoteContentsCompleted == null)
                {
                    _isDownloadNoteContentsCompleted = IsDownloadNoteContentsCompleted();
                }
                return (_isDownloadNoteContentsCompleted.GetValueOrDefault() && _isDownloadNoteContentsCompleted != null);
            }
        }

        /// <summary>
        /// Download note contents which are on server, but not downloaded locally.
        /// </summary>
        /// <returns>最後に発生した例外</returns>
        public Exception DownloadNoteContents()
        {
            _isDownloadNoteContentsCompleted = null;

            List<NoteCache> notDownloaded = new List<NoteCache>();
            List<NoteCache> downloaded = new List<NoteCache>();

            foreach (NoteCache nc in Notes)
            {
                // サービス上にあり、ローカルにダウンロードしていない場合
                if (nc.IsDownloaded)
                {
                    downloaded.Add(nc);
                }
                else
                {
                    notDownloaded.Add(nc);
                }
            }

            var rsNotDone = GetResourcesInNotes(notDownloaded);
            var rsDone = GetResourcesInNotes(downloaded);

            MyDebug.WriteLine("DownloadNoteContents: Note {0}/{1} Resource {2}/{3}",
                notDownloaded.Count, notDownloaded.Count + downloaded.Count, rsNotDone.Count, rsNotDone.Count + rsDone.Count);

            int sizeNotDone = 0;
            foreach (var nc in notDownloaded)
            {
                sizeNotDone += nc.Note.ContentLength;
                if (nc.Note.Resources != null)
                {
                    foreach (var r in nc.Note.Resources)
                    {
                        sizeNotDone += r.Data.Size;
                    }
                }
            }

            int sizeDone = 0;
            foreach (var nc in downloaded)
            {
                sizeDone += nc.Note.ContentLength;
                if (nc.Note.Resources != null)
                {
                    foreach (var r in nc.Note.Resources)
                    {
                        sizeDone += r.Data.Size;
                    }
                }
            }

            MyDebug.WriteLine("DownloadNoteContents: length [{0}] done [{1}]", sizeNotDone, sizeDone);

            SyncProgressState state = new SyncProgressState();
            state.TotalSize = sizeNotDone + sizeDone;
            state.DownloadedSize = sizeDone;

            bool disconnected = false;
            IsNotesDirty = true;

            foreach (NoteCache nc in notDownloaded)
            {
                try
                {
                    // キャンセルされたら終了
                    if (_cancelSync)
                    {
                        WriteLogTime("DownloadNoteContents: Canceled");
                        break;
                    }

                    if (!IsNetworkAvailable())
                    {
                        WriteLogTime("DownloadNoteContents: disconnected");
                        disconnected = true;
                        break;
                    }

                    DownloadNote(nc, state, true, null);
                }
                catch (Exception e)
                {
                    WriteLogError(e, "DownloadNote failed " + nc);
                }
            }

            SaveResources();
            SaveNotes();

            if (disconnected)
            {
                return _lastException;
            }

            return null;
        }

        /// <summary>
        /// Request cancel download or sync
        /// </summary>
        public void CancelSync()
        {
            WriteLogTime("CancelSync");
            _cancelSync = true;
        }

        /// <summary>
        /// Reset request of cancel
        /// </summary>
        public void ResetCancelSync()
        {
            _cancelSync = false;
        }

        public bool IsCancelled
        {
            get
            {
                return _cancelSync;
            }
        }

        private void LoadCache()
        {
            if (0 < _notebooks.Count)
            {
                MyDebug.WriteLine("LoadCache: Already loaded");
                return;
            }

            LoadNotebooks();
            LoadNotes();
            LoadResources();
            LoadTags();
            LoadSearches();

            if (!IsShared)
            {
                LoadSharedNotebooks();
            }

            MyDebug.WriteLine("LoadCache: Notebooks [{0}] Notes [{1}] Resources [{2}] Tags [{3}] SavedSearch [{4}]",
                _notebooks.Count, _notes.Count, _resources.Count, _tags.Count, _searches.Count);

            foreach (var n in _notebooks.Values)
            {
                MyDebug.WriteLine(" Notebook [{0}] DefaultNotebook [{1}] Guid [{2}]", n.Notebook.Name, n.Notebook.DefaultNotebook, n.ServiceGuid);
            }

            foreach (var n in _notes.Values)
            {
                MyDebug.WriteLine(" Note [{0}] Guid [{1}]", n.Note.Title, n.ServiceGuid);
            }

            foreach (var i in _resources.Values)
            {
                MyDebug.WriteLine(" Resource [{0}] Size [{1}] BodyHash [{2}] Guid [{3}]",
                    i.Resource.Attributes.FileName, i.Resource.Data.Size, EvernoteUtility.HashToString(i.Resource.Data.BodyHash), i.ServiceGuid);
            }

            foreach (var i in _tags.Values)
            {
                MyDebug.WriteLine(" Tag [{0}] Guid [{1}]", i.Tag.Name, i.ServiceGuid);
            }

            foreach (var i in _searches.Values)
            {
                MyDebug.WriteLine(" SavedSearch [{0}] Query [{1}] Guid [{2}]", i.SavedSearch.Name, i.SavedSearch.Query, i.ServiceGuid);
            }

            _setting.Load(_cacheDir);
        }

        private string ChunkToString(Evernote.EDAM.NoteStore.SyncChunk chunk)
        {
            return string.Format("ChunkHighUSN [{0}] UpdateCount [{1}] CurrentTime [{2}] Notebooks [{3}] Notes [{4}] Resources [{5}] Tags [{6}] Searches [{7}] Expanged Notebooks [{8}] Notes [{9}] Tags [{10}] Searches [{11}]",
                chunk.ChunkHighUSN,
                chunk.UpdateCount,
                EvernoteUtility.TimeToString(chunk.CurrentTime),
                SafeCount(chunk.Notebooks),
                SafeCount(chunk.Notes),
                SafeCount(chunk.Resources),
                SafeCount(chunk.Tags),
                SafeCount(chunk.Searches),
                SafeCount(chunk.ExpungedNotebooks),
                SafeCount(chunk.ExpungedNotes),
                SafeCount(chunk.ExpungedTags),
                SafeCount(chunk.ExpungedSearches));
        }

        private SyncError SyncError
        {
            get;
            set;
        }

        /// <summary>
        /// Sync Evernote.
        /// </summary>
        public SyncError Sync()
        {
            _isDownloadNoteContentsCompleted = null;
            _cancelSync = false;
            SyncError = new SyncError();

            UpdateLogFileName();

            ResetTimeout();

            string path = Path.Combine(_cacheDir, "Sync.xml");
            long lastSyncTime = 0;
            int lastSyncUSN = 0;
            try
            {
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(path);
                System.Xml.Linq.XElement elm = XmlHelper.SelectSingleNode(doc, "Sync");
                string timeStr = XmlHelper.GetAttribute(elm, "LastSyncTime");
                string usnStr = XmlHelper.GetAttribute(elm, "LastSyncUSN");
                lastSyncTime = long.Parse(timeStr);
                lastSyncUSN = int.Parse(usnStr);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            if (IsModifiable)
            {
                // 編集可能ならリソースの変更を検知して更新
                // 非同期でやるとリソースの変更の直後にSyncを実行するとうまくいかなくなるので同期
                UpdateResourceFromCopy();
            }

            // リソースのダウンロードに失敗したリソースをダウンロード
            DownloadFailedResources();

            // 共有ノートブック
            if (IsShared)
            {
                lastSyncTime = EvernoteUtility.CurrentTime();
                SyncDownloadShare(ref lastSyncUSN);
            }
            // 通常のノートブック
            else
            {
                SyncDownload(ref lastSyncUSN, ref lastSyncTime);
            }

            bool hasErrorInDownload = SyncError.HasError;

            // 書き込み可能かつキャンセルされていない場合はアップロードする
            if (IsModifiable && !_cancelSync)
            {
                bool needSyncAgain = false; ;   // Syncを再度実行し、最新のUSNを取得する
                var notes = _notes.Values.ToList();
                SyncUpload(notes, ref lastSyncUSN, ref needSyncAgain);
            }

            // ダウンロードがエラーになった場合やキャンセルされた場合は、次のSyncを冗長でフルSyncにする
            if (hasErrorInDownload || _cancelSync)
            {
                WriteLog("Full sync next time: has error [{0}] canceled [{1}]", hasErrorInDownload, _cancelSync);
                lastSyncTime = 0;
            }

            SyncXml.Save(_cacheDir, lastSyncUSN, lastSyncTime);

            Save(true);

            return SyncError;
        }

        #region IsDirty

        public bool IsNotebooksDirty
        {
            get;
            set;
        }

        public bool IsNotesDirty
        {
            get;
            set;
        }

        public bool IsTagsDirty
        {
            get;
            set;
        }

        public bool IsResorucesDirty
        {
            get;
            set;
        }

        public bool IsSearchesDirty
        {
            get;
            set;
        }

        #endregion

        private string GetUniqueName<T, S>(T t, IEnumerable<T> list) where T : CacheType<S>
        {
            int no = 1;
            string object_name = t.Name;
            while (true)
            {
                string name = string.Format(UNIQUE_NAME_FORMAT, object_name, no);
                T t_exist = list.FirstOrDefault(n => Utility.IsEqualIgnoreCase(n.Name, name));
                if (t_exist == null) return name;
                ++no;
            }
        }

        public void SyncUploadSingleNote(NoteCache note)
        {
            WriteLogTime("SyncUploadSingleNote: " + note);
            int usn = 0;
            bool needSyncAgain = false; ;   // Syncを再度実行し、最新のUSNを取得する

            List<NoteCache> notes = new List<NoteCache>();
            notes.Add(note);
            SyncUpload(notes, ref usn, ref needSyncAgain);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lastSyncUSN">
        /// 前回の同期USN
        /// アップロード前には前回の同期USNを渡す
        /// アップロード後は、最新のUSNが戻される
        /// </param>
        private void SyncUpload(List<NoteCache> notes, ref int lastSyncUSN, ref bool needSyncAgain)
        {
            WriteLogTime("SyncUpload: Start");

            if (IsShared && !NotebookModifiable)
            {
                WriteLog("SyncUpload: SharedNotebook is note modifiable");
                return;
            }

            if (_cancelSync)
            {
                WriteLogTime("SyncUpload: Canceled");
                return;
            }

            #region Notebook
            foreach (var nc in _notebooks.Values)
            {
                // 新規作成したら作成
                if (nc.Added)
                {
                    if (SyncCallback != null)
                    {
                        SyncCallback(SyncProgress.Upload, null, null);
                    }

                    try
                    {
                        nc.UpdateCacheToService(this);

                        Notebook n = null;
                        try
                        {
                            n = NoteStore.createNotebook(AuthToken, nc.Notebook);
                            nc.Notebook = n;
                            _notebooks.Uploaded(nc);
                        }
                        catch (Evernote.EDAM.Error.EDAMUserException edex)
                        {
                            if (edex.ErrorCode == Evernote.EDAM.Error.EDAMErrorCode.DATA_CONFLICT)
                            {
                                nc.Notebook.Name = GetUniqueName<NotebookCache, Notebook>(nc, Notebooks);
                                WriteLog("Rename notebook " + nc.Notebook.Name);
                                n = NoteStore.createNotebook(AuthToken, nc.Notebook);
                                nc.Notebook = n;
                                _notebooks.Uploaded(nc);
                                if (NotebookChanged != null) NotebookChanged(this, new NotebookChangedEventArg(nc, ChangeType.Modified));
                            }
                            else
                            {
                                throw edex;
                            }
                        }
                        WriteLogTime("createNotebook");

                        WriteLogData("SyncUpload: Add Notebook", nc.ToString());

                        MyDebug.WriteLine("UpdateSequenceNum [{0}] last [{1}]", n.UpdateSequenceNum, lastSyncUSN);
                        // サーバ上のUSNが1つ加算されていたら、Syncの再実行は、不要
                        if (n.UpdateSequenceNum == lastSyncUSN + 1)
                        {
                            // 最新USNに更新
                            lastSyncUSN = n.UpdateSequenceNum;
                        }
                        else
                        {
                            // 加算された数が不整合
                            // Syncする必要がある
                            needSyncAgain = true;
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogError(e, "Add Notebook");
                        SyncError.AddFailedNotebook(nc, e);
                    }
                    IsNotebooksDirty = true;
                }
                // 変更なら更新
                else if (nc.Modified)
                {
                    if (SyncCallback != null)
                    {
                        SyncCallback(SyncProgress.Upload, null, null);
                    }

                    try
                    {
                        // notebookを時刻指定で同期するとUpdateSequenceNumは変更されないので
                        // 最後まで同期して最終が1つ足りなくても無視する

                        int n = NoteStore.updateNotebook(AuthToken, nc.Notebook);

                        if (n == (lastSyncUSN + 1))
                        {
                            // 最新USNに更新
                            lastSyncUSN = n;
                        }
                        else
                        {
                            // 加算された数が不整合
                            // Syncする必要がある
                            needSyncAgain = true;
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogError(e, "updateNotebook failed");
                        SyncError.AddFailedNotebook(nc, e);
                    }
                    IsNotebooksDirty = true;
                }
            }
            #endregion

            if (_cancelSync)
            {
                WriteLogTime("SyncUpload: Canceled");
                return;
            }

            #region Tag
            foreach (var tag in _tags.Values)
            {
                // 新規作成したら作成
                if (tag.Added)
                {
                    if (SyncCallback != null)
                    {
                        SyncCallback(SyncProgress.Upload, null, null);
                    }

                    try
                    {
                        MyDebug.Assert(!IsShared);

                        tag.UpdateCacheToService(this);

                        Tag t = null;
                        try
                        {
                            t = NoteStore.createTag(AuthToken, tag.Tag);
                        }
                        catch (Evernote.EDAM.Error.EDAMUserException edex)
                        {
                            if (edex.ErrorCode == Evernote.EDAM.Error.EDAMErrorCode.DATA_CONFLICT)
                            {
                                tag.Tag.Name = GetUniqueName<TagCache, Tag>(tag, Tags);
                                WriteLog("Rename tag " + tag.Name);
                                t = NoteStore.createTag(AuthToken, tag.Tag);
                            }
                            else
                            {
                                throw edex;
                            }
                        }

                        tag.Tag = t;
                        _tags.Uploaded(tag);

                        WriteLogTime("createTag");
                        WriteLogData("SyncUpload: Add Tag", tag.ToString());

                        MyDebug.WriteLine("UpdateSequenceNum [{0}] last [{1}]", t.UpdateSequenceNum, lastSyncUSN);
                        // サーバ上のUSNが1つ加算されていたら、Syncの再実行は、不要
                        if (t.UpdateSequenceNum == (lastSyncUSN + 1))
                        {
                            // 最新USNに更新
                            lastSyncUSN = t.UpdateSequenceNum;
                        }
                        else
                        {
                            // 加算された数が不整合
                            // Syncする必要がある
                            needSyncAgain = true;
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogError(e, "Add Tag");
                        SyncError.AddFailedTag(tag, e);
                    }
                    IsTagsDirty = true;
                }
                // タグの名前は編集できないので、変更はない
            }
            #endregion

            #region Note

            SyncProgressState state = new SyncProgressState();
            foreach (NoteCache noteCache in notes)
            {
                if (noteCache.Added || noteCache.Modified)
                {
                    state.TotalSize += EvernoteUtility.NoteSize(noteCache.Note);
                }
            }
            MyDebug.WriteLine("SyncDownloadChunk: length " + state.TotalSize);

            if (0 < _setting.UploadLimitEnd)
            {
                if (_setting.UploadLimitEnd < _auth.AuthResult.CurrentTime)
                {
                    WriteLog("Upload limit end! current [{0}] limit [{1}]",
                        EvernoteUtility.TimeToString(_auth.AuthResult.CurrentTime),
                        EvernoteUtility.TimeToString(_setting.UploadLimitEnd));
                    _setting.UploadLimitEnd = 0;
                    _setting.IsPremiumOnQuotaReached = false;
                    _setting.Save(_cacheDir);
                }
                else if (!_setting.IsPremiumOnQuotaReached && IsPremium)
                {
                    WriteLog("Upgraded to premium! current [{0}] limit [{1}]",
                        EvernoteUtility.TimeToString(_auth.AuthResult.CurrentTime),
                        EvernoteUtility.TimeToString(_setting.UploadLimitEnd));
                    _setting.UploadLimitEnd = 0;
                    _setting.IsPremiumOnQuotaReached = false;
                    _setting.Save(_cacheDir);
                }
            }

            if (0 == _setting.UploadLimitEnd)
            {
                foreach (var n in notes)
                {
                    if (n.Added || n.Modified || n.IsDeleted)
                    {
                        // キャンセルされたら終了
                        if (_cancelSync)
                        {
                            WriteLogTime("SyncUpload: Canceled");
                            break;
                        }

                        try
                        {
                            if (SyncCallback != null)
                            {
                                state.UploadingNotebook = n;
                                SyncCallback(SyncProgress.UploadNote, state, n.Note.Title);
                                state.UploadingNotebook = null;
                            }

                            UploadNote(n, ref lastSyncUSN, ref needSyncAgain);
                            state.DownloadedSize += EvernoteUtility.NoteSize(n.Note);
                        }
                        catch (Exception e)
                        {
                            WriteLogError(e, "Add Note");
                            SyncError.AddFailedNote(n, e);
                            var edam = e as Evernote.EDAM.Error.EDAMUserException;
                            if (edam != null && edam.ErrorCode == Evernote.EDAM.Error.EDAMErrorCode.QUOTA_REACHED)
                            {
                                SyncError.QuotaReached = true;

                                long uploadLimitEnd = 0;
                                if (_auth.AuthResult.User != null && _auth.AuthResult.User.Accounting != null)
                                {
                                    uploadLimitEnd = _auth.AuthResult.User.Accounting.UploadLimitEnd;
                                }
                                else
                                {
                                    try
                                    {
                                        var userStore = _auth.CreateUserStore();
                                        var user = userStore.getUser(_auth.AuthToken);
                                        WriteLogTime("getUser " + user);
                                        uploadLimitEnd = user.Accounting.UploadLimitEnd;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogError(ex, "getUser failed");
                                    }
                                }

                                _setting.UploadLimitEnd = uploadLimitEnd;
                                _setting.IsPremiumOnQuotaReached = IsPremium;
                                _setting.Save(_cacheDir);

                                WriteLog("QUOTA_REACHED Upload limit end [{0}] is premium [{1}]", EvernoteUtility.TimeToString(uploadLimitEnd), IsPremium);

                                break;
                            }

                        }
                        IsNotesDirty = true;
                    }
                }
            }
            else
            {
                WriteLog("Upload limit NOT end. current [{0}] limit [{1}]",
                    EvernoteUtility.TimeToString(_auth.AuthResult.CurrentTime),
                    EvernoteUtility.TimeToString(_setting.UploadLimitEnd));
            }

            #endregion Note

            WriteLogTime("SyncUpload: End");
        }

        private void UpdateResourceFromCopy()
        {
            foreach (ResourceCache r in _resources.Values)
            {
                Resource res = r.UpdateFromCopy();
                if (res != null)
                {
                    var nc = NoteFromGuid(r.NoteCacheGuid);
                    WriteLog("Resource copy updated [{0}] on note [{1}]", r.CopyPath, nc.Title);

                    // 画像ならノート内のハッシュを書き換える必要がある
                    string orgHash = EvernoteUtility.HashToString(r.Resource.Data.BodyHash);
                    System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(nc.ContentPath);
                    System.Xml.Linq.XElement enMedia = doc.DescendantNodes().FirstOrDefault(node =>
                    {
                        if (node is System.Xml.Linq.XElement)
                        {
                            var elm = (System.Xml.Linq.XElement)node;
                            if (elm.Name == EN_MEDIA)
                            {
                                string hash = XmlHelper.GetAttribute(elm, EN_MEDIA_HASH);
                                if (Utility.IsEqualIgnoreCase(hash, orgHash))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }) as System.Xml.Linq.XElement;

                    if (enMedia != null)
                    {
                        XmlHelper.SetAttribute(enMedia, EN_MEDIA_HASH, EvernoteUtility.HashToString(res.Data.BodyHash));
                    }
                    else
                    {
                        MyDebug.WriteLine("en-media not found: content\n", doc);
                    }

                    // キャッシュを更新: the edited file gets its own hash folder, which note.html links to
                    string altFileName = "";
                    string resPath = "";
                    CacheResource(GetNoteDir(nc.CacheGuid), res, ref altFileName, ref resPath);
                    r.Path = FullPathToRelativePath(resPath);
                    r.Resource = res;

                    // contentのハッシュを更新
                    System.Xml.Linq.XElement en_note = XmlHelper.SelectSingleNode(doc, EN_NOTE);
                    nc.UpdateContent(this, XmlHelper.WriteToString(en_note), false, true);
                    nc.Modified = true;

                    // noteのリソースのハッシュを更新
                    nc.Note.Resources.Add(res);
                    var old = nc.Note.Resources.FirstOrDefault(rr => rr.Data != null && Utility.IsEqualIgnoreCase(EvernoteUtility.HashToString(rr.Data.BodyHash), orgHash));
                    if (old != null)
                    {
                        MyDebug.WriteLine("Remove original resource " + old);
                        nc.Note.Resources.Remove(old);
                    }
                    else
                    {
                        MyDebug.WriteLine("Original resource not found");
                    }
                }
            }
        }

        private void UploadNote(NoteCache n, ref int lastSyncUSN, ref bool needSyncAgain)
        {
            n.UpdateCacheToService(this);

            if (string.IsNullOrEmpty(n.Note.NotebookGuid))
            {
                NotebookCache b;
                if (!string.IsNullOrEmpty(n.NotebookCacheGuid) && TryGetNotebookFromGuid(n.NotebookCacheGuid, out b))
                {
                    n.Note.NotebookGuid = b.Notebook.Guid;
                }
                else
                {
                    n.Note.NotebookGuid = DefaultNotebook.Notebook.Guid;
                    WriteLog("SyncUpload: notebook guid is empty. use default " + n);
                }
            }

            string path = n.ContentPath;
            string content = File.ReadAllText(path);
            n.Note.Content = content;

            if (n.Added)
            {
                Note new_note;
                while (true)
                {
                    try
                    {
                        new_note = NoteStore.createNote(AuthToken, n.Note);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!TryIncreaseTimeout(e)) throw e;    // 例外ならthrow
                        WriteLogError(e, "createNote failed. increase timeout [{0}] [{1}]", _connectionTimeout, _readWriteTimeout);
                    }
                }

                MyDebug.WriteLine("createNote: guid [{0}] [{1}]", n.CacheGuid, n.Note.Guid);
                WriteLogTime("createNote");

                n.Note = new_note;
                _notes.Uploaded(n);
                WriteLogData("SyncUpload: Add Note", n.ToString());
            }
            else if (n.Modified)
            {
                Note updated_note;
                while (true)
                {
                    try
                    {
                        // updatedNoteに変更された情報が戻ってくるので差し替える
                        updated_note = NoteStore.updateNote(AuthToken, n.Note);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!TryIncreaseTimeout(e))
                        {
                            if (e is Evernote.EDAM.Error.EDAMUserException || e is Evernote.EDAM.Error.EDAMSystemException)
                            {
                                n.Modified = false;
                            }

                            throw e;    // 例外ならthrow
                        }
                        WriteLogError(e, "updateNote failed. increase timeout [{0}] [{1}]", _connectionTimeout, _readWriteTimeout);
                    }
                }

                WriteLogTime("updateNote");

                n.Note = updated_note;
                WriteLogData("SyncUpload: Update Note", n.ToString());
            }
            else if (n.IsDeleted)
            {
                int n_usn = 0;

                while (true)
                {
                    try
                    {
                        n_usn = NoteStore.deleteNote(AuthToken, n.ServiceGuid);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!TryIncreaseTimeout(e))
                        {
                            if (e is Evernote.EDAM.Error.EDAMUserException || e is Evernote.EDAM.Error.EDAMSystemException)
                            {
                                n.IsDeleted = false;
                            }
                            throw e;    // 例外ならthrow
                        }
                        WriteLogError(e, "deleteNote failed. increase timeout [{0}] [{1}]", _connectionTimeout, _readWriteTimeout);
                    }
                }
                n.Note.UpdateSequenceNum = n_usn;   // IsDeletedプロパティにより、dirtyがtrueになる

                WriteLogTime("deleteNote");

                WriteLogData("SyncUpload: Delete Note", n.ToString());
            }

            n.OnUpdatedToService();

            bool addUSN = false;
            Note sn = n.Note;

            MyDebug.WriteLine("Note UpdateSequenceNum [{0}] last [{1}]", sn.UpdateSequenceNum, lastSyncUSN);
            // サーバ上のUSNが1つ加算されていたら、Syncの再実行は、不要
            if (sn.UpdateSequenceNum == (lastSyncUSN + 1))
            {
                // 最新USNに更新
                lastSyncUSN = sn.UpdateSequenceNum;
                addUSN = true;
            }
            else
            {
                // 加算された数が不整合
                // Syncする必要がある
                needSyncAgain = true;
            }

            if (sn.Resources != null)
            {
                foreach (var res in sn.Resources)
                {
                    bool found = false;
                    string resHash = EvernoteUtility.HashToString(res.Data.BodyHash);
                    foreach (ResourceCache rc in Resources)
                    {
                        // リソースは、noteに属している
                        if (rc.NoteCacheGuid == n.CacheGuid && Utility.IsEqualIgnoreCase(EvernoteUtility.HashToString(rc.Resource.Data.BodyHash), resHash))
                        {
                            if (rc.Added)
                            {
                                WriteLogData("Resource upload", res.ToString());
                                rc.Resource = res;
                                _resources.Uploaded(rc);
                            }
                            else
                            {
                                WriteLogData("Resource modified", res.ToString());
                                rc.Resource = res;
                            }
                            rc.UpdateServiceToCache(this);
                            found = true;
                            break;
                        }
                    }
                    MyDebug.Assert(found);

                    if (addUSN)
                    {
                        MyDebug.WriteLine("Resource UpdateSequenceNum [{0}] last [{1}]", res.UpdateSequenceNum, lastSyncUSN);
                        lastSyncUSN = Math.Max(lastSyncUSN, res.UpdateSequenceNum);
                    }
                }

                IsResorucesDirty = true;
            }

            n.Modified = false;
            n.IsDeleted = false;

            // Noteのサイズがリフレクションのバグ発生基準を超えるのでnullにする
            n.Note.Content = null;
        }

        private void UpdateLogFileName()
        {
            DateTime dt = DateTime.Now;
            _logFileName = string.Format("{0}{1}{2}{3}{4}{5}.log",
                dt.Year.ToString("d4"),
                dt.Month.ToString("d2"),
                dt.Day.ToString("d2"),
                dt.Hour.ToString("d2"),
                dt.Minute.ToString("d2"),
                dt.Second.ToString("d2"));

            string dir = Path.Combine(_cacheDir, LOG_DIR);
            Directory.CreateDirectory(dir);
        }

        private string LogFilePath
        {
            get
            {
                if (_logFileName == null)
                {
                    UpdateLogFileName();
                }

                string dir = Path.Combine(_cacheDir, LOG_DIR);
                return Path.Combine(dir, _logFileName);
            }
        }

        public void WriteLog(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(_logFileName))
            {
                UpdateLogFileName();
            }

            try
            {
                string dir = Path.Combine(_cacheDir, LOG_DIR);
                Directory.CreateDirectory(dir);

                string str = "- " + string.Format(format, args);
                MyDebug.WriteLineStackSkip(1, str);

                File.AppendAllText(LogFilePath, str + "\r\n");
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        public void WriteLogTime(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(_logFileName))
            {
                UpdateLogFileName();
            }

            try
            {
                string str = "# " + DateTime.Now.ToString() + ": " + string.Format(format, args);
                MyDebug.WriteLineStackSkip(1, str);

                File.AppendAllText(LogFilePath, str + "\r\n");
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        public void WriteLogData(string format, string data)
        {
            if (string.IsNullOrEmpty(_logFileName))
            {
                UpdateLogFileName();
            }

            try
            {
                string str = "* " + format + ":" + data;
                MyDebug.WriteLineStackSkip(1, str);

                File.AppendAllText(LogFilePath, str + "\r\n");
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        public void WriteLogError(Exception exception, string format, params object[] args)
        {
            _lastException = exception;

            if (string.IsNullOrEmpty(_logFileName))
            {
                UpdateLogFileName();
            }

            try
            {
                string str = "! Error: " + string.Format(format, args);
                if (exception != null)
                {
                    str += "\n" + exception.ToString() + "\n";
                }

                MyDebug.WriteLineStackSkip(1, str);

                File.AppendAllText(LogFilePath, str + "\r\n");
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        private Evernote.EDAM.NoteStore.SyncChunk GetSyncChunkFromAllObjects(
            List<Evernote.EDAM.Type.Notebook> notebooks,
            List<Evernote.EDAM.Type.Note> notes,
            List<Evernote.EDAM.Type.Tag> tags,
            List<Evernote.EDAM.Type.SavedSearch> searches)
        {
            Evernote.EDAM.NoteStore.SyncChunk new_sc = new Evernote.EDAM.NoteStore.SyncChunk();
            int usn = 0;

            // 期限切れにより完全同期になった場合に消えているノートブックの処理
            var expungedNotebookList = new List<string>();
            foreach (NotebookCache nc in Notebooks)
            {
                if (!string.IsNullOrEmpty(nc.ServiceGuid))
                {
                    expungedNotebookList.Add(nc.ServiceGuid);
                }
            }

            // 新しい同期時間までのノートブックのデータ
            if (notebooks != null)
            {
                foreach (Evernote.EDAM.Type.Notebook gn in notebooks)
                {
                    // キャッシュがある場合は、更新時間が登録されているかで判断
                    NotebookCache nc;
                    if (_notebooks.TryGetValueFromServiceGuid(gn.Guid, out nc))
                    {
                        if (nc.Notebook.UpdateSequenceNum < gn.UpdateSequenceNum)
                        {
                            MyDebug.WriteLine("Notebook updated {0} -> {1} [{2}]", nc.Notebook.UpdateSequenceNum, gn.UpdateSequenceNum, gn.Name);
                            if (new_sc.Notebooks == null) new_sc.Notebooks = new List<Notebook>();
                            new_sc.Notebooks.Add(gn);
                        }
                    }
                    // キャッシュがない場合は、新規
                    else
                    {
                        if (new_sc.Notebooks == null) new_sc.Notebooks = new List<Notebook>();
                        MyDebug.WriteLine("Notebook added [{0}]", gn.Name);
                        new_sc.Notebooks.Add(gn);
                    }

                    // 更新時間は、たとえキャッシュよりも小さくても最新にしているので更新する
                    usn = Math.Max(usn, gn.UpdateSequenceNum);

                    // 同時に使われていた場合には消さない
                    if (expungedNotebookList.Contains(gn.Guid))
                    {
                        expungedNotebookList.Remove(gn.Guid);
                    }
                }
            }

            // 消えているノートブックの処理
            if (0 < expungedNotebookList.Count)
            {
                new_sc.ExpungedNotebooks = expungedNotebookList;
            }

            // 期限切れにより完全同期になった場合に消えているタグの処理
            var expungedTagList = new List<string>();
            foreach (TagCache tc in Tags)
            {
                if (!string.IsNullOrEmpty(tc.ServiceGuid))
                {
                    expungedTagList.Add(tc.ServiceGuid);
                }
            }

            // 新しい同期時間までのタグのデータ
            if (tags != null)
            {
                foreach (Evernote.EDAM.Type.Tag t in tags)
                {
                    TagCache s;
                    if (_tags.TryGetValueFromServiceGuid(t.Guid, out s))
                    {
                        if (s.Tag.UpdateSequenceNum < t.UpdateSequenceNum)
                        {
                            if (new_sc.Tags == null) new_sc.Tags = new List<Evernote.EDAM.Type.Tag>();
                            MyDebug.WriteLine("Tag updated {0} -> {1} [{2}]", s.Tag.UpdateSequenceNum, t.UpdateSequenceNum, t.Name);
                            new_sc.Tags.Add(t);
                        }
                    }
                    // キャッシュがない場合は、新規
                    else
                    {
                        if (new_sc.Tags == null) new_sc.Tags = new List<Evernote.EDAM.Type.Tag>();
                        MyDebug.WriteLine("Tag added [{0}]", t.Name);
                        new_sc.Tags.Add(t);
                    }

                    // 同時に使われていた場合には消さない
                    if (expungedTagList.Contains(t.Guid))
                    {
                        expungedTagList.Remove(t.Guid);
                    }

                    // 更新時間は、たとえキャッシュよりも小さくても最新にしているので更新する
                    usn = Math.Max(usn, t.UpdateSequenceNum);
                }
            }

            // 消えているタグの処理
            if (0 < expungedTagList.Count)
            {
                new_sc.ExpungedTags = expungedTagList;
            }

            // 期限切れにより完全同期になった場合に消えている検索の処理
            var expungedSearchList = new List<string>();
            foreach (SavedSearchCache sc in Searches)
            {
                if (!string.IsNullOrEmpty(sc.ServiceGuid))
                {
                    expungedSearchList.Add(sc.ServiceGuid);
                }
            }

            // 新しい同期時間までの検索のデータ
            if (searches != null)
            {
                foreach (Evernote.EDAM.Type.SavedSearch s in searches)
                {
                    SavedSearchCache sc;
                    if (_searches.TryGetValueFromServiceGuid(s.Guid, out sc))
                    {
                        if (sc.SavedSearch.UpdateSequenceNum < s.UpdateSequenceNum)
                        {
                            if (new_sc.Searches == null) new_sc.Searches = new List<Evernote.EDAM.Type.SavedSearch>();
                            MyDebug.WriteLine("Search updated {0} -> {1} [{2}]", sc.SavedSearch.UpdateSequenceNum, s.UpdateSequenceNum, s.Name);
                            new_sc.Searches.Add(s);
                        }
                    }
                    // キャッシュがない場合は、新規
                    else
                    {
                        if (new_sc.Searches == null) new_sc.Searches = new List<Evernote.EDAM.Type.SavedSearch>();
                        MyDebug.WriteLine("Searche added [{0}]", s.Name);
                        new_sc.Searches.Add(s);
                    }

                    // 同時に使われていた場合には消さない
                    if (expungedSearchList.Contains(s.Guid))
                    {
                        expungedSearchList.Remove(s.Guid);
                    }

                    // 更新時間は、たとえキャッシュよりも小さくても最新にしているので更新する
                    usn = Math.Max(usn, s.UpdateSequenceNum);
                }
            }

            // 消えている検索の処理
            if (0 < expungedSearchList.Count)
            {
                new_sc.ExpungedSearches = expungedSearchList;
            }

            // 期限切れにより完全同期になった場合に消えているノートの処理
            var expungedNoteList = new List<string>();
            foreach (NoteCache nc in Notes)
            {
                if (!string.IsNullOrEmpty(nc.ServiceGuid))
                {
                    expungedNoteList.Add(nc.ServiceGuid);
                }
            }

            List<Evernote.EDAM.Type.Resource> reses = new List<Evernote.EDAM.Type.Resource>();

            // 新しい同期時間までのノートと添付ファイルのデータ
            if (notes != null)
            {
                foreach (Evernote.EDAM.Type.Note n in notes)
                {
                    if (n.Resources != null)
                    {
                        foreach (Evernote.EDAM.Type.Resource r in n.Resources)
                        {
                            reses.Add(r);
                            usn = Math.Max(usn, r.UpdateSequenceNum);
                        }
                    }

                    // 更新時間は、たとえキャッシュよりも小さくても最新にしているので更新する
                    usn = Math.Max(usn, n.UpdateSequenceNum);

                    NoteCache nc;
                    if (_notes.TryGetValueFromServiceGuid(n.Guid, out nc))
                    {
                        if (nc.Note.UpdateSequenceNum < n.UpdateSequenceNum)
                        {
                            if (new_sc.Notes == null) new_sc.Notes = new List<Evernote.EDAM.Type.Note>();
                            MyDebug.WriteLine("Note updated {0} -> {1} [{2}]", nc.Note.UpdateSequenceNum, n.UpdateSequenceNum, n.Title);
                            new_sc.Notes.Add(n);
                        }
                    }
                    // キャッシュがない場合は、新規
                    else
                    {
                        if (new_sc.Notes == null) new_sc.Notes = new List<Evernote.EDAM.Type.Note>();
                        MyDebug.WriteLine("Note added [{0}]", n.Title);
                        new_sc.Notes.Add(n);
                    }

                    // 同時に使われていた場合には消さない
                    if (expungedNoteList.Contains(n.Guid))
                    {
                        expungedNoteList.Remove(n.Guid);
                    }
                }
            }

            // 消えているノートの処理
            if (0 < expungedNoteList.Count)
            {
                new_sc.ExpungedNotes = expungedNoteList;
            }

            foreach (var r in reses)
            {
                ResourceCache rc;
                if (_resources.TryGetValueFromServiceGuid(r.Guid, out rc))
                {
                    if (rc.Resource.UpdateSequenceNum < r.UpdateSequenceNum)
                    {
                        if (new_sc.Resources == null) new_sc.Resources = new List<Evernote.EDAM.Type.Resource>();
                        MyDebug.WriteLine("Resource updated {0} -> {1} [{2}]", rc.Resource.UpdateSequenceNum, r.UpdateSequenceNum,
                            EvernoteUtility.ResoruceToString(r));
                        new_sc.Resources.Add(r);
                    }
                }
                // キャッシュがない場合は、新規
                else
                {
                    if (new_sc.Resources == null) new_sc.Resources = new List<Evernote.EDAM.Type.Resource>();
                    MyDebug.WriteLine("Resource added [{0}]", EvernoteUtility.ResoruceToString(r));
                    new_sc.Resources.Add(r);
                }
            }

            new_sc.ChunkHighUSN = usn;

            return new_sc;
        }


        private void SyncDownloadShare(ref int lastSyncUSN)
        {
            var state = new SyncProgressState();

            WriteLogTime("SyncDownloadShare: Start");

            var shareAuth = (ShareAuth)_auth;
            var shared = shareAuth.SharedNotebook;
            MyDebug.WriteLine("SyncDownloadShare [{0}]", shared);
            var ns = _auth.CreateNoteStore();

            List<Notebook> nblist = new List<Notebook>();

            Notebook notebook = ns.getNotebook(AuthToken, shared.NotebookGuid);
            nblist.Add(notebook);

            // Notebookに関する全てのタグ
            var tags = ns.listTagsByNotebook(AuthToken, shared.NotebookGuid);

            Evernote.EDAM.NoteStore.NoteFilter filter = new Evernote.EDAM.NoteStore.NoteFilter();
            filter.NotebookGuid = shared.NotebookGuid;

            Evernote.EDAM.NoteStore.NoteList noteList = ns.findNotes(AuthToken, filter, 0, SYNC_MAX_ENTRIES);
            List<Note> notes = noteList.Notes;

            Evernote.EDAM.NoteStore.SyncChunk chunk = GetSyncChunkFromAllObjects(nblist, notes, tags, null);

            lastSyncUSN = chunk.ChunkHighUSN;

            MyDebug.WriteLine("SyncDownloadShare Notebook [{0}] Note [{1}] Resource [{2}] Tag [{3}]",
                Utility.SafeCount(chunk.Notebooks), Utility.SafeCount(chunk.Notes), Utility.SafeCount(chunk.Resources), Utility.SafeCount(chunk.Tags));

            SyncDownloadChunk(chunk);

            WriteLogTime("SyncDownloadShare: End");
        }

        private void SyncDownloadNotebook(Notebook n)
        {
            try
            {
                NotebookCache c;
                if (_notebooks.TryGetValueFromServiceGuid(n.Guid, out c))
                {
                    // キャッシュの名称がオリジナルと異なればリモート更新されている
                    if (c.Modified)
                    {
                        string original = c.OriginalName;
                        string nc_cache = c.Notebook.Name;
                        string nc_remote = n.Name;

                        // ローカル更新とリモート更新による競合
                        if (!string.IsNullOrEmpty(original) && original != nc_cache)
                        {
                            if (original != nc_remote)
                            {
                                WriteLog("Notebook local and remote name changed [{0}] -> local [{1}] remote [{2}]", original, nc_cache, nc_remote);
                            }
                            else
                            {
                                WriteLog("Notebook local name changed [{0}] -> local [{1}]", original, nc_cache);
                            }
                            n.Name = nc_cache;
                        }
                        else
                        {
                            if (nc_cache != nc_remote)
                            {
                                WriteLog("Notebook remote name changed [{0}] -> remote [{1}]", nc_cache, nc_remote);
                            }
                            c.Modified = false;
                        }
                        c.Notebook = n;
                        WriteLogData("Conflicted", c.ToString());
                    }
                    else
                    {
                        c.Notebook = n;
                        WriteLogData("Updated", c.ToString());
                    }

                    if (NotebookChanged != null) NotebookChanged(this, new NotebookChangedEventArg(c, ChangeType.Modified));
                }
                else
                {
                    c = _notebooks.AddBaseType(n, this);
                    WriteLogData("Added", c.ToString());
                    if (NotebookChanged != null) NotebookChanged(this, new NotebookChangedEventArg(c, ChangeType.Added));
                }
            }
            catch (Exception e)
            {
                WriteLogError(e, "SyncDownloadNotebook " + EvernoteUtility.NotebookToString(n));
            }
        }

        private void SyncDownloadTag(Tag t)
        {
            try
            {
                TagCache tc;
                if (_tags.TryGetValueFromServiceGuid(t.Guid, out tc))
                {
                    if (tc.Modified)
                    {
                        // Tag名は、編集できないので、競合は発生しない
                        tc.Tag = t;
                        tc.Modified = false;
                        WriteLogData("Conflicted", tc.ToString());
                    }
                    else
                    {
                        tc.Tag = t;
                        WriteLogData("Updated", tc.ToString());
                    }
                }
                else
                {
                    tc = _tags.AddBaseType(t, this);
                    WriteLogData("Added", tc.ToString());
                }
            }
            catch (Exception e)
            {
                WriteLogError(e, "SyncDownloadTag " + EvernoteUtility.TagToString(t));
            }
        }

        private void SyncDownloadSearch(SavedSearch s)
        {
            try
            {
                SavedSearchCache sc;
                if (_searches.TryGetValueFromServiceGuid(s.Guid, out sc))
                {
                    if (sc.Modified)
                    {
                        sc.SavedSearch = s;
                        sc.Modified = false;
                        WriteLogData("Conflicted", sc.ToString());
                    }
                    else
                    {
                        sc.SavedSearch = s;
                        WriteLogData("Updated", sc.ToString());
                    }
                }
                else
                {
                    sc = _searches.AddBaseType(s, this);
                    WriteLogData("Added", sc.ToString());
                }
            }
            catch (Exception e)
            {
                WriteLogError(e, "SyncDownloadSearch " + EvernoteUtility.SearchToString(s));
            }
        }

        private static bool IsNetworkAvailable()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// False when the network dropped before every note of the chunk was downloaded.
        /// </summary>
        private bool SyncDownloadChunk(Evernote.EDAM.NoteStore.SyncChunk chunk)
        {
            bool notesDownloaded = true;
            // ノートとリソースのサイズが進行状況に使われている。
            // ノートブックとタグは同期時にすべてダウンロードしている
            SyncProgressState state = new SyncProgressState();
            if (chunk.Notes != null)
            {
                foreach (var note in chunk.Notes)
                {
                    state.TotalSize += note.ContentLength;
                }
            }
            if (chunk.Resources != null)
            {
                foreach (var res in chunk.Resources)
                {
                    state.TotalSize += res.Data.Size;
                }
            }

            MyDebug.WriteLine("SyncDownloadChunk: length " + state.TotalSize);

            if (chunk.Notebooks != null)
            {
                if (SyncCallback != null && chunk.Notebooks.Count > 0) SyncCallback(SyncProgress.GetInformation, null, null);
                foreach (var n in chunk.Notebooks)
                {
                    SyncDownloadNotebook(n);
                }
                IsNotebooksDirty = true;
            }

            if (chunk.Tags != null)
            {
                if (SyncCallback != null && chunk.Tags.Count > 0) SyncCallback(SyncProgress.GetInformation, null, null);
                foreach (var t in chunk.Tags)
                {
                    SyncDownloadTag(t);
                }
                IsTagsDirty = true;
            }

            if (chunk.Searches != null)
            {
                if (SyncCallback != null && chunk.Searches.Count > 0) SyncCallback(SyncProgress.GetInformation, null, null);
                foreach (var s in chunk.Searches)
                {
                    SyncDownloadSearch(s);
                }
                IsSearchesDirty = true;
            }

            List<NoteChangedEventArg> argList = new List<NoteChangedEventArg>();          // 最後にノートを書き換える
            if (chunk.Notes != null)
            {
                foreach (var n in chunk.Notes)
                {
                    if (!IsNetworkAvailable())
                    {
                        WriteLogTime("DownloadNoteContents: disconnected");
                        notesDownloaded = false;
                        break;
                    }

                    var arg = SyncDownloadNote(n, state);
                    if (arg != null)
                    {
                        argList.Add(arg);
                    }
                }
                IsNotesDirty = true;
            }

            if (chunk.Resources != null)
            {
                foreach (var r in chunk.Resources)
                {
                    try
                    {
                        if (!IsNetworkAvailable())
                        {
                            WriteLogTime("SyncDownloadChunk: disconnected");
                            break;
                        }

                        SyncDownloadResource(r, state);
                    }
                    catch (Exception e)
                    {
                        WriteLogError(e, "SyncDownloadResource " + EvernoteUtility.ResoruceToString(r));
                        SyncError.AddDownloadFailedResource(r, e);

                        // ノートのリソースのダウンロードに失敗したら、そのNoteは失敗になって更新されない
                        foreach (NoteChangedEventArg arg in argList)
                        {
                            if (arg.Note.SerializeGuid == r.NoteGuid)
                            {
                                WriteLogError(e, "Failed to download resource in " + arg.Note);
                                argList.Remove(arg);
                                arg.Note.AddDownloadFailedResource(r);
                                break;
                            }
                        }
                    }
                }
                IsResorucesDirty = true;
            }

            if (chunk.ExpungedNotebooks != null)
            {
                int n = _notebooks.Count;
                foreach (string guid in chunk.ExpungedNotebooks)
                {
                    _notebooks.RemoveFromServiceGuid(guid);

                    if (NotebookChanged != null) NotebookChanged(this, new NotebookChangedEventArg(guid));
                }
                IsNotebooksDirty = true;
                WriteLog("ExpangeNotebooks [{0}] - [{1}] = [{2}]", n, chunk.ExpungedNotebooks.Count, _notebooks.Count);
            }

            if (chunk.ExpungedNotes != null)
            {
                int n = _notes.Count;
                int r = _resources.Count;
                foreach (string guid in chunk.ExpungedNotes)
                {
                    NoteCache nc;
                    if (_notes.TryGetValueFromServiceGuid(guid, out nc))
                    {
                        if (nc.Note.Resources != null)
                        {
                            foreach (Resource res in nc.Note.Resources)
                            {
                                _resources.RemoveFromServiceGuid(res.Guid);
                            }
                        }

                        if (NoteChanged != null) NoteChanged(this, new NoteChangedEventArg(nc, ChangeType.Expunged, false));
                    }
                    else
                    {
                        MyDebug.WriteLine("Note [{0}] is not cached", guid);
                    }
                    _notes.RemoveFromServiceGuid(guid);
                }
                IsNotesDirty = true;
                IsResorucesDirty = true;
                WriteLog("ExpungedNotes [{0}] - [{1}] = [{2}]. Resource [{3}] -> [{4}]", n, chunk.ExpungedNotes.Count, _notes.Count, r, _resources.Count);
            }

            if (chunk.ExpungedTags != null)
            {
                int n = _tags.Count;
                foreach (string guid in chunk.ExpungedTags)
                {
                    _tags.RemoveFromServiceGuid(guid);
                }
                WriteLog("ExpungedTags [{0}] - [{1}] = [{2}]", n, chunk.ExpungedTags.Count, _tags.Count);
                IsTagsDirty = true;
            }

            if (chunk.ExpungedSearches != null)
            {
                int n = _searches.Count;
                foreach (string guid in chunk.ExpungedSearches)
                {
                    _searches.RemoveFromServiceGuid(guid);
                }
                WriteLog("ExpungedSearches [{0}] - [{1}] = [{2}]", n, chunk.ExpungedSearches.Count, _searches.Count);
                IsSearchesDirty = true;
            }

            if (argList != null)
            {
                foreach (NoteChangedEventArg arg in argList)
                {
                    if (arg.IsContentChanged)
                    {
                        ConvertNoteToHtml(arg.Note);
                    }
                    // ノートの変更をUIに通知
                    if (NoteChanged != null) NoteChanged(this, arg);
                }
            }
            return notesDownloaded;
        }

        private void DownloadFailedResources()
        {
            List<NoteChangedEventArg> argList = new List<NoteChangedEventArg>();          // 最後にノートを書き換える

            foreach (var note in Notes)
            {
                if (Utility.SafeCount(note.DownloadFailedResourceGuids) > 0)
                {
                    // ループ内で削除するのでToArrayが必要
                    string[] guids = note.DownloadFailedResourceGuids.ToArray();

                    foreach (string guid in guids)
                    {
                        try
                        {
                            var res = NoteStore.getResource(AuthToken, guid, false, false, true, false);
                            WriteLogData("getResource", EvernoteUtility.ResoruceToString(res));
                            SyncDownloadResource(res, null);
                            // 登録に失敗したガイドのリストから削除
                            note.DownloadFailedResourceGuids.Remove(guid);

                            // リソースのダウンロードが終わったので、ブラウザなどのUIを更新
                            argList.Add(new NoteChangedEventArg(note, ChangeType.Modified, true));

                            WriteLogData("DownloadFailedResources", EvernoteUtility.ResoruceToString(res));
                        }
                        catch (Exception e)
                        {
                            WriteLogError(e, "Failed to download failed resources " + guid);
                        }
                    }
                }
            }

            foreach (NoteChangedEventArg arg in argList)
            {
                if (arg.IsContentChanged)
                {
                    ConvertNoteToHtml(arg.Note);
                }

                // ノートの変更をUIに通知
                if (NoteChanged != null) NoteChanged(this, arg);
            }

        }

        public void SyncDownload(ref int lastSyncUSN, ref long lastSyncTime)
        {
            WriteLogTime("SyncDownload: Start");

            var state = NoteStore.getSyncState(AuthToken);
            WriteLogTime("getSyncState");

            bool full = lastSyncTime < state.FullSyncBefore;
            bool update = lastSyncUSN < state.UpdateCount;

            WriteLog("Sync USN [{0}] Time [{1}]", lastSyncUSN, EvernoteUtility.TimeToString(lastSyncTime));
            WriteLog("SyncState CurrentTime [{0}] FullSyncBefore [{1}] UpdateCount [{2}] full sync [{3}] incremental sync [{4}]",
                     EvernoteUtility.TimeToString(state.CurrentTime),
                     EvernoteUtility.TimeToString(state.FullSyncBefore),
                     state.UpdateCount, full, update);

            if (!full && !update)
            {
                WriteLogTime("SyncDownload: End");
                return;
            }

            Evernote.EDAM.NoteStore.SyncChunk chunk;

            // 変更されている場合
            if (full)
            {
                chunk = GetFullSyncChunkUpdated();
            }
            else
            {
                chunk = GetIncrementalSyncChunk(lastSyncUSN);
            }

            // ノートブックが追加・削除された可能性がある場合は共有ノートブックも更新
            if ((chunk.Notebooks != null && 0 < chunk.Notebooks.Count) ||
                (chunk.ExpungedNotebooks != null && 0 < chunk.ExpungedNotebooks.Count))
            {
                this.UpdateSharedNotebooks();
            }

            if (SyncDownloadChunk(chunk))
            {
                lastSyncUSN = chunk.ChunkHighUSN;
                lastSyncTime = chunk.CurrentTime;
            }

            WriteLogTime("SyncDownload: End");
        }

        private void SyncDownloadResource(Resource r, SyncProgressState state)
        {
            bool downloaded = false;

            string rHash = EvernoteUtility.HashToString(r.Data.BodyHash);

            NoteCache nc = _notes.ValueFromServiceGuid(r.NoteGuid);

            ResourceCache rc;
            if (_resources.TryGetValueFromServiceGuid(r.Guid, out rc))
            {
                // 本体ファイルが存在するかを確認
                if (rc.FileExists())
                {
                    // リソースのハッシュが変わっていなければダウンロードしない
                    string orgHash = EvernoteUtility.HashToString(rc.Resource.Data.BodyHash);
                    MyDebug.WriteLine("Resouce [{0}] hash [{1}] -> [{2}]", rc.FileName, orgHash, rHash);
                    if (Utility.IsEqualIgnoreCase(orgHash, rHash))
                    {
                        WriteLogData("Resource Hash not changed", r.ToString());
                        downloaded = true;
                    }
                }
                else
                {
                    // ダウンロードされていないか、消えているのでダウンロード
                    MyDebug.WriteLine("Resouce file does not exist");
                }
                rc.Resource = r;

                WriteLogData(downloaded ? "Updated" : "Updated(Data)", r.ToString());
            }
            else
            {
                _resources.AddBaseType(r, this);
                WriteLogData("Added", EvernoteUtility.ResoruceToString(r));
            }

            // 既にダウンロードされていればダウンロードしない
            if (!downloaded)
            {
                DownloadResource(r, state);
            }
        }

        public void SyncDownloadSingleNote(NoteCache n)
        {
            Note updateNote = NoteStore.getNote(AuthToken, n.Note.Guid, false, false, false, false);
            NoteChangedEventArg arg = SyncDownloadNote(updateNote, null);

            // 変更されたノートのリソースをダウンロードする

            try
            {
                if (updateNote.Resources != null)
                {
                    foreach (var res in updateNote.Resources)
                    {
                        ResourceCache rCache;
                        if (!_resources.TryGetValueFromServiceGuid(res.Guid, out rCache))
                        {
                            MyDebug.WriteLine("Download resource [{0}]", EvernoteUtility.ResoruceToString(res));
                            SyncDownloadResource(res, null);
                        }
                        else
                        {
                            MyDebug.WriteLine("Resource not changed [{0}]", EvernoteUtility.ResoruceToString(res));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogError(e, "SyncDownloadSingleNote: resource");
            }

            MyDebug.WriteLine("SyncDownloadSingleNote " + arg);
            if (arg != null)
            {
                if (arg.IsContentChanged)
                {
                    ConvertNoteToHtml(arg.Note);
                }
                // ノートの変更をUIに通知
                if (NoteChanged != null) NoteChanged(this, arg);
            }

            IsNotesDirty = true;
        }

        private NoteChangedEventArg SyncDownloadNote(Note n, SyncProgressState state)
        {
            try
            {
                NoteCache c;
                if (_notes.TryGetValueFromServiceGuid(n.Guid, out c))
                {
                    bool contentUpdated = false;
                    string cHash;

                    // ローカルコンテンツの変更があり、アップロードされていないならダウンロードしない
                    // 共有ノートなら書き込み可能か
                    if (IsModifiable)
                    {
                        if (!string.IsNullOrEmpty(c.OritinalContentHash))
                        {
                            // オリジナルのハッシュ
                            cHash = c.OritinalContentHash;
                            contentUpdated = true;
                        }
                        else
                        {
                            cHash = EvernoteUtility.HashToString(c.Note.ContentHash);
                        }
                    }
                    else
                    {
                        cHash = EvernoteUtility.HashToString(c.Note.ContentHash);
                    }

                    string nHash = EvernoteUtility.HashToString(n.ContentHash);

                    // データの変更がある場合は、ダウンロードする
                    bool downloadNode = !Utility.IsEqualIgnoreCase(cHash, nHash);

                    #region データ
                    Note contentDownloadedNote = null;
                    if (downloadNode)
                    {
                        // ローカル上でデータの変更があるので、リモート側のデータも持ってくる
                        if (contentUpdated)
                        {
                            if (SyncCallback != null)
                            {
                                SyncCallback(SyncProgress.DownloadNote, state, c.Title);
                            }

                            contentDownloadedNote = NoteStore.getNote(AuthToken, n.Guid, true, false, false, false);
                            WriteLogTime("getNote");

                            if (state != null)
                            {
                                state.DownloadedSize += n.ContentLength;
                            }

                            // ここでは、データが変更されていることが確認されているので、
                            // Content競合には、必ず遭遇する

                            NoteContentConflictedEventArgs conflictArg = new NoteContentConflictedEventArgs();
                            conflictArg.Note = c;
                            conflictArg.OriginalContent = c.OritinalContent;
                            conflictArg.LocalContent = c.NoteContent;
                            conflictArg.RemoteContent = contentDownloadedNote.Content;
                            if (NoteContentConflicted != null)
                            {
                                NoteContentConflicted(this, conflictArg);
                            }

                            if (!string.IsNullOrEmpty(conflictArg.MergedContent))
                            {
                                WriteLogData("Note content conflicted: merged ", c.ToString());
                                // リモートのデータにマージしたデータを上書きしてアップロード
                                contentDownloadedNote.Content = conflictArg.MergedContent;
                            }
                            else
                            {
                                // ノート全体を再ダウンロードして、ローカル上に新規にノートを作る

                                Note newNote = NoteStore.getNote(AuthToken, n.Guid, true, true, false, false);

                                // コンフリクトしたノートを新規作成する前に
                                // Noteとリソースについて、guidを削除しておく
                                if (newNote.Resources != null)
                                {
                                    foreach (var res in newNote.Resources)
                                    {
                                        res.Guid = null;
                                    }
                                }

                                WriteLogData("Note content conflicted: getNote ", EvernoteUtility.NoteToString(newNote));

                                // ノートを登録する前にノートブックのキャッシュ内guidを取得
                                NotebookCache ntb = NotebookFromGuid(n.NotebookGuid);

                                // Note内のguidを消してノートを登録
                                newNote.Guid = null;
                                NoteCache nc = AddNote(this, newNote, ntb.CacheGuid);

                                WriteLogData("Note content conflicted: add ", nc.ToString());

                                return null;
                            }
                        }
                    }
                    #endregion

                    #region タイトル
                    if (!string.IsNullOrEmpty(c.OriginalTitle))
                    {
                        if (c.OriginalTitle != n.Title)
                        {
                            WriteLog("Note title conflicted original [{0}] local [{1}] remote [{2}]. use local: {3}",
                                c.OriginalTitle, c.Note.Title, n.Title, c);
                        }
                        else
                        {
                            WriteLog("Note title changed on local. original [{0}] local [{1}]. use local: {2}",
                                c.OriginalTitle, c.Note.Title, n.Title, c);
                        }
                        n.Title = c.Note.Title;
                    }
                    #endregion

                    #region ノートブック
                    string notebookCacheGuid = null;
                    if (!string.IsNullOrEmpty(c.OriginalNotebookCacheGuid))
                    {
                        // リモートに保存されているノートブック
                        string remoteNotebookCacheGuid = null;
                        NotebookCache ntb;
                        if (TryGetNotebookFromGuid(n.NotebookGuid, out ntb))
                        {
                            remoteNotebookCacheGuid = ntb.CacheGuid;
                        }

                        // ローカルでノートブックが移動しており、かつリモートでもノートブックが移動している
                        if (remoteNotebookCacheGuid != null && c.OriginalNotebookCacheGuid != remoteNotebookCacheGuid)
                        {
                            WriteLog("Note title conflicted original [{0}] local [{1}] remote [{2}]. use local: {3}",
                                c.OriginalNotebookCacheGuid, c.NotebookCacheGuid, n.NotebookGuid, c);
                        }
                        // ローカルノートブックを移動しただけ
                        else
                        {
                            WriteLog("Note title changed on local. original [{0}] local [{1}]. use local: {2}",
                                c.OriginalTitle, c.Note.Title, n.Title, c);
                        }
                        // ローカルのノートブックでキャッシュを上書き
                        notebookCacheGuid = c.NotebookCacheGuid;
                    }
                    #endregion

                    #region タグ
                    List<string> tagsCacheGuid = null;
                    if (c.OriginalTagSet)
                    {
                        tagsCacheGuid = new List<string>();
                        tagsCacheGuid.AddRange(c.TagsCacheGuid);
                        // originalからリモートの変更分を除いてローカルの変更を加える
                        foreach (var tg_guid in c.OriginalTagsCacheGuid)
                        {
                            TagCache tc;
                            if (TryGetTagFromGuid(tg_guid, out tc))
                            {
                                // リモートで削除されたタグは登録しない
                                if (n.TagGuids == null || !n.TagGuids.Contains(tc.ServiceGuid))
                                {
                                    WriteLog("Tag [{0}] remote removed. note :", tc.Name, c);
                                    tagsCacheGuid.Remove(tc.CacheGuid);
                                }
                            }
                        }
                        // リモートで追加されたタグを追加する
                        if (n.TagGuids != null)
                        {
                            foreach (var tgGuid in n.TagGuids)
                            {
                                TagCache tc;
                                if (TryGetTagFromGuid(tgGuid, out tc))
                                {
                                    if (!c.OriginalTagsCacheGuid.Contains(tc.CacheGuid))
                                    {
                                        WriteLog("Tag [{0}] remote added. note :", tc.Name, c);
                                        tagsCacheGuid.Add(tc.CacheGuid);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // データベースのアップデート
                    c.Note = n;
                    c.UpdateServiceToCache(this);

                    // 上書きする
                    if (!string.IsNullOrEmpty(notebookCacheGuid))
                    {
                        c.NotebookCacheGuid = notebookCacheGuid;
                    }
                    if (tagsCacheGuid != null)
                    {
                        c.TagsCacheGuid = tagsCacheGuid;
                    }

                    WriteLogData(downloadNode ? "Updated(Content)" : "Updated(Not Content)", n.ToString());

                    if (downloadNode)
                    {
                        // 登録に使ったノートを再使用
                        DownloadNote(c, state, false, contentDownloadedNote);
                        c.IsThumbnailDirty = true;
                    }

                    NoteChangedEventArg arg = new NoteChangedEventArg(c, ChangeType.Modified, downloadNode);

                    // ブラウザなどのビューに通知する変更はメインスレッドで行われる
                    return arg;
                }
                else
                {
                    NoteCache nc = _notes.AddBaseType(n, this);
                    WriteLogData("Added", n.ToString());

                    DownloadNote(nc, state, false, null);
                    nc.IsThumbnailDirty = true;

                    NoteChangedEventArg arg = new NoteChangedEventArg(nc, ChangeType.Added, true);

                    return arg;
                }
            }
            catch (Exception e)
            {
                WriteLogError(e, "SyncDownloadNotes " + EvernoteUtility.NoteToString(n));
                if (SyncError != null)
                {
                    SyncError.AddDownloadFailedNote(n, e);
                }
            }

            return null;
        }

        private System.Xml.Linq.XElement SerializeToXElement(System.Xml.Serialization.XmlSerializer serializer, object o)
        {
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, o);

            System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Parse(sw.ToString());
            return xdoc.Root;
        }

        private string GetDefaultResourceFileName(Resource resource)
        {
            return DEFAULT_RESOURCE_FILENAME + EvernoteUtility.GetExtensionFromMime(resource.Mime);
        }

        /// <summary>
        /// リソースのダウンロードにかかる時間が多いので別スレッドで行うのがよさそう
        /// </summary>
        private void DownloadResource(Resource r, SyncProgressState state)
        {
            try
            {
                if (SyncCallback != null)
                {
                    string name = "";
                    if (r.Attributes != null) name = r.Attributes.FileName;
                    SyncCallback(SyncProgress.DownloadResource, state, name);
                }

                // DownloadResourceの処理の大半はネットワークアクセスの待ち時間

                Resource updateResource = NoteStore.getResource(AuthToken, r.Guid, true, true, true, true);
                WriteLogTime("getResource");

                // リソースのあるノートのキャッシュではAddに失敗しているのでそのリソースはnullになる
                NoteCache ntCache = _notes.ValueFromServiceGuid(updateResource.NoteGuid);

                string noteDir = GetNoteDir(ntCache.CacheGuid);
                string altFileName = "";
                string resPath = "";
                CacheResource(noteDir, updateResource, ref altFileName, ref resPath);

                string relPath = FullPathToRelativePath(resPath);
                MyDebug.WriteLine("Downloaded [{0}] AltFileName [{1}] Path [{2}]", EvernoteUtility.ResourceName(r), altFileName, relPath);

                ResourceCache rc = _resources.ValueFromServiceGuid(updateResource.Guid);
                if (!string.IsNullOrEmpty(altFileName))
                {
                    rc.AlternativeFileName = altFileName;
                }
                rc.Path = relPath;

                if (state != null)
                {
                    state.DownloadedSize += updateResource.Data.Size;
                }
            }
            catch (Exception e)
            {
                WriteLogError(e, "DownloadResources");
                throw e;
            }
        }

        /// <summary>
        /// フルパスからキャッシュディレクトリ以下のパスにする
        /// </summary>
        internal string FullPathToRelativePath(string fullPath)
        {
            int c = fullPath.IndexOf(_cacheDir);
            if (c == 0)
            {
                var s = fullPath.Substring(_cacheDir.Length);
                // 先頭に区切り文字が入る
                if (0 < s.Length && s[0] == Path.DirectorySeparatorChar)
                {
                    s = s.Substring(1);
                }
                return s;
            }
            else
            {
                return fullPath;
            }
        }

        /// <summary>
        /// キャッシュディレクトリ以下のパスからフルパスにする
        /// </summary>
        internal string FullPathFromRelativePath(string relPath)
        {
            if (Path.IsPathRooted(relPath))
            {
                return relPath;
            }
            return Path.Combine(_cacheDir, relPath);
        }

        internal string ResourceCopyDir
        {
            get
            {
                return Path.Combine(_cacheDir, RESOURCE_COPY_DIR);
            }
        }

        /// <summary>
        /// リソースをノートに保存
        /// </summary>
        private void CacheResource(string noteDir, Resource res, ref string altFileName, ref string resourcePath)
        {
            string fileName = res.Attributes.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = GetDefaultResourceFileName(res);
                altFileName = fileName;
            }

            // 「”」などの使えない文字列を含んでいた場合は、使えない文字列を除去
            int index = fileName.IndexOfAny(Path.GetInvalidFileNameChars());
            if (index == 0)
            {
                string def = GetDefaultResourceFileName(res);
                MyDebug.WriteLine("CacheResource: contains invalid char. filename [{0}] -> [{1}]", fileName, def);
                fileName = def;
                altFileName = fileName;
            }
            else if (0 < index)
            {
                string second = fileName.Substring(0, index);
                string ext = EvernoteUtility.GetExtensionFromMime(res.Mime);
                if (string.Compare(Path.GetExtension(second), ext, true) != 0)
                {
                    second += ext;
                }
                MyDebug.WriteLine("CacheResource: contains invalid char. filename [{0}] -> [{1}]", fileName, second);
                fileName = second;
                altFileName = fileName;
            }

            // BODY HASHが同じなら中身も同じはずなので、body hashのフォルダを作った
            string body_hash = EvernoteUtility.HashToString(res.Data.BodyHash);
            string resourceDir = Path.Combine(noteDir, body_hash);
            Directory.CreateDirectory(resourceDir);

            // パスが長すぎるとファイルが作れないのでパスが長い場合はリソースの名前を変更
            var path = Path.Combine(resourceDir, fileName);
            if (MAX_PATH < path.Length)
            {
                string def = GetDefaultResourceFileName(res);
                MyDebug.WriteLine("CacheResource: path too long. filename [{0}] -> [{1}] path [{2}]", fileName, def, path);
                fileName = def;
                altFileName = fileName;
                path = Path.Combine(resourceDir, fileName);
            }

            WriteLogData("CacheResource", EvernoteUtility.ResoruceToString(res) + " path: " + path);

            // pngは一度Bitmapで読み込んで保存し、失敗したらそのまま書き込む
            if (string.Compare(res.Mime, "image/png", true) == 0)
            {
                try
                {
                    var ms = new MemoryStream(res.Data.Body, 0, res.Data.Size);
                    var bitmap = new System.Drawing.Bitmap(ms);
                    bitmap.Save(path);
                }
                catch (Exception ex)
                {
                    WriteLogError(ex, "Failed to convert png file");
                    EvernoteUtility.WriteFully(path, res.Data.Body, res.Data.Size);
                }
            }
            else
            {
                EvernoteUtility.WriteFully(path, res.Data.Body, res.Data.Size);
            }

            resourcePath = path;

            if (res.AlternateData != null && res.AlternateData.Body != null)
            {
                try
                {
                    string alt_path = Path.Combine(resourceDir, ALTERNATEDATA_FILENAME);
                    EvernoteUtility.WriteFully(alt_path, res.AlternateData.Body, res.AlternateData.Size);
                }
                catch (Exception e)
                {
                    MyDebug.ExceptionLog(e);
                }
            }

            if (res.Recognition != null && res.Recognition.Body != null)
            {
                try
                {
                    string rec_path = Path.Combine(resourceDir, RECOGNITION_FILENAME);
                    EvernoteUtility.WriteFully(rec_path, res.Recognition.Body, res.Recognition.Size);
                }
                catch (Exception e)
                {
                    MyDebug.ExceptionLog(e);
                }
            }
        }


        public void Save(bool onlyChanged)
        {
            if (IsNotebooksDirty || !onlyChanged) SaveNotebooks();
            if (IsNotesDirty || !onlyChanged) SaveNotes();
            if (IsResorucesDirty || !onlyChanged) SaveResources();
            if (IsTagsDirty || !onlyChanged) SaveTags();
            if (IsSearchesDirty || !onlyChanged) SaveSearches();
        }

        public void SaveNotebooks()
        {
            MyDebug.WriteLine("SaveNotebooks");
            var serializer = NotebookSerializer.GetSerializer();
            SerizalizeList(serializer, _notebooks.Values, NOTEBOOKS_SERIALIZE_FILENAME, "Notebooks");

            IsNotebooksDirty = false;
        }

        public void SaveNotes()
        {
            MyDebug.WriteLine("SaveNotes");
            var serializer = NoteSerializer.GetSerializer();
            SerizalizeList(serializer, _notes.Values, "Notes.xml", NOTES_DIR);

            IsNotesDirty = false;
        }

        public void SaveResources()
        {
            MyDebug.WriteLine("SaveResources");
            var serializer = ResourceSerializer.GetSerializer();
            SerizalizeList(serializer, _resources.Values, "Resoruces.xml", "Resources");

            IsResorucesDirty = false;
        }

        public void SaveTags()
        {
            MyDebug.WriteLine("SaveTags");
            var serializer = TagSerializer.GetSerializer();
            SerizalizeList(serializer, _tags.Values, "Tags.xml", "Tags");

            IsTagsDirty = false;
        }

        public void SaveSearches()
        {
            MyDebug.WriteLine("SaveSearches");
            var serializer = SavedSearchSerializer.GetSerializer();
            SerizalizeList(serializer, _searches.Values, "SavedSearches.xml", "SavedSearches");

            IsSearchesDirty = false;
        }

        private void SerizalizeList<T>(System.Xml.Serialization.XmlSerializer serializer,
            IEnumerable<T> list, string fileName, string rootElementName)
        {
            System.Xml.Linq.XElement root = new System.Xml.Linq.XElement(rootElementName);
            foreach (T t in list)
            {
                var elm = SerializeToXElement(serializer, t);
                root.Add(elm);
            }

            string path = Path.Combine(_cacheDir, fileName);
            XmlHelper.SaveRootElement(root, path);
        }

        private void LoadNotebooks()
        {
            string path = Path.Combine(_cacheDir, NOTEBOOKS_SERIALIZE_FILENAME);
            var serializer = NotebookSerializer.GetSerializer();
            var elemRoot = XmlHelper.LoadRootElement(path);
            foreach (var elmNotebook in elemRoot.Elements())
            {
                TextReader tr = new StringReader(elmNotebook.ToString());
                NotebookCache n = (NotebookCache)serializer.Deserialize(tr);
                _notebooks.Add(n, this);
            }
        }

        private void LoadNotes()
        {
            string path = Path.Combine(_cacheDir, "Notes.xml");
            var serializer = NoteSerializer.GetSerializer();
            var elemRoot = XmlHelper.LoadRootElement(path);
            foreach (var elmNote in elemRoot.Elements())
            {
                try
                {
                    TextReader tr = new StringReader(elmNote.ToString());
                    NoteCache n = (NoteCache)serializer.Deserialize(tr);
                    _notes.Add(n, this);
                }
                catch (Exception e)
                {
                    WriteLogError(e, "LoadNotes");
                }
            }
        }

        private void LoadResources()
        {
            string path = Path.Combine(_cacheDir, "Resoruces.xml");
            var serializer = ResourceSerializer.GetSerializer();
            var elemRoot = XmlHelper.LoadRootElement(path);
            foreach (var elmResource in elemRoot.Elements())
            {
                try
                {
                    TextReader tr = new StringReader(elmResource.ToString());
                    ResourceCache r = (ResourceCache)serializer.Deserialize(tr);
                    _resources.Add(r, this);
                }
                catch (Exception e)
                {
                    WriteLogError(e, "LoadResources");
                }
            }
        }

        private void LoadTags()
        {
            string path = Path.Combine(_cacheDir, "Tags.xml");
            var serializer = TagSerializer.GetSerializer();
            var elemRoot = XmlHelper.LoadRootElement(path);
            foreach (var elmTag in elemRoot.Elements())
            {
                try
                {
                    TextReader tr = new StringReader(elmTag.ToString());
                    TagCache t = (TagCache)serializer.Deserialize(tr);
                    _tags.Add(t, this);
                }
                catch (Exception e)
                {
                    WriteLogError(e, "LoadTags");
                }
            }
        }

        private void LoadSearches()
        {
            string path = Path.Combine(_cacheDir, "SavedSearches.xml");
            var serializer = SavedSearchSerializer.GetSerializer();
            var elemRoot = XmlHelper.LoadRootElement(path);
            foreach (var elmSsearch in elemRoot.Elements())
            {
                try
                {
                    TextReader tr = new StringReader(elmSsearch.ToString());
                    SavedSearchCache s = (SavedSearchCache)serializer.Deserialize(tr);
                    _searches.Add(s, this);
                }
                catch (Exception e)
                {
                    WriteLogError(e, "LoadSearches");
                }
            }
        }

        private void LoadSharedNotebooks()
        {
            try
            {
                string path = Path.Combine(_cacheDir, "SharedNotebooks.xml");
                var serializer = SharedNotebookSerializer.GetSerializer();
                var elemRoot = XmlHelper.LoadRootElement(path);
                foreach (var elmSsearch in elemRoot.Elements())
                {
                    TextReader tr = new StringReader(elmSsearch.ToString());
                    SharedNotebook s = (SharedNotebook)serializer.Deserialize(tr);
                    _sharedNotebooks.Add(s);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        private void DownloadNote(NoteCache nc, SyncProgressState state, bool withResource, Note downloadedNote)
        {
            if (SyncCallback != null)
            {
                SyncCallback(SyncProgress.DownloadNote, state, nc.Note.Title);
            }

            Note n = nc.Note;

            Note updateNote;
            if (downloadedNote != null)
            {
                updateNote = downloadedNote;
            }
            else
            {
                while (true)
                {
                    try
                    {
                        updateNote = NoteStore.getNote(AuthToken, n.Guid, true, withResource, false, false);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!TryIncreaseTimeout(e)) throw e;    // 例外ならthrow
                        WriteLogError(e, "getNote failed. increase timeout [{0}] [{1}]", _connectionTimeout, _readWriteTimeout);
                    }
                }
            }

            WriteLogTime("getNote: withResource " + withResource);

            string noteDir = GetNoteDir(nc.CacheGuid);

            CacheNoteContent(noteDir, updateNote);
            nc.ContentUpdated();

            if (state != null)
            {
                state.DownloadedSize += n.ContentLength;
            }

            if (withResource)
            {
                if (updateNote.Resources != null)
                {
                    // 添付ファイルのキャッシュ
                    foreach (var r in updateNote.Resources)
                    {
                        try
                        {
                            string altFileName = "";
                            string resourcePath = "";
                            CacheResource(noteDir, r, ref altFileName, ref resourcePath);

                            string resourceRelPath = FullPathToRelativePath(resourcePath);

                            ResourceCache rc = _resources.AddBaseType(r, this);
                            if (!string.IsNullOrEmpty(altFileName))
                            {
                                rc.AlternativeFileName = altFileName;
                            }
                            rc.Path = resourceRelPath;

                            if (state != null)
                            {
                                state.DownloadedSize += r.Data.Size;
                            }
                        }
                        catch (Exception e)
                        {
                            WriteLogError(e, "Cache resource in note " + EvernoteUtility.ResoruceToString(r));
                        }
                    }

                }
                // 添付ファイル取得済みなら、htmlファイルに変換
                ConvertNoteToHtml(nc);
            }

            nc.IsDownloaded = true;
            _isDownloadNoteContentsCompleted = null;
        }

        private List<Resource> GetResourcesInNotes(List<NoteCache> notes)
        {
            List<Resource> list = new List<Resource>();
            foreach (NoteCache nc in notes)
            {
                var n = nc.Note;
                if (n.Resources != null)
                {
                    list.AddRange(n.Resources);
                }
            }
            return list;
        }

        private string GetNoteDir(string cacheGuid)
        {
            string notes_dir = Path.Combine(_cacheDir, NOTES_DIR);
            string note_dir = Path.Combine(notes_dir, cacheGuid);
            return note_dir;
        }

        private void CacheNoteContent(string noteDir, Note note)
        {
            Directory.CreateDirectory(noteDir);
            string path = Path.Combine(noteDir, NOTE_CONTENT_FILENAME);

            WriteLogData("CacheNoteContent", EvernoteUtility.NoteToString(note));
            MyDebug.WriteLine("Content--\n{0}\n--", note.Content);

            // ContentがXML中の一部になるため、Contentをdoc.Loadでloadすることができない。
            // 回避方法を見つけられないため、直接ContentからXmlを作っておいて保存する。

            string content = CharacterEntityReference.ResolveCharacterEntityReferences(note.Content);

            System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Parse(content);

            xdoc.Save(path, System.Xml.Linq.SaveOptions.None);
        }

        /// <summary>
        /// ノートのhtmlファイルを作成して、指定のファイル名に保存
        /// </summary>
        internal void ConvertNoteToHtml(NoteCache noteCache)
        {
            string noteDir = GetNoteDir(noteCache.CacheGuid);

            // htmlファイルを作成
            Note note = noteCache.Note;

            string title = note.Title;
            string htmlPath = Path.Combine(noteDir, NOTE_HTML_FILENAME);
            string notePath = noteCache.ContentPath;

            var noteContent = System.Xml.Linq.XDocument.Load(notePath);

            WriteLog("ConvertNotesToHtml: Note [{0}] Guid [{1}] html [{2}]", title, note.Guid, htmlPath);

            var destXhtmlXml = ConvertNoteContentToHtml(noteContent, title, noteCache);
            destXhtmlXml.Save(htmlPath, System.Xml.Linq.SaveOptions.None);
        }

        private void CreateNotesThumbnail(List<NoteCache> notes)
        {
            WriteLogTime("CreateNotesThumbnail: Start");

            foreach (var n in notes)
            {
                CreateNoteThumbnail(n);
            }

            WriteLogTime("CreateNotesThumbnail: End");
        }

        public void CreateNoteThumbnail(NoteCache note)
        {
            if (_noteThumbnail == null)
            {
                _noteThumbnail = new NoteThumbnail();
            }

            if (_noteThumbnail.IsQueued(note))
            {
                MyDebug.WriteLine("CreateThumbnail : Queued. [{0}]", note.Title);
                return;
            }

            note.IsThumbnailDirty = false;
            Note n = note.Note;

            string htmlFile = note.HtmlPath;
            string imagefile = note.ThumbnailPath;

            MyDebug.WriteLine("CreateThumbnail [{0}] [{1}]", n.Title, imagefile);

            if (string.IsNullOrEmpty(htmlFile))
            {
                return;
            }
            if (!File.Exists(htmlFile))
            {
                WriteLog("CreateNoteThumbnail file not exists [{0}]", htmlFile);
                return;
            }

            _noteThumbnail.CreateThumbnail(note, htmlFile, imagefile, 400, 400, ThumbnailWritten);
        }

        private void ThumbnailWritten(NoteThumbnail sender, NoteThumbnail.ThumbnailParam param, bool result)
        {
            WriteLogTime("ThumbnailWritten: path [{0}] result [{1}]", param.ThumbnailPath, result);

            if (result && NoteThumbnailWritten != null)
            {
                NoteThumbnailWritten(this, new ThumbnailWrittenEverntArgs(param.Note, param.ThumbnailPath, sender.GetQueueCount()));
            }
        }

        public string NotesDir
        {
            get
            {
                return Path.Combine(_cacheDir, NOTES_DIR);
            }
        }

        /// <summary>
        /// ノートのコンテントをxhtml形式に変換
        /// </summary>
        private System.Xml.Linq.XDocument ConvertNoteContentToHtml(System.Xml.Linq.XDocument xml, string title, NoteCache note)
        {
            System.Xml.Linq.XElement en_note = XmlHelper.SelectSingleNode(xml, EN_NOTE);

            System.Xml.Linq.XDocument destXml = new System.Xml.Linq.XDocument();
            // bodyを作り、en-noteの子nodeを追加
            System.Xml.Linq.XElement body = XmlHelper.CreateElement(destXml, "body");

            foreach (System.Xml.Linq.XNode node in en_note.Nodes())
            {
                body.Add(node);
            }

            // <en-note>にあったattributeは、<body>の属性として加える
            foreach (var a in en_note.Attributes())
            {
                XmlHelper.SetAttribute(body, a.Name.LocalName, a.Value);
            }

            // DescendantNodesは、XElement以外のこともある
            var en_media_list = new List<System.Xml.Linq.XElement>();
            var en_todo_list = new List<System.Xml.Linq.XElement>();
            foreach (var node in body.DescendantNodes())
            {
                var media = node as System.Xml.Linq.XElement;
                if (media != null)
                {
                    if (XmlHelper.IsNameEqual(media, EN_MEDIA))
                    {
                        en_media_list.Add(media);
                        continue;
                    }
                    if (XmlHelper.IsNameEqual(media, EN_TODO))
                    {
                        en_todo_list.Add(media);
                        continue;
                    }
                }
            }

            foreach (var media in en_media_list)
            {
                try
                {
                    ReplaceEnMedia(media, note);
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            foreach (var todo in en_todo_list)
            {
                try
                {
                    ReplaceEnTodo(todo, note);
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            System.Xml.Linq.XElement html = XmlHelper.CreateElement(destXml, "html");

            {
                System.Xml.Linq.XElement head = XmlHelper.CreateElement(destXml, "head");
                {
                    System.Xml.Linq.XElement t_elm = XmlHelper.CreateElement(destXml, "title");
                    t_elm.Value = title;
                    XmlHelper.AppendChild(head, t_elm);
                }

                XmlHelper.AppendChild(html, head);
                XmlHelper.AppendChild(html, body);
                XmlHelper.AppendChild(destXml, html);
            }
            MyDebug.WriteLine("ConvertNoteContentToHtml [{0}]", title);
            return destXml;
        }

        /// <summary>
        /// <en-media>．．</en-media>
        /// を 
        /// <img src="ファイルへのパス" />
        /// に置き換える
        /// </summary>
        private void ReplaceEnMedia(System.Xml.Linq.XElement media, NoteCache note)
        {
            string mime = XmlHelper.GetAttribute(media, "type");
            string hash = XmlHelper.GetAttribute(media, EN_MEDIA_HASH);

            string relPath = null;
            string altFileName = null;
            if (_resources != null)
            {
                var resc = _resources.Values.FirstOrDefault(r =>
                {
                    string h = EvernoteUtility.HashToString(r.Resource.Data.BodyHash);
                    return Utility.IsEqualIgnoreCase(h, hash) && (r.NoteCacheGuid == note.CacheGuid);
                });
                if (resc != null)
                {
                    altFileName = resc.FileName;
                    relPath = Path.Combine(hash, altFileName);
                }
                else
                {
                    MyDebug.WriteLine("ReplaceEnMedia: file not found. hash [{0}]", hash);
                    MyDebug.Assert(false);
                }
            }
            MyDebug.WriteLine("en-media [{0}] mime [{1}] hash [{2}] file [{3}]", XmlHelper.WriteToString(media), mime, hash, relPath);

            if (!string.IsNullOrEmpty(relPath))
            {
                if (EvernoteUtility.IsImage(mime))
                {
                    var img = new System.Xml.Linq.XElement("img");
                    img.Add(new System.Xml.Linq.XAttribute("src", relPath));

                    foreach (var attr in media.Attributes())
                    {
                        if (attr.Name.LocalName == "type") continue;
                        if (attr.Name.LocalName == EN_MEDIA_HASH) continue;
                        XmlHelper.SetAttribute(img, attr.Name.LocalName, attr.Value);
                    }

                    var href = new System.Xml.Linq.XElement("a", new System.Xml.Linq.XAttribute("href", relPath), img);
                    MyDebug.WriteLine("Replace [{0}] with [{1}]", media, href);
                    media.ReplaceWith(href);
                }
                else
                {
                    var href = new System.Xml.Linq.XElement("a", new System.Xml.Linq.XAttribute("href", relPath));
                    href.Value = altFileName;
                    MyDebug.WriteLine("Replace [{0}] with [{1}]", media, href);
                    media.ReplaceWith(href);
                }
            }
        }

        private void ReplaceEnTodo(System.Xml.Linq.XElement todoElm, NoteCache note)
        {
            System.Xml.Linq.XElement inputElm = new System.Xml.Linq.XElement("input");
            inputElm.Add(new System.Xml.Linq.XAttribute("type", "checkbox"));        // Type.Checkbox
            inputElm.Add(new System.Xml.Linq.XAttribute("disabled", "true"));        // ブラウザ上ではトグルさせない
            foreach (var a in todoElm.Attributes())
            {
                XmlHelper.SetAttribute(inputElm, a.Name.LocalName, a.Value);
            }

            MyDebug.WriteLine("Replace [{0}] with [{1}]", todoElm, inputElm);
            todoElm.ReplaceWith(inputElm);
        }

        public NoteCache AddNote(object sender, Note note, string notebookCacheGuid)
        {
            MyDebug.WriteLine("AddNote: Title [{0}]", note.Title);

            // パーミッション違反で例外(EDAMSystemException)が発生するが分かりにくいので事前にチェック
            if (0 < _setting.UploadLimitEnd)
            {
                throw new UploadLimitReachedException(_setting.UploadLimitEnd);
            }

            int size = EvernoteUtility.NoteSize(note);
            if (IsPremium)
            {
                if (Evernote.EDAM.Limits.Constants.EDAM_NOTE_SIZE_MAX_PREMIUM < size)
                {
                    throw new NoteMaxSizeException(size, Evernote.EDAM.Limits.Constants.EDAM_NOTE_SIZE_MAX_PREMIUM);
                }
            }
            else
            {
                if (Evernote.EDAM.Limits.Constants.EDAM_NOTE_SIZE_MAX_FREE < size)
                {
                    throw new NoteMaxSizeException(size, Evernote.EDAM.Limits.Constants.EDAM_NOTE_SIZE_MAX_FREE);
                }
            }

            NoteCache nc = null;
            try
            {
                nc = _notes.AddBaseType(note, this);
                nc.NotebookCacheGuid = notebookCacheGuid;
                nc.IsThumbnailDirty = true;
                nc.IsDownloaded = true;
                IsNotesDirty = true;

                string noteDir = GetNoteDir(nc.CacheGuid);
                CacheNoteContent(noteDir, note);

                // リソースの処理
                if (note.Resources != null)
                {
                    nc.ResourcesCacheGuid = new List<string>();
                    foreach (Resource r in note.Resources)
                    {
                        string altFileName = "";
                        string resourcePath = "";
                        CacheResource(noteDir, r, ref altFileName, ref resourcePath);

                        ResourceCache rc = _resources.AddBaseType(r, this);
                        rc.NoteCacheGuid = nc.CacheGuid;
                        IsResorucesDirty = true;

                        if (!string.IsNullOrEmpty(altFileName))
                        {
                            rc.AlternativeFileName = altFileName;
                        }
                        rc.Path = resourcePath;

                        nc.ResourcesCacheGuid.Add(rc.CacheGuid);
                    }
                }

                ConvertNoteToHtml(nc);
                if (NoteChanged != null) NoteChanged(sender, new NoteChangedEventArg(nc, ChangeType.Added, false));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
                if (nc != null)
                {
                    _notes.RemoveFromGuid(nc.CacheGuid);
                }
                throw e;
            }

            return nc;
        }

        public TagCache AddNewTag(string name)
        {
            MyDebug.WriteLine("AddNewTag: name [{0}]", name);

            Tag tag = new Tag();
            tag.Name = name;

            // ここでは、登録に失敗するかもしれないので、ファイルへの書き込みは行わない

            TagCache tc = _tags.AddBaseType(tag, this);

            IsTagsDirty = true;

            return tc;
        }

        public NotebookCache AddNewNotebook(string name, bool defaultNotebook)
        {
            MyDebug.WriteLine("AddNewNotebook: name [{0}]", name);

            Notebook ntb = new Notebook();
            ntb.Name = name;
            ntb.DefaultNotebook = defaultNotebook;

            // ここでは、登録に失敗するかもしれないので、ファイルへの書き込みは行わない

            NotebookCache nc = _notebooks.AddBaseType(ntb, this);

            IsNotebooksDirty = true;

            return nc;
        }

        public void ExpungeNotebook(NotebookCache notebook)
        {
            WriteLogTime("ExpungeNotebook " + notebook);
            NoteStore.expungeNotebook(AuthToken, notebook.SerializeGuid);
        }

        public void ExpungeSharedNotebooks(List<long> sharedNotebookIds)
        {
            WriteLogTime("ExpungeSharedNotebooks " + EvernoteUtility.ListToString(sharedNotebookIds));
            NoteStore.expungeSharedNotebooks(AuthToken, sharedNotebookIds);
        }

        public void ExpungeSharedNotebook(long sharedNotebookId)
        {
            List<long> ids = new List<long>();
            ids.Add(sharedNotebookId);
            ExpungeSharedNotebooks(ids);
        }

        public void ActivateNote(object sender, NoteCache note)
        {
            MyDebug.WriteLine("ActivateNote: activate [{0}]", note);

            note.Note.Active = true;
            note.Modified = true;
            note.IsDeleted = false;
            note.Note.Deleted = 0;
            IsNotesDirty = true;

            NoteCache n;
            if (!_notes.TryGetValueFromGuid(note.CacheGuid, out n))
            {
                MyDebug.WriteLine("Restore deleted note");
                _notes.Add(note, this);
            }

            if (NoteChanged != null)
            {
                NoteChanged(sender, new NoteChangedEventArg(note, ChangeType.Modified, false));
            }
        }

        public void DeleteNote(object sender, NoteCache note)
        {
            // サーバにアップロードされている場合は、削除フラグを立てて、Syncで削除
            if (!string.IsNullOrEmpty(note.ServiceGuid))
            {
                MyDebug.WriteLine("DeleteNote: inactiveate [{0}]", note);

                note.Note.Active = false;
                note.IsDeleted = true;
                IsNotesDirty = true;

                if (NoteChanged != null)
                {
                    NoteChanged(sender, new NoteChangedEventArg(note, ChangeType.Modified, false));
                }
            }
            // サーバにアップロードされていない場合は、即削除
            else
            {
                note.Note.Active = false;
                MyDebug.WriteLine("DeleteNote expunge [{0}]", note);

                if (NoteChanged != null)
                {
                    NoteChanged(sender, new NoteChangedEventArg(note, ChangeType.Expunged, false));
                }

                _notes.RemoveFromGuid(note.CacheGuid);
            }
        }

        public void DeleteNotebook(object sender, NotebookCache notebook)
        {
            if (!string.IsNullOrEmpty(notebook.ServiceGuid))
            {
                MyDebug.WriteLine("DeleteNotebook: uploaded [{0}]", notebook);
            }
            else
            {
                MyDebug.WriteLine("DeleteNotebook: delete [{0}]", notebook);

                // ノートブックに属しているノートのうち、ローカルのみに保存されているものを消す
                // Deleteがコレクションに対して行われイテレートできないので、一度別のリストに入れてイテレート
                List<NoteCache> notes = new List<NoteCache>();
                foreach (NoteCache nc in Notes)
                {
                    if (nc.NotebookCacheGuid == notebook.CacheGuid &&
                        string.IsNullOrEmpty(nc.ServiceGuid))
                    {
                        notes.Add(nc);
                    }
                }

                foreach (NoteCache nc in notes)
                {
                    DeleteNote(sender, nc);
                }

                if (NotebookChanged != null)
                {
                    NotebookChanged(sender, new NotebookChangedEventArg(notebook.CacheGuid));
                }

                _notebooks.RemoveFromGuid(notebook.CacheGuid);
            }
        }

        public void NoteModified(object sender, NoteCache note, bool isContentChanged, bool updateUpdatedTime)
        {
            if (!IsModifiable)
            {
                MyDebug.WriteLine("NoteModified: not mofifiable {0}", note);
            }

            note.Modified = true;
            if (updateUpdatedTime)
            {
                note.Note.Updated = EvernoteUtility.CurrentTime();
            }

            if (isContentChanged)
            {
                note.IsThumbnailDirty = true;
            }

            IsNotesDirty = true;

            if (NoteChanged != null)
            {
                NoteChanged(sender, new NoteChangedEventArg(note, ChangeType.Modified, isContentChanged));
            }
        }

        public bool IsLoggedOn
        {
            get
            {
                return _auth != null && !string.IsNullOrEmpty(_auth.AuthToken);
            }
        }

        public NotebookCache DefaultNotebook
        {
            get
            {
                foreach (NotebookCache n in _notebooks.Values)
                {
                    if (n.Notebook.DefaultNotebook)
                    {
                        return n;
                    }
                }
                return _notebooks.Values.First();
            }
        }

        /// <summary>
        /// Share notebook.
        /// </summary>
        /// <param name="notebook">notebook to share</param>
        /// <param name="email">email to share notebook</param>
        /// <param name="notebookModifiable">notebook modifiable</param>
        /// <param name="requireLogin">login is required</param>
        /// <returns>share info</returns>
        public string ShareNotebook(NotebookCache notebook, string email, bool notebookModifiable, bool requireLogin)
        {
            // アップロード済みでない場合は、アップロードを行う
            if (string.IsNullOrEmpty(notebook.ServiceGuid))
            {
                MyDebug.WriteLine("Notebook is not on service. SyncUpload");
                int lastSyncUSN = 0;
                bool needSyncAgain = false;
                var noteList = GetNotesByNotebook(notebook).ToList();
                SyncUpload(noteList, ref lastSyncUSN, ref needSyncAgain);
            }

            SharedNotebook share = new SharedNotebook();
            share.UserId = _auth.UserId;
            share.Username = _auth.UserName;
            share.NotebookGuid = notebook.ServiceGuid;
            share.NotebookModifiable = notebookModifiable;
            share.RequireLogin = requireLogin;
            share.Email = email;

            SharedNotebook resultShare = NoteStore.createSharedNotebook(AuthToken, share);
            WriteLogData("createSharedNotebook", resultShare.ToString());

            string shareInfo;
            if (Utility.IsEqualIgnoreCase(ShardId, ShardFromShareKey(resultShare.ShareKey)))
            {
                shareInfo = resultShare.ShareKey;
            }
            else
            {
                shareInfo = ShardId + ':' + resultShare.ShareKey;
            }

            MyDebug.WriteLine("ShareInfo [{0}]", shareInfo);

            if (!IsShared)
            {
                UpdateSharedNotebooks();
            }

            return shareInfo;
        }

        public Evernote.EDAM.Type.User GetUser()
        {
            Evernote.EDAM.UserStore.UserStore.Client us = _auth.CreateUserStore();
            Evernote.EDAM.Type.User user = us.getUser(AuthToken);
            WriteLogTime("getUser [{0}]", user.Username);
            return user;
        }

        public void EmailNote(List<string> toAddresses, List<string> ccAddresses, string subject, string message, Note note)
        {
            Evernote.EDAM.NoteStore.NoteEmailParameters parameter = new Evernote.EDAM.NoteStore.NoteEmailParameters();
            parameter.Note = note;
            parameter.ToAddresses = toAddresses;
            parameter.CcAddresses = ccAddresses;
            parameter.Subject = subject;
            parameter.Message = message;

            NoteStore.emailNote(AuthToken, parameter);
            WriteLogTime("emailNote Note [{0}] To [{1}] Cc [{2}] Subject [{3}] Message [{4}]",
                note.Content, EvernoteUtility.ListToString(toAddresses), EvernoteUtility.ListToString(ccAddresses), subject, message);
        }

        private string ShardFromShareKey(string shareKey)
        {
            List<string> tokens = Utility.Tokenize(shareKey, '-');
            if (tokens.Count >= 2)
            {
                return tokens[1];
            }

            return null;
        }

        private void ParseShareInfo(string shareInfo, out string shardId, out string shareKey)
        {
            List<string> tokens = Utility.Tokenize(shareInfo, ':');
            if (tokens.Count != 2)
            {
                shardId = ShardFromShareKey(shareInfo);
                shareKey = shareInfo;
                MyDebug.WriteLine("ShareInfo [{0}] Shard [{1}] ShareKey [{2}]", shareInfo, shardId, shareKey);
                return;
            }

            shardId = tokens[0];
            shareKey = tokens[1];
            MyDebug.WriteLine("ShareInfo [{0}] Shard [{1}] ShareKey [{2}]", shareInfo, shardId, shareKey);
        }

        public void AuthenticateToSharedNotebook(string shareInfo, GetAuthTokenFunc getAuthToken)
        {
            string authToken = "";

            if (getAuthToken != null)
            {
                authToken = getAuthToken();
            }

            string shardId, shareKey;
            ParseShareInfo(shareInfo, out shardId, out shareKey);

            ShareAuth auth = new ShareAuth(_cacheDir, _edamBaseUrl, getAuthToken);
            auth.AuthenticateToSharedNotebook(shardId, shareKey, authToken);
            _auth = auth;
        }

        public string NotebookUrlFromShareKey(string shareInfo)
        {
            string shardId, shareKey;
            ParseShareInfo(shareInfo, out shardId, out shareKey);

            string url = _edamBaseUrl + "/shard/" + shardId + "/share/" + shareKey + "/";
            return url;
        }


        private void SyncFullShare()
        {
            var state = new SyncProgressState();
            int lastSyncUSN = 0;

            UpdateLogFileName();

            ResetTimeout();

            WriteLogTime("SyncFullShare: Start");

            if (SyncCallback != null)
            {
                SyncCallback(SyncProgress.GetInformation, state, null);
            }

            var shareAuth = (ShareAuth)_auth;
            var shared = shareAuth.SharedNotebook;

            MyDebug.WriteLine("SharedNoetbook [{0}]", shared);
            var ns = _auth.CreateNoteStore();

            var notebook = ns.getNotebook(AuthToken, shared.NotebookGuid);
            WriteLogData("SyncFullShare", EvernoteUtility.NotebookToString(notebook));
            _notebooks.AddBaseType(notebook, this);
            lastSyncUSN = Math.Max(lastSyncUSN, notebook.UpdateSequenceNum);

            var tags = ns.listTagsByNotebook(AuthToken, shared.NotebookGuid);
            foreach (var t in tags)
            {
                MyDebug.WriteLine(EvernoteUtility.TagToString(t));
                WriteLogData("SyncFullShare", EvernoteUtility.TagToString(t));
                _tags.AddBaseType(t, this);
                lastSyncUSN = Math.Max(lastSyncUSN, t.UpdateSequenceNum);
            }

            Evernote.EDAM.NoteStore.NoteFilter filter = new Evernote.EDAM.NoteStore.NoteFilter();
            filter.NotebookGuid = shared.NotebookGuid;

            Evernote.EDAM.NoteStore.NoteList noteList = ns.findNotes(AuthToken, filter, 0, SYNC_FULL_MAX_ENTRIES);
            List<Note> notes = noteList.Notes;

            List<NoteCache> noteCacheList = new List<NoteCache>();
            foreach (var n in notes)
            {
                MyDebug.WriteLine(EvernoteUtility.NoteToString(n));
                WriteLogData("SyncFullShare", EvernoteUtility.NoteToString(n));
                NoteCache nc = _notes.AddBaseType(n, this);
                noteCacheList.Add(nc);
                nc.IsThumbnailDirty = true;

                if (NoteChanged != null)
                {
                    NoteChanged(this, new NoteChangedEventArg(nc, ChangeType.Added, true));
                }

                lastSyncUSN = Math.Max(lastSyncUSN, n.UpdateSequenceNum);
            }

            // ノートのリソースをダウンロードする
            List<Resource> reses = GetResourcesInNotes(noteCacheList);
            MyDebug.WriteLine("SyncFullShare: Resources [{0}]", reses.Count);

            int noteLength = 0;
            foreach (var nc in noteCacheList)
            {
                noteLength += nc.Note.ContentLength;
            }

            int resLength = 0;
            foreach (var r in reses)
            {
                resLength += r.Data.Size;
            }
            MyDebug.WriteLine("Notes length [{0}] Resources length [{1}]", noteLength, resLength);

            state.TotalSize = noteLength + resLength;

            foreach (var nc in noteCacheList)
            {
                try
                {
                    if (!IsNetworkAvailable())
                    {
                        WriteLogTime("DownloadNoteContents: disconnected");
                        break;
                    }

                    DownloadNote(nc, state, true, null);
                }
                catch (Exception e)
                {
                    WriteLogError(e, "DownloadNote failed " + nc);
                }
            }

            SaveNotebooks();
            SaveNotes();
            SaveResources();
            SaveTags();
            SaveSearches();
            SyncXml.Save(_cacheDir, lastSyncUSN, EvernoteUtility.CurrentTime());

            WriteLogTime("SyncFullShare: End");
        }

        /// <summary>
        /// Find notes.
        /// </summary>
        /// <param name="query">query string</param>
        /// <param name="maxNotes">max count of notes. if 0, all notes will be returned.</param>
        /// <returns>search result</returns>
        public FindNotesResult FindNotes(string query, int maxNotes)
        {
            FindNotesResult fnr = new FindNotesResult();
            fnr.Notes = new List<NoteCache>();

            Evernote.EDAM.NoteStore.NoteFilter filter = new Evernote.EDAM.NoteStore.NoteFilter();
            filter.Words = query;
            filter.TimeZone = _auth.Timezone;

            if (maxNotes == 0)
            {
                int offset = 0;

                while (true)
                {
                    Evernote.EDAM.NoteStore.NoteList noteList = NoteStore.findNotes(AuthToken, filter, offset, 100);
                    int count = SafeCount(noteList.Notes);
                    MyDebug.WriteLine("FindNotes: findNotes offset [{0}]. total [{1}] start [{2}] count [{3}]",
                        offset, noteList.TotalNotes, noteList.StartIndex, count);

                    // countが0なら無限ループになるので終了
                    if (count == 0)
                    {
                        break;
                    }

                    fnr.TotalNotes = noteList.TotalNotes;

                    foreach (var n in noteList.Notes)
                    {
                        NoteCache nc;
                        if (_notes.TryGetValueFromServiceGuid(n.Guid, out nc))
                        {
                            fnr.Notes.Add(nc);
                        }
                        else
                        {
                            MyDebug.WriteLine("FindNotes: note service guid not found " + EvernoteUtility.NoteToString(n));
                        }
                    }

                    offset = noteList.StartIndex + count;
                    if (!(noteList.TotalNotes > offset))
                    {
                        break;
                    }
                }
            }
            else
            {
                Evernote.EDAM.NoteStore.NoteList noteList = NoteStore.findNotes(AuthToken, filter, 0, maxNotes);
                int count = SafeCount(noteList.Notes);
                MyDebug.WriteLine("FindNotes: findNotes total [{0}] start [{1}] count [{2}]",
                    noteList.TotalNotes, noteList.StartIndex, count);

                fnr.TotalNotes = noteList.TotalNotes;

                foreach (var n in noteList.Notes)
                {
                    NoteCache nc;
                    if (_notes.TryGetValueFromServiceGuid(n.Guid, out nc))
                    {
                        fnr.Notes.Add(nc);
                    }
                    else
                    {
                        MyDebug.WriteLine("FindNotes: note service guid not found " + EvernoteUtility.NoteToString(n));
                    }
                }
            }

            return fnr;
        }

        /// <summary>
        /// Returns value of notebookModifiable of SharedNotebook.
        /// If this is not shared cache, returns true.
        /// </summary>
        public bool NotebookModifiable
        {
            get
            {
                ShareAuth auth = _auth as ShareAuth;
                if (auth != null)
                {
                    return auth.SharedNotebook.NotebookModifiable;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns value of requireLogin of SharedNotebook.
        /// If this is not shared cache, returns true.
        /// </summary>
        public bool RequireLogin
        {
            get
            {
                ShareAuth auth = _auth as ShareAuth;
                if (auth != null)
                {
                    return auth.SharedNotebook.RequireLogin;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns username of owner of SharedNotebook.
        /// </summary>
        public string OwnerUsername
        {
            get
            {
                ShareAuth auth = _auth as ShareAuth;
                if (auth != null)
                {
                    return auth.SharedNotebook.Username;
                }
                return string.Empty;
            }
        }

        public SavedSearchCache CreateSearch(string name, string query)
        {
            SavedSearch search = new SavedSearch();
            search.Format = QueryFormat.USER;
            search.Name = name;
            search.Query = query;

            // 登録するとサーバ内でIDが変更されるため、戻り値として登録後のオブジェクトが戻る
            SavedSearch resultSearch = NoteStore.createSearch(AuthToken, search);
            SavedSearchCache s = _searches.AddBaseType(resultSearch, this);

            s.UpdateSearchResult();

            IsSearchesDirty = true;
            return s;
        }

        public IEnumerable<NoteCache> GetNotesByNotebook(NotebookCache notebook)
        {
            foreach (NoteCache note in Notes)
            {
                if (note.NotebookCacheGuid == notebook.CacheGuid)
                {
                    yield return note;
                }
            }
        }

        /// <summary>
        /// Returns shared notebooks.
        /// </summary>
        /// <returns>shared notebooks</returns>
        public List<Evernote.EDAM.Type.SharedNotebook> ListSharedNotebooks()
        {
            var ss = NoteStore.listSharedNotebooks(AuthToken);
            return ss;
        }

        /// <summary>
        /// Gets url for setAuthToken and redirect to given path.
        /// </summary>
        /// <param name="redirectPath">redirect path</param>
        /// <returns>url</returns>
        public string GetSetAuthTokenAndRedirectUrl(string redirectPath)
        {
            string url = string.Format("{0}/setAuthToken?auth={1}&redirect={2}", _edamBaseUrl, AuthToken, redirectPath);
            return url;
        }


        public IEnumerable<NotebookCache> Notebooks
        {
            get
            {
                return _notebooks.Values;
            }
        }

        public IEnumerable<NoteCache> Notes
        {
            get
            {
                return _notes.Values;
            }
        }

        public IEnumerable<TagCache> Tags
        {
            get
            {
                return _tags.Values;
            }
        }

        public IEnumerable<ResourceCache> Resources
        {
            get
            {
                return _resources.Values;
            }
        }

        public IEnumerable<SavedSearchCache> Searches
        {
            get
            {
                return _searches.Values;
            }
        }

        public NotebookCache NotebookFromGuid(string cacheGuid)
        {
            return _notebooks.ValueFromGuid(cacheGuid);
        }

        public NoteCache NoteFromGuid(string cacheGuid)
        {
            return _notes.ValueFromGuid(cacheGuid);
        }

        public TagCache TagFromGuid(string cacheGuid)
        {
            return _tags.ValueFromGuid(cacheGuid);
        }

        public ResourceCache ResourceCacheGuid(string cacheGuid)
        {
            return _resources.ValueFromGuid(cacheGuid);
        }

        public SavedSearchCache SearchFromGuid(string cacheGuid)
        {
            return _searches.ValueFromGuid(cacheGuid);
        }


        public bool TryGetNotebookFromGuid(string cacheGuid, out NotebookCache val)
        {
            return _notebooks.TryGetValueFromGuid(cacheGuid, out val);
        }

        public bool TryGetNoteFromeGuid(string cacheGuid, out NoteCache val)
        {
            return _notes.TryGetValueFromGuid(cacheGuid, out val);
        }

        public bool TryGetTagFromGuid(string cacheGuid, out TagCache val)
        {
            return _tags.TryGetValueFromGuid(cacheGuid, out val);
        }

        public bool TryGetResourceFromGuid(string cacheGuid, out ResourceCache val)
        {
            return _resources.TryGetValueFromGuid(cacheGuid, out val);
        }

        public bool TryGetSearchFromGuid(string cacheGuid, out SavedSearchCache val)
        {
            return _searches.TryGetValueFromGuid(cacheGuid, out val);
        }


        internal CacheDictionary<NotebookCache, Notebook> NotebooksDic
        {
            get
            {
                return _notebooks;
            }
        }

        internal CacheDictionary<NoteCache, Note> NotesDic
        {
            get
            {
                return _notes;
            }
        }

        internal CacheDictionary<ResourceCache, Resource> ResourcesDic
        {
            get
            {
                return _resources;
            }
        }

        internal CacheDictionary<TagCache, Tag> TagsDic
        {
            get
            {
                return _tags;
            }
        }

        internal CacheDictionary<SavedSearchCache, SavedSearch> SerchesDic
        {
            get
            {
                return _searches;
            }
        }


        /// <summary>
        /// User name
        /// </summary>
        public string Username
        {
            get
            {
                return _auth.UserName;
            }
        }

        /// <summary>
        /// AuthToken is available. This doesn't mean user is acutally logged in. User might have retried.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return !(String.IsNullOrEmpty(this.AuthToken));
            }
        }

        /// <summary>
        /// Shard id if available. This is available in only after authentication.
        /// </summary>
        public string ShardId
        {
            get
            {
                return _auth.ShardId;
            }
        }

        public static void SetExceptionLogger(Action<Exception> logger)
        {
            MyDebug.ExceptionLogger = logger;
        }

        internal string SingleNoteEditorUrl(NoteCache note)
        {
            string url = string.Format("{0}/edit.jsp?locale=default&shard={1}#v=t&n={2}&b=0&z=d",
                _edamBaseUrl, _auth.ShardId, note.Note.Guid);

            return url;
        }

        public string SingleNoteEditorPath(NoteCache note)
        {
            string path = string.Format("/edit.jsp?locale=default&shard={0}#v=t&n={1}&z=d",
                _auth.ShardId, note.Note.Guid);

            return path;
        }

        internal string NotThumbnailUrl(NoteCache note)
        {
            string url = string.Format("{0}/shard/{1}/thumb/{2}", _edamBaseUrl, _auth.ShardId, note.Note.Guid);

            return url;
        }


        public event NoteChangedEventHandler NoteChanged;
        public event EventHandler<NotebookChangedEventArg> NotebookChanged;
        public event SyncCallback SyncCallback;

        public event EventHandler<ThumbnailWrittenEverntArgs> NoteThumbnailWritten;
        public event EventHandler<NoteContentConflictedEventArgs> NoteContentConflicted;

        public void UpdateSharedNotebooks()
        {
            try
            {
                var ssList = NoteStore.listSharedNotebooks(this.AuthToken);
                WriteLogTime("listSharedNotebooks {0}", EvernoteUtility.ListToString(ssList));
                _sharedNotebooks = ssList;
                this.SerizalizeList<SharedNotebook>(SharedNotebookSerializer.GetSerializer(), _sharedNotebooks, "SharedNotebooks.xml", "SharedNotebooks");
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        public List<SharedNotebook> SharedNotebookFromNotebook(NotebookCache nb)
        {
            List<SharedNotebook> list = new List<SharedNotebook>();

            foreach (SharedNotebook sn in _sharedNotebooks)
            {
                if (sn.NotebookGuid == nb.ServiceGuid)
                {
                    list.Add(sn);
                }
            }
            return list;
        }

        public List<SharedNotebook> SharedNotebooks
        {
            get
            {
                return _sharedNotebooks;
            }
        }

        private List<Evernote.EDAM.Type.SharedNotebook> _sharedNotebooks = new List<Evernote.EDAM.Type.SharedNotebook>();

        /// <summary>
        /// ノートブックのキャッシュを格納しているコンテナ
        /// </summary>
        private CacheDictionary<NotebookCache, Notebook> _notebooks = new CacheDictionary<NotebookCache, Notebook>();

        /// <summary>
        /// ノートのキャッシュを格納しているコンテナ
        /// </summary>
        private CacheDictionary<NoteCache, Note> _notes = new CacheDictionary<NoteCache, Note>();

        /// <summary>
        /// リソースのキャッシュを格納しているコンテナ
        /// </summary>
        private CacheDictionary<ResourceCache, Resource> _resources = new CacheDictionary<ResourceCache, Resource>();

        /// <summary>
        /// タグのキャッシュを格納しているコンテナ
        /// </summary>
        private CacheDictionary<TagCache, Tag> _tags = new CacheDictionary<TagCache, Tag>();

        /// <summary>
        /// 保存した検索のキャッシュを格納しているコンテナ
        /// </summary>
        private CacheDictionary<SavedSearchCache, SavedSearch> _searches = new CacheDictionary<SavedSearchCache, SavedSearch>();

        Settings _setting = new Settings();

        class Settings
        {
            public const string FILENAME = "Settings.xml";
            public const string ROOT = "Settings";
            public const string UPLOAD_LIMIT_END = "UploadLimitEnd";
            public const string IS_PREMIUM_ON_QUOTA_REACHED = "IsPremiumOnQuotaReached";

            public long UploadLimitEnd { get; set; }
            public bool IsPremiumOnQuotaReached { get; set; }

            public void Save(string dir)
            {
                System.Xml.Linq.XElement elm = new System.Xml.Linq.XElement(ROOT);
                XmlHelper.WriteElement(elm, UPLOAD_LIMIT_END, UploadLimitEnd);
                XmlHelper.WriteElement(elm, IS_PREMIUM_ON_QUOTA_REACHED, IsPremiumOnQuotaReached);

                string path = Path.Combine(dir, FILENAME);
                XmlHelper.SaveRootElement(elm, path);
            }

            public void Load(string dir)
            {
                string path = Path.Combine(dir, FILENAME);
                System.Xml.Linq.XElement elm = XmlHelper.LoadRootElement(path, ROOT);
                if (elm != null)
                {
                    this.UploadLimitEnd = XmlHelper.ReadElementLong(elm, UPLOAD_LIMIT_END, 0);
                    this.IsPremiumOnQuotaReached = XmlHelper.ReadElementBool(elm, IS_PREMIUM_ON_QUOTA_REACHED, false);
                    MyDebug.WriteLine(this.ToString());
                }
            }

            public override string ToString()
            {
                return string.Format("Setting: UploadLimitEnd [{0}] IsPremiumOnQuotaReached [{1}]",
                    EvernoteUtility.TimeToString(UploadLimitEnd),
                    IsPremiumOnQuotaReached);
            }
        }
    }
}
