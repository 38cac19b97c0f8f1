/*
 * Extends the WinForms WebBrowser with cancellable navigation, new-window, window-closing and
 * context-menu events. When the control creates its event sink, a second COM sink is connected to
 * the ActiveX browser for the DWebBrowserEvents2 dispatch interface. That sink's callbacks pass
 * the URL and frame to protected raise methods, which run the subscribed handlers and return each
 * argument's Cancel flag to the browser. After each document finishes loading, a custom UI handler
 * is set on it. Its ShowContextMenu collects the clicked element's HTML, image source and link
 * target for the ContextMenuShowing event.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
/// <summary>
/// 複数の拡張イベントを受け取ることができるように改良したWebBrowser
/// </summary>
namespace ExtendedBrowser
{
    public class ExtendedWebBrowser : WebBrowser
    {
        /// <summary>
        /// This dispatch interface declares three of the browser's events. Calls are matched by
        /// DispId, so the numbers must match the browser's event IDs, and events with other IDs
        /// reach no method here.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            [DispId(250)]
            void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object flags, [In] ref object targetFrameName, [In] ref object postData, [In] ref object headers, [In, Out] ref bool cancel);
            [DispId(273)]
            void NewWindow3([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, Out] ref bool cancel, [In] ref object flags, [In] ref object URLContext, [In] ref object URL);
            [DispId(263)]
            void WindowClosing([MarshalAs(UnmanagedType.VariantBool)] bool IsChildWindow, [In, Out, MarshalAs(UnmanagedType.VariantBool)] ref bool Cancel);
        }

        /// <summary>
        /// The connection to the ActiveX control's event source, kept so DetachSink can disconnect
        /// it.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;
        /// <summary>
        /// The field keeps the sink object referenced while the connection exists.
        /// </summary>
        private WebBrowserExtendedEvents events;
        /// <summary>
        /// StandardOleMarshalObject makes the sink use the standard OLE marshaler in place of the
        /// free-threaded one.
        /// </summary>
        class WebBrowserExtendedEvents : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private ExtendedWebBrowser _Browser;

            public WebBrowserExtendedEvents(ExtendedWebBrowser browser)
            {
                _Browser = browser;
            }
            public void BeforeNavigate2(object pDisp, ref object URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
            {
                // URL and target frame arrive as object and are cast to string. cancel is an out
                // parameter of the raise method, so the Cancel value left by the handlers is what
                // the browser receives.
                _Browser.OnExtendedNavigating((string)URL, (string)targetFrameName, out cancel);
            }
            public void NewWindow3(object pDisp, ref bool cancel, ref object flags, ref object URLContext, ref object URL)
            {
                // NewWindow3 passes no frame, so the raise method builds its arguments with a null
                // Frame.
                _Browser.OnExtendedNewWindow((string)URL, out cancel);
            }
            public void WindowClosing(bool IsChildWindow, ref bool cancel)
            {
                _Browser.OnExtendedWindowClosing(IsChildWindow, out cancel);
            }
        }
        private EventHandler<WebBrowserExtendedNavigatingEventArgs> OnExtendedNavigating_;
        private EventHandler<WebBrowserExtendedNavigatingEventArgs> OnExtendedNewWindow_;
        private EventHandler<WebBrowserContextMenuShowingEventArgs> OnContextMenuShowing_;
        private EventHandler<CancelEventArgs> OnWindowsClosing_;

        public ExtendedWebBrowser()
            : base()
        {
            // Each loaded document is a new DOM object, so the handler is set again on every
            // completed load.
            DocumentCompleted += ExtendedWebBrowser_DocumentCompleted;
        }

        private void ExtendedWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // If the DOM document does not implement ICustomDoc, the as-cast yields null and no
            // handler is set.
            ICustomDoc doc = Document.DomDocument as ICustomDoc;
            if (doc != null)
            {
                doc.SetUIHandler(new DocHostUIHandler(this));
            }
        }

        protected override void CreateSink()
        {
            // The base sink is created first so the standard WebBrowser events still arrive. The
            // extra connection is then made on ActiveXInstance.
            base.CreateSink();
            events = new WebBrowserExtendedEvents(this);
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, events, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // The connection is cut before the base detaches, and the cookie is cleared so a
            // second DetachSink does not disconnect again.
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        public event EventHandler<WebBrowserExtendedNavigatingEventArgs> ExtendedNavigating
        {
            add { OnExtendedNavigating_ += value; }
            remove { OnExtendedNavigating_ -= value; }
        }

        public event EventHandler<WebBrowserExtendedNavigatingEventArgs> ExtendedNewWindow
        {
            add { OnExtendedNewWindow_ += value; }
            remove { OnExtendedNewWindow_ -= value; }
        }

        public event EventHandler<WebBrowserContextMenuShowingEventArgs> ContextMenuShowing
        {
            add { OnContextMenuShowing_ += value; }
            remove { OnContextMenuShowing_ -= value; }
        }

        public event EventHandler<CancelEventArgs> WindowClosing
        {
            add { OnWindowsClosing_ += value; }
            remove { OnWindowsClosing_ -= value; }
        }

        /// <summary>
        /// Called from DocHostUIHandler.ShowContextMenu. A handler that sets Cancel takes over the
        /// menu.
        /// </summary>
        protected void OnContectMenuShowing(WebBrowserContextMenuShowingEventArgs arg)
        {
            if (OnContextMenuShowing_ != null)
            {
                OnContextMenuShowing_(this, arg);
            }
        }
        protected void OnExtendedNavigating(string url, string frame, out bool cancel)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot lead to a null call.
            var handler = OnExtendedNavigating_;
            var args = new WebBrowserExtendedNavigatingEventArgs(url, frame);
            if (handler != null)
            {
                handler(this, args);
            }
            // With no subscribers Cancel stays false, so the browser goes on as normal.
            cancel = args.Cancel;
        }

        protected void OnExtendedNewWindow(string url, out bool cancel)
        {
            var handler = OnExtendedNewWindow_;
            var args = new WebBrowserExtendedNavigatingEventArgs(url, null);
            if (handler != null)
            {
                handler(this, args);
            }
            cancel = args.Cancel;
        }

        protected void OnExtendedWindowClosing(bool isChildWindow, out bool cancel)
        {
            CancelEventArgs args = new CancelEventArgs();
            if (OnWindowsClosing_ != null)
            {
                OnWindowsClosing_(this, args);
            }
            cancel = args.Cancel;
        }

        /// <summary>
        /// 拡張コンテキストメニューを表示する処理を移植
        /// </summary>
        private class DocHostUIHandler : IDocHostUIHandler
        {
            /// <summary>
            /// HRESULT values returned to MSHTML.
            /// </summary>
            const uint S_OK = 0;
            const uint S_FALSE = 1;
            const uint E_FAIL = 0x80004005; // (-2147467259)

            private ExtendedWebBrowser _host;

            public DocHostUIHandler(ExtendedWebBrowser host)
            {
                _host = host;
            }

            /// <summary>
            /// pdispReserved is the element at the click point, and it is tested against each
            /// interface separately. An image inside a link therefore gives only Src, and a plain
            /// link gives only Href. Returning S_OK tells MSHTML the host handled the menu, so its
            /// default menu is not shown. S_FALSE lets the default menu appear.
            /// </summary>
            public uint ShowContextMenu(uint dwID, ref mshtml.tagPOINT ppt, object pcmdtReserved, object pdispReserved)
            {
                MyDebug.WriteLine("ShowContextMenu");


                string outerHtml = null;
                mshtml.IHTMLElement element = pdispReserved as mshtml.IHTMLElement;
                if (element != null)
                {
                    outerHtml = element.outerHTML;
                }

                string imgSrc = null;
                mshtml.IHTMLImgElement imgElement = pdispReserved as mshtml.IHTMLImgElement;
                if (imgElement != null)
                {
                    imgSrc = imgElement.src;
                }

                string href = null;
                mshtml.IHTMLAnchorElement aElement = pdispReserved as mshtml.IHTMLAnchorElement;
                if (aElement != null)
                {
                    href = aElement.href;
                }
                // ppt holds the screen coordinates of the menu point.
                WebBrowserContextMenuShowingEventArgs args = new WebBrowserContextMenuShowingEventArgs(outerHtml, imgSrc, href, ppt.x, ppt.y);
                _host.OnContectMenuShowing(args);
                if (args.Cancel)
                {
                    return S_OK;
                }
                else
                {
                    return S_FALSE;
                }
            }

            public void GetHostInfo(ref DOCHOSTUIINFO pInfo)
            {
                MyDebug.WriteLine("GetHostInfo");
            }

            public uint ShowUI(uint dwID, ref object pActiveObject, ref object pCommandTarget, ref object pFrame, ref object pDoc)
            {
                //  dwID Value identifying which user interface is being displayed. This can be one of the following DOCHOSTUITYPE enumeration values:
                //  DOCHOSTUITYPE_BROWSE              Browse window
                //  DOCHOSTUITYPE_AUTHOR              Design window (obsolete)
                MyDebug.WriteLine("ShowUI");

                // S_FALSE tells MSHTML the host showed no UI of its own, so MSHTML shows its own
                // menus and toolbars.
                return 0x00000001; // S_FALSE
            }

            public void HideUI()
            {
                MyDebug.WriteLine("HideUI");
            }

            public void UpdateUI()
            {
            }

            public void EnableModeless(int fEnable)
            {
                MyDebug.WriteLine("EnableModeless");
            }

            public void OnDocWindowActivate(int fActivate)
            {
                MyDebug.WriteLine("OnDocWindowActivate");
            }

            public void OnFrameWindowActivate(int fActivate)
            {
                MyDebug.WriteLine("OnFrameWindowActivate");
            }

            public void ResizeBorder(ref mshtml.tagRECT prcBorder, int pUIWindow, int fRameWindow)
            {
                MyDebug.WriteLine("ResizeBorder");
            }

            public uint TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID)
            {
                // S_FALSE leaves every keystroke to MSHTML's normal handling.
                return S_FALSE;
            }

            public void GetOptionKeyPath(ref string pchKey, uint dw)
            {
                MyDebug.WriteLine("GetOptionKeyPath");
            }

            public uint GetDropTarget(object pDropTarget, out object ppDropTarget)
            {
                MyDebug.WriteLine("GetDropTarget");
                ppDropTarget = null;
                return E_FAIL;
            }

            public uint GetExternal(out object ppDispatch)
            {
                MyDebug.WriteLine("GetExternal");
                // No external object is supplied to the document.
                ppDispatch = null;
                return S_FALSE;
            }

            public uint TranslateUrl(uint dwTranslate, string pchURLIn, ref string ppchURLOut)
            {
                MyDebug.WriteLine("TranslateUrl [{0}]", pchURLIn);
                // S_FALSE leaves every URL as it is, and ppchURLOut is not assigned.
                return S_FALSE;
            }

            public uint FilterDataObject(IDataObject pDO, out IDataObject ppDORet)
            {
                MyDebug.WriteLine("FilterDataObject");
                ppDORet = null;
                return S_FALSE;
            }
        }
    }

    /// <summary>
    /// Carries the target URL and frame name, and Frame is null for new-window requests. Setting
    /// the inherited Cancel to true stops the navigation or window.
    /// </summary>
    public class WebBrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        private string _Url;
        private string _Frame;

        public string Url
        {
            get { return _Url; }
        }

        public string Frame
        {
            get { return _Frame; }
        }

        public WebBrowserExtendedNavigatingEventArgs(string url, string frame)
        {
            this._Url = url;
            this._Frame = frame;
        }
    }

    /// <summary>
    /// Describes the element under a right click. Any of OuterHtml, Src and Href is null when the
    /// element is not of that kind, and X and Y are the menu point. Setting Cancel to true
    /// suppresses the default menu.
    /// </summary>
    public class WebBrowserContextMenuShowingEventArgs : CancelEventArgs
    {
        public string OuterHtml { get; private set; }
        public string Src { get; private set; }
        public string Href { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }

        public WebBrowserContextMenuShowingEventArgs(string outerHtml, string src, string href, int x, int y)
        {
            OuterHtml = outerHtml;
            Src = src;
            Href = href;
            X = x;
            Y = y;
        }
    }
}
