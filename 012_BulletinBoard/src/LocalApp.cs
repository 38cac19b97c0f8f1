/*
 * Static access to the single main window. SetMainWindow stores the window, and every other member
 * reads or changes that stored window's state, position, topmost flag, visibility or native
 * handle. SetMainWindow has to run before any other member, because each one uses _mainWindow
 * directly.
 */
using System;

using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;

using BulletinBoard.ApiAccessor;
using BulletinBoard.Vega;

namespace BulletinBoard
{
	/// <summary>
	/// Local Application interface.
	/// </summary>
	public static class LocalApp
	{
		private static Window _mainWindow;

		/// <summary>
		/// Gets a MainWindow.
		/// </summary>
		/// <remarks>
		/// To expose sepecial object is not to good. It is just temporal method.
		/// </remarks>
		public static Window GetMainWindow() {
			return _mainWindow;
		}

		internal static void SetMainWindow(MainWindow mainWindow) {
			_mainWindow = mainWindow;
		}
		
		public static void CloseMainWindow() {
			GetMainWindow().Close();
		}

        public static bool IsActive()
        {
            return LocalApp._mainWindow.IsActive;
        }

		#region Window State

		public static void SetMainWindowState( WindowState state ) {
			_mainWindow.WindowState = state;
		}

		public static bool IsMaximized() {
			return _mainWindow.WindowState == WindowState.Maximized;
		}

		public static void Maximize() {
			_mainWindow.WindowState = WindowState.Maximized;
		}

		public static bool IsMinimized() {
			return _mainWindow.WindowState == WindowState.Minimized;
		}

		public static void Miminize() {
			_mainWindow.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// The drag is attempted only while the left button is down, because WPF's Window.DragMove
		/// requires the primary mouse button to be pressed.
		/// </summary>
		public static void DragMove() {
			if ( Mouse.LeftButton == MouseButtonState.Pressed ) {
				_mainWindow.DragMove();
			}
		}

		#endregion Window State

		#region Activation

		/// <summary>
		/// Set the topmost flag.
		/// </summary>
		/// <param name="topMost">The topmost flag.</param>
		public static void SetTopMost( bool topMost ) {
			_mainWindow.Topmost = topMost;
		}

        /// <summary>
        /// A hidden window is first made visible, with LibrettoHome launched beforehand when
        /// VegaSettings.IsHome is set. The native handle is then forced to the foreground, and a
        /// minimized window is restored to Normal.
        /// </summary>
        public static void SetForegroundWindow()
        {
            MyDebug.WriteLine( "SetForegroundWindow [{0}]", _mainWindow.WindowState );

            if ( false == _mainWindow.IsVisible )
            {
				if ( VegaSettings.IsHome ) {
					MyDebug.WriteLine( "IsHome: Launch libretto home" );
					LibrettoHome.Launch();
				}

				_mainWindow.Visibility = Visibility.Visible;
            }

            ApiHelper.SetForegroundWindowAbsolute( new WindowInteropHelper( _mainWindow ).Handle );

            if ( _mainWindow.WindowState == System.Windows.WindowState.Minimized )
            {
                MyDebug.WriteLine( " set WindowState.Normal" );
                _mainWindow.WindowState = System.Windows.WindowState.Normal;
            }
        }

		#endregion Activation

		/// <summary>
		/// For a minimized window, RestoreBounds (the bounds it returns to when restored) is used.
		/// Otherwise Left, Top and the actual rendered width and height form the rect.
		/// </summary>
		public static Rect GetWindowRect() {
			Rect rect;
			
			if ( _mainWindow.WindowState == System.Windows.WindowState.Minimized )
			{
				rect = _mainWindow.RestoreBounds;
			}
			else
			{
				rect = new Rect( _mainWindow.Left, _mainWindow.Top, _mainWindow.ActualWidth, _mainWindow.ActualHeight );
			}

			return rect;
		}

        /// <summary>
        /// WindowInteropHelper returns IntPtr.Zero until the window's native window has been
        /// created.
        /// </summary>
        public static IntPtr GetWindowHandle()
        {
            return new WindowInteropHelper( _mainWindow ).Handle;
        }
	}
}
