/*
 * Shows progress while files are copied between IBoardStorage instances. CopyFileWithProgress
 * streams one file into the destination, and the storage reports written byte counts to
 * FileCreateProgressHandler. That handler adds them to _currentProgress and moves the bar. Every
 * UI change goes through Dispatcher.Invoke, so the copy can run off the UI thread. Each update
 * blocks the copy until the UI applies it.
 */
using BulletinBoard.Archive;
using BulletinBoard.Gadget;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Share
{
    /// <summary>
    /// SyncProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SyncProgressWindow : Window
    {
        public SyncProgressWindow()
        {
            InitializeComponent();
            // The bar stays indeterminate until SetMaximum supplies a total.
            progressBar.IsIndeterminate = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
            Close();
        }

        public ProgressBar ProgressBar
        {
            get { return progressBar; }
        }

        public string StatusText
        {
            get { return statusText.Text; }
            set { statusText.Text = value; }
        }

        public bool IsCanceled { get; set; }

        public void SetMaximum(long maximum)
        {
            progressBar.Maximum = maximum;
            progressBar.IsIndeterminate = false;
            // The total is also kept so the debug output can print copied/total.
            _maxProgress = maximum;
        }

        public void SetProgress(long progress)
        {
            progressBar.Value = progress;
        }

        public void SetStatus(string status)
        {
            StatusText = status;
        }

        public void Done(object dummy)
        {
            Close();
        }

        public void CopyFileWithProgress(IBoardStorage sourceStorage, string sourceFile,
            IBoardStorage destStorage, string destFile)
        {
            // The source path is shown while the copy runs and cleared once Create returns.
            InvokeUiThread(() => SetStatus(sourceFile));
            // The source stream is disposed after Create returns or throws.
            using (Stream reader = sourceStorage.OpenRead(sourceFile))
                destStorage.Create(destFile, reader, FileCreateProgressHandler);
            MyDebug.WriteLine("Progress [{0}] {1}/{2}", sourceFile, _currentProgress, _maxProgress);
            InvokeUiThread(() => SetStatus(""));
        }

        /// <summary>
        /// Not reset between files, so successive copies add up on one bar against the single
        /// maximum.
        /// </summary>
        long _currentProgress;
        long _maxProgress;

        private void FileCreateProgressHandler(long sizeWritten)
        {
            InvokeUiThread(() =>
            {
                // Each report is added to the total: reports of 4096 and then 1000 give 5096. The
                // update runs inside the invoked delegate, so the total is only changed on the UI
                // thread.
                _currentProgress += sizeWritten;
                SetProgress(_currentProgress);
            });
        }

        public void InvokeUiThread(Action proc)
        {
            // Invoke is synchronous. When it is called from the UI thread itself, the delegate
            // runs directly.
            Dispatcher.Invoke(proc, new object[0]);
        }
    }
}
