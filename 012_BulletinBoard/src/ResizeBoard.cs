using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BulletinBoard
{
	/// <summary>
	/// Resizes and zooms the main window and the board within the work area. While a wheel zoom or
	/// a two-finger pinch runs (StartResizing..EndResizing) the window is not laid out again on
	/// every step: a borderless ResizeWindow showing a picture of it takes the new rects, and the
	/// window takes the last one at the end. Maximize fills the work area but for the
	/// Configuration's MaximizedTopMargin (percent of its height) at the top.
	/// </summary>
	public class ResizeBoard
	{
		/// <summary>
		/// The least width of the window; its height follows the board's aspect ratio.
		/// </summary>
		const double MIN_WIDTH = 400;

		readonly Window _window;
		Window _resizeWindow;
		Rect _rect;
		Rect _normalRect = Rect.Empty;
		bool _isResizing;

		public ResizeBoard(Window window)
		{
			_window = window;
		}

		public static Rect GetWorkArea()
		{
			return SystemParameters.WorkArea;
		}

		public bool IsMaximized { get; private set; }

		public bool IsResizing
		{
			get { return _isResizing; }
		}

		public Window ResizeWindow
		{
			get { return _resizeWindow; }
		}

		/// <summary>
		/// The window's rect when not maximized, in WPF units; what Settings.xml keeps.
		/// </summary>
		public Rect NormalRect
		{
			get { return _normalRect.IsEmpty ? WindowRect : _normalRect; }
		}

		/// <summary>
		/// Raised when the window has been maximized or restored.
		/// </summary>
		public event Action MaximizedChanged;

		Rect WindowRect
		{
			get { return new Rect(_window.Left, _window.Top, _window.ActualWidth, _window.ActualHeight); }
		}

		public void StartResizing()
		{
			if (_isResizing)
			{
				return;
			}
			_isResizing = true;
			_rect = WindowRect;

			// A picture of the window stands in for it while the rect changes.
			FrameworkElement content = (FrameworkElement)_window.Content;
			Image image = new Image();
			image.Stretch = Stretch.Fill;
			try
			{
				double dpi = Globals.DEFAULT_DPI;
				var bitmap = new RenderTargetBitmap(Math.Max(1, (int)content.ActualWidth), Math.Max(1, (int)content.ActualHeight), dpi, dpi, PixelFormats.Pbgra32);
				bitmap.Render(content);
				image.Source = bitmap;
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}

			_resizeWindow = new Window();
			_resizeWindow.WindowStyle = WindowStyle.None;
			_resizeWindow.AllowsTransparency = true;
			_resizeWindow.Background = Brushes.Transparent;
			_resizeWindow.ResizeMode = ResizeMode.NoResize;
			_resizeWindow.ShowInTaskbar = false;
			_resizeWindow.Topmost = true;
			_resizeWindow.Owner = _window;
			_resizeWindow.Content = image;
			PlaceWindow(_resizeWindow, _rect);
			_resizeWindow.Show();
			_window.Opacity = 0;
		}

		public void EndResizing()
		{
			if (!_isResizing)
			{
				return;
			}
			_isResizing = false;
			PlaceWindow(_window, _rect);
			_window.Opacity = 1;
			if (_resizeWindow != null)
			{
				_resizeWindow.Close();
				_resizeWindow = null;
			}
			_normalRect = _rect;
		}

		/// <summary>
		/// Grows or shrinks the rect around its centre, e.g. 1.1 makes it a tenth bigger.
		/// </summary>
		public void Zoom(double factor)
		{
			if (!_isResizing)
			{
				return;
			}
			double width = _rect.Width * factor;
			double height = _rect.Height * factor;
			Point center = new Point(_rect.Left + _rect.Width / 2, _rect.Top + _rect.Height / 2);
			SetRect(new Rect(center.X - width / 2, center.Y - height / 2, width, height));
		}

		/// <summary>
		/// Sets the rect while resizing; left, top, width and height are screen pixels.
		/// </summary>
		public void SetBoardRect(double left, double top, double width, double height)
		{
			if (!_isResizing)
			{
				return;
			}
			Matrix fromDevice = FromDevice();
			Point topLeft = fromDevice.Transform(new Point(left, top));
			Point bottomRight = fromDevice.Transform(new Point(left + width, top + height));
			SetRect(new Rect(topLeft, bottomRight));
		}

		void SetRect(Rect rect)
		{
			Rect workArea = GetWorkArea();
			// Not smaller than the least width nor wider than the work area, keeping the ratio.
			double scale = 1;
			if (rect.Width < MIN_WIDTH)
			{
				scale = MIN_WIDTH / rect.Width;
			}
			else if (workArea.Width < rect.Width)
			{
				scale = workArea.Width / rect.Width;
			}
			rect = new Rect(rect.Left, rect.Top, rect.Width * scale, rect.Height * scale);
			_rect = rect;
			PlaceWindow(_resizeWindow, _rect);
		}

		/// <summary>
		/// Keeps the window's rect when the window moved or was sized (rect in screen pixels).
		/// </summary>
		public void WindowPosChanged(Rect rect)
		{
			if (IsMaximized || _isResizing || _window.WindowState != WindowState.Normal || rect.Width <= 0 || rect.Height <= 0)
			{
				return;
			}
			Matrix fromDevice = FromDevice();
			_normalRect = new Rect(fromDevice.Transform(rect.TopLeft), fromDevice.Transform(rect.BottomRight));
		}

		/// <summary>
		/// The work area changed (the taskbar moved or the display changed): a maximized window
		/// fills the new one, another one is brought back inside it.
		/// </summary>
		public void WorkareaChanged()
		{
			if (IsMaximized)
			{
				PlaceWindow(_window, MaximizedRect());
				return;
			}
			PlaceWindow(_window, FitInWorkArea(WindowRect));
		}

		/// <summary>
		/// Maximizes the window or gives it back its rect.
		/// </summary>
		public void Maximize(bool maximize)
		{
			if (maximize == IsMaximized)
			{
				return;
			}
			if (maximize)
			{
				_normalRect = WindowRect;
				IsMaximized = true;
				PlaceWindow(_window, MaximizedRect());
			}
			else
			{
				IsMaximized = false;
				PlaceWindow(_window, FitInWorkArea(_normalRect));
			}
			if (MaximizedChanged != null)
			{
				MaximizedChanged();
			}
		}

		/// <summary>
		/// Puts the window at a rect kept from an earlier run, or when there is none (empty) at
		/// the middle of the work area, two thirds of its width.
		/// </summary>
		public void Initialize(Rect rect, bool maximized, Size contentSize)
		{
			Rect workArea = GetWorkArea();
			if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
			{
				double width = workArea.Width * 2 / 3;
				double height = width * contentSize.Height / contentSize.Width;
				rect = new Rect(workArea.Left + (workArea.Width - width) / 2, workArea.Top + (workArea.Height - height) / 2, width, height);
			}
			_normalRect = FitInWorkArea(rect);
			PlaceWindow(_window, _normalRect);
			if (maximized)
			{
				Maximize(true);
			}
		}

		Rect MaximizedRect()
		{
			Rect workArea = GetWorkArea();
			double topMargin = workArea.Height * Configuration.MaximizedTopMarginPercent / 100;
			return new Rect(workArea.Left, workArea.Top + topMargin, workArea.Width, workArea.Height - topMargin);
		}

		static Rect FitInWorkArea(Rect rect)
		{
			Rect workArea = GetWorkArea();
			double width = Math.Min(rect.Width, workArea.Width);
			double height = Math.Min(rect.Height, workArea.Height);
			double left = Math.Max(workArea.Left, Math.Min(rect.Left, workArea.Right - width));
			double top = Math.Max(workArea.Top, Math.Min(rect.Top, workArea.Bottom - height));
			return new Rect(left, top, width, height);
		}

		static void PlaceWindow(Window window, Rect rect)
		{
			if (window == null)
			{
				return;
			}
			window.Left = rect.Left;
			window.Top = rect.Top;
			window.Width = rect.Width;
			window.Height = rect.Height;
		}

		/// <summary>
		/// Screen pixels to WPF units of the window's display.
		/// </summary>
		Matrix FromDevice()
		{
			PresentationSource source = PresentationSource.FromVisual(_window);
			if (source != null && source.CompositionTarget != null)
			{
				return source.CompositionTarget.TransformFromDevice;
			}
			return Matrix.Identity;
		}
	}
}
