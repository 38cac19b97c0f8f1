// Stands in for the user32 declarations of the Windows 7 Multitouch .NET interop library
// (Windows7.Multitouch.dll): the WM_GESTURENOTIFY structure that the board program reads.
using System;
using System.Runtime.InteropServices;

namespace Windows7.Multitouch.Interop
{
    public static class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINTS
        {
            public short x;
            public short y;
        }

        /// <summary>
        /// The lParam of WM_GESTURENOTIFY.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GESTURENOTIFYSTRUCT
        {
            public int cbSize;
            public uint dwFlags;
            public IntPtr hwndTarget;
            public POINTS ptsLocation;
            public uint dwInstanceID;
        }
    }
}
