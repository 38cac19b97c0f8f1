/*
 * Copies a board from one storage to another while a modal progress dialog is shown. Start opens
 * the dialog, and once it has loaded, a worker thread sums the sizes of Board.xml, Thumbnail.png
 * and every top-level directory tree. It sets that sum as the progress maximum, then copies the
 * two files and each directory recursively. It then optionally shows a status and runs a callback
 * on the UI thread, and closes the dialog in the finally block.
 */
using System;
using System.Windows;

namespace BulletinBoard.Share {
	class CopyBoardStorage {
		Action _actionAfterCopy;
		string _actionAfterCopyStatus;

		IBoardStorage _sourceStorage;
		IBoardStorage _destStorage;
		SyncProgressWindow _progressWindow;

		public CopyBoardStorage(IBoardStorage sourceStorage, IBoardStorage destStorage,
				Action actionAfterCopy, string actionAfterCopyStatus) {
			_sourceStorage = sourceStorage;
			_destStorage = destStorage;
			_actionAfterCopy = actionAfterCopy;
			_actionAfterCopyStatus = actionAfterCopyStatus;
		}

		public void Start() {
			_progressWindow = new SyncProgressWindow();
			_progressWindow.Owner = LocalApp.GetMainWindow();
			_progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// The worker starts from Loaded because ShowDialog blocks until the window closes, and
			// the thread reports to a window that is already shown.
			_progressWindow.Loaded += _progressWindow_Loaded;
			_progressWindow.ShowDialog();
		}


		void _progressWindow_Loaded(object sender, RoutedEventArgs e) {
			var thread = new System.Threading.Thread(this.ThreadProc);
			thread.Start();
		}

		void ThreadProc() {
			try {
				var strs = _sourceStorage.GetDirectories();
				long size = 0;

				// The total is computed before any copying so the bar's maximum is final; for
				// example, files of 10 and 5 bytes plus one directory tree of 85 bytes give 100.
				size = _sourceStorage.GetFileSize("Board.xml");
				size += _sourceStorage.GetFileSize("Thumbnail.png");
				foreach (var str in strs) {
					size += CalsFileSize(_sourceStorage, str);
				}

				_progressWindow.InvokeUiThread(() => {
					_progressWindow.SetMaximum(size);
				});

				_progressWindow.CopyFileWithProgress(_sourceStorage, "Board.xml",
					_destStorage, "Board.xml");

				_progressWindow.CopyFileWithProgress(_sourceStorage, "Thumbnail.png",
					_destStorage, "Thumbnail.png");

				foreach (var str in strs) {
					CopyDirectory(_sourceStorage, str, _destStorage, str);
				}

				if (!string.IsNullOrEmpty(_actionAfterCopyStatus)) {
					_progressWindow.InvokeUiThread(() => {
						_progressWindow.SetStatus(_actionAfterCopyStatus);
						_progressWindow.progressBar.IsIndeterminate = true;
					});
					global::Interop.Sleep(100);
				}

				if (_actionAfterCopy != null) {
					_progressWindow.InvokeUiThread(() => {
						// The callback runs on the UI thread before the finally block queues the
						// close.
						_actionAfterCopy();
					});
				}
			} catch (Exception ex) {
				// A failed copy must not end the application; the dialog is closed below.
				MyDebug.WriteLine(ex);
			} finally {
				_progressWindow.InvokeUiThread(() => {
					CloseProgressWindow();
				});
			}
		}

		public void CloseProgressWindow() {
			_progressWindow.Close();
		}

		/// <summary>
		/// Sums the file sizes under sourceDir by recursing into each subdirectory, so an empty
		/// tree contributes 0.
		/// </summary>
		public long CalsFileSize(IBoardStorage sourceStorage, string sourceDir) {
			long size = 0;
			var ss = sourceStorage.GetSubDirectory(sourceDir);

			var files = ss.GetFiles();
			foreach (var file in files) {
				size += ss.GetFileSize(file);
			}

			var dirs = ss.GetDirectories();
			foreach (var dir in dirs) {
				size += CalsFileSize(ss, dir);
			}
			return size;
		}

		public void CopyDirectory(IBoardStorage sourceStorage, string sourceDir,
				IBoardStorage destStorage, string destDir) {
			// The destination directory is created first, so the file copies and the recursion
			// below have a target.
			if (!destStorage.DirectoryExists(destDir)) {
				destStorage.CreateDirectory(destDir);
			}
			var ss = sourceStorage.GetSubDirectory(sourceDir);
			var dd = destStorage.GetSubDirectory(destDir);

			var files = ss.GetFiles();
			foreach (var file in files) {
				_progressWindow.CopyFileWithProgress(ss, file, dd, file);
			}

			var dirs = ss.GetDirectories();
			foreach (var dir in dirs) {
				CopyDirectory(ss, dir, dd, dir);
			}
		}
	}
}
