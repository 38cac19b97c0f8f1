using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard.ClipLib
{
    /// <summary>
    /// What a screen clipping needs from Windows: the screen image, and the URL and title of an
    /// Internet Explorer page under a point.
    /// </summary>
    public static class ClippingLib
    {
        /// <summary>
        /// The URL and title of the page shown by the IE browser window ("Internet Explorer_Server")
        /// under the screen point (x, y) within the top-level window; both empty when there is none.
        /// </summary>
        public class IEUrl
        {
            const string IE_SERVER_CLASS = "Internet Explorer_Server";
            const uint SMTO_ABORTIFHUNG = 0x2;
            const uint GET_OBJECT_TIMEOUT = 1000;
            static readonly Guid IID_IHTMLDocument2 = new Guid("332C4425-26CB-11D0-B483-00C04FD90119");

            string _url = "";
            string _title = "";

            public IEUrl(int x, int y, IntPtr window)
            {
                if (window == IntPtr.Zero)
                {
                    return;
                }
                try
                {
                    IntPtr server = FindServerWindow(window, x, y);
                    if (server != IntPtr.Zero)
                    {
                        ReadDocument(server);
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }

            public string GetUrl()
            {
                return _url;
            }

            public string GetTitle()
            {
                return _title;
            }

            /// <summary>
            /// The last (innermost) visible browser window that holds the point.
            /// </summary>
            static IntPtr FindServerWindow(IntPtr window, int x, int y)
            {
                IntPtr found = IntPtr.Zero;
                var className = new StringBuilder(64);
                NativeMethods.EnumChildWindows(window, delegate(IntPtr child, IntPtr data)
                {
                    NativeMethods.GetClassName(child, className, className.Capacity);
                    if (className.ToString() == IE_SERVER_CLASS && Interop.IsWindowVisible(child))
                    {
                        var rect = new Interop.RECT();
                        Interop.GetWindowRect(child, ref rect);
                        if (Interop.PtInRect(rect, new Interop.POINT { x = x, y = y }))
                        {
                            found = child;
                        }
                    }
                    return true;
                }, IntPtr.Zero);
                return found;
            }

            /// <summary>
            /// Asks the browser window for its document (WM_HTML_GETOBJECT) and reads the
            /// document's url and title through IDispatch.
            /// </summary>
            void ReadDocument(IntPtr server)
            {
                uint message = NativeMethods.RegisterWindowMessage("WM_HTML_GETOBJECT");
                IntPtr result;
                NativeMethods.SendMessageTimeout(server, message, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, GET_OBJECT_TIMEOUT, out result);
                if (result == IntPtr.Zero)
                {
                    return;
                }
                Guid iid = IID_IHTMLDocument2;
                object document = NativeMethods.ObjectFromLresult(result, ref iid, IntPtr.Zero);
                try
                {
                    _url = (string)document.GetType().InvokeMember("url", BindingFlags.GetProperty, null, document, null) ?? "";
                    _title = (string)document.GetType().InvokeMember("title", BindingFlags.GetProperty, null, document, null) ?? "";
                }
                finally
                {
                    Marshal.ReleaseComObject(document);
                }
            }
        }

        public static class Capture
        {
            const int SM_XVIRTUALSCREEN = 76;
            const int SM_YVIRTUALSCREEN = 77;
            const int SM_CXVIRTUALSCREEN = 78;
            const int SM_CYVIRTUALSCREEN = 79;

            /// <summary>
            /// The bounds of all monitors together, in screen pixels.
            /// </summary>
            public static Int32Rect GetVirtualScreen()
            {
                return new Int32Rect(NativeMethods.GetSystemMetrics(SM_XVIRTUALSCREEN), NativeMethods.GetSystemMetrics(SM_YVIRTUALSCREEN),
                    NativeMethods.GetSystemMetrics(SM_CXVIRTUALSCREEN), NativeMethods.GetSystemMetrics(SM_CYVIRTUALSCREEN));
            }

            /// <summary>
            /// Copies the screen area (screen pixels) into a frozen 96 dpi bitmap, layered windows
            /// included.
            /// </summary>
            public static BitmapSource CaptureScreen(int x, int y, int width, int height)
            {
                IntPtr screenDC = NativeMethods.GetDC(IntPtr.Zero);
                IntPtr memoryDC = NativeMethods.CreateCompatibleDC(screenDC);
                IntPtr hbitmap = NativeMethods.CreateCompatibleBitmap(screenDC, width, height);
                try
                {
                    IntPtr old = NativeMethods.SelectObject(memoryDC, hbitmap);
                    NativeMethods.BitBlt(memoryDC, 0, 0, width, height, screenDC, x, y, NativeMethods.SRCCOPY | NativeMethods.CAPTUREBLT);
                    NativeMethods.SelectObject(memoryDC, old);
                    BitmapSource capture = Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    capture.Freeze();
                    return capture;
                }
                finally
                {
                    Interop.DeleteObject(hbitmap);
                    NativeMethods.DeleteDC(memoryDC);
                    NativeMethods.ReleaseDC(IntPtr.Zero, screenDC);
                }
            }
        }
    }
}
