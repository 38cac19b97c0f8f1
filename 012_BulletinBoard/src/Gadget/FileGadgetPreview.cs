/*
 * Shows a delayed preview popup for the gadget the mouse rests on, and hides it again.
 * StartPreview decides whether a gadget can be previewed. If it can, StartPreview records the
 * gadget as waiting, hooks the gadget's mouse events and starts a timer. Each mouse move restarts
 * that timer, so ShowPreviewNow runs only after the pointer has stayed still for the timeout, or
 * when it is called directly. ShowPreviewWindow then fills the shared PreviewWindow from the
 * gadget's PreviewParam on that window's dispatcher and loads either an image or a preview
 * handler. The static fields _current, _previewWindow and _waitingGadget hold the single preview
 * state, and StartDispatchThread must run before any popup is shown because it creates the popup
 * helper.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using System.IO;
using BulletinBoard.Preview;

namespace BulletinBoard.Gadget
{
    /// <summary>
    /// Mutable width and height of a preview window. ClosePreviewCore writes the window's final
    /// size back into it, so a later preview built from the same PreviewParam opens at that size.
    /// </summary>
    internal class PreviewSize
    {
        public PreviewSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }
        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Everything ShowPreviewWindow needs from a gadget, obtained through
    /// IPreviewable.GetPreviewParam. It becomes _current while its preview is on screen.
    /// </summary>
    internal class PreviewParam
    {
        public IGadget Gadget
        {
            get;
            set;
        }
     
        /// <summary>
        /// Element that the popup is positioned against when PreparePreviewWindow calls
        /// ShowGadgetPopupWindow.
        /// </summary>
        public FrameworkElement Element
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string FilePath
        {
            get;
            set;
        }

        public string ToolTipPath
        {
            get;
            set;
        }

        public PreviewSize PreviewSize
        {
            get;
            set;
        }

        /// <summary>
        /// When non-null, this element replaces the standard header of the preview window. When
        /// null, the standard header is shown and the alternative header area is emptied.
        /// </summary>
        public UIElement AlternativeHeader
        {
            get;
            set;
        }

        /// <summary>
        /// Run by ClosePreviewCore before the size is saved, and only while the preview window is
        /// visible; it may be null.
        /// </summary>
        public Action CloseAction
        {
            get;
            set;
        }
    }
    
    internal static class FileGadgetPreview
    {
        private delegate void SetIconBitmapDelegate(IntPtr hBitmap);
        private delegate void UpdateImageDelegate(FileGadget gadget, System.Drawing.Bitmap bitmap);
        private delegate void NoArgDelegate();
        private delegate void PreviewDelegate(PreviewParam param);
        
        /// <summary>
        /// Milliseconds without mouse movement before a preview opens; the same value is passed to
        /// the popup helper as its timeout.
        /// </summary>
        private const int SHOW_PREVIEW_TIMEOUT = 500;
        private const int CLOSE_PREVIEW_TIMEOUT = 500;
        
        /// <summary>
        /// PreviewParam of the preview on screen, or null when nothing is shown; ClosePreviewCore
        /// clears it.
        /// </summary>
        private static PreviewParam _current;
        /// <summary>
        /// Single preview window reused for every gadget. StartPreview creates it lazily on the
        /// calling thread, so its dispatcher belongs to that thread.
        /// </summary>
        private static PreviewWindow _previewWindow;
        private static Window _ownerWindow;
        /// <summary>
        /// Hidden window owned by the background thread; once it is set, PreviewThreadDispatcher
        /// returns its dispatcher.
        /// </summary>
        static Window _dispatchWindow;
        /// <summary>
        /// A Windows Forms timer raises Tick through the message loop of the thread that created
        /// it, which is the thread that first uses this class.
        /// </summary>
        private static System.Windows.Forms.Timer _showPreviewTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Gadget whose mouse events are hooked while the timer runs; null when nothing is waiting.
        /// </summary>
        static IGadget _waitingGadget;
        private static GadgetPopupWindow _gadgetPopupWindow;

        /// <summary>
        /// Wires the timer once; after this, only Start and Stop are used on it.
        /// </summary>
        static FileGadgetPreview()
        {
            _showPreviewTimer.Tick += new EventHandler(showPreviewTimer_Tick);
            _showPreviewTimer.Interval = SHOW_PREVIEW_TIMEOUT;
        }
               
		/// <summary>
		/// 初期化する
		/// </summary>
        public static void StartDispatchThread(Window owner)
        {
            MyDebug.WriteLine("StartDispatchThread");

            _ownerWindow = owner;

            // The popup helper is created here, so ShowGadgetPopupWindow, SetPreviewWindowPosition
            // and PreparePreviewWindow need this method to have run first. Only
            // HideGadgetPopupWindow checks for null.
            _gadgetPopupWindow = new GadgetPopupWindow(owner);

            // DispatchWindowを持つスレッドを作る
            Thread thread = new Thread(new ThreadStart(ThreadStartingPoint));
            // WPF windows need a single-threaded apartment. Making the thread a background thread
            // lets the process exit without stopping it.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 表示タイマを使っているが、Altキーが来たら直ちに表示するなど、
        /// 他の方法で起動する場合は、直ちに表示開始する。
        /// </summary>
        public static void ShowPreviewNow()
        {
            MyDebug.WriteLine("ShowPreviewNow");

            {
                // The gadget is read before StopWaiting clears the field, so the queued call still
                // knows which gadget to show.
                var gadget = _waitingGadget;
                StopWaiting();
                // Null when the timer fired after waiting had stopped, or when nothing was
                // waiting; then nothing is shown.
                if (gadget != null)
                {
                    // Until the dispatch thread has created its window, PreviewThreadDispatcher is
                    // the current thread's.
                    PreviewThreadDispatcher.BeginInvoke(
                            new NoArgDelegate(() =>
                            {
                                ShowPreviewWindow(gadget);
                            }));
                }
            }
        }

        /// <summary>
        /// プレビュー可能かどうかを事前にチェックし、
        /// プレビュー可能なら派生元にイベントを渡さないように、
        /// プレビューの準備を開始する。
        /// </summary>
        public static bool StartPreview(IGadget gadget, string previewPath, bool previewImage)
        {
            if (_previewWindow == null)
            {
                MyDebug.WriteLine("StartPreview: CreatePreviewWindow");
                // 他のプロジェクトから来た時は、スレッドが用意できてないので、
                // その場合はここで作る。
                CreatePreviewWindow();
            }
            if (_current != null && _current.Gadget != null && gadget == _current.Gadget)
            {
                // すでに表示しているガジェットなら何もせず、合意しておく
                MyDebug.WriteLine("StartPreview: Current gadget. return");
                return true;
            }
            else if (PreviewHandlerManager.HasPreviewHandler(previewPath) ||
                (previewImage && FileGadget.IsImageFileExtension(previewPath)))
            {
                // プレビューできるファイルならば、待ちを開始し、
                // プレビューできることを合意する
                MyDebug.WriteLine("StartPreview: StartWaiting");
                StartWaiting(gadget);
                return true;
            }
            else
            {
                // Anything that cannot be previewed closes an open preview and returns false.
                MyDebug.WriteLine("StartPreview: ClosePreview");
                ClosePreview();
                return false;
            }
        }

        /// <summary>
        /// マウスがカーソル上に来た場合に表示するために待ち状態に入る。
        /// プレビューできるものでないならば開始しない。
        /// </summary>
        private static void StartWaiting(IGadget gadget)
        {
            _waitingGadget = gadget;
            var element = gadget.GetFrameworkElement();
            // Both hooks are needed: movement restarts the wait and leaving abandons it.
            element.MouseMove += new MouseEventHandler(gadgetElement_MouseMove);
            element.MouseLeave += new MouseEventHandler(gadgetElement_MouseLeave);
            _showPreviewTimer.Start();
        }

        /// <summary>
        /// プレビュー待ち状態を止める
        /// </summary>
        private static void StopWaiting()
        {
            // Does nothing when no gadget is waiting, so repeated calls have no effect.
            if (_waitingGadget != null)
            {
                MyDebug.WriteLine("StopWaiting");
                var element = _waitingGadget.GetFrameworkElement();
                // Removing a newly created delegate works because delegates to the same static
                // method compare equal.
                element.MouseMove -= new MouseEventHandler(gadgetElement_MouseMove);
                element.MouseLeave -= new MouseEventHandler(gadgetElement_MouseLeave);
                _showPreviewTimer.Stop();
                _waitingGadget = null;
            }
        }

        /// <summary>
        /// プレビューが表示されていなくてもプレビューをキャンセルし、
        /// プレビューがスタンバイ中ならそれもキャンセルする。
        /// </summary>
        public static void CancelPreview()
        {
            MyDebug.WriteLine("CancelPreview");
            // Before the preview window exists there is nothing to cancel.
            if (PreviewWindowDispatcher != null)
            {
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher != PreviewWindowDispatcher)
                {
                    // 別スレッドなら別スレッドから呼ぶ
                    PreviewWindowDispatcher.Invoke(new Action(() =>
                    {
                        ClosePreviewCore();
                        StopWaiting();
                    }));
                }
                else
                {
                    ClosePreviewCore();
                    StopWaiting();
                }

            }
        }

        /// <summary>
        /// Runs on the preview window's dispatcher. It loads the gadget's PreviewParam into
        /// _current, sizes and labels the window, chooses the header, reports through isImage
        /// whether the file is an image, and then opens the popup. A gadget that is not
        /// IPreviewable makes the cast throw; the outer catch logs it and isImage stays false.
        /// </summary>
        private static void PreparePreviewWindow(IGadget gadget, ref bool isImage)
        {
            try
            {
                var previewable = (IPreviewable)gadget;
                var param = previewable.GetPreviewParam();
                ImageSource image = null;
                // A missing icon is only logged; the preview still opens without it.
                try
                {
                    image = previewable.GetIconImageSource();
                }
                catch (Exception ex2) {
                    MyDebug.WriteLine(ex2);
                }
                _current = param;

                // The size comes from the PreviewSize that ClosePreviewCore last wrote back.
                _previewWindow.Width = _current.PreviewSize.Width;
                _previewWindow.Height = _current.PreviewSize.Height;
                _previewWindow.FileName = _current.DisplayName;
                _previewWindow.FilePath = _current.FilePath;
                _previewWindow.ToolTipPath = _current.ToolTipPath;

                if (_current.AlternativeHeader != null)
                {
                    // 代替ヘッダ
                    _previewWindow.altHeader.Children.Clear();
                    _previewWindow.altHeader.Children.Add(_current.AlternativeHeader);
                    _previewWindow.altHeader.Visibility = Visibility.Visible;
                    _previewWindow.header.Visibility = Visibility.Collapsed;

                }
                else
                {
                    // 通常ヘッダ
                    _previewWindow.altHeader.Children.Clear();
                    _previewWindow.altHeader.Visibility = System.Windows.Visibility.Collapsed;
                    _previewWindow.header.Visibility = Visibility.Visible;
                }

                // Decided from the parameter's FilePath, not from the path that StartPreview
                // checked.
                isImage = FileGadget.IsImageFileExtension(_current.FilePath);
                // The argument is true when the file is not an image.
                _previewWindow.PreparePreview(!isImage);
                try
                {
                    if (image != null)
                    {
                        _previewWindow.SetImageSource(image);
                    }
                }
                catch (Exception ex) 
                { 
                    MyDebug.WriteLine(ex);
                }
                // ClosePreview is passed as the popup's close action.
                _gadgetPopupWindow.ShowGadgetPopupWindow(_previewWindow, param.Element, SHOW_PREVIEW_TIMEOUT, ClosePreview, false);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }
        
        /// <summary>
        /// Requires StartDispatchThread to have created the popup helper.
        /// </summary>
        public static void ShowGadgetPopupWindow(Window popupWindow, FrameworkElement gadgetElement, double timeout,
            Action closeAction, bool allowShift)
        {
            _gadgetPopupWindow.ShowGadgetPopupWindow(popupWindow, gadgetElement, timeout, closeAction, allowShift);
        }

        public static void HideGadgetPopupWindow()
        {
            if (_gadgetPopupWindow != null)
            {
                _gadgetPopupWindow.HidePopupWindow();
            }
        }

        /// <summary>
        /// Runs through PreviewThreadDispatcher after the wait ends. It closes any earlier preview,
        /// skips when the window reports an active preview, then prepares the window synchronously
        /// and loads the content.
        /// </summary>
        private static void ShowPreviewWindow(IGadget gadget)
        {
            MyDebug.WriteLine("ShowPreview: [{0}]", gadget);

            if (_current != null)
            {
                // When this thread is not the preview window's thread, the close is only queued.
                ClosePreview();
            }
            if (_previewWindow.IsPreviewing)
            {
                // プレビュー中ならそのままで
                MyDebug.WriteLine("Previewing. Skip this preview.");
                return;
            }

            bool isImage = false;
            // Invoke, not BeginInvoke, is needed: the lambda sets the captured isImage and
            // _current, and both are read right after it returns.
            PreviewWindowDispatcher.Invoke(new NoArgDelegate(() =>
            {
                PreparePreviewWindow(gadget, ref isImage);
            }));

            // Images are decoded straight into the window; other files go through a preview
            // handler.
            if (isImage)
            {
                DoPreviewImage(_current);
            }
            else
            {
                DoPreview(_current);
            }
            MyDebug.WriteLine("ShowPreview: End [{0}]", gadget);
        }

        private static void TestClosePreview()
        {
        }

        private static void showPreviewTimer_Tick(object sender, EventArgs e)
        {
            ShowPreviewNow();
        }

        static void gadgetElement_MouseLeave(object sender, MouseEventArgs e)
        {
            MyDebug.WriteLine("gadgetElement_MouseLeave");

            StopWaiting();
        }

        static void gadgetElement_MouseMove(object sender, MouseEventArgs e)
        {
            _showPreviewTimer.Stop();
            _showPreviewTimer.Start();
        }

        /// <summary>
        /// Runs on the caller's thread. A missing file, a missing handler or any exception
        /// collapses the preview area instead of failing.
        /// </summary>
        static void DoPreview(PreviewParam param)
        {
            try
            {
                if (File.Exists(param.FilePath))
                {
                    var handler = PreviewHandlerManager.CreatePreviewHandler(param.FilePath);
                    if (handler != null)
                    {
                        MyDebug.WriteLine("●CreatePreviewHandler");
                        _previewWindow.DoPreview(handler);
                    }
                    else
                        _previewWindow.HidePreviewArea();
                }
                else
                {
                    _previewWindow.HidePreviewArea();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                _previewWindow.HidePreviewArea();
            }
        }

        static void DoPreviewImage(PreviewParam param)
        {
            try
            {
                MyDebug.WriteLine("DoPreviewImage [{0}]", param.FilePath);
                if (File.Exists(param.FilePath))
                {
                    // The bitmap is created and assigned on the window's own dispatcher because
                    // the image control belongs to that thread.
                    _previewWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            var bmp = WpfUtility.CreateBitmapSoruceFromFile(param.FilePath);
                            _previewWindow.image.Source = bmp;
                        }));
                }
                else
                {
                    _previewWindow.HidePreviewArea();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                _previewWindow.HidePreviewArea();
            }
        }

        /// <summary>
        /// Returns a 64 by 64 icon bitmap handle for the file, or IntPtr.Zero when the image
        /// factory cannot be created or an exception occurs.
        /// </summary>
        static IntPtr ExtractIconHBITMAP(string filePath)
        {
            try
            {
                var builder = new BulletinBoard.ApiAccessor.ThumbnailBuilder();
                if (builder != null)
                {
                    if (builder.CreateImageFactory(filePath))
                    {
                        var bmp = (IntPtr)builder.ExtractIconHBITMAP(64, 64);
                        builder.ReleaseImageFactory();
                        return bmp;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Converts a GDI bitmap handle into a WPF source and deletes the handle right after, so
        /// the caller must not use the handle after this call.
        /// </summary>
        static void SetIconBitmap(IntPtr hBitmap)
        {
            var newSource =
                    System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
            Interop.DeleteObject(hBitmap);
            _previewWindow.SetImageSource(newSource);
        }

        /// <summary>
        /// Handler for the preview window's capture event. It turns the captured bitmap into the
        /// current FileGadget's image and marks that gadget as captured. Other gadget types are
        /// only logged, and nothing happens when no preview is current.
        /// </summary>
        static void CaptureEventHandler(System.Drawing.Bitmap bitmap)
        {
            if (_current != null && _current.Gadget != null)
            {
                var fileGadget = _current.Gadget as FileGadget;
                if (fileGadget != null)
                {
                    // The gadget belongs to the owner window's thread, so the update is sent there
                    // and waited for.
                    _ownerWindow.Dispatcher.Invoke(new NoArgDelegate(() =>
                    {
                        // GetHbitmap creates a new GDI handle, which DeleteObject releases once
                        // the WPF source has been built from it.
                        var hBitmap = bitmap.GetHbitmap();
                        var newSource =
                            System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                hBitmap,
                                IntPtr.Zero,
                                Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());
                        Interop.DeleteObject(hBitmap);
                        fileGadget.UpdateImage(newSource);
                        fileGadget.IsCapturedPreview = true;
                    }));
                }
                else
                {
                    MyDebug.WriteLine("CaptureEventHandler: can not capture this gadget [{0}]", _current.Gadget);
                }
            }
        }

        /// <summary>
        /// Passes the call to the popup helper created by StartDispatchThread.
        /// </summary>
        public static void SetPreviewWindowPosition(Window window)
        {
            _gadgetPopupWindow.SetPopupWindowPosition(window);
        }

        public static void GadgetToolTipOpening(IGadget gadget)
        {
            // Does nothing when no preview is open or when the tooltip belongs to the previewed
            // gadget.
            if (_current != null && gadget != _current.Gadget)
            {
                // 他のガジェットのToolTipが表示された場合は閉じる
                ClosePreview();
            }
        }

        public static void ClosePreview()
        {
            // Without a preview window, no preview can be open.
            if (PreviewWindowDispatcher != null)
            {
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher != PreviewWindowDispatcher)
                {
                    // 別のスレッドからアクセスする場合は、別タスクとして投げる
                    PreviewWindowDispatcher.BeginInvoke(new NoArgDelegate(ClosePreviewCore));
                }
                else
                {
                    ClosePreviewCore();
                }
            }
        }

        /// <summary>
        /// Runs on the preview window's thread. It acts only while the window is visible, so a
        /// second call closes nothing.
        /// </summary>
        private static void ClosePreviewCore()
        {
            if (_previewWindow != null && _previewWindow.IsVisible)
            {
                if (_current != null)
                {
                    if (_current.CloseAction != null)
                    {
                        _current.CloseAction();
                    }
                    // The size of a collapsed window is not stored, so reopening uses the last
                    // expanded size.
                    if (!_previewWindow.IsCollapsed)
                    {
                        // サイズが変更されていたら、次回最初から表示するときは
                        // そのサイズにする
                        _current.PreviewSize.Width = _previewWindow.Width;
                        _current.PreviewSize.Height = _previewWindow.Height;
                    }
                }
                // The window is moved to a far position at once, and the actual hide is queued to
                // the dispatch thread.
                _previewWindow.Left = 10000;
                _previewWindow.Top = 10000;
                PreviewThreadDispatcher.BeginInvoke(
                    new NoArgDelegate(_previewWindow.HidePreviewWindow));
                // Clearing _current lets StartPreview and ShowPreviewWindow treat the next gadget
                // as new.
                _current = null;
            }
        }

        /// <summary>
        /// Builds the single preview window on the calling thread. Showing it at a far position and
        /// then hiding it creates its native window without the window appearing or taking focus.
        /// </summary>
        static void CreatePreviewWindow()
        {
            _previewWindow = new PreviewWindow();
            _previewWindow.Left = -3000;
            _previewWindow.Top = -3000;
            _previewWindow.Owner = Application.Current.MainWindow;
            _previewWindow.ShowActivated = false;
            _previewWindow.ShowInTaskbar = false;
            _previewWindow.Show();
            _previewWindow.Visibility = System.Windows.Visibility.Hidden;
            // Capture events from the window reach CaptureEventHandler.
            _previewWindow.CaptureEventHandler += new PreviewWindow.CaptureEvent(CaptureEventHandler);
        }

        /// <summary>
        /// Entry point of the background STA thread. It creates a hidden window so the thread has a
        /// dispatcher, then pumps messages until that dispatcher shuts down. An exception is logged
        /// and ends the thread.
        /// </summary>
        static void ThreadStartingPoint()
        {
            try
            {
                MyDebug.WriteLine("ThreadStartingPoint");

                // ディスパッチ用のDispatchWindowの作成
                _dispatchWindow = new Window();
                _dispatchWindow.Left = -3000;
                _dispatchWindow.Top = -3000;
                _dispatchWindow.ShowActivated = false;
                _dispatchWindow.ShowInTaskbar = false;
                _dispatchWindow.Show();
                _dispatchWindow.Visibility = System.Windows.Visibility.Hidden;
                // Blocks here for the whole life of the thread.
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        public static void StopDispatchThread()
        {
            try
            {
                if (_previewWindow != null)
                {
                    // The close and the shutdown are queued at the same priority in this order, so
                    // the window closes before its dispatcher stops.
                    PreviewWindowDispatcher.BeginInvoke(new NoArgDelegate(_previewWindow.Close));
                    PreviewWindowDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                    // With the field null, later ClosePreview and CancelPreview calls do nothing,
                    // and StartPreview creates a new window.
                    _previewWindow = null;
                    Dispatcher.ExitAllFrames();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// The dispatch thread's dispatcher, which is separate from the preview window's own
        /// dispatcher. Until ThreadStartingPoint has created its window, the current thread's
        /// dispatcher stands in for it.
        /// </summary>
        private static Dispatcher PreviewThreadDispatcher
        {
            get
            {
                if (_dispatchWindow == null)
                    return Dispatcher.CurrentDispatcher;
                return _dispatchWindow.Dispatcher;
            }
        }

        /// <summary>
        /// Null until CreatePreviewWindow has run; callers check for null.
        /// </summary>
        private static Dispatcher PreviewWindowDispatcher
        {
            get
            {
                if (_previewWindow == null)
                    return null;
                return _previewWindow.Dispatcher;
            }
        }
    }
}
