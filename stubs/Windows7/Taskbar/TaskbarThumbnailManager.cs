// Stands in for the Windows 7 taskbar library's TaskbarThumbnailManager (namespace Windows7Taskbar):
// one taskbar tab (thumbnail) of the program's window, shown through a hidden proxy window that the
// Windows shell's taskbar (ITaskbarList3) and DWM ask for the thumbnail and peek bitmaps.
using System;
using System.Windows.Forms;

namespace Windows7Taskbar
{
    /// <summary>
    /// Width and Height are the size the taskbar asks for. The handler sets HBitmap; it stays the
    /// handler's to delete, DWM keeps its own copy.
    /// </summary>
    public class BitmapRequestedEventArgs : EventArgs
    {
        internal BitmapRequestedEventArgs(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public IntPtr HBitmap { get; set; }
        public int PreviewOffsetX { get; set; }
        public int PreviewOffsetY { get; set; }
    }

    public class TaskbarThumbnailManager
    {
        readonly IntPtr _mainHwnd;
        readonly ProxyForm _proxy;
        bool _closed;

        public event EventHandler<BitmapRequestedEventArgs> ThumbnailRequested;
        public event EventHandler<BitmapRequestedEventArgs> PeekRequested;

        /// <summary>
        /// mainHwnd is the window the tab belongs to; register puts the tab on the taskbar at once.
        /// </summary>
        public TaskbarThumbnailManager(IntPtr mainHwnd, bool register)
        {
            _mainHwnd = mainHwnd;
            _proxy = new ProxyForm(this);
            // The proxy window is never shown: DWM draws its tab from the bitmaps given here.
            IntPtr handle = _proxy.Handle;
            int on = 1;
            NativeMethods.DwmSetWindowAttribute(handle, NativeMethods.DWMWA_FORCE_ICONIC_REPRESENTATION, ref on, sizeof(int));
            NativeMethods.DwmSetWindowAttribute(handle, NativeMethods.DWMWA_HAS_ICONIC_BITMAP, ref on, sizeof(int));
            if (register)
            {
                RegisterTab();
            }
        }

        public Form ProxyWindowForm
        {
            get { return _proxy; }
        }

        /// <summary>
        /// The tab's title.
        /// </summary>
        public string Text
        {
            get { return _proxy.Text; }
            set { _proxy.Text = value; }
        }

        public void RegisterTab()
        {
            Taskbar.TaskbarList.RegisterTab(_proxy.Handle, _mainHwnd);
        }

        public void UnregisterTab()
        {
            Taskbar.TaskbarList.UnregisterTab(_proxy.Handle);
        }

        public void SetActive()
        {
            Taskbar.TaskbarList.SetTabActive(_proxy.Handle, _mainHwnd, 0);
        }

        /// <summary>
        /// Places this tab before insertBefore; null puts it at the end.
        /// </summary>
        public void SetTabOrder(TaskbarThumbnailManager insertBefore)
        {
            Taskbar.TaskbarList.SetTabOrder(_proxy.Handle, insertBefore == null ? IntPtr.Zero : insertBefore._proxy.Handle);
        }

        /// <summary>
        /// Destroys the proxy window, which also takes its tab off the taskbar. It does not go
        /// through WM_CLOSE, so OnSysCommandClose is not asked.
        /// </summary>
        public void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _proxy.Dispose();
            }
        }

        /// <summary>
        /// Makes DWM ask again for the thumbnail and peek bitmaps.
        /// </summary>
        public virtual void InvalidatePreviews()
        {
            NativeMethods.DwmInvalidateIconicBitmaps(_proxy.Handle);
        }

        /// <summary>
        /// The user closes the tab (its close button or the Close command); set handled to keep
        /// the proxy window.
        /// </summary>
        protected virtual void OnSysCommandClose(ref bool handled)
        {
        }

        /// <summary>
        /// The user picked the tab.
        /// </summary>
        protected virtual void OnActivateActive()
        {
        }

        /// <summary>
        /// The taskbar asks for the tab's icon (ProxyWindowForm.Icon answers it).
        /// </summary>
        protected virtual void OnGetIcon()
        {
        }

        /// <summary>
        /// Returns true when the message is handled and must not reach the form.
        /// </summary>
        bool OnProxyMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case NativeMethods.WM_DWMSENDICONICTHUMBNAIL:
                    {
                        long lParam = m.LParam.ToInt64();
                        var args = new BitmapRequestedEventArgs((int)((lParam >> 16) & 0xFFFF), (int)(lParam & 0xFFFF));
                        if (ThumbnailRequested != null)
                        {
                            ThumbnailRequested(this, args);
                        }
                        if (args.HBitmap != IntPtr.Zero)
                        {
                            NativeMethods.DwmSetIconicThumbnail(_proxy.Handle, args.HBitmap, NativeMethods.DWM_SIT_DISPLAYFRAME);
                        }
                        return true;
                    }
                case NativeMethods.WM_DWMSENDICONICLIVEPREVIEWBITMAP:
                    {
                        // The peek shows in place of the main window's client area.
                        NativeMethods.RECT client;
                        NativeMethods.GetClientRect(_mainHwnd, out client);
                        var args = new BitmapRequestedEventArgs(client.right - client.left, client.bottom - client.top);
                        if (PeekRequested != null)
                        {
                            PeekRequested(this, args);
                        }
                        if (args.HBitmap != IntPtr.Zero)
                        {
                            var offset = new NativeMethods.POINT { x = args.PreviewOffsetX, y = args.PreviewOffsetY };
                            NativeMethods.DwmSetIconicLivePreviewBitmap(_proxy.Handle, args.HBitmap, ref offset, 0);
                        }
                        return true;
                    }
                case NativeMethods.WM_ACTIVATE:
                    if ((m.WParam.ToInt64() & 0xFFFF) != NativeMethods.WA_INACTIVE)
                    {
                        OnActivateActive();
                    }
                    return false;
                case NativeMethods.WM_SYSCOMMAND:
                    if ((m.WParam.ToInt64() & 0xFFF0) != NativeMethods.SC_CLOSE)
                    {
                        return false;
                    }
                    goto case NativeMethods.WM_CLOSE;
                case NativeMethods.WM_CLOSE:
                    {
                        bool handled = false;
                        OnSysCommandClose(ref handled);
                        return handled;
                    }
                case NativeMethods.WM_GETICON:
                    OnGetIcon();
                    return false;
            }
            return false;
        }

        class ProxyForm : Form
        {
            readonly TaskbarThumbnailManager _manager;

            public ProxyForm(TaskbarThumbnailManager manager)
            {
                _manager = manager;
            }

            protected override void WndProc(ref Message m)
            {
                if (_manager.OnProxyMessage(ref m))
                {
                    m.Result = IntPtr.Zero;
                    return;
                }
                base.WndProc(ref m);
            }
        }
    }
}
