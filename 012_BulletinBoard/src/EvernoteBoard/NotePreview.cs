/*
 * Shows a delayed hover preview of a note in a popup window owned by the application's main
 * window. ShowNotePreview builds the window on first use, stores the request in _param and
 * restarts a 1.5 second timer, so each call replaces the pending request. When the timer ticks,
 * the pending request becomes _showingParam, and the popup opens only if the mouse is still over
 * the gadget and the left button is up. While a preview is showing, link navigation and the
 * context menu of the embedded viewer go to Launch and ShowNoteContextMenu, and OnClose writes the
 * window size back into the request's previewSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Windows.Interop;
using System.Xml.Linq;

using EvernoteLib;
using BulletinBoard.Gadget;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard.EvernoteBoard
{
    class NotePreview
    {
        /// <summary>
        /// showContent decides whether the window hosts a note viewer or only the header. It is
        /// read again on every tick and close, but the window layout is built only once.
        /// </summary>
        public NotePreview(bool showContent)
        {
            // A Windows Forms timer raises Tick through the message loop of the creating thread,
            // so the tick handler can touch WPF elements created on the same thread.
            _showTimer.Interval = PREVIEW_SHOW_WAIT;
            _showTimer.Tick += new EventHandler(showTimer_Tick);
            this._showContent = showContent;
        }
        private const int PREVIEW_SHOW_WAIT = 1500;
        private const int PREVIEW_CLOSE_TIMEOUT = 500;

        private System.Windows.Forms.Timer _showTimer = new System.Windows.Forms.Timer();
        bool _showContent = false;
        ResourceCache _contextMenuResource = null;

        /// <summary>
        /// Holds the arguments of one ShowNotePreview call until the timer acts on them.
        /// </summary>
        class Param
        {
            public IBulletinBoard board;
            public EvernoteCache cache;
            public NoteCache note;
            public FrameworkElement gadgetElement;
            public PreviewSize previewSize;
        }
        /// <summary>
        /// _param is the pending request and _showingParam the displayed one. A new hover therefore
        /// does not change which note the viewer handlers refer to.
        /// </summary>
        private Param _param = null;
        private Param _showingParam = null;

        private NotePreviewWindow _previewWindow = null;
        private EvernoteLib.NoteViewer _noteViewer = null;
        private FileGadgetContextMenu _contextMenu = null;

        public void ShowNotePreview(IBulletinBoard board, EvernoteCache cache, NoteCache note, FrameworkElement gadgetElement, PreviewSize previewSize)
        {
            // The window is created once and reused. OnClose hides it by moving it off-screen
            // rather than closing it.
            if (_previewWindow == null)
            {
                _previewWindow = new NotePreviewWindow();
                _previewWindow.Owner = System.Windows.Application.Current.MainWindow;

                if (_showContent)
                {
                    _contextMenu = new FileGadgetContextMenu();
                    _contextMenu.menuOpen.Click += menuOpen_Click;
                    _contextMenu.menuOpenLocation.Visibility = Visibility.Collapsed;

                    _noteViewer = new EvernoteLib.NoteViewer();
                    _previewWindow.formsHost.Child = _noteViewer;
                    _noteViewer.ContextMenuShowing += noteViewer_ContextMenuShowing;
                    _noteViewer.ExtendedNavigating += noteViewer_ExtendedNavigating;
                    _noteViewer.ExtendedNewWindow += noteViewer_ExtendedNewWindow;
                }
                else
                {
                    // Without content, the window shrinks to the height of the header alone.
                    _previewWindow.formsHost.Visibility = Visibility.Collapsed;
                    _previewWindow.SizeToContent = SizeToContent.Height;
                    _previewWindow.MinHeight = 0;
                }

                // Subscribed inside the null check, so the handler is added once per created
                // window.
                System.Windows.Application.Current.MainWindow.Closing += MainWindow_Closing;
            }

            Param param = new Param();
            param.board = board;
            param.cache = cache;
            param.note = note;
            param.gadgetElement = gadgetElement;
            param.previewSize = previewSize;
            _param = param;

            // Stop then Start restarts the full interval. For example, hovers at 0 ms and 1000 ms
            // show only the second note, at about 2500 ms.
            _showTimer.Stop();
            _showTimer.Start();

            MyDebug.WriteLine("ShowNotePreview [{0}]", note.HtmlPath);
        }

        void noteViewer_ExtendedNewWindow(object sender, ExtendedBrowser.WebBrowserExtendedNavigatingEventArgs e)
        {
            MyDebug.WriteLine("NoteViewer_ExtendedNewWindow [{0}] -> [{1}]", _noteViewer.Url, e.Url);
            // Navigation to the note's own page (compared case-insensitively) is allowed. Any
            // other URL is cancelled and handed to Launch.
            if (string.Compare(e.Url, _noteViewer.NotePath, true) != 0)
            {
                Launch(_showingParam, e.Url);
                e.Cancel = true;
            }
        }

        void noteViewer_ExtendedNavigating(object sender, ExtendedBrowser.WebBrowserExtendedNavigatingEventArgs e)
        {
            MyDebug.WriteLine("NoteViewer_ExtendedNavigating [{0}] -> [{1}]", _noteViewer.Url, e.Url);
            if (string.Compare(e.Url, _noteViewer.NotePath, true) != 0)
            {
                Launch(_showingParam, e.Url);
                e.Cancel = true;
            }
        }

        void noteViewer_ContextMenuShowing(object sender, ExtendedBrowser.WebBrowserContextMenuShowingEventArgs e)
        {
            // The browser's own menu is always suppressed, even when no replacement menu is shown.
            e.Cancel = true;

            MyDebug.WriteLine("noteViewer_ContextMenuShowing");
            if (_showingParam != null)
            {
                ShowNoteContextMenu(_showingParam, e);
            }
        }

        /// <summary>
        /// A URL opens with its default handler. Anything else is treated as a resource file path
        /// whose parent folder name is the resource hash, so "x/abc/img.png" gives hash "abc". A
        /// modifiable cache opens a local copy; otherwise the resource is downloaded. Exceptions
        /// are logged and swallowed.
        /// </summary>
        private void Launch(Param param, string url)
        {
            try
            {
                if (Utility.IsUrl(url))
                {
                    System.Diagnostics.Process.Start(url);
                }
                else
                {
                    string path = url;
                    string dirPath = Path.GetDirectoryName(path);
                    string hash = Path.GetFileName(dirPath);
                    ResourceCache resource = param.note.GetResourceFromHash(hash);
                    if (param.cache.IsModifiable)
                    {
                        string copyPath = resource.GetOrCreateCopyPath();
                        MyDebug.WriteLine("Launch resource [{0}] path [{1}]",
                            resource.FileName, copyPath);
                        ApiHelper.ShellExecuteFile(copyPath, null);
                    }
                    else
                    {
                        EvernoteBoardCommon.DownloadResource(resource);
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        void ShowNoteContextMenu(Param param, ExtendedBrowser.WebBrowserContextMenuShowingEventArgs e)
        {
            try
            {
                // Resource menus are offered only for modifiable caches.
                if (!param.cache.IsModifiable)
                    return;

                string path = null;
                // Src is preferred over Href, so an image inside a link resolves to the image's
                // resource.
                if (!string.IsNullOrEmpty(e.Src))
                    path = e.Src;
                else if (!string.IsNullOrEmpty(e.Href))
                    path = e.Href;

                if (string.IsNullOrEmpty(path))
                {
                    MyDebug.WriteLine("ShowNoteContextMenu: path not found");
                    return;
                }

                string dirPath = Path.GetDirectoryName(path);
                string hash = Path.GetFileName(dirPath);
                ResourceCache resource = param.note.GetResourceFromHash(hash);
                MyDebug.WriteLine("ShowNoteContextMenu: path [{0}] hash [{1}] resource [{2}]",
                    path, hash, resource.FileName);

                // Kept so menuOpen_Click knows which resource the open menu refers to.
                _contextMenuResource = resource;
                // GetOrCreateCopyPath is passed uninvoked, as a delegate, rather than as a
                // computed path.
                _contextMenu.UpdateOpenWith(Path.GetExtension(resource.Path), resource.GetOrCreateCopyPath);
                ContextMenuService.SetPlacement(_contextMenu, System.Windows.Controls.Primitives.PlacementMode.Mouse);
                _contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            if (_contextMenuResource != null)
            {
                string copyPath = _contextMenuResource.GetOrCreateCopyPath();
                MyDebug.WriteLine("menuOpen_Click resource [{0}] path [{1}]", _contextMenuResource.FileName, copyPath);
                ApiHelper.ShellExecuteFile(copyPath, null);
            }
        }

        /// <summary>
        /// Drops only the pending request. A preview that is already showing stays open.
        /// </summary>
        public void Cancel()
        {
            _param = null;
            _showTimer.Stop();
        }

        bool IsMouseOnElement()
        {
            // The position is relative to the gadget. The strict comparisons treat the edges and
            // points outside its bounds as not inside.
            Point pt = Mouse.GetPosition(_showingParam.gadgetElement);
            bool isInside = (0 < pt.X && 0 < pt.Y && pt.X < _showingParam.gadgetElement.ActualWidth && pt.Y < _showingParam.gadgetElement.ActualHeight);
            if (!isInside)
            {
                MyDebug.WriteLine("IsMouseOnElement false pt ({0}, {1}) size ({2}, {3})",
                    pt.X, pt.Y, _showingParam.gadgetElement.ActualWidth, _showingParam.gadgetElement.ActualHeight);
            }
            return isInside;
        }

        void showTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // _param is null after Cancel, or when the pending request was already taken by an
                // earlier tick.
                if (_param != null)
                {
                    // The request becomes the showing one before the mouse checks. It stays in
                    // _showingParam even when no popup is opened.
                    _showingParam = _param;
                    _param = null;
                    
                    string path = _showingParam.note.HtmlPath;
                    MyDebug.WriteLine("ShowNotePreview: Timer Tick [{0}] size ({1})", path, _previewWindow.GetSafeSize());

                    if (IsMouseOnElement())
                    {
                        if (Mouse.LeftButton == MouseButtonState.Pressed)
                        {
                            MyDebug.WriteLine(" Mouse is presssed");
                            // Returning here skips the Stop after the try block. The timer ticks
                            // once more, finds _param null, logs, and stops.
                            return;
                        }

                        // A zero dimension means no saved size, so the window keeps its current
                        // size. Height is applied only with content, because otherwise the window
                        // sizes its height to the header.
                        if (_showingParam.previewSize.Width != 0 && _showingParam.previewSize.Height != 0)
                        {
                            _previewWindow.Width = _showingParam.previewSize.Width;
                            if (this._showContent)
                                _previewWindow.Height = _showingParam.previewSize.Height;
                        }

                        NotePreviewHeader header = new NotePreviewHeader(_showingParam.cache, _showingParam.note, null);
                        // The header is rebuilt for each shown note, replacing the previous one.
                        _previewWindow.header.Children.Clear();
                        _previewWindow.header.Children.Add(header);

                        if (_showContent)
                            _noteViewer.ShowNote(path);

                        // OnClose is passed as the callback that runs when the popup closes.
                        _showingParam.board.ShowGadgetPopupWindow(_previewWindow, _showingParam.gadgetElement,
                            500, OnClose, true);
                    }
                }
                else
                {
                    MyDebug.WriteLine("ShowNotePreview: Timer Tick. param is null");
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }

            // Stopping after each handled tick makes the timer act as a one-shot delay.
            _showTimer.Stop();
        }

        private void OnClose()
        {
            MyDebug.WriteLine("NotePreview: Close");
            if (_showingParam != null)
            {
                _showingParam.previewSize.Width = _previewWindow.Width;
                if (_showContent)
                    _showingParam.previewSize.Height = _previewWindow.Height;
                _showingParam = null;
            }
            // Moving the window far off-screen hides it while keeping it alive for reuse.
            _previewWindow.Left = 10000;
            _previewWindow.Top = 10000;
        }

        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_previewWindow != null)
            {
                // After this, the fields are null, so a later ShowNotePreview would build a fresh
                // window and viewer.
                _previewWindow.Close();
                _previewWindow = null;

                _noteViewer = null;
            }
        }
    }
}
