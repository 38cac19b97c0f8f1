/*
 * Shows a modal WPF window that hosts a WinForms browser and loads a note's web editor in it.
 * ShowEditor stores the note URL, sets the auth cookie for the service base URL, and defers
 * navigation to the Loaded event, so the browser sits inside a shown window before it navigates.
 * Closing always asks for confirmation, and only an OK answer lets the window close and tears down
 * the browser.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using BulletinBoard;
using EvernoteLib;
using ExtendedBrowser;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// SingleNoteEditorWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class SingleNoteEditorWindow : Window
	{
		private ExtendedWebBrowser _browser;
		private string _editorUrl;

		public SingleNoteEditorWindow()
		{
			InitializeComponent();

			_browser = new ExtendedWebBrowser();
			formsHost.Child = _browser;
			_browser.Navigated += _browser_Navigated;
			_browser.WindowClosing += _browser_WindowClosing;
			_browser.DocumentCompleted += _browser_DocumentCompleted;
			Closing += SingleNoteEditorWindow_Closing;

			// IsChanged starts true here, and its setter is private, so no outside code can clear
			// it.
			IsChanged = true;
		}

		private void Document_Click(object sender, HtmlElementEventArgs e)
		{
			MyDebug.WriteLine("Document_Click [{0}]", e.FromElement);
			IsChanged = true;
		}

		private void _browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			MyDebug.WriteLine("Navitaged [{0}]", e.Url);
		}

		private void _browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			MyDebug.WriteLine("DocumentCompleted [{0}]", e.Url);
		}

		private void SingleNoteEditorWindow_Closing(object sender, CancelEventArgs e)
		{
			// 常に確認する様にした
			// 「OK」以外はキャンセル
			if (MessageBoxResult.OK != MessageBoxWithDoNotShowAgainWindow.ShowMessageBox(
					"ASK_CLOSE_NOTE_EDITOR",
					"ASK_CLOSE_NOTE_EDITOR",
					MessageBoxButton.OKCancel,
					MessageBoxResult.OK, this))
			{
				MyDebug.WriteLine("Cancelled");
				// Setting Cancel keeps both the window and the hosted browser alive, so the user
				// can go on editing.
				e.Cancel = true;
				return;
			}
			else
			{
				// 閉じるときにWebBrowserの終了処理を行わないとクラッシュするようだ
				formsHost.Child = null;
				_browser.Dispose();
				_browser = null;
			}
		}

		public bool IsChanged { get; private set; }

		private void _browser_WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			MyDebug.WriteLine("WindowClosing");
		}

		/// <summary>
		/// ノートのエディタを表示する
		/// </summary>
		public void ShowEditor(EvernoteCache cache, EvernoteLib.NoteCache note)
		{
			_editorUrl = note.SingleNoteEditorUrl();

			// The cookie is set before Navigate runs in the Loaded handler, so the first request
			// to the editor already carries the token.
			Interop.InternetSetCookie(cache.BaseUrl, "auth", cache.AuthToken);

			Loaded += (sender, e) =>
			{
				MyDebug.WriteLine("Loaded ({0}, {1}) ({2})", _browser.Width, _browser.Height, formsHost.GetSafeSize());
				_browser.Navigate(_editorUrl);
			};

			Owner = LocalApp.GetMainWindow();
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			ShowInTaskbar = false;

			// ShowDialog blocks until the window closes, which happens only after the close
			// confirmation returns OK.
			ShowDialog();
		}
	}
}
