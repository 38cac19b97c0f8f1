/*
 * Managed layout of a window message, with the cursor position stored as an mshtml tagPOINT.
 */
using mshtml;
using System;

namespace ExtendedBrowser
{
    public struct tagMSG
    {
        public IntPtr hwnd;
        public uint message;
        public uint wParam;
        public Int32 lParam;
        public uint time;
        public tagPOINT pt;
    }
}
