/*
 * Synchronizes one board between its local and remote storage. A worker thread checks both sides
 * for changes, takes the remote lock, and merges board settings, ink and gadgets three-way against
 * the last synced state. It then copies gadget files, saves the merged board XML to both storages
 * and records a changelog timestamp. CheckModified must run before SyncLocked, because it fills
 * the local snapshots and the two change flags that SyncLocked and the merge read. Changes to the
 * board and its gadgets go to the UI thread through the dispatcher helpers, and each step is
 * written to a text log that AfterSync hands back to the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;

namespace BulletinBoard.Share
{
    /// <summary>
    /// One instance carries a single sync: the baseline passed to the constructor, the snapshots
    /// taken during the run, the worker threads and the accumulated log. LastModifyInfo,
    /// ChangeLogTime and Log expose the results afterwards.
    /// </summary>
    class BoardSync
    {
        /// <summary>
        /// Action SyncGadgetFiles picks for one file. Source and Dest name its sourceStorage and
        /// destStorage arguments, which MergeGadget passes as local and remote.
        /// </summary>
        enum CopyType
        {
            None,
            SourceToDest,
            DestToSource,
            DeleteSource,
            DeleteDest,
        }
        /// <summary>
        /// How one gadget file differs between an older and a newer storage snapshot, as
        /// GetGadgetFileModifyType derives it. NotExist means the file is in neither snapshot,
        /// Removed only in the older one, and Added only in the newer one.
        /// </summary>
        enum ModifyType
        {
            NoChange,
            Changed,
            Added,
            Removed,
            NotExist
        }
        /// <summary>
        /// Added to the old position of a gadget when a conflict branches it, so the local version
        /// is placed beside the remote one: a gadget at (100, 200) is recreated at (130, 230).
        /// </summary>
        const double BRANCH_OFFSET_X = 30;
        const double BRANCH_OFFSET_Y = 30;

        /// <summary>
        /// Name of the marker file in remote storage. Its last-write time is compared with
        /// _changeLogTime to tell whether the remote changed since this client last synced, and
        /// WriteChangeLog rewrites it after a local change.
        /// </summary>
        const string CHANGELOG_NAME = "changelog";

        /// <summary>
        /// Worker started by AutoSync or ManualSync; Join waits for it and clears it.
        /// </summary>
        Thread _thread;
        Thread _threadAsync;
        // The board and the progress window are held as object and read through the typed
        // properties at the end of this class, so that BoardSync loads without WPF: its file logic
        // runs in the Mono tests.
        object _boardObject;
        /// <summary>
        /// Time passed in by the caller; ModifyInfoToString prints "now" for any modify info whose
        /// time equals it.
        /// </summary>
        long _serializingTime;
        /// <summary>
        /// Board modify info as of the last sync, the common ancestor for the three-way merge.
        /// SyncLocked replaces it with the info parsed from the newly saved board XML.
        /// </summary>
        BoardModifyInfo _lastModifyInfo;
        /// <summary>
        /// Modify info parsed from the local board XML by CheckModified. Merge edits it in place
        /// and returns it as the merged result.
        /// </summary>
        BoardModifyInfo _localModifyInfo;

        /// <summary>
        /// The original infos are the file snapshots the board held when this instance was made.
        /// The current infos are taken during the run: local in CheckModified, remote in
        /// SyncLocked. Comparing each pair tells which gadget files changed on that side.
        /// </summary>
        BoardStorageInfo _localOriginalInfo;
        BoardStorageInfo _localCurrentInfo;
        BoardStorageInfo _remoteOriginalInfo;
        BoardStorageInfo _remoteCurrentInfo;
        /// <summary>
        /// Set by CheckModified. _isLocalModified decides whether SyncLocked writes a new
        /// changelog; _isRemoteModified decides whether AutoSync shows the progress window.
        /// </summary>
        bool _isLocalModified;
        bool _isRemoteModified;
        /// <summary>
        /// Local copies that CopyModifiedLocalCopy reports as changed; a non-empty list counts as a
        /// local modification in CheckModified.
        /// </summary>
        List<FileLocalCopy> _modifiedLocalCopies;

        /// <summary>
        /// Last-write time of the remote changelog as last seen or written. 0 means none has been
        /// recorded, which makes SyncLocked write one.
        /// </summary>
        long _changeLogTime;

        /// <summary>
        /// Non-null once a progress window has been created. CopyFileWithProgress and
        /// CloseProgressWindow test it so they can also work without a window.
        /// </summary>
        object _progressWindowObject;

        /// <summary>
        /// Bytes of added or changed gadget files on both sides, used as the progress bar maximum.
        /// </summary>
        long _fileSizeModified;

        /// <summary>
        /// Text of every LogWriteLine call, lines joined by CRLF, handed to the board in AfterSync.
        /// _logIndent is the current prefix of spaces.
        /// </summary>
        string _log = "";
        string _logIndent = "";

        /// <summary>
        /// The board's current local and remote storage infos become the original snapshots here.
        /// Anything that changes in storage after construction therefore shows up as a modification
        /// in this sync.
        /// </summary>
        public BoardSync(Board board, long serializingTime, BoardModifyInfo lastModifyInfo, long changeLogTime)
        {
            _boardObject = board;
            _serializingTime = serializingTime;
            _lastModifyInfo = lastModifyInfo;
            _changeLogTime = changeLogTime;

            _localOriginalInfo = board.LocalStorageInfo;
            _remoteOriginalInfo = board.RemoteStorageInfo;
        }

        /// <summary>
        /// Runs the sync on a new thread and returns at once; Join waits for it.
        /// </summary>
        public void AutoSync()
        {
            _thread = new Thread(AutoSyncThreadProc);
            _thread.Start();
        }

        /// <summary>
        /// Number of lock attempts ManualSyncThreadProc makes; set by ManualSync.
        /// </summary>
        int _manualSyncRetryCount = 1;

        /// <summary>
        /// ShowDialog does not return until the window is closed, so ManualSync blocks until the
        /// worker's finally block calls CloseProgressWindow. The worker is started only from the
        /// Loaded handler, so the window is up before the worker reports progress or tries to close
        /// it.
        /// </summary>
        public void ManualSync(int retryCount)
        {
            _manualSyncRetryCount = retryCount;

            ShowProgressWindow((sender, e) =>
            {
                _thread = new Thread(ManualSyncThreadProc);
                _thread.Start();
            });
        }

        /// <summary>
        /// Background sync. It does nothing when storage is disconnected or when CheckModified
        /// finds no change, and it only logs when another client holds the remote lock. A progress
        /// window is shown only when the remote side changed; with local changes alone the sync
        /// runs without one.
        /// </summary>
        void AutoSyncThreadProc()
        {
            try
            {
                if (!RemoteStorage.IsConnected())
                {
                    MyDebug.WriteLine("Remote storage is not connected");
                    return;
                }

                // check update flag updated by other process.
                if (CheckModified())
                {
                    // The lock is taken in this user's GUID. The outer finally releases it even
                    // when SyncLocked or closing the window throws.
                    if (RemoteStorage.TryLock(_main.UserGuid.ToString()))
                    {
                        try
                        {
                            if (_isRemoteModified)
                            {
                                // The window must be created on the UI thread and ShowDialog
                                // blocks there, so it is posted with BeginInvoke and the worker
                                // waits on this event. The event is set by the Loaded handler, or
                                // by the catch if showing fails, so a failure to open the window
                                // still releases the worker.
                                var loadedEvent = new ManualResetEvent(false);
                                BeginInvokeUiThread(() =>
                                {
                                    try
                                    {
                                        ShowProgressWindow(new RoutedEventHandler((sender, e) => loadedEvent.Set()));
                                    }
                                    catch (Exception ex)
                                    {
                                        MyDebug.WriteLine(ex);
                                        loadedEvent.Set();
                                    }
                                });
                                loadedEvent.WaitOne();
                            }

                            try
                            {
                                // CloseProgressWindow returns at once when no window was created,
                                // so this finally runs for local-only syncs too.
                                SyncLocked();
                            }
                            finally
                            {
                                CloseProgressWindow();
                            }
                        }
                        finally
                        {
                            RemoteStorage.Unlock();
                        }
                    }
                    else
                    {
                        MyDebug.WriteLine("SyncAsync: Locked");
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from the lock, CheckModified or SyncLocked, is reported on the UI
                // thread; Invoke blocks the worker until that call returns.
                _board.Dispatcher.Invoke((Action)(() =>
                {
                    ErrorMessage.ShowErrorMessage("ERROR_SYNC_BOARD", ErrorCode.Sync, e, "SyncAsyncThreadProc");
                }));
            }
        }

        /// <summary>
        /// Hands the new baseline, changelog time and log text to the board on the UI thread.
        /// Errors are shown there rather than rethrown, so a failure here does not reach the
        /// worker's catch.
        /// </summary>
        void AfterSync()
        {
            InvokeUiThread(() =>
                {
                    try
                    {
                        _board.AfterSync(true, _lastModifyInfo, _changeLogTime, _log);
                        MyDebug.WriteLine("AfterSync");
                    }
                    catch (Exception e)
                    {
                        ErrorMessage.ShowErrorMessage("ERROR_SYNC_BOARD", ErrorCode.Sync, e, "AfterSync");
                    }
                });
        }

        /// <summary>
        /// Waits for the worker threads and clears the references, so a later Join returns at once.
        /// Exceptions are only written to the debug output.
        /// </summary>
        public void Join()
        {
            try
            {
                if (_thread != null)
                {
                    _thread.Join();
                    _thread = null;
                }
                if (_threadAsync != null)
                {
                    _threadAsync.Join();
                    _threadAsync = null;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// Manual sync: tries up to _manualSyncRetryCount times to take the lock, then offers to
        /// force it. The progress window opened by ManualSync is closed in the finally on every
        /// path, including the early returns.
        /// </summary>
        void ManualSyncThreadProc()
        {
            bool isLocked = false;

            try
            {
                if (!RemoteStorage.IsConnected())
                {
                    MyDebug.WriteLine("Remote storage is not connected");
                    // The not-connected message is shown only when more than one attempt was
                    // requested; with a count of 1 the return is silent.
                    if (1 < _manualSyncRetryCount)
                    {
                        AppMessage.AppMessageBoxUiThread("ERROR_REMOTE_STORAGE_NOT_CONNECTED", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    return;
                }

                // check update flag updated by other process.
                for (int i = 0; i < _manualSyncRetryCount; ++i)
                {
                    // CheckModified runs again on each attempt, so changes made while waiting for
                    // the lock are seen, and the method returns without syncing if nothing
                    // changed. Example with a count of 3: if the lock is held on attempts 0, 1 and
                    // 2, the loop pauses three times and falls through to the force-unlock
                    // question.
                    if (CheckModified())
                    {
                        if (RemoteStorage.TryLock(_main.UserGuid.ToString()))
                        {
                            try
                            {
                                // Marks that the lock was taken, which skips the force-unlock
                                // question after the loop.
                                isLocked = true;
                                SyncLocked();
                                break;
                            }
                            finally
                            {
                                RemoteStorage.Unlock();
                            }

                        }
                        else
                        {
                            MyDebug.WriteLine("ManualSync: Locked. board [{0}]. count [{1}]", this, i);
                            Interop.Sleep(1000);
                        }
                    }
                    else
                    {
                        MyDebug.WriteLine("CheckModified returned false.");
                        return;
                    }
                }

                // Reached only when every attempt found the lock held. With a retry count of 0 the
                // loop never runs and the question is asked at once. The dialog runs on the UI
                // thread, and result is read after Invoke returns.
                if (!isLocked)
                {
                    MessageBoxResult result = MessageBoxResult.No;
                    InvokeUiThread(() =>
                    {
                        result = AppMessage.AppMessageBox("ASK_FORCE_UNLOCK", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    });
                    // On Yes the sync proceeds without TryLock, so it overrides whoever holds the
                    // lock, and Unlock still runs afterwards.
                    if (result == MessageBoxResult.Yes)
                    {
                        MyDebug.WriteLine(" force unlock");
                        try
                        {
                            SyncLocked();
                        }
                        finally
                        {
                            RemoteStorage.Unlock();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown on the UI thread, and the finally still closes the window.
                InvokeUiThread(() =>
                {
                    ErrorMessage.ShowErrorMessage("ERROR_SYNC_BOARD", ErrorCode.Sync, e, null);
                });
            }
            finally
            {
                CloseProgressWindow();
            }
        }

        /// <summary>
        /// Runs proc synchronously on the board's dispatcher thread; the calling thread waits until
        /// it finishes.
        /// </summary>
        void InvokeUiThread(Action proc)
        {
            _board.Dispatcher.Invoke(proc);
        }

        /// <summary>
        /// Like InvokeUiThread, except that an exception thrown inside proc is caught on the UI
        /// thread, kept, and thrown again on the calling thread. Merge steps that fail on the board
        /// therefore reach the worker's catch and stop the sync.
        /// </summary>
        void InvokeUiThreadThrowException(Action proc)
        {
            Exception exception = null;
            _board.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    proc();
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }));
            if (exception != null)
            {
                MyDebug.WriteLine("InvokeUiThreadThrow : " + exception);
                throw exception;
            }
        }

        /// <summary>
        /// Posts proc to the dispatcher without waiting for it to run.
        /// </summary>
        void BeginInvokeUiThread(Action proc)
        {
            _board.Dispatcher.BeginInvoke(proc);
        }

        /// <summary>
        /// Check modified
        /// </summary>
        /// <returns>true if changed</returns>
        bool CheckModified()
        {
            //
            // check if local is modified
            LogWriteLine("-- CheckModified -- ");

            // CheckModified fills _modifiedLocalCopies, _localModifyInfo, _localCurrentInfo and
            // both change flags, which SyncLocked and Merge read later, so it must run first. It
            // returns false only when neither side changed.
            _modifiedLocalCopies = _board.LocalCopy.CopyModifiedLocalCopy();
            bool isLocalCopyModified = false;
            if (0 < _modifiedLocalCopies.Count)
            {
                LogWriteLine("- Modified local copies");
                LogIndent();
                foreach (var copy in _modifiedLocalCopies)
                {
                    LogWriteLine(" gadget [{0}] file [{1}]. Local path [{2}]", GadgetToString(copy.GadgetGuid), copy.FileName, copy.LocalPath);
                }
                LogUnindent();

                isLocalCopyModified = true;
            }

            bool isLocalModified;
            // A local board change is judged from the modify info in the saved local board XML
            // against the last synced info; gadget files and local copies are checked separately
            // below.
            var doc = _main.LoadXml(LocalStorage, _board.FileName, true);
            _localModifyInfo = GetBoardModifyInfoFromXml(doc);
            isLocalModified = BoardModifyInfo.IsModified(_localModifyInfo, _lastModifyInfo);

            //
            // check if remote modified.
            bool isRemoteModified = true;
            // The remote side counts as modified unless a changelog exists and its write time
            // equals the one recorded at the last sync. A missing changelog, or an error while
            // reading it, leaves the flag true.
            long changedTime = 0;

            // check write time of changelog file.
            try
            {
                if (RemoteStorage.FileExists(CHANGELOG_NAME))
                {
                    changedTime = RemoteStorage.GetFileLastWrittenTime(CHANGELOG_NAME);
                    isRemoteModified = (_changeLogTime != changedTime);

                    LogWriteLine("- Chagelog time [{0}], last time [{1}]", changedTime, _changeLogTime);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            // Snapshot of local gadget storage now, compared with the snapshot taken at
            // construction.
            _localCurrentInfo = BoardStorageInfo.FromStorage(LocalStorage);
            bool isGadgetFilesModified = IsGadgetFilesModified(_localOriginalInfo, _localCurrentInfo);

            LogWriteLine("- Modified: local board [{0}], local copy [{1}], local file [{2}] remote [{3}]",
                isLocalModified, isLocalCopyModified, isGadgetFilesModified, isRemoteModified);

            // Any one of the three sources of local change marks the local side modified. For
            // example, an edited local copy alone makes it true even when the board XML and gadget
            // storage are unchanged.
            _isLocalModified = ((isLocalModified | isLocalCopyModified) | isGadgetFilesModified);
            _isRemoteModified = isRemoteModified;

            if (!_isLocalModified && !_isRemoteModified)
            {
                LogWriteLine(" NOT CHANGED");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums the sizes of the files listed in newInfo whose type against oldInfo is Added or
        /// Changed. Removed files are not in newInfo and add nothing. Example: a changed file of
        /// 100 bytes, an unchanged one of 50 and an added one of 20 give 120.
        /// </summary>
        long CalcFileSizeModified(BoardStorageInfo oldInfo, BoardStorageInfo newInfo, IBoardStorage storage)
        {
            long totalSize = 0;

            foreach (var pair in newInfo.FileModifyInfos)
            {
                var guid = pair.Key;
                var infos = pair.Value;
                var subStorage = storage.GetSubDirectory(guid.ToString());

                foreach (var fileInfo in infos)
                {
                    var type = GetGadgetFileModifyType(guid, fileInfo.FileName, oldInfo, newInfo);

                    if (type == ModifyType.Added || type == ModifyType.Changed)
                    {
                        var size = subStorage.GetFileSize(fileInfo.FileName);
                        LogWriteLine("CalcFileSizeModified : file [{0}] size [{1}] type [{2}]", fileInfo.FileName, size, type);
                        totalSize += size;
                    }
                }
            }
            return totalSize;
        }

        /// <summary>
        /// The sync proper, run while the remote lock is held. It reads the remote state, sizes the
        /// progress bar, merges, and saves the merged board XML locally and remotely. It then
        /// updates the changelog time and the baseline and calls AfterSync. It relies on
        /// CheckModified having already run in this instance.
        /// </summary>
        void SyncLocked()
        {
            //
            // Sync
            LogWriteLine("-- Sync -- ");

            // refresh storage info
            RemoteStorage.RefreshStorageInfo();

            // The changelog is read again now that the lock is held, with the same rule as in
            // CheckModified: missing or unreadable means modified. changedTime stays 0 in those
            // cases.
            bool isRemoteModified = true;
            long changedTime = 0;

            // check write time of changelog file.
            try
            {
                if (RemoteStorage.FileExists(CHANGELOG_NAME))
                {
                    changedTime = RemoteStorage.GetFileLastWrittenTime(CHANGELOG_NAME);
                    isRemoteModified = (_changeLogTime != changedTime);

                    LogWriteLine("- Chagelog time [{0}], last time [{1}]", changedTime, _changeLogTime);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            BoardModifyInfo remoteModifyInfo = null;
            // When the remote is unchanged it is taken to match the last sync, so the original
            // remote snapshot and the last modify info are cloned instead of reading remote
            // storage and XML.
            if (isRemoteModified)
            {
                _remoteCurrentInfo = BoardStorageInfo.FromStorage(RemoteStorage);
                var remoteDoc = _main.LoadXmlRemote(RemoteStorage, _board.FileName);
                remoteModifyInfo = GetBoardModifyInfoFromXml(remoteDoc);
            }
            else
            {
                LogWriteLine(" remote not changed. use previous information.");
                _remoteCurrentInfo = _remoteOriginalInfo.Clone();
                remoteModifyInfo = _lastModifyInfo.Clone();
            }

            // Reset before summing both sides, so the maximum covers only this run.
            _fileSizeModified = 0;

            LogWriteLine("- Calc local mofidied file size");
            LogIndent();
            _fileSizeModified += CalcFileSizeModified(_localOriginalInfo, _localCurrentInfo, LocalStorage);
            LogUnindent();

            LogWriteLine("- Calc remote mofidied file size");
            LogIndent();
            _fileSizeModified += CalcFileSizeModified(_remoteOriginalInfo, _remoteCurrentInfo, RemoteStorage);
            LogUnindent();

            LogWriteLine("- Mofidied file size [{0}]", _fileSizeModified);
            // The maximum is set only when there is a window and at least one byte to copy.
            if (0 < _fileSizeModified && _progressWindowObject != null)
            {
                InvokeUiThread(() =>
                {
                    _progressWindow.SetMaximum(_fileSizeModified);
                }
                    );
            }

            // merge
            BoardModifyInfo newModifyInfo = Merge(_lastModifyInfo, _localModifyInfo, remoteModifyInfo);

            XDocument doc = null;
            // Serialization reads the board, which Merge has already changed, on the UI thread.
            // newModifyInfo supplies the modify info written into the XML.
            InvokeUiThreadThrowException(() =>
            {
                doc = _board.Serialize(newModifyInfo);
            });

            // save board.datex
            _main.SaveXml(LocalStorage, _board.FileName, doc, true);
            // The same document is saved to both storages, so both sides hold identical board XML
            // after the sync.
            _main.SaveXmlRemote(RemoteStorage, _board.FileName, doc);

            // A new changelog is written when this client changed something, or when no changelog
            // time was ever recorded. Otherwise the time read above is adopted, so the next
            // CheckModified sees no remote change until someone rewrites the changelog. When that
            // time is 0, the old value is kept.
            if (_isLocalModified || 0 == ChangeLogTime)
            {
                _changeLogTime = WriteChangeLog(RemoteStorage, _board.Main.UserGuid.ToString());
            }
            else if (0 != changedTime)
            {
                _changeLogTime = changedTime;
            }

            // The baseline is parsed back from the document just saved, so the next sync compares
            // against exactly what both sides now hold.
            _lastModifyInfo = GetBoardModifyInfoFromXml(doc);

            LogWriteLine("-- Modify info -- ");
            LogWriteLine("- Board setting: [{0}]", ModifyInfoToString(_lastModifyInfo.BoardSettingsModifyInfo));
            LogWriteLine("- Ink setting: [{0}]", ModifyInfoToString(_lastModifyInfo.InkModifyInfo));
            foreach (var pair in _lastModifyInfo.GadgetModifyInfos)
            {
                LogWriteLine(" - Gadget: [{0}] layout [{1}] setting [{2}]",
                   GadgetToString(pair.Key), ModifyInfoToString(pair.Value.LayoutModifyInfo), ModifyInfoToString(pair.Value.SettingsModifyInfo));
            }

            AfterSync();
        }

        /// <summary>
        /// Rewrites the changelog with the user name as its content and returns the last-write time
        /// read back from storage. Only this time, not the content, is compared by CheckModified
        /// and SyncLocked.
        /// </summary>
        public static long WriteChangeLog(IBoardStorage storage, string userName)
        {
            BoardStorageExtend.Create(storage, CHANGELOG_NAME, Utility.StringToStream(userName));
            long newWriteTime = storage.GetFileLastWrittenTime(CHANGELOG_NAME);
            return newWriteTime;
        }

        /// <summary>
        /// Copies every file of one gadget's directory, named by its GUID string, from source to
        /// destination, creating the destination directory when needed. A missing source directory
        /// is only logged.
        /// </summary>
        void CopyGadgetFiles(Guid guid, IBoardStorage sourceStorage, IBoardStorage destStorage)
        {
            string directory = guid.ToString();
            if (sourceStorage.DirectoryExists(directory))
            {
                if (!destStorage.DirectoryExists(directory))
                {
                    destStorage.CreateDirectory(directory);
                }

                var subStorage = sourceStorage.GetSubDirectory(directory);
                var destSubStorage = destStorage.GetSubDirectory(directory);
                var files =
                    subStorage.GetFiles();
                foreach (var file in files)
                {
                    LogWriteLine("  - copy file [{0}]", file);
                    CopyFileWithProgress(subStorage, file, destSubStorage, file);
                }
            }
            else
            {
                MyDebug.WriteLine("CopyGadgetFiles: source directory does not exist [{0}]", directory);
            }
        }

        /// <summary>
        /// An auto sync of local changes shows no progress window: its files are copied plainly.
        /// </summary>
        private void CopyFileWithProgress(IBoardStorage sourceStorage, string sourceFile, IBoardStorage destStorage, string destFile)
        {
            // Without a window the file goes through StorageHelper.CopyFile; otherwise the
            // window's own copy method is used.
            if (_progressWindowObject == null)
            {
                StorageHelper.CopyFile(sourceStorage, sourceFile, destStorage, destFile);
                return;
            }
            CopyFileWithProgressWindow(sourceStorage, sourceFile, destStorage, destFile);
        }

        private void CopyFileWithProgressWindow(IBoardStorage sourceStorage, string sourceFile, IBoardStorage destStorage, string destFile)
        {
            _progressWindow.CopyFileWithProgress(sourceStorage, sourceFile, destStorage, destFile);
        }

        /// <summary>
        /// Deletes the whole directory of one gadget; a missing directory is not an error.
        /// </summary>
        void RemoveGadgetFiles(Guid guid, IBoardStorage storage)
        {
            string directory = guid.ToString();
            if (!storage.DirectoryExists(directory))
            {
                return;
            }

            LogWriteLine("  - delete directory [{0}]", directory);
            storage.DeleteDirectory(directory);
        }

        /// <summary>
        /// Used when a remote file changed and its local copy did not. The file is written into
        /// local storage and then to the local copy path. The remote original snapshot then takes
        /// the file's new write time, so that file later compares as NoChange on the remote side
        /// and SyncGadgetFiles does not copy it again.
        /// </summary>
        private void SyncRemoteModifiedFileToLocalCopy(Guid guid, IBoardStorage remoteStorage, IBoardStorage localStorage, string fileName, string localCopyPath)
        {
            var directory = guid.ToString();
            var remoteSubStorage = remoteStorage.GetSubDirectory(directory);
            var localSubStorage = localStorage.GetSubDirectory(directory);

            CopyFileWithProgress(remoteSubStorage, fileName, localSubStorage, fileName);
            localSubStorage.CopyToLocalPath(fileName, localCopyPath);

            var newModInfo = _remoteCurrentInfo.GetGadgetFileModifyInfo(guid, fileName);
            var oldModInfo = _remoteOriginalInfo.GetGadgetFileModifyInfo(guid, fileName);
            MyDebug.WriteLine("SyncRemoteModifiedFileToLocalCopy [{0}] old [{1}] new [{2}]",
                fileName, Utility.FileTimeToString(oldModInfo.LastWrittenTime), Utility.FileTimeToString(newModInfo.LastWrittenTime));
            oldModInfo.LastWrittenTime = newModInfo.LastWrittenTime;
            // copy remote storage to local storage and gadget's local copy
        }

        /// <summary>
        /// Reconciles one gadget's files between two storages, using each side's old and new
        /// snapshots. Candidate names come from all four snapshots, so a file present on either
        /// side at either time is considered.
        /// </summary>
        void SyncGadgetFiles(Guid guid, IBoardStorage sourceStorage, IBoardStorage destStorage, BoardStorageInfo sourceOldInfo, BoardStorageInfo sourceNewInfo, BoardStorageInfo destOldInfo, BoardStorageInfo destNewInfo)
        {
            string directory = guid.ToString();
            if (!destStorage.DirectoryExists(directory))
            {
                destStorage.CreateDirectory(directory);
            }

            var subStorage = sourceStorage.GetSubDirectory(directory);
            var destSubStorage = destStorage.GetSubDirectory(directory);

            List<string> fileList = new List<string>();
            sourceOldInfo.AddGadgetFiles(guid, ref fileList);
            sourceNewInfo.AddGadgetFiles(guid, ref fileList);
            destOldInfo.AddGadgetFiles(guid, ref fileList);
            destNewInfo.AddGadgetFiles(guid, ref fileList);

            // A side that changed or added a file wins. A removal propagates only when the other
            // side left the file unchanged; otherwise the changed copy is restored. A file gone
            // from, or never present on, both sides is left alone. Example: source Removed with
            // dest Changed gives DestToSource, which brings the file back to source.
            foreach (var file in fileList)
            {
                ModifyType sourceType = GetGadgetFileModifyType(guid, file, sourceOldInfo, sourceNewInfo);
                ModifyType destType = GetGadgetFileModifyType(guid, file, destOldInfo, destNewInfo);

                CopyType copyType = CopyType.None;

                // When both sides changed or added the same file, the source version wins. A file
                // unchanged on source and absent from both dest snapshots is copied to dest.
                switch (sourceType)
                {
                    case ModifyType.NoChange:
                        switch (destType)
                        {
                            case ModifyType.NoChange:
                                copyType = CopyType.None;
                                break;
                            case ModifyType.Changed:
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Added:
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Removed:
                                copyType = CopyType.DeleteSource;
                                break;
                            case ModifyType.NotExist:
                                copyType = CopyType.SourceToDest;
                                break;
                        }
                        break;

                    case ModifyType.Changed:
                        switch (destType)
                        {
                            case ModifyType.NoChange:
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.Changed:
                                // conflict -> modified on source side.
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.Added:
                                // unlikely
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.Removed:
                                // conflict -> modified on source side.
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.NotExist:
                                copyType = CopyType.SourceToDest;
                                break;
                        }
                        break;
                    case ModifyType.Added:
                        switch (destType)
                        {
                            case ModifyType.NoChange:
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.Changed:
                                // unlikely
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.Added:
                                // conflict -> overwrite to source
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.Removed:
                                // conflict -> modified on source side.
                                copyType = CopyType.SourceToDest;
                                break;
                            case ModifyType.NotExist:
                                copyType = CopyType.SourceToDest;
                                break;
                        }
                        break;
                    case ModifyType.Removed:
                        switch (destType)
                        {
                            case ModifyType.NoChange:
                                copyType = CopyType.DeleteDest;
                                break;
                            case ModifyType.Changed:
                                // conflict -> modified on destination side.
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Added:
                                // unlikely
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Removed:
                                copyType = CopyType.None;
                                break;
                            case ModifyType.NotExist:
                                copyType = CopyType.None;
                                break;
                        }
                        break;

                    case ModifyType.NotExist:
                        switch (destType)
                        {
                            case ModifyType.NoChange:
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Changed:
                                // conflict -> modified on destination side.
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Added:
                                // unlikely
                                copyType = CopyType.DestToSource;
                                break;
                            case ModifyType.Removed:
                                copyType = CopyType.None;
                                break;
                            case ModifyType.NotExist:
                                copyType = CopyType.None;
                                break;
                        }
                        break;
                }

                LogWriteLine(" {4}file [{0}] Soruce [{1}] Dest [{2}] Type [{3}]", file, sourceType, destType, copyType, copyType == CopyType.None ? " " : "*");
                // Deletions act on the gadget's subdirectory only; None does nothing.
                switch (copyType)
                {
                    case CopyType.DestToSource:
                        CopyFileWithProgress(destSubStorage, file, subStorage, file);
                        break;

                    case CopyType.SourceToDest:
                        CopyFileWithProgress(subStorage, file, destSubStorage, file);
                        break;

                    case CopyType.DeleteSource:
                        subStorage.DeleteFile(file);
                        break;
                    case CopyType.DeleteDest:
                        destSubStorage.DeleteFile(file);
                        break;
                }
            }
        }

        /// <summary>
        /// Three-way merge of last, local and remote. Board settings and ink are merged on the UI
        /// thread because they set board state. Gadgets created during the merge are gathered in
        /// addedModifyInfo and added to localModifyInfo only at the end, since a Dictionary cannot
        /// be changed while it is being enumerated. The result is localModifyInfo, edited in place.
        /// </summary>
        BoardModifyInfo Merge(BoardModifyInfo lastModifyInfo, BoardModifyInfo localModifyInfo, BoardModifyInfo remoteModifyInfo)
        {
            InvokeUiThreadThrowException(() =>
            {
                //
                // update board settings
                MergeBoardSettings(lastModifyInfo, ref localModifyInfo, remoteModifyInfo);

                //
                // update ink
                MergeInk(lastModifyInfo, ref localModifyInfo, remoteModifyInfo);
            });

            var addedModifyInfo = new Dictionary<Guid, GadgetModifyInfo>();

            //
            // added gadget
            foreach (var pair in remoteModifyInfo.GadgetModifyInfos)
            {
                var modInfo = pair.Value; // remote modify info
                var guid = pair.Key;

                // Acts only on gadgets missing from the baseline or from the local info; gadgets
                // present in all three are left for the local loop.
                MergeRemoteOnlyGadget(guid, modInfo, ref addedModifyInfo, lastModifyInfo, ref localModifyInfo, remoteModifyInfo);
            }

            //
            // modified and added gadget
            foreach (var pair in localModifyInfo.GadgetModifyInfos)
            {
                var guid = pair.Key; // guid

                var modInfo = pair.Value; // current local modify info

                GadgetModifyInfo lastMod;

                // A gadget the baseline lacks was added locally: its files are uploaded and its
                // local modify info is kept unchanged.
                if (!lastModifyInfo.GadgetModifyInfos.TryGetValue(pair.Key, out lastMod))
                {
                    // added on local
                    LogWriteLine("- *ADD [{0}]: local added", GadgetToString(guid));
                    CopyGadgetFiles(guid, LocalStorage, RemoteStorage);
                    continue;
                }

                MergeGadget(guid, modInfo, lastMod, ref addedModifyInfo, lastModifyInfo, ref localModifyInfo, remoteModifyInfo);
            }

            //
            // add copied gadgets
            foreach (var pair in addedModifyInfo)
            {
                // Add throws on a key already present; each entry here is keyed by the GUID of a
                // gadget created during this merge.
                localModifyInfo.GadgetModifyInfos.Add(pair.Key, pair.Value);
            }

            return localModifyInfo;
        }

        /// <summary>
        /// Handles a remote gadget that is new since the last sync, or that still exists remotely
        /// after being deleted locally. New gadgets, and locally deleted ones the remote side
        /// modified, are downloaded and recreated on the board. A locally deleted gadget left
        /// untouched remotely has its remote files deleted.
        /// </summary>
        private void MergeRemoteOnlyGadget(Guid guid, GadgetModifyInfo remoteMod, ref Dictionary<Guid, GadgetModifyInfo> addedModifyInfo, BoardModifyInfo lastModifyInfo, ref BoardModifyInfo localModifyInfo, BoardModifyInfo remoteModifyInfo)
        {
            bool isAdded = false;
            GadgetModifyInfo lastMod;
            bool isModified = false;

            // lastModifyInfo = modified local and remote
            // localModifyInfo = new modified local
            // remoteModifyInfo = new modified remote

            if (!lastModifyInfo.GadgetModifyInfos.TryGetValue(guid, out lastMod))
            {
                // existed only on remote (new or recovery from branch)
                isModified = true;
                LogWriteLine("- *added on remote [{0}]", GadgetToString(guid));
            }
            else
            {
                if (!localModifyInfo.GadgetModifyInfos.ContainsKey(guid))
                {
                    LogWriteLine("- deleted on local [{0}]", GadgetToString(guid));

                    // Remote change is judged against the baseline by user info for layout and
                    // settings, and by the remote file snapshots for files.
                    bool layoutModified = lastMod.LayoutModifyInfo.IsModifiedByUserInfo(remoteMod.LayoutModifyInfo);
                    bool settingsModified = lastMod.SettingsModifyInfo.IsModifiedByUserInfo(remoteMod.SettingsModifyInfo);
                    bool fileModified = IsGadgetFilesModified(guid, _remoteOriginalInfo, _remoteCurrentInfo);
                    if (layoutModified || settingsModified || fileModified)
                    {
                        LogWriteLine(" *local removed, remote modified: Remote: layout [{0}] setting [{1}] File [{2}]", layoutModified, settingsModified, fileModified);
                        isModified = true;
                    }
                    else
                    {
                        LogWriteLine(" *local removed");
                        RemoveGadgetFiles(guid, RemoteStorage);
                    }
                }
            }

            if (isModified)
            {
                // Files are downloaded only when the current remote snapshot lists files for the
                // gadget.
                if (_remoteCurrentInfo.FileModifyInfos.ContainsKey(guid))
                {
                    LogWriteLine("  download remote files");
                    LogIndent();
                    CopyGadgetFiles(guid, RemoteStorage, LocalStorage);
                    LogUnindent();
                }

                GadgetBase newGadget = null;

                InvokeUiThreadThrowException(() =>
                {
                    // The gadget is rebuilt from the remote XML element with Guid.Empty passed as
                    // the GUID argument. The key used below is the Guid of the gadget this call
                    // returns.
                    newGadget = _board.DeserializeGadget(remoteMod.GadgetElement, System.Guid.Empty, false, GadgetAddSource.Reload);
                });

                // The new modify info takes the remote elements and then, through
                // CopyModifiedInfoFrom, the remote modification data.
                var modInfo = new GadgetModifyInfo(remoteMod.GadgetElement,
                    remoteMod.LayoutModifyInfo.Element, remoteMod.SettingsModifyInfo.Element);
                addedModifyInfo.Add(newGadget.Guid, modInfo);

                modInfo.LayoutModifyInfo.CopyModifiedInfoFrom(remoteMod.LayoutModifyInfo);
                modInfo.SettingsModifyInfo.CopyModifiedInfoFrom(remoteMod.SettingsModifyInfo);
                LogWriteLine("  added gadget [{0}]", newGadget);
            }
        }

        /// <summary>
        /// True when the set of gadgets with files differs or any gadget's files differ. Example:
        /// old {A, B} and new {A, C} have equal counts, but B is missing from new, so the loop
        /// returns true.
        /// </summary>
        bool IsGadgetFilesModified(BoardStorageInfo oldInfo, BoardStorageInfo newInfo)
        {
            if (oldInfo.FileModifyInfos.Count != newInfo.FileModifyInfos.Count)
            {
                return true; // for Removed
            }

            foreach (var pair in oldInfo.FileModifyInfos)
            {
                if (!newInfo.FileModifyInfos.ContainsKey(pair.Key))
                {
                    return true; // for Added
                }
                if (IsGadgetFilesModified(pair.Key, oldInfo, newInfo))
                {
                    return true; // for Modified
                }
            }

            return false;
        }

        /// <summary>
        /// Compares one gadget's file lists by name and last-write time; file content is never
        /// read. The loops do not stop at the first difference, so every file is logged.
        /// </summary>
        bool IsGadgetFilesModified(Guid guid, BoardStorageInfo oldInfo, BoardStorageInfo newInfo)
        {
            LogWriteLine("- IsGadgetFilesModified [{0}]", GadgetToString(guid));

            List<FileModifyInfo> oldFileInfos = oldInfo.GetFileModifyInfosForGadget(guid);
            List<FileModifyInfo> newFileInfos = newInfo.GetFileModifyInfosForGadget(guid);

            // A null list means the gadget has no files in that snapshot.
            if (oldFileInfos == null && newFileInfos == null)
            {
                return false;
            }
            if (oldFileInfos != null && newFileInfos == null)
            {
                LogWriteLine(" *directory removed");
                return true;
            }
            if (oldFileInfos == null && newFileInfos != null)
            {
                LogWriteLine(" *directory added");
                return true;
            }

            bool isModified = false;

            FileModifyInfo newModInfo;
            foreach (var oldModInfo in oldFileInfos)
            {
                newModInfo = newFileInfos.Find(f => f.FileName == oldModInfo.FileName);
                if (newModInfo != null)
                {
                    if (oldModInfo.LastWrittenTime != newModInfo.LastWrittenTime)
                    {
                        LogWriteLine(" *file [{0}] changed [{1}] [{2}]", oldModInfo.FileName,
                            Utility.FileTimeToString(oldModInfo.LastWrittenTime),
                            Utility.FileTimeToString(newModInfo.LastWrittenTime)); // modified
                        isModified = true;
                    }
                    else
                    {
                        LogWriteLine("  file [{0}] no change ", oldModInfo.FileName); // not modified
                    }
                }
                else
                {
                    LogWriteLine(" *file [{0}] removed", oldModInfo.FileName); // deleted
                    isModified = true;
                }
            }

            FileModifyInfo oldModInfo1;
            foreach (var newModInfo1 in newFileInfos)
            {
                oldModInfo1 = oldFileInfos.Find(f => f.FileName == newModInfo1.FileName);
                if (oldModInfo1 == null)
                {
                    LogWriteLine(" file [{0}] added", newModInfo1.FileName); // added
                    isModified = true;
                }
            }

            LogWriteLine(" is modified [{0}]", isModified);

            return isModified;
        }

        /// <summary>
        /// Classifies one file by its presence in the two snapshots and, when it is in both, by
        /// last-write time alone. A file rewritten with the same time counts as NoChange.
        /// </summary>
        ModifyType GetGadgetFileModifyType(Guid guid, string fileName, BoardStorageInfo oldInfo, BoardStorageInfo newInfo)
        {
            var oldInfo1 = oldInfo.GetGadgetFileModifyInfo(guid, fileName);
            var newInfo1 = newInfo.GetGadgetFileModifyInfo(guid, fileName);

            if (oldInfo1 == null && newInfo1 == null)
            {
                return ModifyType.NotExist;
            }
            if (oldInfo1 != null && newInfo1 == null)
            {
                return ModifyType.Removed; // removed
            }
            if (oldInfo1 == null && newInfo1 != null)
            {
                return ModifyType.Added; // added
            }

            if (oldInfo1.LastWrittenTime != newInfo1.LastWrittenTime)
            {
                MyDebug.WriteLine("GetGadgetFileModifyType [{0}] file changed: old [{1}] new [{2}]", fileName,
                                Utility.FileTimeToString(oldInfo1.LastWrittenTime), 
                                Utility.FileTimeToString(newInfo1.LastWrittenTime));
                return ModifyType.Changed;
            }
            return ModifyType.NoChange;
        }

        /// <summary>
        /// Merges a gadget that existed at the last sync and still exists locally. It is removed
        /// when the remote deleted it and local left it alone, and branched into two gadgets on a
        /// conflict. Otherwise layout, settings and files are combined one by one, with local
        /// winning where both changed.
        /// </summary>
        private void MergeGadget(Guid guid, GadgetModifyInfo curMod, GadgetModifyInfo lastMod, ref Dictionary<Guid, GadgetModifyInfo> addedModifyInfo, BoardModifyInfo lastModifyInfo, ref BoardModifyInfo localModifyInfo, BoardModifyInfo remoteModifyInfo)
        {
            // gadget exists
            LogWriteLine("- MergeGadget [{0}]", GadgetToString(guid));
            LogIndent();

            // Local changes are judged by IsModified against curMod, remote ones by
            // IsModifiedByUserInfo against remoteMod.
            bool isLayoutModifiedByLocal = lastMod.LayoutModifyInfo.IsModified(curMod.LayoutModifyInfo);
            bool isSettingsModifiedByLocal = lastMod.SettingsModifyInfo.IsModified(curMod.SettingsModifyInfo);
            LogWriteLine("- IsGadgetFilesModified: local");
            LogIndent();
            bool isFileModifiedByLocal = IsGadgetFilesModified(guid, _localOriginalInfo, _localCurrentInfo);
            LogUnindent();

            bool isLayoutModifiedByRemote = false;
            bool isSettingsModifiedByRemote = false;
            bool isRemoteGadgetExists = false;
            bool isFileModifiedByRemote = false;

            GadgetModifyInfo remoteMod;
            // If the remote gadget is gone, every remote flag stays false and isRemoteGadgetExists
            // stays false.
            if (remoteModifyInfo.GadgetModifyInfos.TryGetValue(guid, out remoteMod))
            {
                isRemoteGadgetExists = true;
                isLayoutModifiedByRemote = lastMod.LayoutModifyInfo.IsModifiedByUserInfo(remoteMod.LayoutModifyInfo);
                isSettingsModifiedByRemote = lastMod.SettingsModifyInfo.IsModifiedByUserInfo(remoteMod.SettingsModifyInfo);

                LogWriteLine("- IsGadgetFilesModified: remote");
                LogIndent();
                isFileModifiedByRemote = IsGadgetFilesModified(guid, _remoteOriginalInfo, _remoteCurrentInfo);
                LogUnindent();
            }

            LogWriteLine("- IsModified: LOCAL layout [{1}] settings [{2}] file [{3}]. REMOTE exists [{4}] layout [{5}] settings [{6}] file [{7}]",
                GadgetToString(guid), 
                isLayoutModifiedByLocal,
                isSettingsModifiedByLocal,
                isFileModifiedByLocal,
                isRemoteGadgetExists,
                isLayoutModifiedByRemote,
                isSettingsModifiedByRemote,
                isFileModifiedByRemote);

            // local modified
            bool isLocalModified = (isLayoutModifiedByLocal | isSettingsModifiedByLocal | isFileModifiedByLocal);
            // A remotely deleted gadget that has local changes is not removed; it falls through
            // and its local state is kept.
            if (!isLocalModified && !isRemoteGadgetExists)
            {
                // remove gadget if remote removed and local is not modified.
                LogWriteLine("*remote removed. REMOVE");

                // The gadget is removed on the UI thread, then its local files are deleted.
                var gadget = _board.GetGadgetFromGuid(guid);

                InvokeUiThreadThrowException(() =>
                    {
                        _board.RemoveGadget(gadget.Gadget, false, true);
                    });

                RemoveGadgetFiles(guid, LocalStorage);
                LogUnindent();
                return;
            }

            // isRemoteModified here is the branch flag. It starts true only when settings changed
            // on both sides, and the local-copy check below can also set it.
            bool isRemoteModified = isSettingsModifiedByLocal && isSettingsModifiedByRemote;

            // A gadget removed on remote has no remote state to branch from: its local edits are
            // kept below.
            if (isRemoteGadgetExists && (isFileModifiedByLocal || isFileModifiedByRemote))
            {
                // Only files in the current remote snapshot that have a local copy are checked. A
                // remote change combined with any local change (Changed, Added or Removed) forces
                // a branch. A remote change with no local change is pulled into local storage and
                // the local copy. Any error while checking also forces a branch.
                var fileList = new List<string>();
                _remoteCurrentInfo.AddGadgetFiles(guid, ref fileList);
                foreach (var file in fileList)
                {
                    if (_board.LocalCopy.HasLocalCopy(guid, file))
                    {
                        try
                        {
                            var localType = GetGadgetFileModifyType(guid, file, _localOriginalInfo, _localCurrentInfo);
                            var remoteType = GetGadgetFileModifyType(guid, file, _remoteOriginalInfo, _remoteCurrentInfo);

                            // remote file is modified.
                            if (remoteType == ModifyType.Changed)
                            {
                                // local modified as well as remote -> conflicting. Save as another gadget
                                if (localType != ModifyType.NoChange)
                                {
                                    LogWriteLine("*local copy is conflicting [{0}]", file);
                                    isRemoteModified = true;
                                }
                                else
                                {
                                    // local not modified.  copy to local copy
                                    var localCopyPath = _board.LocalCopy.GetLocalCopyPath(guid, file);
                                    SyncRemoteModifiedFileToLocalCopy(guid, RemoteStorage, LocalStorage, file, localCopyPath);
                                    LogWriteLine("*copy remote modified file [{0}] to local copy[{1}]", file, localCopyPath);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MyDebug.WriteLine(" " + e);
                            isRemoteModified = true;
                        }
                    }
                }
            }

            // The local state moves to a new GUID while the original GUID takes the remote state,
            // so both sides' edits survive as separate gadgets.
            if (isRemoteModified)
            {
                LogWriteLine("*branch.");
                //
                // 競合の場合はブランチを作る。
                //
                // 1. ローカルでコピーを作る
                var newGuid = Guid.NewGuid();
                // Files are copied by stream from the storage of the original GUID into that of
                // the new GUID, so the new gadget starts with the current local files.
                var storage = _board.GetStorage(guid);
                var newStorage = _board.GetStorage(newGuid);

                var files =
                    storage.GetFiles();
                LogWriteLine(" *copy current gadget files to new directory [{0}].", newGuid);
                if (0 < files.Length)
                {
                    foreach (var file in files)
                    {
                        LogWriteLine(" - copy file [{0}]", file);
                        using (var stream = storage.OpenRead(file))
                        {
                            newStorage.Create(file, stream);
                        }
                    }
                }

                // 2. ローカルファイルをコピーのディレクトリにコピー
                CopyGadgetFiles(newGuid, LocalStorage, RemoteStorage);

                // 3. リモートのデータを現在のディレクトリにコピー
                LogWriteLine(" *copy remote gadget files to local directory [{0}].", guid);
                // The new GUID's files are uploaded first, then the remote files are copied into
                // the original GUID's local directory. Local storage ends up with remote content
                // under the old GUID and local content under the new one.
                CopyGadgetFiles(guid, RemoteStorage, LocalStorage);

                // The old gadget is removed and both versions are recreated from XML: remote under
                // the original GUID, and local under the new GUID, moved by the branch offset. The
                // local copy mapping follows the local content to the new GUID.
                InvokeUiThreadThrowException(() =>
                    {
                        // 4. 現在のガジェットを削除する。
                        var gadget = _board.GetGadgetFromGuid(guid);

                        _board.RemoveGadget(gadget.Gadget);

                        Point p = gadget.Position;
                        p.X += BRANCH_OFFSET_X;
                        p.Y += BRANCH_OFFSET_Y;

                        _board.LocalCopy.ChangeLocalCopyGuid(guid, newGuid);

                        // 5. 今のローカルのガジェットを再作成する。(GUIDは新しいものを使用する)
                        GadgetBase gadgetRemote = _board.DeserializeGadget(remoteMod.GadgetElement, guid, false, GadgetAddSource.Reload);
                        GadgetBase gadgetLocal = _board.DeserializeGadget(curMod.GadgetElement, newGuid, false, GadgetAddSource.Reload);

                        gadgetLocal.Position = p;

                        LogWriteLine(" *local gadget [{0}] remote gadget [{1}]", gadgetLocal, gadgetRemote);
                    });

                // update module info
                var modInfo = new GadgetModifyInfo(curMod.GadgetElement,
                    curMod.LayoutModifyInfo.Element, curMod.SettingsModifyInfo.Element);
                // The new GUID gets the local modify info. curMod, still keyed by the original
                // GUID, takes the remote modification data to match the remote gadget now under
                // that GUID.
                addedModifyInfo.Add(newGuid, modInfo);

                modInfo.LayoutModifyInfo.CopyModifiedInfoFrom(curMod.LayoutModifyInfo);
                modInfo.SettingsModifyInfo.CopyModifiedInfoFrom(curMod.SettingsModifyInfo);

                // update cur info
                curMod.LayoutModifyInfo.CopyModifiedInfoFrom(remoteMod.LayoutModifyInfo);
                curMod.SettingsModifyInfo.CopyModifiedInfoFrom(remoteMod.SettingsModifyInfo);
            }
            else
            {
                // No conflict, so each part is merged separately. Layout keeps the local value
                // when it changed locally, even if remote also changed; a remote-only change is
                // applied to the live gadget.
                if (isLayoutModifiedByLocal)
                {
                    if (isLayoutModifiedByRemote)
                    {
                        // if both layout modified -> LOCAL OVERWRITE
                        LogWriteLine("*layout local and remote updated. OVERWRITE");
                    }
                    else
                    {
                        LogWriteLine("*layout local updated");
                    }
                }
                else
                {
                    if (isLayoutModifiedByRemote)
                    {
                        var gadget = _board.GetGadgetFromGuid(guid);
                        InvokeUiThreadThrowException(() =>
                            {
                                UpdateGadgetLayout(gadget, remoteMod.LayoutModifyInfo.Element);
                            });
                        curMod.LayoutModifyInfo.CopyModifiedInfoFrom(remoteMod.LayoutModifyInfo);
                        LogWriteLine("*layout remote updated. UPDATE");
                    }
                    else
                    {
                        // Unchanged parts take the baseline's modification data.
                        curMod.LayoutModifyInfo.CopyModifiedInfoFrom(lastMod.LayoutModifyInfo);
                        LogWriteLine(" layout not changed");
                    }
                }

                // Set when remote settings or remote files must be applied; the gadget is then
                // removed and rebuilt from the remote element below.
                bool removeFirst = false;

                // A change to settings on both sides does not reach here, because it branched
                // above; a local-only change is left as it is.
                if (isSettingsModifiedByLocal)
                {
                    if (!isSettingsModifiedByRemote)
                    {
                        // local OVERWRITE remote
                        LogWriteLine("*settings local updated");
                    }
                }
                else
                {
                    if (isSettingsModifiedByRemote)
                    {
                        // remote OVERWRITE local
                        removeFirst = true;
                        curMod.SettingsModifyInfo.CopyModifiedInfoFrom(remoteMod.SettingsModifyInfo);
                        LogWriteLine("*settings remote updated. UPDATE");
                    }
                    else
                    {
                        curMod.SettingsModifyInfo.CopyModifiedInfoFrom(lastMod.SettingsModifyInfo);
                        LogWriteLine(" settings not changed");
                    }
                }

                if (isFileModifiedByLocal || isFileModifiedByRemote)
                {
                    LogWriteLine("*sync files");
                    LogIndent();
                    // Local is passed as source and remote as destination, so a file changed on
                    // both sides takes the local version.
                    SyncGadgetFiles(guid, LocalStorage, RemoteStorage, _localOriginalInfo, _localCurrentInfo, _remoteOriginalInfo, _remoteCurrentInfo);
                    LogUnindent();
                }
                else
                {
                    LogWriteLine(" file not changed");
                }

                // Remote file changes also force the rebuild from the remote element.
                if (isFileModifiedByRemote)
                {
                    removeFirst = true;
                }

                // Removes the gadget and deserializes the remote element afresh, with Guid.Empty
                // passed as in MergeRemoteOnlyGadget.
                if (removeFirst)
                {
                    InvokeUiThreadThrowException(() =>
                    {
                        var gadget = _board.GetGadgetFromGuid(guid);
                        _board.RemoveGadget(gadget.Gadget, false, true);
                        // restore remote modified status
                        _board.DeserializeGadget(remoteMod.GadgetElement, Guid.Empty, false, GadgetAddSource.Reload);
                    });
                }

            }
            LogUnindent();
        }

        /// <summary>
        /// When both sides changed, only the background is reconciled: a local background change
        /// wins, otherwise a remote one is applied (baseline A, local A, remote B sets B). When
        /// only the remote changed, its modification data and background are taken. When neither
        /// changed, the baseline data is copied; a local-only change is kept.
        /// </summary>
        void MergeBoardSettings(BoardModifyInfo lastModifyInfo, ref BoardModifyInfo localModifyInfo, BoardModifyInfo remoteModifyInfo)
        {
            bool localUpdated = lastModifyInfo.BoardSettingsModifyInfo.IsModified(localModifyInfo.BoardSettingsModifyInfo);
            bool remoteUpdated = lastModifyInfo.BoardSettingsModifyInfo.IsModifiedByUserInfo(remoteModifyInfo.BoardSettingsModifyInfo);
            if (localUpdated)
            {
                if (remoteUpdated)
                {
                    LogWriteLine("- Board settings: *local and remote updated");

                    var lastElm = lastModifyInfo.BoardSettingsModifyInfo.Element;
                    var curElm = localModifyInfo.BoardSettingsModifyInfo.Element;
                    var remoteElm = remoteModifyInfo.BoardSettingsModifyInfo.Element;

                    //
                    // Update background image
                    var curBg = XmlHelper.ReadElementText(lastElm, "Background", "");
                    var localBg = XmlHelper.ReadElementText(curElm, "Background", "");
                    var remoteBg = XmlHelper.ReadElementText(remoteElm, "Background", "");
                    if (curBg != localBg) // local updated
                    {
                        _board.SetBorderBackgroundResourceName(localBg, false);
                    }
                    else if (curBg != remoteBg) // remote updated
                    {
                        _board.SetBorderBackgroundResourceName(remoteBg, false);
                    }
                }
                else
                {
                    // local updated
                    LogWriteLine("- Board Settings: *local updated");
                }
            }
            else
            {
                if (remoteUpdated)
                {
                    // remote updated
                    LogWriteLine("- Board Settings: *remote updated. UPDATE");

                    localModifyInfo.BoardSettingsModifyInfo.CopyModifiedInfoFrom(remoteModifyInfo.BoardSettingsModifyInfo);
                    var remoteElm = remoteModifyInfo.BoardSettingsModifyInfo.Element;
                    var remoteBg = XmlHelper.ReadElementText(remoteElm, "Background", "");
                    _board.SetBorderBackgroundResourceName(remoteBg, false);
                }
                else
                {
                    // not changed
                    LogWriteLine("- Board Settings:  not changed");
                    localModifyInfo.BoardSettingsModifyInfo.CopyModifiedInfoFrom(lastModifyInfo.BoardSettingsModifyInfo);
                }
            }
        }

        /// <summary>
        /// Follows the board settings pattern. When both sides changed, the two ink strings go to
        /// InkBoard.MergeInk, and the board's ink is set only if the result is not null; otherwise
        /// the board keeps its current ink.
        /// </summary>
        void MergeInk(BoardModifyInfo lastModifyInfo, ref BoardModifyInfo localModifyInfo, BoardModifyInfo remoteModifyInfo)
        {
            bool localUpdated = lastModifyInfo.InkModifyInfo.IsModified(localModifyInfo.InkModifyInfo);
            bool remoteUpdated = lastModifyInfo.InkModifyInfo.IsModifiedByUserInfo(remoteModifyInfo.InkModifyInfo);
            if (localUpdated)
            {
                if (remoteUpdated)
                {
                    LogWriteLine("- Ink: *local and remote updated");

                    var lastElm = lastModifyInfo.InkModifyInfo.Element;
                    var curElm = localModifyInfo.InkModifyInfo.Element;
                    var remoteElm = remoteModifyInfo.InkModifyInfo.Element;

                    var curIsf = lastElm.Value;
                    var localIsf = curElm.Value;
                    var remoteIsf = remoteElm.Value;

                    string resultIsf;
                    // マージを試みる。失敗したらローカルを優先する
                    resultIsf = InkBoard.MergeInk(localIsf, remoteIsf);

                    if (resultIsf != null)
                    {
                        _board.SetInk(resultIsf);
                    }
                }
                else
                {
                    // local updated
                    LogWriteLine("- Ink: *local updated");
                }
            }
            else if (remoteUpdated)
            {
                // remote updated
                LogWriteLine("- Ink: *Ink remote updated. UPDATE");

                // For a remote-only change, its modification data is adopted and the board's ink
                // is replaced by the remote value when that value is not null.
                localModifyInfo.InkModifyInfo.CopyModifiedInfoFrom(remoteModifyInfo.InkModifyInfo);
                var remoteElm = remoteModifyInfo.InkModifyInfo.Element;
                var remoteBg = remoteElm.Value;
                if (remoteBg != null)
                {
                    _board.SetInk(remoteBg);
                }
            }
            else
            {
                // not changed
                LogWriteLine("- Ink:  not changed");
                localModifyInfo.InkModifyInfo.CopyModifiedInfoFrom(lastModifyInfo.InkModifyInfo);
            }
        }

        /// <summary>
        /// Applies a layout element to a live gadget. Each local is initialized first and passed as
        /// the fallback argument of its read: position 0, 0, the board's default size, angle 0,
        /// scale 1 and z 0. MergeGadget calls it through InvokeUiThreadThrowException, so it runs
        /// on the UI thread.
        /// </summary>
        void UpdateGadgetLayout(GadgetBase gadgetBase, XElement layoutElm)
        {
            double x = 0;
            double y = 0;
            double width = _board.DefaultGadgetSize.Width;
            double height = _board.DefaultGadgetSize.Height;
            double angle = 0;
            double scale = 1;
            int z = 0;
            x = XmlHelper.ReadElementDouble(layoutElm, "X", x);
            y = XmlHelper.ReadElementDouble(layoutElm, "Y", y);
            z = XmlHelper.ReadElementInt(layoutElm, "Z", z);
            width = XmlHelper.ReadElementDouble(layoutElm, "Width", width);
            height = XmlHelper.ReadElementDouble(layoutElm, "Height", height);
            angle = XmlHelper.ReadElementDouble(layoutElm, "Angle", angle);
            scale = XmlHelper.ReadElementDouble(layoutElm, "Scale", scale);

            gadgetBase.Position = new Point(x, y);
            gadgetBase.SetSize(new Size(width, height));
            gadgetBase.Angle = angle;
            gadgetBase.Scale = scale;
            // Z is stored as the gadget's Panel z-index attached property.
            Panel.SetZIndex(gadgetBase, z);
        }

        /// <summary>
        /// Parses board XML into modify info: BoardSettings and InkData under Board, and one entry
        /// for each Gadget under Gadgets, keyed by its GadgetGuid. It is used for the local, remote
        /// and newly saved documents.
        /// </summary>
        internal static BoardModifyInfo GetBoardModifyInfoFromXml(XDocument doc)
        {
            var boardMod = new BoardModifyInfo();

            var boardElm =
            XmlHelper.SelectSingleNode(
                doc
                , "Board");
            var boardSettingsElm =
                XmlHelper.SelectSingleNode(
                    boardElm
                    , "BoardSettings");
            // When BoardSettings or InkData is missing, the matching info keeps whatever the
            // BoardModifyInfo constructor gives it.
            if (boardSettingsElm != null)
            {
                boardMod.BoardSettingsModifyInfo = new ModifyInfo(boardSettingsElm);
            }

            var inkDataElm =
                XmlHelper.SelectSingleNode(
                    boardElm
                    , "InkData");
            if (inkDataElm != null)
            {
                boardMod.InkModifyInfo = new ModifyInfo(inkDataElm);
            }

            var gadgetsElm =
            XmlHelper.SelectSingleNode(
                boardElm
                , "Gadgets");
            foreach (var gadgetElm in
                XmlHelper.SelectNodes(
                    gadgetsElm
                    , "Gadget")
                )
            {
                // Each gadget is parsed in its own try block. A malformed GUID (the Guid
                // constructor throws FormatException) or a GUID seen twice (Dictionary.Add throws
                // ArgumentException) is logged and skipped without stopping the rest.
                try
                {
                    Guid gadgetGuid = Guid.Empty;
                    // 存在しない場合は削除されたガジェットのインスタンスと思われる。スキップ
                    var gadgetGuidString = XmlHelper.ReadElementText(gadgetElm, "GadgetGuid", null);
                    if (!string.IsNullOrEmpty(gadgetGuidString))
                    {
                        gadgetGuid = new Guid(gadgetGuidString);

                        var layoutElm = XmlHelper.SelectSingleNode(gadgetElm, "Layout");
                        var settingsElm = XmlHelper.SelectSingleNode(gadgetElm, "GadgetSettings");

                        // The Gadget, Layout and GadgetSettings elements are kept as
                        // SelectSingleNode returns them.
                        boardMod.GadgetModifyInfos.Add(gadgetGuid, new GadgetModifyInfo(gadgetElm, layoutElm, settingsElm));
                    }
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            return boardMod;
        }

        /// <summary>
        /// Creates the modal window, owned by the main window and centered on it. Setting
        /// _progressWindow fills _progressWindowObject before ShowDialog, which blocks its thread
        /// until the window is closed.
        /// </summary>
        private void ShowProgressWindow(RoutedEventHandler progressWindowLoaded)
        {
            _progressWindow = new SyncProgressWindow();
            _progressWindow.Owner = LocalApp.GetMainWindow();
            _progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _progressWindow.Loaded += progressWindowLoaded;
            _progressWindow.ShowDialog();
        }

        /// <summary>
        /// Closes the window on the UI thread; a sync that never created one returns at once.
        /// </summary>
        private void CloseProgressWindow()
        {
            if (_progressWindowObject == null)
            {
                return;
            }
            InvokeUiThread(() =>
            {
                _progressWindow.Close();
            });
        }

        /// <summary>
        /// After the sync, this holds the baseline parsed from the saved board XML.
        /// </summary>
        public BoardModifyInfo LastModifyInfo
        {
            get { return _lastModifyInfo; }
        }

        /// <summary>
        /// 0 until a changelog time is known; SyncLocked treats 0 as a reason to write a changelog.
        /// </summary>
        public long ChangeLogTime
        {
            get { return _changeLogTime; }
        }

        public void LogIndent()
        {
            _logIndent += " ";
        }

        /// <summary>
        /// Removes one space and never goes below an empty prefix, so an extra unindent leaves the
        /// prefix empty.
        /// </summary>
        public void LogUnindent()
        {
            if (1 < _logIndent.Length)
            {
                _logIndent = _logIndent.Substring(0, _logIndent.Length - 1);
            }
            else
            {
                _logIndent = ""; 
            }
        }

        /// <summary>
        /// Formats with string.Format, so args must match the placeholders. The line goes to the
        /// debug output and is appended to Log with CRLF. Example: after two LogIndent calls, an
        /// entry starts with two spaces.
        /// </summary>
        public void LogWriteLine(string format, params object[] args)
        {
            string logEntry = _logIndent + string.Format(format, args);
            MyDebug.WriteLine(logEntry);
            _log = _log + logEntry + "\r\n";
        }

        /// <summary>
        /// Full log of this sync; the same text is passed to the board in AfterSync.
        /// </summary>
        public string Log
        {
            get { return _log; }
        }
		
        private string GadgetToString(Guid guid)
        {
            // Without a board (the file logic run on its own, as in the tests) the GUID is shown.
            return _boardObject == null ? guid.ToString() : GadgetOnBoardToString(guid);
        }

        /// <summary>
        /// Falls back to the GUID when the board has no gadget with it.
        /// </summary>
        private string GadgetOnBoardToString(Guid guid)
        {
            var gadget = _board.GetGadgetFromGuid(guid);
            if (gadget != null)
            {
                return gadget.ToString();
            }
            else
            {
                return guid.ToString();
            }
        }

        /// <summary>
        /// Compact text for the log. The user prints as "local" for this user and as the GUID
        /// otherwise; the time prints as "now" when it equals the serializing time and as a
        /// formatted file time otherwise.
        /// </summary>
        private string ModifyInfoToString(ModifyInfo modifyInfo)
        {
            string modifiedUser = "local";
            if (_main.UserGuid != modifyInfo.ModifiedUserGuid)
            {
                modifiedUser = modifyInfo.ModifiedUserGuid.ToString();
            }

            string modifiedTime = "now";
            if (_serializingTime != modifyInfo.ModifiedTime)
            {
                modifiedTime = Utility.FileTimeToString(modifyInfo.ModifiedTime);
            }

            return string.Format("user [{0}] time [{1}]", modifiedUser, modifiedTime);
        }

        /// <summary>
        /// Both storages are read through the board on each access, not cached here.
        /// </summary>
        private IBoardStorage RemoteStorage
        {
            get { return _board.RemoteStorage; }
        }

        private IBoardStorage LocalStorage
        {
            get { return _board.LocalStorage; }
        }

        /// <summary>
        /// Casts the stored board; this needs a board to have been passed to the constructor.
        /// </summary>
        private Board _board
        {
            get { return (Board)_boardObject; }
        }

        private BulletinBoardMain _main
        {
            get { return _board.Main; }
        }

        /// <summary>
        /// Typed access to _progressWindowObject; assigning it is what makes CopyFileWithProgress
        /// and CloseProgressWindow use a window.
        /// </summary>
        private SyncProgressWindow _progressWindow
        {
            get { return (SyncProgressWindow)_progressWindowObject; }
            set { _progressWindowObject = value; }
        }
    }
}
