/*
 * Turns app-bar notifications sent to a WPF window into the AppBarPosChanged event. Register gets
 * a message id and hooks the window procedure. WndProc looks for that id with a position-changed
 * code, and Unregister undoes both steps.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard
{
	class AppBarNotify
	{
		private const int ABN_POSCHANGED = 1;
		public event Action AppBarPosChanged;

		private HwndSource _src = null;
		private IntPtr _hWnd = IntPtr.Zero;

		private int _appBarMessage;

		public void Register(Window window)
		{
			WindowInteropHelper helper = new WindowInteropHelper(window);
			_appBarMessage = ApiHelper.RegisterAppBarMessage(helper.Handle);
			// A zero id means registration failed, so nothing is hooked and Unregister later does
			// nothing.
			if (_appBarMessage != 0)
			{
				_hWnd = helper.Handle;

				_src = HwndSource.FromHwnd(helper.Handle);
				_src.AddHook(new HwndSourceHook(this.WndProc));
			}
		}
		public void Unregister()
		{
			if (_hWnd != IntPtr.Zero)
			{
				ApiHelper.UnregisterAppBarMessage(_hWnd);
				_src.RemoveHook(new HwndSourceHook(this.WndProc));
				_src = null;
				_hWnd = IntPtr.Zero;
			}
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == this._appBarMessage)
			{
				MyDebug.WriteLine("AppBarMessage {0} {1}", wParam, lParam);

				if (wParam.ToInt32() == ABN_POSCHANGED)
				{
					if (AppBarPosChanged != null)
						AppBarPosChanged();
				}
			}

			// Messages are never marked handled, so other hooks and WPF still process them.
			handled = false;

			return IntPtr.Zero;
		}
	}
}
