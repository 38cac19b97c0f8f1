/*
 * Carries a raw window message: the window handle, message id, wParam and lParam, all set in the
 * constructor and read-only from outside.
 */
using System;

namespace Windows7.Multitouch 
{
	internal class WMEventArgs : EventArgs
	{
		public WMEventArgs(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
		{
			HWnd = hWnd;
			Message = msg;
			WParam = wparam;
			LParam = lparam;
		}

		public IntPtr HWnd { get; private set; }

		public int Message { get; private set; }

		public IntPtr WParam { get; private set; }

		public IntPtr LParam { get; private set; }
	}
}
