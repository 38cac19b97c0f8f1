/*
 * Delivers window messages to the Internet Explorer_Server window inside a browser control, found
 * by a recursive search of the control's child windows and cached between calls. The send and post
 * methods refresh the cache first and do nothing when the given handle or the found window is
 * zero. PostMouseWheel builds a WM_MOUSEWHEEL message from a wheel delta and the cursor position
 * and posts it.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using EmbeddedBrowserHelper;

namespace EmbeddedBrowser
{
    class WebBrowserMessage
    {
        const string INTERNET_EXPLORER_SERVER = "Internet Explorer_Server";

        IntPtr _hWebBrowserServer = IntPtr.Zero;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string className, string windowTitle);

        /// <summary>
        /// Depth-first: a direct child matching class and title is returned at once; otherwise each
        /// child is searched recursively in turn and the first match wins, with zero when nothing
        /// matches.
        /// </summary>
        public static IntPtr FindDescendantWindow(IntPtr parentHandle, string className, string windowTitle)
        {
            //First try a direct look up
            IntPtr hWnd = FindWindowEx(parentHandle, IntPtr.Zero, className, windowTitle);

            if (IntPtr.Zero != hWnd)
            {
                return hWnd;
            }

            //Then begin child window iteration
            IntPtr hChildWnd = IntPtr.Zero;
            IntPtr hDecendantWnd = IntPtr.Zero;
            do
            {
                hDecendantWnd = FindWindowEx(parentHandle, hChildWnd, null, null);
                if (IntPtr.Zero != hDecendantWnd)
                {
                    //Run a recursive call for the child
                    hWnd = FindDescendantWindow(hDecendantWnd, className, windowTitle);
                    if (IntPtr.Zero != hWnd)
                    {
                        return hWnd;
                    }
                    hChildWnd = hDecendantWnd;
                }
            } while (IntPtr.Zero != hDecendantWnd);

            //If not found return a null pointer 
            return IntPtr.Zero;
        }

        void FindWebBrowser(IntPtr webBrowserHandle)
        {
            // The search runs again only when the cache is empty or no longer a window, so the
            // cached handle stays in use even if a later call passes a different webBrowserHandle.
            if (_hWebBrowserServer == IntPtr.Zero || !Interop.IsWindow(_hWebBrowserServer))
            {
                _hWebBrowserServer = FindDescendantWindow(webBrowserHandle, INTERNET_EXPLORER_SERVER, null);
            }
        }
        public void SendMessageToBrowser(IntPtr webBrowserHandle, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (webBrowserHandle != IntPtr.Zero)
            {
                FindWebBrowser(webBrowserHandle);
                if (_hWebBrowserServer != IntPtr.Zero)
                {
                    Interop.SendMessage(_hWebBrowserServer, (uint)(msg), wParam, lParam);
                }
            }
        }

        public void PostMessageToBrowser(IntPtr webBrowserHandle, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (webBrowserHandle != IntPtr.Zero)
            {
                FindWebBrowser(webBrowserHandle);
                if (_hWebBrowserServer != IntPtr.Zero)
                {
                    Interop.PostMessage(_hWebBrowserServer, (uint)(msg), wParam, lParam);
                }
            }
        }
        

        public static IntPtr MAKELONG(short hi, short low)
        {
            // The ushort casts keep a negative low from spilling sign bits into the high word;
            // e.g. hi 120 and low 0 give 0x00780000.
            return new IntPtr(((ushort)hi << 16) + (ushort)low);
        }
        public void PostMouseWheel(IntPtr webBrowserHandle, short delta)
        {
            Point ptMouse = Interop.GetCursorPos();
            Rect rectParent = Interop.GetWindowRect(webBrowserHandle);
            // On each axis a cursor outside the control moves to the control's centre, with the
            // right and bottom edges counting as outside; e.g. X 100 and Width 400 turn a cursor X
            // of 50 into 300.
            if (ptMouse.X < rectParent.X)
            {
                ptMouse.X = rectParent.X + rectParent.Width / 2;
            }
            if (rectParent.Right <= ptMouse.X)
            {
                ptMouse.X = rectParent.X + rectParent.Width / 2;
            }
            if (ptMouse.Y < rectParent.Y)
            {
                ptMouse.Y = rectParent.Y + rectParent.Height / 2;
            }
            if (rectParent.Bottom <= ptMouse.Y)
            {
                ptMouse.Y = rectParent.Y + rectParent.Height / 2;
            }
            // The delta goes in the high word of wParam with no key flags, and lParam holds the
            // screen point with y high and x low.
            IntPtr wParam = MAKELONG(delta, 0);
            IntPtr lParam = MAKELONG((short)ptMouse.Y, (short)ptMouse.X);

            MyDebug.WriteLine("SendWheel [{0}] [{1}]", delta, ptMouse);
            this.PostMessageToBrowser(webBrowserHandle, (int)Interop.WM_MOUSEWHEEL, wParam, lParam);
        }

    }
}
