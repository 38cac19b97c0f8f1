/*
 * Shows a frozen screenshot of the virtual screen (or only the secondary display when
 * VegaSettings.IsHome holds and a secondary rectangle exists), lets the user drag or pick a
 * rectangle on it, and flies the selection onto the main window's current board as a gadget.
 * ShowCaptureWindow must run first: it captures the screen, sizes the window and grid, builds the
 * selection brush, finds the top window, places the ClippingTool and selects an initial rectangle.
 * Mouse handlers feed SetMousePointStart, Update and Finish, which store ClipRect and build a
 * pending Clip through ClippingRectSelected; SelectRect does the same for rectangles chosen in
 * code. Clipping runs GetTargetPoint to pick a landing point and size, StartClipAnimation to move
 * and scale the clip, then Clipped adds it to the board while the window fades and closes.
 */
namespace BulletinBoard.Clipping
{
    using BulletinBoard.ApiAccessor;
    using BulletinBoard.Input;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Interop;
    using BulletinBoard.ClipLib;
    using System.Windows.Media.Effects;
    using BulletinBoard.Vega;

    /// <summary>
    /// ClippingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ClippingWindow : Window
    {
		/// <summary>
		/// SelectInitialRect multiplies the default display's width and height by this and by twice
		/// this, so the first selection spans the middle ninth of that display.
		/// </summary>
		const double DefaultSelectionRatio = 1.0 / 3.0;

		/// <summary>
		/// Win32 values for FindTopWindow: next window in z-order and owner window for GetWindow,
		/// the style index for GetWindowLong, and the border style bit.
		/// </summary>
		private const uint GW_HWNDNEXT = 2;
		private const uint GW_OWNER = 4;
		private const int GWL_STYLE = -16;
		private const int WS_BORDER = 0x00800000;

		// ウィンドウサイズ
		public System.Windows.Rect _windowRect;
        /// <summary>
        /// Position saved by MoveMainWindow(true) so MoveMainWindow(false) can put the main window
        /// back; isHideMainWindow makes the restore happen only after a save.
        /// </summary>
        private System.Windows.Point MainWindowPoint;
		private bool isHideMainWindow = false;

		private BulletinBoardMain _main;
		private ClippingTool _clippingTool;

		/// <summary>
		/// Set by FindTopWindow when the window is shown; SelectTopWindow gives up when it is
		/// IntPtr.Zero, and SetWindowInfo passes it to IEUrl.
		/// </summary>
		public IntPtr topWnd;
		public System.Windows.Rect _topWndRect;
		/// <summary>
		/// Display area in window coordinates used to lay out the initial selection and the tool:
		/// the secondary display in the home-board path, otherwise the monitor under the mouse from
		/// DefaultDisplayRect.
		/// </summary>
		public System.Windows.Rect _defaultDisplayRect;

		/// <summary>
		/// 矩形の開始点を保持する。
		/// </summary>
		public System.Windows.Point DownPoint { get; set; }
		/// <summary>
		/// 矩形作成のための終了点を記憶する。
		/// </summary>
		public System.Windows.Point UpPoint { get; set; }
		/// <summary>
		/// ClipRect in pixel
		/// </summary>
		public System.Windows.Rect ScreenClipRect { get; set; }

		// ClipRect in user coordinate
		public System.Windows.Rect ClipRect { get; set; }

        // Capture Area with user coordinate
		public System.Windows.Rect CaptureAreaRect { get; set; }

		public string Url { get; private set; }

        // Capture Area offset
        /// <summary>
        /// キャプチャー領域のオフセット取得
        /// </summary>
        private System.Windows.Vector CaptureAreaOffset
        {
            // Subtracting the capture area's top-left from the origin and negating yields that
            // top-left as a vector, e.g. CaptureAreaRect at (-1280, 0) gives (-1280, 0).
            get
            {
                // 全ディスプレイのセカンダリおよびすべてのプライマリ領域システム座標
                System.Windows.Point PrimaryPoint = new Point(0.0, 0.0);
                // System.Drawing.Bitmapの原点
                System.Windows.Vector PointBitmap = CaptureAreaRect.TopLeft - new System.Windows.Point(0.0, 0.0);

                // Bitmapの原点をプライマリの座標系に直す
                PrimaryPoint -= PointBitmap;

                return new Vector(-PrimaryPoint.X, -PrimaryPoint.Y);
            }
        }

        private System.Windows.Vector CaptureAreaImageOffset
        {
            get
            {
                System.Windows.Point PrimaryPoint = new Point(0.0, 0.0);
                // Same calculation on the virtual screen's pixel origin, so the result is that
                // origin, e.g. (-1920, 0) when a monitor sits left of the primary; callers
                // subtract it to turn screen pixels into pixels of the captured bitmap.
                System.Windows.Vector PointBitmap = new Point((double)this._windowScreenRect.X, (double)_windowScreenRect.Y) - new System.Windows.Point(0.0, 0.0);

                PrimaryPoint -= PointBitmap;

                return new Vector(-PrimaryPoint.X, -PrimaryPoint.Y);
            }
        }

        // Target position and size on canvas
		/// <summary>
		/// クリップ描画開始位置
		/// </summary>
		public System.Windows.Point TargetPoint { get; set; }
		/// <summary>
		/// クリップサイズ
		/// </summary>
		public System.Windows.Size TargetSize { get; set; }
		/// <summary>
		/// キャンバス上に置くクリップパー領域サイズ
		/// </summary>
		public System.Windows.Size TargetSizeOnCanvas { get; set; }
		// トップウィンドウの検索で無視するウィンドウ
		private List<IntPtr> IgnoreWindowList;

		/// <summary>
		/// Clip animation duration bounds in milliseconds; the static constructor may replace them
		/// and StartClipAnimation interpolates between them.
		/// </summary>
		private static int _animationDurationMin = 200;
		private static int _animationDurationMax = 500;

        static ClippingWindow()
		{
			// A missing key keeps the defaults; any exception, such as a value whose stored type
			// makes the int cast throw, is only logged and the defaults stay.
			try
			{
				// レジストリから値を取得
				using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard"))
				{
					if (key != null)
					{
						_animationDurationMin = (int)key.GetValue("ClippingAnimationDurationMin", _animationDurationMin);
						_animationDurationMax = (int)key.GetValue("ClippingAnimationDurationMax", _animationDurationMax);
					}
				}
			}
			catch (Exception ex) { MyDebug.WriteLine(ex); }

			MyDebug.WriteLine("Clipping animation duration min [{0}] max [{1}]", _animationDurationMin, _animationDurationMax);
		}

		/// <summary>
		/// The ignore list holds this application's window handle and windows looked up by class
		/// name; FindTopWindow skips every handle in it.
		/// </summary>
		public ClippingWindow()
		{
			// ウィンドウを無視する
			IgnoreWindowList = new List<IntPtr> 
			{
				BulletinBoard.LocalApp.GetWindowHandle(), // メインウィンドウ
				Interop.FindWindow("Shell_TrayWnd", null), // タスクバー
				Interop.FindWindow("Progman", null), // デスクトップ
				Interop.FindWindow("toswndctlBtnClass", null) // Vega用ツール
			};
			// Stays Empty until ShowCaptureWindow sets it to the whole virtual screen in WPF
			// units.
			_windowRect = System.Windows.Rect.Empty;

			InitializeComponent();
			this.MouseLeftButtonDown += new MouseButtonEventHandler(imageCapture_MouseLeftButtonDown);
			this.MouseLeftButtonUp += new MouseButtonEventHandler(imageCapture_MouseLeftButtonUp);
			this.KeyDown += new KeyEventHandler(imageCapture_KeyDown);
			this.MouseMove += new MouseEventHandler(imageCapture_MouseMove);
			// タッチ時の移動遅延を無効にする
			this.SourceInitialized += (s, e) => Interop.DisableFlick(this);
		}

		/// <summary>
		/// Escape cancels without clipping: CloseCaptureWindow closes the tool, shows the main
		/// window and closes this one.
		/// </summary>
		void imageCapture_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.CloseCaptureWindow();
			}
		}

		void imageCapture_MouseMove(object sender, MouseEventArgs e)
		{
			// rectSelection is visible only between button-down and button-up, so this tracks the
			// rubber band only during a drag; it is also skipped while ClipTopWindow runs.
			// SetMousePointUpdate recomputes the size reset here.
			if (rectSelection.IsVisible && _isCapturingTopWindow == false)
			{
				rectSelection.Width = 0;
				rectSelection.Height = 0;
				SetMousePointUpdate(e.GetPosition(gridRoot));
			}
		}

		void imageCapture_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The release position, in the same gridRoot coordinates as the press, ends the drag.
			SetMousePointFinish(e.GetPosition(this.gridRoot));
		}

		void imageCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// マルチタッチクリップ対応
			BoardTouchFactory.IsTouch = (null != e.StylusDevice) ? true : false;

			// A press over the visible main window starts the fade-out, yet the method still goes
			// on to begin a new selection.
			Point pos = e.GetPosition(this._main);
			if (WpfUtility.PointOnElement(this._main, pos) && this._main.IsVisible)
			{
				// メインウィンドウ上がクリックされた場合は閉じるアニメーションを開始する
				StartCloseAnimation();
			}
			// Removing the previous pending Clip keeps at most one on the canvas.
			if (null != this._newClip)
			{
				this.canvasRoot.Children.Remove(this._newClip);
				this._newClip = null;
			}
			SetMousePointStart(e.GetPosition(this.gridRoot));
			this.rectSelection.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 前回の矩形選択をキャンセルして、新たな矩形選択を開始する
		/// </summary>
		/// <param name="startPoint"></param>
		void SetMousePointStart(System.Windows.Point startPoint)
		{
			// 矩形選択説明を削除
			InstractionGrid.Visibility = Visibility.Hidden;
			// 前回の矩形選択をキャンセルして、新たな矩形選択を開始する
			Mouse.Capture(this.imageCapture);
			// DownPoint is the anchor that SetMousePointUpdate and SetMousePointFinish measure
			// from; mouse capture on imageCapture keeps move and up events coming while the
			// pointer leaves it.
			this.rectSelection.Visibility = Visibility.Visible;
			this.DownPoint = startPoint;
			Canvas.SetLeft(this.rectSelection, startPoint.X);
			Canvas.SetTop(this.rectSelection, startPoint.Y);
			this.rectSelection.Width = 0;
			this.rectSelection.Height = 0;
		}

		void SetMousePointUpdate(System.Windows.Point updatePoint)
		{
			// Min and Max let a drag go in any direction: anchor (100, 80) dragged to (40, 120)
			// gives left 40, top 80, width 60, height 40.
			double left = Math.Min(this.DownPoint.X, updatePoint.X);
			double top = Math.Min(this.DownPoint.Y, updatePoint.Y);
			double right = Math.Max(this.DownPoint.X, updatePoint.X);
			double bottom = Math.Max(this.DownPoint.Y, updatePoint.Y);
			Canvas.SetLeft(this.rectSelection, left);
			Canvas.SetTop(this.rectSelection, top);
			this.rectSelection.Width = right - left;
			this.rectSelection.Height = bottom - top;

			System.Windows.Point upperLeft = new Point(left, top);
			System.Windows.Point lowerRight = new Point(right, bottom);
			this.ClipRect = new Rect(upperLeft, lowerRight);
			MyDebug.WriteLine("SetMousePointUpdate After Rect({0})", this.ClipRect);

			// _selectionRect keeps this rectangle for SelectSelection; the brush receives the
			// image offset so the band shows the matching part of the screenshot.
			_selectionRect = new Rect(this.ClipRect.TopLeft, this.ClipRect.Size);
			_selectionBrush.SetSelection(this, _selectionRect, this.CaptureAreaImageOffset);
		}

		// clipping window 位置に関する情報をセットする
		void SetMousePointFinish(System.Windows.Point finPoint)
		{
			// The midpoint of press and release is where SetWindowInfo looks up the URL and title
			// of the window underneath.
			System.Windows.Point center = new Point();
			center.X = (finPoint.X + this.DownPoint.X) / 2;
			center.Y = (finPoint.Y + DownPoint.Y) / 2;
			SetWindowInfo(center);

			this.UpPoint = finPoint;
			// 最後のクリック矩形を確定する
			Mouse.Capture(null);
			// ClippingRectSelected reads ClipRect as last set by SetMousePointUpdate, not finPoint
			// itself; the tool's buttons are refreshed once the new Clip exists.
			ClippingRectSelected();
			_clippingTool.UpdateButtons();

			this.rectSelection.Visibility = Visibility.Hidden;
		}

		void SetWindowInfo(System.Windows.Point center)
		{
			// The point goes to screen coordinates, truncated to int, and is handed with topWnd to
			// IEUrl; Url and this window's Title are overwritten with what it reports, and Clipped
			// copies them into the gadget.
			System.Windows.Point centerscreen = this.PointToScreen(center);
			ClippingLib.IEUrl ieUrl = new ClippingLib.IEUrl((int)centerscreen.X, (int)centerscreen.Y, topWnd);
			this.Url = ieUrl.GetUrl();
			this.Title = ieUrl.GetTitle();
			MyDebug.WriteLine("Center [{0}]. URL [{1}] Title [{2}]",
				centerscreen, this.Url, this.Title);
		}

		void ClippingRectSelected()
		{
			System.Windows.Rect clipRect = this.ClipRect;
			MyDebug.WriteLine("ClippingRectSelected Before Rect({0}) CaptureAreaOffset({1})", clipRect, this.CaptureAreaOffset.ToString());

			// The copy of the screenshot is made on first use and shared by every later Clip; the
			// object cast forces a reference comparison.
			if (null == (object)this._clipCapture)
			{
				this._clipCapture = CloneCapture();
			}

			// 編集している画像のモニター画像との解像度の比
			double horizontalScale = ((BitmapSource)this.imageCapture.Source).DpiX / ((BitmapSource)this._clipCapture).DpiX;
			// DPI ratios between the displayed screenshot and its re-decoded copy, which may
			// report a different DPI; both are 1.0 when they match, and Clip uses them to scale.
			double verticalScale = ((BitmapSource)this.imageCapture.Source).DpiY / ((BitmapSource)this._clipCapture).DpiY;

			// 切取矩形を取得する。
			Clip clip = new Clip(_clipCapture, clipRect, this.canvasRoot, this.CaptureAreaImageOffset, this.InstractionGrid, horizontalScale, verticalScale);

			MyDebug.WriteLine("ClippingRectSelected After  Rect({0})", clip.ClipRect);

			// _newClip is the pending selection; the Clip's Clipped event reaches clip_Clipped,
			// which animates it toward the board.
			this._newClip = clip;
			clip.Clipped += new Action<Clip>(clip_Clipped);
		}

		/// <summary>
		/// キャプチャした Bitmap のコピーを返す
		/// </summary>
        public System.Windows.Media.Imaging.BitmapSource CloneCapture()
        {
            // Encodes the displayed screenshot as BMP into memory and decodes a new BitmapImage
            // from it, so the result is a separate image from imageCapture.Source.
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imageCapture.Source));

            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            // Save leaves the stream at its end; rewinding lets the decoder read from the first
            // byte.
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();

            return bitmap;
		}

		private void SelectInitialRect()
		{
			// For a display at (0, 0) of 1920 x 1080 this gives upper-left (640, 360) and
			// lower-right (1280, 720).
			Point upperLeft = new Point(Math.Floor(_defaultDisplayRect.X + _defaultDisplayRect.Width * DefaultSelectionRatio),
				Math.Floor(_defaultDisplayRect.Y + _defaultDisplayRect.Height * DefaultSelectionRatio));
			Point lowerRight = new Point(Math.Floor(_defaultDisplayRect.X + _defaultDisplayRect.Width * DefaultSelectionRatio * 2),
				Math.Floor(_defaultDisplayRect.Y + _defaultDisplayRect.Height * DefaultSelectionRatio * 2));
			// 96 / DPI is one device pixel in WPF units; flooring by it snaps both corners to
			// whole device pixels, e.g. at 144 DPI 640 stays floor(960) * 0.667 = 640.
			double scaleX = 96.0 / DeviceHelper.DpiX;
			double scaleY = 96.0 / DeviceHelper.DpiY;
            // Math.Floor を使う理由：負数だとただの減算と結果がちがうので。結果は同じだが安全のためこうする
			upperLeft = new System.Windows.Point(Math.Floor(upperLeft.X / scaleX) * scaleX, Math.Floor(upperLeft.Y / scaleY) * scaleY);
			lowerRight = new System.Windows.Point(Math.Floor(lowerRight.X / scaleX) * scaleX, Math.Floor(lowerRight.Y / scaleY) * scaleY);

			System.Windows.Rect initialRect = new Rect(upperLeft, lowerRight);

			// ツール位置の調整もかねて
			double top = 0;
			// top is the bottom offset for InstractionGrid, chosen so its bottom edge meets the
			// selection's top edge: with display and window 1080 high at Y 0, both branches give
			// 1080 - 360 = 720, i.e. y = 360.
			if (VegaSettings.IsHome)
			{
				top = this._defaultDisplayRect.Bottom - initialRect.Height;
			}
			else
			{
				top = this._defaultDisplayRect.Height - initialRect.Height + (this.Height - this._defaultDisplayRect.Height - this._defaultDisplayRect.Y);
			}

			InstractionGrid.Visibility = Visibility.Visible;
			Canvas.SetBottom(InstractionGrid, top);
			Canvas.SetLeft(InstractionGrid, lowerRight.X);
			// SelectRect builds the first Clip; _selectionRect is set afterwards so
			// SelectSelection returns to this rectangle.
			SelectRect(initialRect);
			_clippingTool.UpdateButtons();
			_selectionRect = initialRect;
		}

		/// <summary>
		/// Rectangle SelectSelection returns to; set by drags, by the initial selection, and by
		/// SelectTopWindow to the pending clip's rectangle before it switches.
		/// </summary>
		public Rect _selectionRect;

		/// <summary>
		/// トップウィンドウの矩形を選択
		/// </summary>
		public bool SelectTopWindow()
		{
			// GetClientRect gives only the client size; ClientToScreen of (0, 0) supplies its
			// screen top-left, which the image offset turns into captured-bitmap pixels.
			if (topWnd == IntPtr.Zero) { return false; }
			Interop.GetClientRect(topWnd, out _topWndRect);
			Interop.POINT pt = new Interop.POINT();
			Interop.ClientToScreen(topWnd, ref pt);
			pt.x = pt.x - (int)CaptureAreaImageOffset.X;
			pt.y = pt.y - (int)CaptureAreaImageOffset.Y;

			if (MyDebug.IsDebug)
			{
				StringBuilder wt = new StringBuilder(4132);
				Interop.GetWindowText(topWnd, wt, wt.Capacity);
				MyDebug.WriteLine("Top Window({0}) Point({1}) clientRect({2})"
					, wt.ToString()
					, new System.Windows.Point(pt.x, pt.y), _topWndRect);
			}

			// Pixels become WPF units: 150 px at 144 DPI is 100 units.
			double scale_x = 96.0 / DeviceHelper.DpiX;
			double scale_y = 96.0 / DeviceHelper.DpiY;

			double left = pt.x * scale_x;
			double top = pt.y * scale_y;
			double right = left + _topWndRect.Width * scale_x;
			double bottom = top + _topWndRect.Height * scale_y;

			// Needs a pending _newClip; its rectangle is kept as _selectionRect so SelectSelection
			// can go back to it after the top window is chosen.
			_selectionRect = this._newClip.ClipRect;
			SelectRect(new System.Windows.Rect(new Point(left, top), new System.Windows.Point(right, bottom)));
			return true;
		}

		/// <summary>
		/// 保存した座標に矩形を選択する。
		/// </summary>
		public void SelectSelection()
		{
			SelectRect(_selectionRect);
		}

		// Clip を全解除し、引数のrect にclip を表示する
		void SelectRect(System.Windows.Rect setRect)
		{
			// Replaces the pending Clip with one for setRect, after looking up URL and title at
			// its centre.
			this.ClipRect = setRect;
			if (null != this._newClip)
			{
				this.canvasRoot.Children.Remove(this._newClip);
				this._newClip = null;
			}
			System.Windows.Point center = new Point();
			center.X = setRect.X + setRect.Width / 2;
			center.Y = setRect.Y + setRect.Height / 2;
			SetWindowInfo(center);
			ClippingRectSelected();
		}

		private ClipSelectionBrush _selectionBrush;

        public Clip _newClip;
		/// <summary>
		/// アニメーションアプリケーション
		/// </summary>
		/// <param name="clip"></param>
		void clip_Clipped(Clip clip)
		{
			// clip.Velocity sets the flight direction; _newClip is cleared so the next press does
			// not remove the clip still flying.
			if (null != (object)clip)
			{
				StartClipAnimation(clip, GetTargetPoint(clip, clip.Velocity));
			}
			this._newClip = null;
		}

		/// <summary>
		/// 現在選択中の矩形がある場合はクリップを行う。
		/// </summary>
		public void ClipCurrentSelection()
		{
			// The direction runs from the secondary display's centre toward the primary's;
			// UpdateLayout makes ActualWidth and ActualHeight valid for GetTargetPoint. With no
			// pending clip the window just closes and the main window reappears.
			if (null != this._newClip)
			{
				Rect primaryrect = VegaSettings.PrimaryDisplayRect;
				Rect secondaryrect = VegaSettings.SecondaryDisplayRect;
				System.Windows.Point primarycenter = primaryrect.TopLeft + (primaryrect.BottomRight - primaryrect.TopLeft) * 0.5;
				System.Windows.Point secondarycenter = secondaryrect.TopLeft + (secondaryrect.BottomRight - secondaryrect.TopLeft) * 0.5;

				System.Windows.Vector velocity = primarycenter - secondarycenter;
				this._newClip.UpdateLayout();
				StartClipAnimation(this._newClip, GetTargetPoint(this._newClip, velocity));
				this._newClip = null;
			}
			else
			{
				this.ShowMainWindow();
				this.Close();
			}
		}

        /// <summary>
        /// トップウィンドウの矩形を選択してクリップする
        /// </summary>
        public void ClipTopWindow()
        {
            // The flag stops MouseMove from redrawing the band while the top window is selected
            // and clipped, and is cleared afterwards.
            _isCapturingTopWindow = true;
            if(this.SelectTopWindow())
            {
                ClipCurrentSelection();
            }
            _isCapturingTopWindow = false;
        }

		/// <summary>
		/// Caps the gadget at half the board's width and height as seen from this window, shrinking
		/// both sides by the smaller factor. At 96 DPI with a 1600 x 900 board and a 1000 x 300
		/// clip, xScale is 0.8 and yScale stays 1.0, giving 800 x 240. Since the factors start at
		/// DPI / 96, an unclamped clip at 144 DPI is multiplied by 1.5; sizeOnCanvas divides that
		/// factor back out.
		/// </summary>
		private void AdjustGadgetSize(ref System.Windows.Size gadgetDefaultSize, out System.Windows.Size sizeOnCanvas)
		{
			// ここのcanvasは new Board.GetBoardCanvas()
			double xScale = DeviceHelper.DpiX / 96.0;
			double yScale = DeviceHelper.DpiY / 96.0;
			Board board = this._main.CurrentBoard;
			Canvas canvas = this._main.CurrentBoard.GetBoardCanvas();
			Point upperLeft = board.TranslatePoint(new Point(0.0, 0.0), this);
			Point lowerRight = board.TranslatePoint(new Point(board.ActualWidth, board.ActualHeight), this);
			double maxWidht = (lowerRight.X - upperLeft.X) / 2.0;
			double maxHeight = (lowerRight.Y - upperLeft.Y) / 2.0;
			if ((gadgetDefaultSize.Width > 0.0) && (gadgetDefaultSize.Width > maxWidht))
			{
				xScale = maxWidht / gadgetDefaultSize.Width;
			}
			if ((gadgetDefaultSize.Width > 0.0) && (gadgetDefaultSize.Height > maxHeight))
			{
				yScale = maxHeight / gadgetDefaultSize.Height;
			}
			if ((1.0 != xScale) || (1.0 != yScale))
			{
				double scale = (xScale < yScale) ? xScale : yScale;
				gadgetDefaultSize.Width = gadgetDefaultSize.Width * scale;
				gadgetDefaultSize.Height = gadgetDefaultSize.Height * scale;
			}
			sizeOnCanvas = new System.Windows.Size((gadgetDefaultSize.Width / (DeviceHelper.DpiX / 96.0)), (gadgetDefaultSize.Height / (DeviceHelper.DpiY / 96.0)));
		}

		/// <summary>
		/// Reads URL and title at the clip's centre, cuts the image from the screenshot, shows the
		/// main window and adds the gadget at TargetPoint and TargetSize from GetTargetPoint;
		/// GetClip returns null for an empty rectangle.
		/// </summary>
		private void Clipped(Clip clip)
		{
			ClippingGadgetCreateParam param = new ClippingGadgetCreateParam();
			System.Windows.Point point = new Point();
			point.X = clip.ClipRect.Left + (clip.Width / 2.0);
			point.Y = clip.ClipRect.Top + (clip.Height / 2.0);
			SetWindowInfo(point);
			param.Image = this.GetClip(clip.ClipRect);
			param.Url = this.Url;
			param.Title = this.Title;
			param.DateTime = DateTime.Now;
			this.ShowMainWindow();
			Board board = this._main.CurrentBoard;
			board.AddClip(param, this.TargetPoint, this.TargetSize);
		}

		private System.Windows.Point GetTargetPoint(Clip clip, System.Windows.Vector velocity)
		{
			// The pin position for the clip's size is the reference point moved and scaled around;
			// startPoint is that pin in board coordinates.
			System.Windows.Size clipSize = new Size(clip.ActualWidth, clip.ActualHeight);
			System.Windows.Point pinPoint = GadgetBase.GetPinPosition(clipSize);

			Canvas canvas = this._main.CurrentBoard;
			double boadWidth = canvas.ActualWidth;
			double boadHeight = canvas.ActualHeight;

			System.Windows.Point startPoint = new Point(Canvas.GetLeft(clip) + pinPoint.X, Canvas.GetTop(clip) + pinPoint.Y);
			startPoint = this.canvasRoot.TranslatePoint(startPoint, canvas);
			System.Windows.Point centerPoint = new Point(boadWidth / 2, boadHeight / 2);
			// A zero velocity becomes the unit vector from the start point toward the board
			// centre.
			if (0 == velocity.Length)
			{
				velocity = centerPoint - startPoint;
				velocity.Normalize();
			}
			Vector vertical = new Vector(velocity.Y, -velocity.X);
			vertical.Normalize();

			// Score is distance to the flight line through startPoint plus distance to the line
			// through the centre perpendicular to it, lowest where the flight line crosses that
			// perpendicular. The centre is the first candidate; 32 random points on the board may
			// beat it, so the result is approximate and differs between calls.
			double minDist = this.PointLineDistance(centerPoint, startPoint, velocity) + this.PointLineDistance(centerPoint, centerPoint, vertical);
			System.Windows.Point resultPoint = centerPoint;
			MyDebug.WriteLine("Start [{0}] dist [{1}]", resultPoint, minDist);
			Random rand = new Random();
			for (int i = 0; i < 32; i++)
			{
				double x = rand.NextDouble() * boadWidth;
				double y = rand.NextDouble() * boadHeight;
				System.Windows.Point testPoint = new Point(x, y);
				double distFromFocus = this.PointLineDistance(testPoint, startPoint, velocity);
				double distFromCenter = this.PointLineDistance(testPoint, centerPoint, vertical);
				double dist = distFromFocus + distFromCenter;
				if (dist < minDist)
				{
					minDist = dist;
					resultPoint = testPoint;
				}
			}

			System.Windows.Size size = clip.ClipRect.Size;
			System.Windows.Size sizeOnWindow;
			// AdjustGadgetSize yields TargetSize for the board and TargetSizeOnCanvas, which
			// StartClipAnimation uses for the final scale.
			this.AdjustGadgetSize(ref size, out sizeOnWindow);
			this.TargetSize = size;
			this.TargetSizeOnCanvas = sizeOnWindow;

			// 底辺の中央を resultPoint に合わせるため、原点をとる座標を移動する
			resultPoint = resultPoint - new Vector(0.0, this.TargetSize.Height * 0.5 - pinPoint.Y);
			// TargetPoint stays in board coordinates for Board.AddClip; the returned point is in
			// canvasRoot coordinates minus the pin offset, i.e. the Left and Top that land the pin
			// there.
			this.TargetPoint = resultPoint;
			System.Windows.Point targetPoint = canvas.TranslatePoint(resultPoint, this.canvasRoot);
			targetPoint = new Point(targetPoint.X - pinPoint.X, targetPoint.Y - pinPoint.Y);
			MyDebug.WriteLine("Target [{0}] dist [{1}] size [{2}] -> [{3}]", resultPoint, minDist, size, this.TargetSize);
			return targetPoint;
		}

		private void StartClipAnimation(Clip clip, System.Windows.Point target)
		{
			// 切り取ったガジェットの大きさを変更する
			double time = _animationDurationMin + (_animationDurationMax - _animationDurationMin) * clip.Width / this._main.CurrentBoard.Width;
			time = Math.Min(time, _animationDurationMax);
			MyDebug.WriteLine("StartClipAnimation duration [{0}], width [{1}] / [{2}]", time, clip.Width, this._main.CurrentBoard.Width);
			TimeSpan duration = new TimeSpan(10000 * ((int)time));
			System.Windows.Size boardDefaultSizeOnCanvas = clip.ClipRect.Size;
			DoubleAnimation animationX = new DoubleAnimation();
			animationX.From = Canvas.GetLeft(clip);
			animationX.To = target.X;
			animationX.Duration = duration;
			DoubleAnimation animationY = new DoubleAnimation();
			animationY.From = Canvas.GetTop(clip);
			animationY.To = target.Y;
			animationY.Duration = duration;
			ScaleTransform transForm = new ScaleTransform();
			transForm.ScaleX = 1;
			transForm.ScaleY = 1;
			clip.RenderTransform = transForm;
			// Scaling about the pin keeps the pin on the Left/Top path while the clip shrinks or
			// grows.
			transForm.CenterX = GadgetBase.GetPinPosition(boardDefaultSizeOnCanvas).X;
			transForm.CenterY = GadgetBase.GetPinPosition(boardDefaultSizeOnCanvas).Y;
			DoubleAnimation sizeAnimationX = new DoubleAnimation();
			sizeAnimationX.From = transForm.ScaleX;
			// End scale is the on-canvas target size over the clip's current size.
			sizeAnimationX.To = this.TargetSizeOnCanvas.Width / boardDefaultSizeOnCanvas.Width;
			sizeAnimationX.Duration = duration;
			DoubleAnimation sizeAnimationY = new DoubleAnimation();
			sizeAnimationY.From = transForm.ScaleY;
			sizeAnimationY.To = this.TargetSizeOnCanvas.Height / boardDefaultSizeOnCanvas.Height;
			sizeAnimationY.Duration = duration;
			// アニメーションの指定
			clip.Name = "Clip";
			// The storyboard finds its targets by these names in the clip's name scope, which
			// sb.Begin(clip) resolves.
			clip.RegisterName(clip.Name, clip);
			clip.RegisterName("ClipTransform", transForm);

			Storyboard.SetTargetName(animationX, "Clip");
			Storyboard.SetTargetProperty(animationX, new PropertyPath(Canvas.LeftProperty));
			Storyboard.SetTargetName(animationY, "Clip");
			Storyboard.SetTargetProperty(animationY, new PropertyPath(Canvas.TopProperty));
			Storyboard.SetTargetName(sizeAnimationX, "ClipTransform");
			Storyboard.SetTargetProperty(sizeAnimationX, new PropertyPath(ScaleTransform.ScaleXProperty));
			Storyboard.SetTargetName(sizeAnimationY, "ClipTransform");
			Storyboard.SetTargetProperty(sizeAnimationY, new PropertyPath(ScaleTransform.ScaleYProperty));

			Storyboard sb = new Storyboard();
			sb.Children.Add(animationX);
			sb.Children.Add(animationY);
			sb.Children.Add(sizeAnimationX);
			sb.Children.Add(sizeAnimationY);
			sb.Duration = duration;
			sb.Completed += (s, ee) =>
			{
				// anim.Completedイベントは、Animationが最後までやり終わったいたとしても
				// 戻さなかったプロパティ値は、もとに戻ってしまっていた。
				// そこで、値をセットした後、トリガを消去するようにして、値が戻らないように回避する。
				// これで、戻さなかった値は、最後の値のまま変化しなくなった。
				Canvas.SetLeft(clip, target.X);
				// Final Left and Top are written and the animations removed with null so the
				// written values remain; the fade and the board gadget follow.
				clip.BeginAnimation(Canvas.LeftProperty, null);
				Canvas.SetTop(clip, target.Y);
				clip.BeginAnimation(Canvas.TopProperty, null);

				StartCloseAnimation();

				Clipped(clip);
			};
			sb.Begin(clip);
		}


		/// <summary>
		/// 閉じるアニメーションを開始する。
		/// </summary>
		private void StartCloseAnimation()
		{
			// Fades this window's opacity to 0 over 150 ms, then closes the tool and the window
			// and shows the main window.
			DoubleAnimation anim = new DoubleAnimation();
			anim.From = this.Opacity;
			anim.To = 0;
			anim.Duration = new TimeSpan(15 * 100 * 1000); // 150ms

			anim.Completed += (s1, ee1) =>
			{
				_clippingTool.CloseTool();
				this.Close();
				this.ShowMainWindow();
			};
			this.BeginAnimation(ClippingWindow.OpacityProperty, anim);
		}

		/// <summary>
		/// 直線から点までの距離を求めます
		/// </summary>
		/// <param name="pt">点</param>
		/// <param name="linePt">直線が中心点</param>
		/// <param name="lineVec">直線の方向ベクトル</param>
		/// <returns>直線から点までの距離</returns>
		private double PointLineDistance(System.Windows.Point pt, System.Windows.Point linePt, System.Windows.Vector lineVec)
		{
			// The cross product's magnitude over the direction's length is the perpendicular
			// distance: point (0, 3), line through the origin along (2, 0) gives |6| / 2 = 3.
			System.Windows.Vector v1 = linePt - pt;
			double distance = Math.Abs(Vector.CrossProduct(v1, lineVec)) / lineVec.Length;
			return distance;
		}

		private bool GetIntersection(System.Windows.Vector a, System.Windows.Vector b1, System.Windows.Vector b2, out System.Windows.Vector intersection)
		{
			// Opposite signs mean b1 and b2 lie on different sides of the line through the origin
			// along a; the point is then interpolated by cross-product magnitudes. a (1, 0), b1
			// (0, -1), b2 (2, 3): n1 -1, n2 3, ratio 0.25, result (0.5, 0). A point on the line
			// gives false.
			double n1 = Vector.CrossProduct(a, b1), n2 = Vector.CrossProduct(a, b2);
			bool onestep = n1 * n2 < 0;
			if (onestep)
			{
				double s1 = Math.Abs(n1), s2 = Math.Abs(n2);
				double ratio = s1 / (s1 + s2);
				intersection = b1 + ratio * (b2 - b1);
				return true;
			}
			else
			{
				intersection = new Vector();
				return false;
			}
		}

		private bool _isCapturingTopWindow = false;

        /// <summary>
        /// ウィンドウオフセット取得
        /// </summary>
        /// <param name="WpfRect">Wpf矩形</param>
        /// <returns>矩形位置</returns>
		private System.Windows.Rect WpfRectWithOffset(System.Windows.Rect WpfRect)
		{
			// Shifts the rectangle by CaptureAreaOffset so virtual-screen WPF coordinates become
			// relative to the capture area's origin.
			return new Rect(WpfRect.Left - this.CaptureAreaOffset.X, WpfRect.Top - this.CaptureAreaOffset.Y, WpfRect.Width, WpfRect.Height);
		}

        /// <summary>
        /// スクリーン矩形からWPF矩形への変換
        /// </summary>
        /// <param name="rect">矩形</param>
        /// <returns>変換矩形</returns>
		private System.Windows.Rect ScreenRectToWpfRect(System.Windows.Int32Rect rect)
		{
			// Needs Owner set; subtracting the image of screen (0, 0) makes the result independent
			// of Owner's position. At 144 DPI, pixels (1920, 0, 1920, 1080) become (1280, 0, 1280,
			// 720).
			System.Windows.Point uppperLeft = this.Owner.PointFromScreen(new System.Windows.Point((double)rect.X, (double)rect.Y));
			System.Windows.Point lowerRight = this.Owner.PointFromScreen(new System.Windows.Point((double)(rect.Width + rect.X), (double)(rect.Height + rect.Y)));
			System.Windows.Point ptWpfZero = this.Owner.PointFromScreen(new System.Windows.Point(0, 0));
			uppperLeft.X -= ptWpfZero.X;
			uppperLeft.Y -= ptWpfZero.Y;
			lowerRight.X -= ptWpfZero.X;
			lowerRight.Y -= ptWpfZero.Y;
			return new Rect(uppperLeft, lowerRight);
		}

		/// <summary>
		/// Whole virtual screen in pixels, set by ShowCaptureWindow; CaptureAreaImageOffset takes
		/// its origin.
		/// </summary>
		public System.Windows.Int32Rect _windowScreenRect;

		public void ShowCaptureWindow(Window owner, BulletinBoardMain main)
		{
			this._main = main;
			// The window always spans the whole virtual screen; only the captured area changes
			// between the branches.
			System.Windows.Int32Rect screen = ClippingLib.Capture.GetVirtualScreen();
			_windowScreenRect = screen;
			System.Windows.Media.Imaging.BitmapSource capture;
			// Vegaでホームボード：セカンダリモニタのみをクリッピング対象とする
			// 矩形取得に失敗した場合はセカンダリはないのと同じなので、全モニタが対象になる
			if (VegaSettings.IsVega && VegaSettings.IsHome
				&& VegaSettings.SecondaryDisplayRectScreen.Width != 0
				&& VegaSettings.SecondaryDisplayRectScreen.Height != 0)
			{
				// Home board: only the secondary display is captured and the main window is
				// neither moved nor hidden.
				screen = VegaSettings.SecondaryDisplayRectScreen;
				Owner = owner;
				this.CaptureAreaRect = this.ScreenRectToWpfRect(screen);
				_windowRect = ScreenRectToWpfRect(_windowScreenRect);
                _defaultDisplayRect = ScreenRectToWpfRect(screen);
                capture = ClippingLib.Capture.CaptureScreen(screen.X,
                            screen.Y,
                            screen.Width,
                            screen.Height);
			}
			else // 全モニタをクリッピング対象とする
			{
				Owner = owner;
				this.CaptureAreaRect = this.ScreenRectToWpfRect(screen);
				_windowRect = ScreenRectToWpfRect(_windowScreenRect);
				_defaultDisplayRect = this.DefaultDisplayRect();

				// キャプチャ対象領域のHDC取得時にqbb自身のウィンドウをも対象になるようならこの処理を有効にすること
				// ここでキャプチャを行うとクリッピングウィンドウが表示上隠れた状態でキャプチャがおこなわれ、クリッピングウィンドウ表示後にキャプチャを行うとフリーズ再生になる
				this.MoveMainWindow(true);
				// The main window is moved off-screen so it is absent from the screenshot, then
				// hidden and moved back while hidden, so ShowMainWindow later shows it where it
				// was.
				capture = ClippingLib.Capture.CaptureScreen(screen.X,
											screen.Y,
											screen.Width,
											screen.Height);
				this.HideMainWindow();
				this.MoveMainWindow(false);
			}

			rectSelection.Visibility = Visibility.Hidden;
			this.Left = _windowRect.Left;
			this.Top = _windowRect.Top;
			this.Width = _windowRect.Width;
			this.Height = _windowRect.Height;
            // Margins put the captured image at its place inside the full-screen window; in the
            // all-monitor path all four are zero.
            this.gridRoot.Margin = new Thickness(this.CaptureAreaRect.Left - _windowRect.Left, this.CaptureAreaRect.Top - _windowRect.Top, _windowRect.Right - this.CaptureAreaRect.Right, _windowRect.Bottom - this.CaptureAreaRect.Bottom);
            this.gridRoot.Width = CaptureAreaRect.Width;
            this.gridRoot.Height = CaptureAreaRect.Height;
            this.imageCapture.Width = CaptureAreaRect.Width;
            this.imageCapture.Height = CaptureAreaRect.Height;
			this.imageCapture.Source = capture;

			// The selection brush paints from a separate copy, scaled by the DPI ratio between
			// original and copy.
			BitmapSource captureClone = CloneCapture();

            double scaleX = capture.DpiX / captureClone.DpiX;
            double scaleY = capture.DpiY / captureClone.DpiY;

            _selectionBrush = new ClipSelectionBrush(captureClone, scaleX, scaleY);
			rectSelection.Fill = _selectionBrush.Brush;
			// Runs before Show, so the foreground window is still the one the user was in.
			this.topWnd = this.FindTopWindow();
			this._clippingTool = new ClippingTool(this._main, this);
			// Home board: the tool sits on the main window's toolbar; otherwise it is put on this
			// canvas and centred after Show, once layout has given it an ActualWidth.
			if (VegaSettings.IsHome)
			{
				this._main.ShowToolOnToolbar(_clippingTool);
				this._main.HideToolList();
			}
			else
			{
				Point point = new Point(0, 0);
				this.ShowToolOnWindow(point);
			}
			this.Show();
			if (!VegaSettings.IsHome) this.MoveToolToHorizontalCenter();
			this._clippingTool.Visibility = Visibility.Visible;
			// Comes last so the first Clip is created on a shown, laid-out window.
			this.SelectInitialRect();
			this.UpdateLayout();
		}

		/// <summary>
		/// Copy of the screenshot made by ClippingRectSelected on first use.
		/// </summary>
		ImageSource _clipCapture = null;

		/// <summary>
		/// clipRect座標に対応する画像を切り取ります
		/// </summary>
		/// <param name="clipRect">clipRect in capture area</param>
		/// <returns></returns>
		public System.Windows.Media.Imaging.BitmapSource GetClip(System.Windows.Rect clipRect)
		{
			// Re-encodes the screenshot to BMP to load it as a System.Drawing.Bitmap for cropping.
			BmpBitmapEncoder encoder = new BmpBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create((BitmapSource)this.imageCapture.Source));

			MemoryStream stream = new MemoryStream();
			encoder.Save(stream);
			stream.Seek(0, SeekOrigin.Begin);

			// clipRect を screen基準の座標に。
			System.Windows.Rect screenRect = new Rect(this.canvasRoot.PointToScreen(clipRect.TopLeft) - this.CaptureAreaImageOffset,
			this.canvasRoot.PointToScreen(clipRect.BottomRight) - this.CaptureAreaImageOffset);

            // canvasRoot.PointToScreen gives screen pixels; minus the image offset they index the
            // full capture. Coordinates are truncated to int.
            System.Windows.Point ul = screenRect.TopLeft;
            System.Windows.Point br = screenRect.BottomRight;

            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
            MyDebug.WriteLine("Bitmap size ({0}, {1})", bitmap.Width, bitmap.Height);

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(
                            (int)ul.X,
                            (int)ul.Y,
                            (int)(br.X - ul.X),
                            (int)(br.Y - ul.Y)
                            );
            // A rectangle with no width or height yields null instead of an image.
            if(rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }
			System.Drawing.Bitmap clip = bitmap.Clone(rect, bitmap.PixelFormat);
			MyDebug.WriteLine("Bitmap rect ({0})", rect);
			MyDebug.WriteLine("Bitmap new size ({0}, {1})", clip.Width, clip.Height);

			// GetHbitmap makes a GDI bitmap that must be freed with DeleteObject after WPF has
			// copied it into a BitmapSource.
			IntPtr hBitmap = clip.GetHbitmap();
			BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
								   hBitmap,
								   IntPtr.Zero,
								   System.Windows.Int32Rect.Empty,
								   BitmapSizeOptions.FromEmptyOptions());
			Interop.DeleteObject(hBitmap);
			return bitmapSource;
		}

		public void CloseCaptureWindow()
		{
			// Used to cancel; no clip is added to the board.
			_clippingTool.CloseTool();
			this.ShowMainWindow();
			this.Close();
		}

		private void HideMainWindow()
		{
            // Hide only when visible, so repeated calls do nothing.
            if (LocalApp.GetMainWindow().IsVisible)
            {
                LocalApp.GetMainWindow().Hide();
            }
		}

		private void MoveMainWindow(bool isOut)
		{
			// -10000 places the main window far outside any monitor while the screen is captured.
			if (isOut)
			{
				this.MainWindowPoint = new Point(LocalApp.GetMainWindow().Left, LocalApp.GetMainWindow().Top);
				LocalApp.GetMainWindow().Left = -10000;
				LocalApp.GetMainWindow().Top = -10000;
				this.isHideMainWindow = true;
			}
			else
			{
				if (this.isHideMainWindow)
				{
					LocalApp.GetMainWindow().Left = MainWindowPoint.X;
					LocalApp.GetMainWindow().Top = MainWindowPoint.Y;
					this.isHideMainWindow = false;
				}
			}
		}

		private void ShowMainWindow()
		{
            // Show only when hidden, so the several close paths can call it.
            if (!LocalApp.GetMainWindow().IsVisible)
            {
                LocalApp.GetMainWindow().Show();
            }
		}

		IntPtr FindTopWindow()
		{
			// Walks the z-order from the foreground window, skipping ignored, invisible,
			// minimised, owned, borderless and zero-size windows, and stops at the first whose
			// client origin lies left of and above the area's right and bottom edges. Returns
			// IntPtr.Zero when the walk ends without a match.
			IntPtr topWnd = Interop.GetForegroundWindow();
			bool bCheck = false;
			IntPtr wnd;
			for (wnd = topWnd;
				wnd != IntPtr.Zero;
				wnd = Interop.GetWindow(wnd, GW_HWNDNEXT))
			{
				if (this.IgnoreWindowList.Contains(wnd)) continue;
				if (Interop.IsWindow(wnd) && Interop.IsWindowVisible(wnd) && !Interop.IsIconic(wnd))
				{
					// トップウィンドウのみ取り出す
					IntPtr wndParent = Interop.GetWindow(wnd, GW_OWNER);
					if (wndParent != IntPtr.Zero) continue;

					int iStyle = Interop.GetWindowLong(wnd, GWL_STYLE);
					if ((iStyle & WS_BORDER) == 0) continue; // 枠の有無

					Interop.POINT point = new Interop.POINT();
					Interop.ClientToScreen(wnd, ref point);
					if (MyDebug.IsDebug)
					{
						StringBuilder wt = new StringBuilder(4132);
						Interop.GetWindowText(wnd, wt, wt.Capacity);
						MyDebug.WriteLine("EnumWindow({0}) Pt({1}, {2})", wt.ToString(), point.x.ToString(), point.y.ToString());
					}

					Interop.RECT clientRect = new Interop.RECT();
					Interop.GetWindowRect(wnd, ref clientRect);
					if(!((clientRect.right - clientRect.left) > 0 && (clientRect.bottom - clientRect.top) > 0))
					{
						continue;
					}
					Interop.RECT rect;
					// Home board compares against the secondary display; otherwise against this
					// window's virtual-screen rectangle.
					if (VegaSettings.IsHome)
					{
						rect = new Interop.RECT((int)VegaSettings.SecondaryDisplayRect.Left
							, (int)VegaSettings.SecondaryDisplayRect.Top
							, (int)VegaSettings.SecondaryDisplayRect.Right
							, (int)VegaSettings.SecondaryDisplayRect.Bottom);
					}
					else
					{
						rect = new Interop.RECT((int)this._windowRect.Left
							, (int)this._windowRect.Top
							, (int)this._windowRect.Right
							, (int)this._windowRect.Bottom);
					}
					bCheck = Interop.PtInRect(rect, point);
					MyDebug.WriteLine("PtInRect(Rect({0}), Pt({1})) => {2}", new System.Windows.Rect(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top), new System.Windows.Point(point.x, point.y), bCheck);
					// The loop stops on this test alone; bCheck from PtInRect is only logged.
					if (point.x < rect.right
					&& point.y < rect.bottom
					&& point.x + clientRect.right > 0
					&& point.y + clientRect.bottom > 0
					)
					{
						break;
					}
				}
			}

			return wnd;
		}

		internal void ShowToolOnWindow(System.Windows.Point pt)
		{
			// Left alignment and z-index 1 keep the tool at the given point above the captured
			// image.
			this._clippingTool.HorizontalAlignment = HorizontalAlignment.Left;
            this.clippingToolButton.Children.Add(this._clippingTool);
			Panel.SetZIndex(this._clippingTool, 1);
            Canvas.SetLeft(this.clippingToolButton, pt.X);
			Canvas.SetTop(this.clippingToolButton, pt.Y);
		}

		internal void HideToolOnWindow()
		{
            // Detaches the tool from this window's canvas so it can be hosted elsewhere.
            this.clippingToolButton.Children.Remove(this._clippingTool);
		}

		internal void MoveToolToHorizontalCenter()
		{
			// Centres the tool on the default display: display X 0 and width 1920 with a 400-wide
			// tool give left 760.
			Canvas.SetTop(clippingToolButton, this._defaultDisplayRect.Y);
			Canvas.SetLeft(clippingToolButton, this._defaultDisplayRect.X + (this._defaultDisplayRect.Width - clippingToolButton.ActualWidth) / 2.0);
		}

		/// <summary>
		/// マウスポインタが現在ある場所のモニタの矩形を取得する。
		/// </summary>
		/// <returns>キャプチャ領域基準のモニタ矩形</returns>
		internal System.Windows.Rect DefaultDisplayRect()
		{
			// Picks the monitor containing the mouse, the last match winning, or the first monitor
			// if none does, then converts it to WPF units relative to the capture area.
			List<MonitorInfo> monitorInfos = ApiHelper.GetMonitorInfoList();
			System.Windows.Rect ret = System.Windows.Rect.Empty;
			System.Windows.Rect Second = System.Windows.Rect.Empty;
			System.Windows.Point mousePoint = Mouse.GetPosition(this._main);
			mousePoint = this._main.PointToScreen(mousePoint);
			Interop.GetWindowRect(LocalApp.GetMainWindow());

			foreach(MonitorInfo monitorInfo in monitorInfos)
			{
				System.Windows.Rect monitorScreenRect = monitorInfo.monitor;
                
				if (monitorScreenRect.Contains(mousePoint)) ret = monitorScreenRect;
				if (Second.IsEmpty) Second = monitorScreenRect;
			}
			if (ret.IsEmpty) ret = Second;

			ret = ScreenRectToWpfRect(new System.Windows.Int32Rect((int)ret.Left, (int)ret.Top, (int)ret.Width, (int)ret.Height));

			return WpfRectWithOffset(ret);
		}
	}
}
