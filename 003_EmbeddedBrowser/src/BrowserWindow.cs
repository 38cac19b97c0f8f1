using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using EmbeddedBrowserHelper;
using Message = System.Windows.Forms.Message;

namespace EmbeddedBrowser
{
    /// <summary>
    /// Form whose window messages are offered to FormWndProc subscribers before the default Windows
    /// Forms handling, which a subscriber that sets handled replaces.
    /// </summary>
    internal class BrowserWindow : Form
    {
        public event HwndSourceHook FormWndProc;
        protected override void WndProc(ref Message m)
        {
            // With no subscriber, messages go straight to default handling.
            if (null != FormWndProc)
            {
                bool handled = false;
                IntPtr result = FormWndProc(m.HWnd, m.Msg, m.WParam, m.LParam, ref handled);
                if (handled)
                {
                    // The handler's result is kept only when it sets handled, and default
                    // processing, which would set m.Result again, is skipped.
                    m.Result = result;
                    return;
                }
            }
            base.WndProc(ref m);
        }
    }
}
