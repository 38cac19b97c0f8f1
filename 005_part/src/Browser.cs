/*
 * Hosts a WinForms WebBrowser at a caller-given size, navigates it to a URI and returns the
 * control's window handle. After each navigation, webBrowser_Navigated loads the same URL again as
 * XML. If an RSS description node is found, its text replaces the page. A CSS zoom of the stored
 * percent is then appended to the body style. A click in the document sets a flag that makes the
 * next navigation get cancelled and handed to OpenNewDefaultWebBrowser. Popup URLs reach that
 * method through a DWebBrowserEvents2 sink. CreateWebBrowser resets the instance fields shared
 * with the event handlers before it navigates, so each page starts with fresh state.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Xml;
using System.Diagnostics;

partial class Browser
{
    /// <summary>
    /// The hosted control; each CreateWebBrowser call disposes it and replaces it with a new one.
    /// </summary>
    private ExtendedWebBrowser _webBrowser;
    private unsafe HWND__* _HelperWnd;


    private static Browser _browser = null;

    /// <summary>
    /// Set by Document_Click; the next Navigating reads it, cancels that navigation and clears it,
    /// so one click diverts exactly one navigation.
    /// </summary>
    private bool IsClicking = false;
    /// <summary>
    /// Zoom percent used in webBrowser_Navigated; for example 50 becomes the style "zoom:50%".
    /// </summary>
    private int _scale = 0;
    /// <summary>
    /// URL whose Navigated handling finished, whether the XML load worked or not; CreateWebBrowser
    /// empties it.
    /// </summary>
    private string CompletedUri;
    private string RequestUri;
    /// <summary>
    /// Becomes false when the network is unavailable or the load threw a non-XML exception before
    /// any successful parse.
    /// </summary>
    private bool DownloadResult = true;
    /// <summary>
    /// Once true it stays true until the next CreateWebBrowser, which stops the generic catch from
    /// overwriting a successful result.
    /// </summary>
    private bool IsXMLParseCompleted = false;
    private bool IsScalingSuccess = false;
    /// <summary>
    /// Size in 96-DPI units, stored by SetSizeOf96DPI.
    /// </summary>
    private int _width96;
    private int _height96;

    private Browser()
    {
    }

    public static Browser GetInstance()
    {
        return _browser;
    }

    /// <summary>
    /// Handlers are attached after CreateControl and the flags are reset before Navigate, so events
    /// for the new page see clean state; a malformed strUri makes new Uri throw before any
    /// navigation starts.
    /// </summary>
    public IntPtr CreateWebBrowser(int width, int height, string strUri, int scale)
    {
        {
            if (_webBrowser != null)
            {
                _webBrowser.Dispose();
                _webBrowser = null;
            }

            _webBrowser = new ExtendedWebBrowser();
            _webBrowser.Width = width;
            _webBrowser.Height = height;

            _webBrowser.CreateControl();
            _webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
            _webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            _webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentComplete);
            _webBrowser.NewWindow += new CancelEventHandler(webBrowser_NewWindow);
            _webBrowser.ScrollBarsEnabled = false;
            _webBrowser.BeforeNewWindow += new EventHandler(webBrowser_BeforeNewWindow);
            _webBrowser.BeforeNavigate += new EventHandler(webBrowser_BeforeNavigate);

            _webBrowser.AllowWebBrowserDrop = false;
            _webBrowser.WebBrowserShortcutsEnabled = false;
            _webBrowser.IsWebBrowserContextMenuEnabled = false;
           
            Debug.WriteLine(String.Format("CreateWebBrowser URL [{0}] size ([{1}] [{2}]) scale [{3}] webBrowserHandle([{4}])", strUri, width, height, scale, _webBrowser.Handle.ToString()));

            _scale = scale;
            RequestUri = strUri;
            CompletedUri = "";
            IsScalingSuccess = false;
            IsXMLParseCompleted = false;
            IsClicking = false;
            DownloadResult = true;
            _webBrowser.Navigate(new System.Uri(strUri));
        }

        return _webBrowser.Handle;
    }

    /// <summary>
    /// OnBeforeNewWindow always builds WebBrowserExtendedNavigatingEventArgs, so the cast holds;
    /// this method does not cancel, because webBrowser_NewWindow suppresses the popup itself.
    /// </summary>
    public void webBrowser_BeforeNewWindow(object sender, EventArgs e)
    {
        WebBrowserExtendedNavigatingEventArgs e2 = (WebBrowserExtendedNavigatingEventArgs)e;
        OpenNewDefaultWebBrowser(e2.Url);
    }

    public void webBrowser_BeforeNavigate(object sender, EventArgs e)
    {
        WebBrowserExtendedNavigatingEventArgs e2 = (WebBrowserExtendedNavigatingEventArgs)e;
    }

    /// <summary>
    /// Cancelling the standard NewWindow event stops the control from opening its own window; the
    /// URL is handled through BeforeNewWindow instead.
    /// </summary>
    public void webBrowser_NewWindow(object sender, CancelEventArgs e)
    {
        e.Cancel = true;
    }

    /// <summary>
    /// Acts only once a page is loaded (Url non-null), so the first Navigate from CreateWebBrowser
    /// always passes through.
    /// </summary>
    public void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
    {
        bool IsCancel = true;

        if (null != _webBrowser.Url)
        {
            try
            {
                if (IsClicking == IsCancel)
                {
                    OpenNewDefaultWebBrowser(e.Url.ToString());

                    e.Cancel = IsCancel;
                    IsClicking = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // If opening the external browser throws, the target URL is shown to the user and
                // the navigation is not cancelled.
                MessageBox.Show(e.Url.ToString());
                Debug.WriteLine(ex);
            }
        }
    }

    public void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
    {
        if (null != _webBrowser.Document)
        {
            string strScale;
            XmlDocument doc = new XmlDocument();
            XmlNode descriptionNode;
            // The reader fetches the URL separately from the control; a null XmlResolver keeps
            // external DTDs and entities from being resolved.
            XmlTextReader reader = new XmlTextReader(e.Url.ToString());
            reader.XmlResolver = null;

            // XMPL 문서 파싱에 대한 확정적인 로직.
            try
            {
                // When offline, nothing is loaded and doc stays empty when it reaches
                // SelectRssDescription.
                if (true == NetworkInterface.GetIsNetworkAvailable())
                {
                    doc.Load(reader);
                    IsXMLParseCompleted = true;
                    CompletedUri = e.Url.ToString();
                    DownloadResult = true;
                    Debug.WriteLine(String.Format("Navigated: Load success"));
                }
                else
                {
                    Debug.WriteLine(String.Format("Navigated: network unavailable"));
                    CompletedUri = e.Url.ToString();
                    DownloadResult = false;
                }
            }
            catch (XmlException ex)
            {
                CompletedUri = e.Url.ToString();
                Debug.WriteLine(String.Format("Navigated: XmlException"));
                Debug.WriteLine(ex);
            }
            catch (Exception ex)
            {
                if (false == IsXMLParseCompleted)
                {
                    CompletedUri = e.Url.ToString();
                    DownloadResult = false;
                    Debug.WriteLine(String.Format("Navigated: Exception"));
                    Debug.WriteLine(ex);
                }
            }
            // A returned node's inner text is rendered as HTML in place of the raw feed; assigning
            // DocumentText starts another navigation, so this handler runs again for the
            // replacement page.
            descriptionNode = SelectRssDescription(doc);
            if (null != descriptionNode)
            {
                Debug.WriteLine("Navigated: descriptionNode");
                _webBrowser.DocumentText = descriptionNode.InnerText;
            }
            
            // With no body there is nothing to zoom, so scaling is reported as failed.
            if (null == _webBrowser.Document.Body)
            {
                Debug.WriteLine("Navigated: body is null");
                IsScalingSuccess = false;
            }
            else
            {
                try
                {
                    //zoom:50%
                    strScale = "zoom:";
                    strScale += _scale.ToString();
                    strScale += "%";
                    // The zoom is merged into any existing inline body style through AppendStyle
                    // rather than overwriting it.
                    _webBrowser.Document.Body.Style = AppendStyle(_webBrowser.Document.Body.Style, strScale);
                    IsScalingSuccess = true;
                    Debug.WriteLine(String.Format("Navigated: scale {0}", strScale));
                }
                catch (Exception ex)
                {
                    IsScalingSuccess = false;
                    Debug.WriteLine(ex);
                }
            }
            
            // Each navigation brings a new Document object, so the click handler is attached again
            // for every page.
            _webBrowser.Document.Click += new HtmlElementEventHandler(Document_Click);
        }
    }

    public void Document_Click(object sender, HtmlElementEventArgs e)
    {
        IsClicking = true;
    }

    public void SetSize(int width, int height)
    {
        _webBrowser.Width = width;
        _webBrowser.Height = height;
    }

    public void DisposeBrowser()
    {
        IDisposable disposable = _webBrowser as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }

    public void SetSizeOf96DPI(int width, int height)
    {
        _width96 = width;
        _height96 = height;
    }

    public WebBrowser GetWebBrowser()
    {
        return _webBrowser;
    }



    /// <summary>
    /// Carries the URL and target frame from the COM sink; a handler that sets Cancel has it copied
    /// back to the COM cancel flag.
    /// </summary>
    public class WebBrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        string _Url;
        string _Frame;

        public string Url
        {
            get
            {
                return this._Url;
            }
        }

        public string Frame
        {
            get
            {
                return this._Frame;
            }
        }

        public WebBrowserExtendedNavigatingEventArgs(string url, string frame)
        {
            _Url = url;
            _Frame = frame;
        }
    }


    /// <summary>
    /// WebBrowser subclass that also listens to DWebBrowserEvents2 to get BeforeNavigate2 and
    /// NewWindow3, whose arguments include the target URL.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {

        public System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        public WebBrowserExtendedEvents events;


        /// <summary>
        /// The base sink is created first so the standard events keep working; the extra sink then
        /// connects to the same ActiveX instance through a connection point.
        /// </summary>
        protected override void CreateSink()
        {
            base.CreateSink();
            events = new WebBrowserExtendedEvents(this);
            cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ActiveXInstance, events, typeof(DWebBrowserEvents2));
        }

        /// <summary>
        /// The extra connection is dropped before the base detaches; nulling the cookie makes a
        /// repeated detach a no-op.
        /// </summary>
        protected override void DetachSink()
        {
            if (null != cookie)
            {
                cookie.Disconnect();
                cookie = null;
            }

            base.DetachSink();
        }

        public event EventHandler BeforeNavigate;
        /// <summary>
        /// The COM cancel flag is only ever set to true here, so a handler cannot undo a cancel
        /// made elsewhere.
        /// </summary>
        protected  void OnBeforeNavigate(string url, string frame, ref bool cancel)
        {
            WebBrowserExtendedNavigatingEventArgs e = new WebBrowserExtendedNavigatingEventArgs(
                url, frame);

            if (this.BeforeNavigate != null)
            {
                this.BeforeNavigate(this, e);
            }

            if (e.Cancel)
                cancel = true;
        }

        public event EventHandler BeforeNewWindow;
        protected  void OnBeforeNewWindow(string url, ref bool cancel)
        {
            WebBrowserExtendedNavigatingEventArgs e = new WebBrowserExtendedNavigatingEventArgs(
                url, null);

            if (this.BeforeNewWindow != null)
            {
                this.BeforeNewWindow(this, e);
            }

            if (e.Cancel)
                cancel = true;
        }


        /// <summary>
        /// StandardOleMarshalObject makes COM calls go through the standard OLE marshaler instead
        /// of the free-threaded one.
        /// </summary>
        public class WebBrowserExtendedEvents : StandardOleMarshalObject, DWebBrowserEvents2
        {
            ExtendedWebBrowser _Browser;
            public WebBrowserExtendedEvents(ExtendedWebBrowser browser)
            {
                _Browser = browser;
            }

            #region DWebBrowserEvents2 Members
            public virtual void BeforeNavigate2(object pDisp, object URL, object flags, object targetFrameName, object postData, object headers, ref bool cancel)
            {
                // The casts expect the COM variants to hold strings; a null frame name casts to
                // null.
                _Browser.OnBeforeNavigate((string)URL, (string)targetFrameName, ref cancel);
            }

            public virtual void NewWindow3(object pDisp, ref bool cancel, object flags, object URLContext, object URL)
            {
                _Browser.OnBeforeNewWindow((string)URL, ref cancel);
            }
            #endregion
        }


        /// <summary>
        /// IDispatch event interface; the control calls these members by DispId, so the ids, not
        /// the names or their order, must match the events it raises.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {

            [DispId(250)]
            void BeforeNavigate2(
                [In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
                [In] object URL,
                [In] object flags,
                [In] object targetFrameName,
                [In] object postData,
                [In] object headers,
                [In, Out] ref bool cancel);

            [DispId(273)]
            void NewWindow3(
                [In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
                [In, Out] ref bool cancel,
                [In] object flags,
                [In] object URLContext,
                [In] object URL);
        }
    }
}
