/*
 * Event data for a gesture notification. It copies the GESTURENOTIFYSTRUCT that lparam points to
 * and exposes the gesture location as a System.Drawing.Point together with the target window
 * handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Windows7.Multitouch.Interop;

namespace Windows7.Multitouch
{
	public class GestureNotifyEventArgs : EventArgs
	{
		internal GestureNotifyEventArgs(IntPtr lparam)
		{
			// lparam must point to a valid GESTURENOTIFYSTRUCT. The marshalled copy keeps the
			// values after the message handler returns.
			User32.GESTURENOTIFYSTRUCT gESTURENOTIFYSTRUCT = (User32.GESTURENOTIFYSTRUCT)Marshal.PtrToStructure(lparam, typeof(User32.GESTURENOTIFYSTRUCT));
			Location = new Point((int)gESTURENOTIFYSTRUCT.ptsLocation.x, (int)gESTURENOTIFYSTRUCT.ptsLocation.y);
			TargetHwnd = gESTURENOTIFYSTRUCT.hwndTarget;
		}

		public Point Location { get; private set; }
		public IntPtr TargetHwnd { get; private set; }
	}
}
