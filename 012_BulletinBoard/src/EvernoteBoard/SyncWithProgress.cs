/*
 * Runs Evernote synchronisation on a worker thread while a progress window shows the stage and
 * sizes. The static Current slot holds the running flow: Start sets it before launching the
 * worker, and ClearCurrent releases it when the worker ends or the window closes, which is what
 * IsSynchronizing and OnApplicationClosing read. Caches report progress through SyncCallback,
 * which opens the window on demand and updates it on the UI thread. The subclasses differ in flow:
 * a modal run over several caches, a non-blocking run over several caches, and authentication plus
 * full sync plus content download.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BulletinBoard;
using EvernoteLib;
using System.ComponentModel;
using System.Windows;

namespace BulletinBoard.EvernoteBoard
{
    class SyncWithProgress
    {
        /// <summary>
        /// The window shown for this flow, or null when none is open. progressWindow_Closed resets
        /// it to null.
        /// </summary>
        protected Archive.ProgressWindow _progressWindow = null;
        /// <summary>
        /// The last maximum sent to the window. Each update's TotalSize is compared with it so that
        /// SetMaximum is called only when the total changes.
        /// </summary>
        protected double _progressMax = 0;

        /// <summary>
        /// True from Start until ClearCurrent runs for the current flow.
        /// </summary>
        public static bool IsSynchronizing { get { return null != Current; } }

        /// <summary>
        /// Only one flow is tracked, so starting another replaces the earlier one here.
        /// </summary>
        public static SyncWithProgress Current { get; set;}

        protected static void SetCurrent(SyncWithProgress current)
        {
            Current = current;
        }

        /// <summary>
        /// Clears Current only while it is this flow, so a flow started from this one's
        /// completion callback stays current when this one ends.
        /// </summary>
        protected void ClearCurrent()
        {
            if (Current == this)
            {
                SetCurrent(null);
            }
        }

        protected Thread _fullSyncThread;

        protected void Start(ThreadStart proc)
        {
            // Current is set before the thread starts, so a worker that finishes quickly clears it
            // afterwards rather than before it is set.
            SetCurrent(this);

            _fullSyncThread = new Thread(proc);
            _fullSyncThread.SetApartmentState(ApartmentState.STA);
            _fullSyncThread.Start();
        }

        private void progressWindow_Closing(object sender, CancelEventArgs e)
        {
            OnPregressWindowClosing(sender, e);
        }


        private void progressWindow_Closed(object sender, EventArgs e)
        {
            // Closing the window ends the flow as far as IsSynchronizing is concerned, even if the
            // worker is still running. The subclass hook runs next and the window reference is
            // dropped last, so OnPregressWindowClosed can still use _progressWindow.
            ClearCurrent();
            OnPregressWindowClosed(sender, e);
            this._progressWindow = null;
        }

        /// <summary>
        /// Show progress window
        /// </summary>
        public virtual void ShowProgressWindow()
        {
            // The window starts indeterminate until a callback supplies a total. Resetting
            // _progressMax makes the first sized update set the maximum. Show is non-modal and
            // returns right away, unlike ShowProgressWindowDialog.
            _progressWindow = new Archive.ProgressWindow();
            _progressWindow.ProgressBar.IsIndeterminate = true;
            _progressWindow.Owner = LocalApp.GetMainWindow();
            _progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _progressWindow.Title = App.GetResourceString("SYNCHRONIZE");
            _progressMax = 0;
            _progressWindow.Closed += new EventHandler(progressWindow_Closed);
            _progressWindow.Closing += new CancelEventHandler(progressWindow_Closing);
            _progressWindow.Show();
        }

        /// <summary>
        /// Show progress window
        /// </summary>
        public virtual void ShowProgressWindowDialog(RoutedEventHandler loaded)
        {
            _progressWindow = new Archive.ProgressWindow();
            _progressWindow.ProgressBar.IsIndeterminate = true;
            _progressWindow.Owner = LocalApp.GetMainWindow();
            _progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _progressWindow.Title = App.GetResourceString("SYNCHRONIZE");
            _progressMax = 0;
            _progressWindow.Closed += new EventHandler(progressWindow_Closed);
            _progressWindow.Closing += new CancelEventHandler(progressWindow_Closing);
            _progressWindow.Loaded += loaded;
            // ShowDialog blocks the caller until the window closes, so any work must be started
            // from the Loaded handler rather than after this call.
            _progressWindow.ShowDialog();
        }

        /// <summary>
        /// Hook called while the window is closing. The base implementation accepts the close.
        /// </summary>
        protected virtual void OnPregressWindowClosing(object sender, CancelEventArgs e)
        {
        }

        protected virtual void OnPregressWindowClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Asks the flow to stop when the application is closing. The base does nothing, so a flow
        /// that does not override it runs until it ends on its own.
        /// </summary>
        protected virtual void StartCloseProgressWindow()
        {

        }



        /// <summary>
        /// Progress handler that the caches invoke from the worker thread, so every window update
        /// goes through the UI thread.
        /// </summary>
        protected void SyncCallback(SyncProgress progress, SyncProgressState state, string info)
        {
            MyDebug.WriteLine("SyncCallback [{0}] [{1}]", progress, state);

            if (null == _progressWindow)
            {
                // Uploads into a notebook whose Source begins with the hidden prefix run quietly.
                // No window is created for them, and because _progressWindow stays null the rest
                // of this method is skipped.
                if (SyncProgress.UploadingNoteContent == progress && null != state && null != state.UploadingNotebook 
                    && Utility.BeginsWith(state.UploadingNotebook.Source, "app.SolvimexBulletinBoard.Hidden") 
                    )
                {
                    MyDebug.WriteLine("Upload hidden note. Do not show progress");
                    // show nothing
                }
                else
                {
                    // create progress window
                    App.InvokeUiThread(
                        () =>
                        {
                            ShowProgressWindow();
                        }
                    );
                }
            }

            try
            {
                if (null != _progressWindow)
                {
                    string status = "";
                    // Maps the stage to a status text. Both downloading stages share one text,
                    // both uploading stages share another, and every other stage shows the syncing
                    // text.
                    switch (progress)
                    {
                        case SyncProgress.SyncingInfo:
                            status = App.GetResourceString("SYNC_PROGRESS_SYNCING");
                            break;

                        case SyncProgress.DownloadingNote:
                            status = App.GetResourceString("SYNC_PROGRESS_DOWNLOADING");
                            break;
                        
                        case SyncProgress.DownloadingNoteContent:
                            status = App.GetResourceString("SYNC_PROGRESS_DOWNLOADING");
                            break;

                        case SyncProgress.UploadingNote:
                            status = App.GetResourceString("SYNC_PROGRESS_UPLOADING");
                            break;

                        case SyncProgress.UploadingNoteContent:
                            status = App.GetResourceString("SYNC_PROGRESS_UPLOADING");
                            break;

                        default:
                            status = App.GetResourceString("SYNC_PROGRESS_SYNCING");
                            break;
                    }
                    if (null != state)
                    {
                        // Example: the first sized update has TotalSize 5000, which differs from
                        // _progressMax 0, so the maximum becomes 5000. Later updates with the same
                        // total only move the bar.
                        if (_progressMax != state.TotalSize)
                        {
                            App.InvokeUiThread(
                                () =>
                                {
                                    _progressWindow.SetMaximum(state.TotalSize);
                                }
                            );
                            _progressMax = state.TotalSize;
                        }

                        App.InvokeUiThread(
                            () =>
                            {
                                _progressWindow.SetProgress(state.DownloadedSize);
                            }
                        );

                        // As of thread safe
                        _progressWindow.Dispatcher.Invoke(new Action<double>(_progressWindow.SetProgress), state.DownloadedSize);
                    }
                    else
                    {
                        // As of thread safe
                        if (0 != _progressMax)
                        {
                            App.InvokeUiThread(
                                () =>
                                {
                                    _progressWindow.ProgressBar.IsIndeterminate = true;
                                }
                            );
                        }
                    }

                    // Optional detail is appended on its own line under the stage text.
                    if (!string.IsNullOrEmpty(info))
                    {
                        status += "\n" + info;
                    }

                    App.InvokeUiThread(
                        () =>
                        {
                            _progressWindow.SetStatus(status);
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                // A failure while updating the window is logged and dropped, so it never reaches
                // the sync running in the caches.
                MyDebug.WriteLine(ex);
            }

        }

        /// <summary>
        /// Called when the application is about to close. The cancel result tells the caller
        /// whether to keep the main window open.
        /// </summary>
        public static void OnApplicationClosing(out bool cancel)
        {
            cancel = false;
            try
            {
                if (SyncWithProgress.IsSynchronizing)
                {
                    // When a window is open the user is asked. Yes stops the flow and defers the
                    // close, closing the main window once the progress window has closed. No keeps
                    // the application open. In both cases cancel is set to true.
                    if (null != Current._progressWindow)
                    {
                        string message = string.Format("{0}\n{1}", App.GetResourceString("ASK_STOP_SYNC"), App.GetResourceString("SYNC_RESUME_MANUAL"));
                        if (MessageBoxResult.Yes == AppMessage.AppMessageBoxText(message, MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            Current.StartCloseProgressWindow();
                            Current._progressWindow.Closed += (object e, EventArgs s) =>
                            {
                                MyDebug.WriteLine("Progress window closed");
                                LocalApp.CloseMainWindow();
                            };
                            cancel = true;
                        }
                        else
                        {
                            // Cancel close.
                            cancel = true;
                        }
                    }
                    else
                    {
                        // When no window is open, as in a quiet automatic sync, the flow is asked
                        // to stop and cancel stays false, so the application closes right away.
                        Current.StartCloseProgressWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }
    }

    /// <summary>
    /// Modal variant: StartSyncWithProgress blocks in ShowProgressWindowDialog while the worker
    /// syncs each cache. It returns false if a cache failed without the window being cancelled.
    /// </summary>
    class SyncIncrementalBlockingWithProgress : SyncWithProgress
    {
        List<SyncEvernoteCache> _syncs = null;
        System.Exception _exception = null;

        public bool StartSyncWithProgress(List<SyncEvernoteCache> sync)
        {
            _syncs = sync;

            // Returns only after the worker closes the window in its finally block.
            ShowProgressWindowDialog(progressWindow_Loaded);
            
            if (null != _exception)
            {
                return false;
            }
            return true;
        }

        void SyncThread()
        {
            try
            {
                // Caches are synced in order. A failure in one is recorded and the rest still run,
                // and only the last such failure is kept in _exception.
                foreach (SyncEvernoteCache c in _syncs)
                {
                    try
                    {
                        // The handler is attached for each cache and removed in finally, so a
                        // cache does not keep calling back into this flow after its turn.
                        c.Cache.SyncCallback += new SyncCallback(this.SyncCallback);
                        c.Sync(false);
                    }
                    catch (Exception e)
                    {
                        bool cancelled = (null != _progressWindow && _progressWindow.IsCanceled);
                        MyDebug.WriteLine("Exception {0}.\r\n IsCanceled [{1}] ", e, cancelled);
                        if (!cancelled)
                        {
                            _exception = e;
                        }
                    }
                    finally
                    {
                        c.Cache.SyncCallback -= new SyncCallback(this.SyncCallback);
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            finally
            {
                ClearCurrent();
                if (null != _progressWindow)
                {
                    // Closing the dialog is what lets StartSyncWithProgress return.
                    App.InvokeUiThread(_progressWindow.Close);
                }
            }
        }

        void progressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _progressWindow.SetStatus(App.GetResourceString("SYNC_PROGRESS_SYNCING"));
            // The user cannot close this window. It closes only when the worker finishes.
            _progressWindow.DisableClose();
            // Started from Loaded so the dialog exists before any progress callback tries to
            // update it.
            Start(new ThreadStart(this.SyncThread));
        }
    }


    /// <summary>
    /// Non-blocking variant: the caller gets control back at once. _afterSync runs on the UI thread
    /// when the worker ends, whether it succeeded, failed or was cancelled.
    /// </summary>
    class SyncIncrementalWithProgress : SyncWithProgress
    {
        List<SyncEvernoteCache> _syncs = null;
        System.Exception _exception = null;
        /// <summary>
        /// When true, no window is shown up front. SyncCallback may still open one, except for
        /// hidden uploads.
        /// </summary>
        bool _autoSync = false;
        Action _afterSync = null;
        /// <summary>
        /// The cache being synced right now, so StartCloseProgressWindow can cancel it. It is null
        /// between caches.
        /// </summary>
        EvernoteCache _currentCache = null;
        /// <summary>
        /// Set by StartCloseProgressWindow and checked before the loop and before each cache, so a
        /// cancel skips the remaining caches.
        /// </summary>
        bool _cancelled = false;

        public void StartSyncWithProgress(List<SyncEvernoteCache> sync, bool autoSync, Action afterSync)
        {
            _syncs = sync;
            _autoSync = autoSync;
            _afterSync = afterSync;
            Start(new ThreadStart(this.SyncThread));
        }

        void SyncThread()
        {
            try
            {

                if (!_autoSync)
                {
                    App.InvokeUiThread(
                        () =>
                        {
                            ShowProgressWindow();
                            _progressWindow.SetStatus(App.GetResourceString("SYNC_PROGRESS_SYNCING"));
                        }
                    );
                }

                if (_cancelled)
                {
                    MyDebug.WriteLine("Cancelled");
                    return;
                }
                
                foreach (SyncEvernoteCache c in _syncs)
                {
                    try
                    {
                        if (_cancelled)
                        {
                            MyDebug.WriteLine("Cancelled");
                            break;
                        }
                        c.Cache.SyncCallback += new SyncCallback(this.SyncCallback);
                        _currentCache = c.Cache;

                        // _autoSync is passed on so each cache knows whether this run is
                        // automatic.
                        c.Sync(_autoSync);
                    }
                    catch (Exception ex)
                    {
                        bool cancelled = (null != _progressWindow && _progressWindow.IsCanceled);
                        MyDebug.WriteLine("Exception {0}.\r\n IsCanceled [{1}] ", ex, cancelled);
                        if (!cancelled)
                        {
                            _exception = ex;
                        }
                    }
                    finally
                    {
                        c.Cache.SyncCallback -= new SyncCallback(this.SyncCallback);
                        _currentCache = null;
                    }
                }

                if (null != _progressWindow)
                {
                    App.InvokeUiThread(_progressWindow.Close);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            finally
            {
                ClearCurrent();
                if (null != _afterSync)
                {
                    App.InvokeUiThread(_afterSync);
                }
            }
        }

        public override void ShowProgressWindow()
        {
            base.ShowProgressWindow();
            
            // Every window opened for this flow, including one that SyncCallback opens through
            // this override, cannot be closed by the user. It closes when the worker ends.
            _progressWindow.DisableClose();
        }

        protected override void StartCloseProgressWindow()
        {
            MyDebug.WriteLine("StartCloseProgressWindow");
            if (null != _currentCache)
            {
                _currentCache.CancelSync();
            }
            _cancelled = true;
            if (null != _progressWindow)
            {
                _progressWindow.DisableClose();
            }
        }


    }

    /// <summary>
    /// Full variant: optional authentication, then a full sync unless SyncFullCompleted is already
    /// set, then note-content download. _allowClose keeps the user from closing the window until
    /// the worker ends or the application is closing.
    /// </summary>
    class SyncFullWithProgress : SyncWithProgress
    {
        EvernoteCache _cache = null;
        bool _isCanceled = false;
        System.Exception _exception = null;
        Func<bool> _authenticate = null;
        Action _afterSync = null;

        bool _allowClose = false;

        /// <summary>
        /// Set once SyncFull returns. When it is already true, a later run skips straight to
        /// downloading note contents.
        /// </summary>
        public bool SyncFullCompleted { get; set; }
        /// <summary>
        /// Set only after the contents were downloaded without error and _afterSync was handed to
        /// the UI thread.
        /// </summary>
        public bool SyncCompleted { get; set; }

        public void StartSyncWithProgress(EvernoteCache cache, Func<bool> authenticate, Action afterSync)
        {
            _cache = cache;
            _authenticate = authenticate;
            _afterSync = afterSync;
            Start(new ThreadStart(this.FullSyncThread));
        }

        void FullSyncThread() 
        {
            try
            {
                MyDebug.WriteLine("FullSyncThread start");
                _cache.ResetCancelSync();

                // With an authenticator, the window opens first with the authenticating status. A
                // false result ends the flow, and finally still closes the window.
                if (null != _authenticate)
                {
                    bool authenticated = true;
                    App.InvokeUiThread(
                        () =>
                        {
                            ShowProgressWindow();
                            _progressWindow.SetStatus(App.GetResourceString("SYNC_PROGRESS_AUTHENTICATINGING"));

                        });

                    authenticated = _authenticate();

                    if (!authenticated)
                    {
                        MyDebug.WriteLine("Failed to authenticate");
                        return;
                    }
                }

                _cache.SyncCallback += new SyncCallback(this.SyncCallback);

                // The window may not exist yet when no authenticator was given, so it is created
                // here if needed.
                if (!SyncFullCompleted)
                {
                    App.InvokeUiThread(
                        () =>
                        {
                            if (null == _progressWindow)
                            {
                                ShowProgressWindow();
                            }
                            _progressWindow.SetStatus(App.GetResourceString("SYNC_PROGRESS_SYNCING"));
                        });

                    _cache.SyncFull();

                    SyncFullCompleted = true;
                }

                // Content download runs only if the user did not cancel. _afterSync is skipped
                // when the cache reports a cancel, and a download error shows messages instead of
                // running it.
                if (!_isCanceled)
                {
                    Exception ex = _cache.DownloadNoteContents();
                
                    if (null != _afterSync && !_cache.IsCancelled)
                    {
                        if (null != ex)
                        {
                            EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_SYNC_ERROR", ErrorCode.EvernoteDownloadNotComplete, ex, null);
                            AppMessage.AppMessageBoxUiThread("SYNC_RESUME_MANUAL", MessageBoxButton.OK);
                        }
                        else
                        {
                            App.InvokeUiThread(_afterSync);
                            SyncCompleted = true;
                        }
                    }
                }

                MyDebug.WriteLine("FullSyncThread success: Canceled " + _isCanceled);
            }
            catch (ThreadAbortException)
            {
                // An aborted thread is treated as a cancel and is only logged.
                MyDebug.WriteLine("Canceled");
            }
            catch (Exception e)
            {
                // Errors raised after the user cancelled from the window are not kept, so
                // OnPregressWindowClosed does not report them.
                bool cancelled = (null != _progressWindow && _progressWindow.IsCanceled);
                MyDebug.WriteLine("Exception {0}.\r\n IsCanceled [{1}] ", e, cancelled);
                if (!cancelled)
                {
                    _exception = e;
                }
            }
            finally
            {
                ClearCurrent();
                _cache.SyncCallback -= new SyncCallback(this.SyncCallback);
                // Lets OnPregressWindowClosing accept the close that follows.
                _allowClose = true;
                if (null != _progressWindow)
                {
                    App.InvokeUiThread(_progressWindow.Close);
                }
            }
        }

        protected override void OnPregressWindowClosing(object sender, CancelEventArgs e)
        {
            // close
            if (!_allowClose)
            {
                string message = string.Format("{0}\n{1}", App.GetResourceString("ASK_STOP_SYNC"), App.GetResourceString("SYNC_RESUME_MANUAL"));
                if (MessageBoxResult.Yes == AppMessage.AppMessageBoxText(message, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    MyDebug.WriteLine("progressWindow_Closing: Cancel");
                    _isCanceled = true;
                    _cache.CancelSync();
                    _progressWindow.DisableClose();
                }

                e.Cancel = true;
            }
        }

        protected override void StartCloseProgressWindow()
        {
            MyDebug.WriteLine("StartCloseProgressWindow");
            _isCanceled = true;
            // Unlike the user-cancel path, this also sets _allowClose, so the next close of the
            // window is accepted without asking.
            _allowClose = true;
            _cache.CancelSync();
            if (null != _progressWindow)
            {
                _progressWindow.DisableClose();
            }
        }

        protected override void OnPregressWindowClosed(object sender, EventArgs e)
        {
            try
            {
                // SyncFullCompleted decides the outcome, not SyncCompleted, so a run whose full
                // sync finished counts as a success even if the content download failed.
                if (SyncFullCompleted)
                {
                    MyDebug.WriteLine("Sync success");
                }
                else
                {
                    MyDebug.WriteLine("Sync fail");

                    // If the full sync did not finish, the saved authentication is discarded and
                    // the user is told why.
                    _cache.DeleteAuthInfo();
                    if (null != _exception)
                    {
                        EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_SYNC_ERROR", ErrorCode.EvernoteFullSync, _exception, null);
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }
    }
}
