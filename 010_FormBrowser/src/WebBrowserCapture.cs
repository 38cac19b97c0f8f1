using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FormBrowser
{
    /// <summary>
    /// Draws the page shown in a WebBrowser into a bitmap of the control's size, through the
    /// document's IViewObject (WebBrowser does not draw itself on WM_PRINT).
    /// </summary>
    static class WebBrowserCapture
    {
        [ComImport, Guid("0000010D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IViewObject
        {
            // The first method of the interface; the others are not called.
            [PreserveSig]
            int Draw(uint dwDrawAspect, int lindex, IntPtr pvAspect, IntPtr ptd, IntPtr hdcTargetDev, IntPtr hdcDraw, ref Interop.RECT lprcBounds, IntPtr lprcWBounds, IntPtr pfnContinue, IntPtr dwContinue);
        }

        const uint DVASPECT_CONTENT = 1;

        /// <summary>
        /// Null when no document is loaded.
        /// </summary>
        public static Bitmap CaptureImage(WebBrowser browser)
        {
            if (browser.Document == null)
            {
                return null;
            }
            IViewObject view = browser.Document.DomDocument as IViewObject;
            if (view == null)
            {
                return null;
            }
            Size size = browser.ClientSize;
            Bitmap image = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                IntPtr hdc = g.GetHdc();
                try
                {
                    Interop.RECT bounds = new Interop.RECT(0, 0, size.Width, size.Height);
                    view.Draw(DVASPECT_CONTENT, -1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, hdc, ref bounds, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
                finally
                {
                    g.ReleaseHdc(hdc);
                }
            }
            return image;
        }
    }
}
