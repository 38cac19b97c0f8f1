/*
 * Supplies the Windows taskbar thumbnail and peek images for one board, caching each as a GDI
 * bitmap handle until something invalidates it. Each request handler renders the board through
 * WpfCapture on the first request and hands back the cached handle afterwards. InvalidatePreviews,
 * the Notify setter and OnGetIcon release one or both handles so that the next request redraws.
 * The class also swaps the proxy window icon, asks before closing from the taskbar, and brings its
 * board forward when the thumbnail is activated.
 */
using System;
using Windows7Taskbar;

namespace BulletinBoard
{
    class BoardThumbnailManager : TaskbarThumbnailManager
    {
        BulletinBoardMain MainWindow;
        Board board;
        /// <summary>
        /// Cached thumbnail handle; zero means nothing is cached and the next ThumbnailRequested
        /// draws a new one.
        /// </summary>
        IntPtr thumbnailHBitmap = IntPtr.Zero;
        /// <summary>
        /// Cached peek handle, following the same zero-means-empty rule as the thumbnail.
        /// </summary>
        IntPtr peekHBitmap = IntPtr.Zero;
        bool notify;
        /// <summary>
        /// Static, so it is shared by every board's manager: while one close prompt is open, close
        /// commands from any thumbnail are swallowed.
        /// </summary>
        static bool isDisplayingMesssageBox;

        /// <summary>
        /// The base class is registered against the main window handle from LocalApp, not against
        /// the main argument.
        /// </summary>
        public BoardThumbnailManager(BulletinBoardMain main, Board board, bool register)
            : base(new System.Windows.Interop.WindowInteropHelper(LocalApp.GetMainWindow()).Handle, register)
        {
            this.MainWindow = main;
            this.board = board;

            // A failure to load the icon is only logged, so construction and the handler wiring
            // below still happen.
            try
            {
                System.Drawing.Icon icon = PublicResources.PinIcon;
                ProxyWindowForm.Icon = icon;
             }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            this.PeekRequested += new EventHandler<BitmapRequestedEventArgs>(BoardThumbnailManager_PeekRequested);
            this.ThumbnailRequested += new EventHandler<BitmapRequestedEventArgs>(BoardThumbnailManager_ThumbnailRequested);
        }

        /// <summary>
        /// The GDI handles are unmanaged, so the finalizer deletes any that are still cached.
        /// </summary>
        ~BoardThumbnailManager()
        {
            CloseBitmap();
        }

        /// <summary>
        /// When show is true, evernote picks which notify icon is shown; when show is false, the
        /// pin icon is restored.
        /// </summary>
        public void ShowNotify(bool show, bool evernote)
        {
            try
            {
                if (show)
                {
                    System.Drawing.Icon icon;
                    if (evernote)
                    {
                        icon = PublicResources.EvernoteNotifyIcon;
                    }
                    else
                    {
                        icon = PublicResources.NotifyIcon;
                    }
                    ProxyWindowForm.Icon = icon;
                }
                else
                {
                    System.Drawing.Icon icon = PublicResources.PinIcon;
                    ProxyWindowForm.Icon = icon;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        void CloseBitmap()
        {
            CloseThumbnail();
            ClosePreview();
        }

        /// <summary>
        /// The field is zeroed after deletion so the handle is never deleted twice and the next
        /// request redraws.
        /// </summary>
        void CloseThumbnail()
        {
            if (thumbnailHBitmap != IntPtr.Zero)
            {
                Interop.DeleteObject(thumbnailHBitmap);
                thumbnailHBitmap = IntPtr.Zero;
            }
        }

        void ClosePreview()
        {
            if (peekHBitmap != IntPtr.Zero)
            {
                Interop.DeleteObject(peekHBitmap);
                peekHBitmap = IntPtr.Zero;
            }
        }

        void BoardThumbnailManager_ThumbnailRequested(object sender, BitmapRequestedEventArgs e)
        {
            try
            {
                int width = e.Width;
                int height = e.Height;
                // The board's aspect ratio is fitted inside the requested box by shrinking one
                // side. For example, a 200x100 request (wh 2) with a square board (1.0) sets the
                // width to 200*(1/2), giving 100x100.
                double wh = (double)width / height;
                float boardWH = (float)(board.CacheBitmapSize.Width/board.CacheBitmapSize.Height);
                if (boardWH > wh)
                {
                    height = (int)(height * (wh / boardWH));
                }
                if (boardWH < wh)
                {
                    width = (int)(width * (boardWH / wh));
                }

                // A cached handle is returned even if the size requested now differs from the size
                // it was drawn at.
                if (thumbnailHBitmap != IntPtr.Zero)
                {
                    e.HBitmap = thumbnailHBitmap;
                }
                else
                {
                    WpfCapture wpfCapture = new WpfCapture(width, height);
                    wpfCapture.DrawRectangle(board.BorderBackground);
                    wpfCapture.DrawImage(board.GetPreviewBitmapSource(width, height));
                    thumbnailHBitmap = wpfCapture.ToHBitmap();
                    e.HBitmap = thumbnailHBitmap;
                }
              }
            catch (Exception)
            {
            }
        }

        void BoardThumbnailManager_PeekRequested(object sender, BitmapRequestedEventArgs e)
        {
            try
            {
                // Translates the board's corners to main-window coordinates and then to the
                // screen, so the peek matches the board's on-screen pixel size.
                System.Windows.Point leftTop = MainWindow.PointToScreen(board.TranslatePoint(new System.Windows.Point(0, 0), MainWindow));
                System.Windows.Point rightBottom = MainWindow.PointToScreen(board.TranslatePoint(new System.Windows.Point(board.ActualWidth, board.ActualHeight), MainWindow));
                int width = (int)(rightBottom.X - leftTop.X);
                int height = (int)(rightBottom.Y - leftTop.Y);

                if (peekHBitmap != IntPtr.Zero)
                {
                    e.HBitmap = peekHBitmap;
                }
                else
                {
                    double start = App.GetMillisecondsAfterStart();

                    WpfCapture wpfCapture = new WpfCapture(width, height);
                    wpfCapture.DrawRectangle(board.BorderBackground);
                    wpfCapture.DrawImage(board.GetCacheBitmapSource());
                    peekHBitmap = wpfCapture.ToHBitmap();
                    e.HBitmap = peekHBitmap;

                    MyDebug.WriteLine("PeekRequested : Time {0}", App.GetMillisecondsAfterStart() - start);
                }

                // The offset is taken from CurrentBoard, not from this manager's board, relative
                // to the window's top-left corner.
                System.Windows.Point leftTop2 = MainWindow.PointToScreen(MainWindow.CurrentBoard.TranslatePoint(new System.Windows.Point(0, 0), MainWindow));
                System.Windows.Point leftTop3 = MainWindow.PointToScreen(new System.Windows.Point(0, 0));
                System.Windows.Vector vector = leftTop2 - leftTop3;
                e.PreviewOffsetX = (int)vector.X;
                e.PreviewOffsetY = (int)vector.Y;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cached bitmaps are released first, so the redraws triggered by the base call render
        /// fresh content.
        /// </summary>
        public override void InvalidatePreviews()
        {
            CloseBitmap();
            base.InvalidatePreviews();
        }

        /// <summary>
        /// handled is always set to true, so the base never closes the window itself; the window
        /// closes only when the user answers Yes.
        /// </summary>
        protected override void OnSysCommandClose(ref bool handled)
        {
            if (isDisplayingMesssageBox)
            {
                MyDebug.WriteLine("Displaying message box");
                handled = true;
                return;
            }

            isDisplayingMesssageBox = true;
            System.Windows.Application.Current.MainWindow.Activate();
            if (AppMessage.AppMessageBox("ASK_CLOSE", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                LocalApp.GetMainWindow().Close();
            }
            isDisplayingMesssageBox = false;

            handled = true;
        }

        /// <summary>
        /// A minimized window is restored first, then it is brought to the foreground and this
        /// board is made current.
        /// </summary>
        protected override void OnActivateActive()
        {
            if (LocalApp.GetMainWindow().WindowState == System.Windows.WindowState.Minimized) LocalApp.GetMainWindow().WindowState = System.Windows.WindowState.Normal;
            MainWindow.SetForegroundWindow();
            MainWindow.SetCurrentBoard(board);
        }

        public Board Board
        {
            get { return board; }
        }

        public bool Notify
        {
            get { return notify; }

            // Only a real change does anything. It drops the thumbnail but keeps the peek, because
            // it calls the base InvalidatePreviews and not the override.
            set
            {
                if (notify != value)
                {
                    notify = value;
                    CloseThumbnail();
                    base.InvalidatePreviews();
                }
            }
        }

        /// <summary>
        /// For the marketplace board, the cached peek is dropped and the main window is notified
        /// before the base handles the request.
        /// </summary>
        protected override void OnGetIcon()
        {
            if (MainWindow.MarketPlaceBoard == Board)
            {
                MyDebug.WriteLine("OnGetIcon [{0}]", Board);
                ClosePreview();
                MainWindow.OnTaskbarThumbnailGetIcon(Board);
            }
            base.OnGetIcon();
        }
    }
}
