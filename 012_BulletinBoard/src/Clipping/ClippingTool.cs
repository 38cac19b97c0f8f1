using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Vega;

namespace BulletinBoard.Clipping
{
	/// <summary>
	/// The toolbar shown while a screen clipping is being taken: clip the selection, clip the
	/// window under it, cancel. It sits on the clipping window, or on the board's toolbar on the
	/// Vega home screen.
	/// </summary>
	public partial class ClippingTool : UserControl
	{
		BulletinBoardMain _main;
		ClippingWindow _window;

		/// <summary>
		/// Hidden until the clipping window has placed it (ShowCaptureWindow shows it).
		/// </summary>
		public ClippingTool(BulletinBoardMain main, ClippingWindow window)
		{
			_main = main;
			_window = window;

			InitializeComponent();

			this.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Clip needs a selection; the window clip needs a window found under the screen and a
		/// selection to go back to.
		/// </summary>
		public void UpdateButtons()
		{
			buttonClip.IsEnabled = (_window._newClip != null);
			buttonClipWindow.IsEnabled = (_window._newClip != null && _window.topWnd != System.IntPtr.Zero);
		}

		public void CloseTool()
		{
			if (VegaSettings.IsHome)
			{
				_main.HideToolOnToolbar(this);
			}
			else
			{
				_window.HideToolOnWindow();
			}
		}

		void buttonClip_Click(object sender, RoutedEventArgs e)
		{
			_window.ClipCurrentSelection();
		}

		void buttonClipWindow_Click(object sender, RoutedEventArgs e)
		{
			_window.ClipTopWindow();
		}

		void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			_window.CloseCaptureWindow();
		}
	}
}
