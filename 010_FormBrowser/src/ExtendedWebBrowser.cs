using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ExtendedBrowser;

namespace FormBrowser
{
    /// <summary>
    /// WebBrowser that also raises IE's BeforeNavigate2, NewWindow3, DownloadBegin and
    /// DownloadComplete events, the first two cancellable, and, once CreateDocHostShowUI has been
    /// called, the page's message boxes (script alert and confirm) as ShowMessage.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            [DispId(250)]
            void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object flags, [In] ref object targetFrameName, [In] ref object postData, [In] ref object headers, [In, Out] ref bool cancel);
            [DispId(273)]
            void NewWindow3([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, Out] ref bool cancel, [In] ref object flags, [In] ref object URLContext, [In] ref object URL);
            [DispId(106)]
            void DownloadBegin();
            [DispId(104)]
            void DownloadComplete();
        }

        [ComImport, Guid("C4D244B0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IDocHostShowUI
        {
            [PreserveSig]
            int ShowMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string lpstrText, [MarshalAs(UnmanagedType.LPWStr)] string lpstrCaption, uint dwType, [MarshalAs(UnmanagedType.LPWStr)] string lpstrHelpFile, uint dwHelpContext, out int lpResult);
            [PreserveSig]
            int ShowHelp(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string pszHelpFile, uint uCommand, uint dwData, Interop.POINT ptMouse, [MarshalAs(UnmanagedType.IDispatch)] object pDispatchObjectHit);
        }

        const int S_OK = 0;
        const int S_FALSE = 1;

        private AxHost.ConnectionPointCookie cookie;
        private WebBrowserExtendedEvents events;
        private bool showUI;

        class WebBrowserExtendedEvents : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private ExtendedWebBrowser _Browser;

            public WebBrowserExtendedEvents(ExtendedWebBrowser browser)
            {
                _Browser = browser;
            }
            public void BeforeNavigate2(object pDisp, ref object URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
            {
                cancel = _Browser.OnExtendedNavigating(_Browser.BeforeNavigate, (string)URL, targetFrameName as string);
            }
            public void NewWindow3(object pDisp, ref bool cancel, ref object flags, ref object URLContext, ref object URL)
            {
                cancel = _Browser.OnExtendedNavigating(_Browser.BeforeNewWindow, (string)URL, null);
            }
            public void DownloadBegin()
            {
                _Browser.DownloadBegin?.Invoke(_Browser, EventArgs.Empty);
            }
            public void DownloadComplete()
            {
                _Browser.DownloadComplete?.Invoke(_Browser, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The site through which MSHTML asks the control for IDocHostShowUI.
        /// </summary>
        class ExtendedWebBrowserSite : WebBrowserSite, IDocHostShowUI
        {
            private ExtendedWebBrowser _Browser;

            public ExtendedWebBrowserSite(ExtendedWebBrowser browser)
                : base(browser)
            {
                _Browser = browser;
            }

            int IDocHostShowUI.ShowMessage(IntPtr hwnd, string lpstrText, string lpstrCaption, uint dwType, string lpstrHelpFile, uint dwHelpContext, out int lpResult)
            {
                lpResult = 0;
                var handler = _Browser.ShowMessage;
                if (!_Browser.showUI || handler == null)
                {
                    return S_FALSE;
                }
                var args = new WebBrowserShowMessageEventArgs(hwnd, lpstrText, lpstrCaption, dwType);
                handler(_Browser, args);
                lpResult = args.Result;
                // S_FALSE lets MSHTML show its own box.
                return args.Handled ? S_OK : S_FALSE;
            }

            int IDocHostShowUI.ShowHelp(IntPtr hwnd, string pszHelpFile, uint uCommand, uint dwData, Interop.POINT ptMouse, object pDispatchObjectHit)
            {
                return S_FALSE;
            }
        }

        /// <summary>
        /// Args are WebBrowserExtendedNavigatingEventArgs; setting Cancel stops the navigation.
        /// </summary>
        public event EventHandler BeforeNavigate;

        /// <summary>
        /// Args are WebBrowserExtendedNavigatingEventArgs; setting Cancel keeps the window from opening.
        /// </summary>
        public event EventHandler BeforeNewWindow;

        public event EventHandler DownloadBegin;
        public event EventHandler DownloadComplete;
        public event EventHandler<WebBrowserShowMessageEventArgs> ShowMessage;

        /// <summary>
        /// From now on the page's message boxes go to ShowMessage: a handler that sets Handled
        /// shows it in its own way and gives the Win32 result; otherwise IE shows it.
        /// </summary>
        public void CreateDocHostShowUI()
        {
            showUI = true;
        }

        protected override WebBrowserSiteBase CreateWebBrowserSiteBase()
        {
            return new ExtendedWebBrowserSite(this);
        }

        protected override void CreateSink()
        {
            base.CreateSink();
            events = new WebBrowserExtendedEvents(this);
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, events, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        bool OnExtendedNavigating(EventHandler handler, string url, string frame)
        {
            var args = new WebBrowserExtendedNavigatingEventArgs(url, frame);
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Cancel;
        }
    }

    /// <summary>
    /// A message box the page asks for: its owner window, text, caption and MB_* type. A handler
    /// that shows it sets Handled and the Win32 ID* result.
    /// </summary>
    public class WebBrowserShowMessageEventArgs : EventArgs
    {
        public IntPtr HWnd { get; private set; }
        public string Text { get; private set; }
        public string Caption { get; private set; }
        public uint Type { get; private set; }
        public int Result { get; set; }
        public bool Handled { get; set; }

        public WebBrowserShowMessageEventArgs(IntPtr hwnd, string text, string caption, uint type)
        {
            HWnd = hwnd;
            Text = text;
            Caption = caption;
            Type = type;
        }
    }
}
