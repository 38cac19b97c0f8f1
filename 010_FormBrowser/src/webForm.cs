/*
 * Hosts a borderless browser window that another window drives through WM_COPYDATA messages, and
 * reports browser events back to that window the same way. WndProc records the sender's handle as
 * the owner, splits the message text into newline-separated fields and hands them to
 * ProcessMessage, whose first field selects a command such as navigate, resize, hide, print or
 * end. Browser events hooked in SetInitialize become string arrays that sendMsg sends to the
 * recorded owner, so nothing is reported until the owner has sent at least one message. A one-shot
 * timer, re-armed every five seconds, checks that the owner window still exists and exits the
 * application once it is gone. Zooming waits for the first completed document, then rescales the
 * page so its BrowserWidth by BrowserHeight layout fits the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;

using System.Threading;
using System.Windows.Threading;
using EmbeddedBrowser;
using ExtendedBrowser;

namespace FormBrowser
{
    public partial class webForm : Form
    {
        /// <summary>
        /// Message code carried in COPYDATASTRUCT.dwData in both directions; WndProc ignores
        /// incoming WM_COPYDATA messages that carry any other code.
        /// </summary>
        const uint TMSP_MSG_CODE = 1234;
        /// <summary>
        /// Delay in milliseconds before each owner check. The timer never repeats by itself, so
        /// FindParent re-arms it after every check.
        /// </summary>
        const int FindTimerSpan = 5000;

        /// <summary>
        /// Created together with the event hookup. Because its null state guards SetInitialize, the
        /// browser handlers are attached once per form.
        /// </summary>
        ZoomWebBrowserClass m_ZoomClassPtr;

        public ExtendedWebBrowser myFormBrowser
        {
            get { return this.TMSPwebBrowser; }
        }

        /// <summary>
        /// Last zoom percentage that was applied successfully. Because it starts at 100, a computed
        /// zoom of exactly 100 skips the call to WebZoom.
        /// </summary>
        int savZoom = 100;
        /// <summary>
        /// Ratio of horizontal DPI to 96, for example 1.25 at 120 DPI. It stays 1 if reading the
        /// DPI throws.
        /// </summary>
        double _dpi = 1;

        /// <summary>
        /// Set by the first DocumentCompleted. Until then browser_Zoom returns at once, so resize
        /// requests change only the form size.
        /// </summary>
        bool documentCompletedFlag;

        System.Threading.Timer FindTimer;


        /// <summary>
        /// Used by the Up and Down key handling to post wheel messages to the browser window.
        /// </summary>
        EmbeddedBrowser.WebBrowserMessage _webBrowserMessage = new EmbeddedBrowser.WebBrowserMessage();
        public webForm(int x, int y, int w, int h)
        {
            InitializeComponent();

            // After InitializeComponent, whose ClientSize would replace the size.
            Left = x;
            Top = y;
            Width = w;
            Height = h;
            StartPosition = FormStartPosition.Manual;

            // Always true here because the field starts null. The same guard in browser_Zoom keeps
            // SetInitialize from attaching the handlers a second time.
            if (m_ZoomClassPtr == null)
            {
                SetInitialize();
                m_ZoomClassPtr = new ZoomWebBrowserClass();
            }

            InitializedisplayTimer();

            // Arms the first owner check. Its callback fires about five seconds later on a
            // thread-pool thread.
            StartFindTimerTimer();

            this.Cursor = Cursors.WaitCursor;


            try {
                // Windows only (WPF and GDI); elsewhere, as under Mono, the scale stays 1.
                _dpi = BulletinBoard.DeviceHelper.DpiX / 96.0;
                MyDebug.WriteLine("DPI " + _dpi);
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }

            try {
                MyDebug.WriteLine("***AllowWebBrowserDrop");
                // File drops onto the control are disabled while browser keyboard shortcuts stay
                // on; a failure in either setting is only logged.
                this.myFormBrowser.AllowWebBrowserDrop = false;

                this.myFormBrowser.WebBrowserShortcutsEnabled = true;
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }

            this.myFormBrowser.CreateDocHostShowUI();

            // The version report is sent on Load. sendMsg drops it unless an earlier incoming
            // message has already recorded an owner handle.
            this.Load += new EventHandler(webForm_Load);
        }



        void webForm_Load(object sender, EventArgs e)
        {
            string[] wParams = { ((int)Req.Req_Version).ToString(), "Version: " + this.myFormBrowser.Version.ToString() };
            sendMsg(wParams);
        }


        //*********************************************************************
        // Timer
        private void InitializedisplayTimer()
        {
            // Created stopped, with due time and period both Infinite; only StartFindTimerTimer
            // arms it.
            FindTimer = new System.Threading.Timer(new TimerCallback(FindTimerHandler), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Stops and disposes the timer and clears the field, so later Start and Stop calls do
        /// nothing.
        /// </summary>
        private void FinalizedisplayTimer()
        {
            if (FindTimer != null)
            {
                StopFindTimerTimer();
                FindTimer.Dispose();
                FindTimer = null;
            }
        }


        public void StartFindTimerTimer()
        {
            if (FindTimer != null)
            {
                StopFindTimerTimer();
                // A due time of 5000 with period 0 fires the callback once, and each call restarts
                // the full five-second delay.
                FindTimer.Change(FindTimerSpan, 0);
            }
        }


        public void StopFindTimerTimer()
        {
            if (FindTimer == null)
            {
                return;
            }
            FindTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not on the form's UI thread.
        /// </summary>
        private void FindTimerHandler(object o)
        {
            FindParent();
        }

        /// <summary>
        /// Has three outcomes. With no owner recorded yet, it keeps polling. If the owner window
        /// still exists, it polls again in five seconds. If an owner was recorded but IsWindow
        /// reports it gone, it ends the application.
        /// </summary>
        private void FindParent()
        {
            if (this.Ownerhandle.Equals(IntPtr.Zero))
            {
                StartFindTimerTimer();
                return;
            }

            StopFindTimerTimer();

            if (IsWindow(this.Ownerhandle))
            {
                StartFindTimerTimer();
                return;
            }

            // Reached only when an owner handle was recorded and its window no longer exists.
            System.Windows.Forms.Application.Exit();
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern bool IsWindow(IntPtr hWnd);  //true :当該ウインドウが存在する false:存在しない

        //  int width,  int height    Browserのサイズ
        private void browser_Zoom(int width, int height)
        {
            // Fits the BrowserWidth by BrowserHeight design size into the given area. It takes the
            // smaller of the two axis ratios so the whole page stays visible, and calls the zoom
            // helper only when the result differs from savZoom.
            MyDebug.WriteLine("browser_Zoom");

            if (!this.documentCompletedFlag)
            {
                return;
            }

            // Normally the constructor has already created this object; it is recreated here,
            // together with the event hookup, only if the field is null.
            if (m_ZoomClassPtr == null)
            {
                SetInitialize();
                m_ZoomClassPtr = new ZoomWebBrowserClass();
            }

            try
            {
                // 縦スクロールバー幅を減ずる
                width -= (int)SystemParameters.VerticalScrollBarWidth;
                MyDebug.WriteLine("Subrract scroll bar width [{0}] VerticalScrollBarWidth [{1}]", width, SystemParameters.VerticalScrollBarWidth);
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }

            //コンテンツをWebBrowser全体に表示する

            /// _Dpi120の時に、width, heightとZoomの値がかみ合わないで、webBrowser外の表示になることがある。
            int zoomWidth = (int)(width * 100 / this.BrowserWidth * this._dpi);
            // Example: a width of 800 minus a 17-pixel scroll bar gives 783, and with BrowserWidth
            // 1000 the integer division 783*100/1000 gives 78 before the DPI factor. A height of
            // 600 with BrowserHeight 500 gives 120. At a DPI factor of 1.25 the width ratio
            // becomes 97. A zero BrowserWidth or BrowserHeight throws DivideByZeroException, which
            // the caller's catch absorbs.
            int zoomHeight = (int)(height * 100 / this.BrowserHeight * this._dpi);
            // Taking the smaller ratio keeps both dimensions inside the area: 78 rather than 120
            // in the example above.
            int zoom = (zoomWidth > zoomHeight) ? zoomHeight : zoomWidth;
            MyDebug.WriteLine("browser_Zoom [{0}] BrowserWidth [{1}] BrowserHeight [{2}]", zoom, this.BrowserWidth, this.BrowserHeight);

            if (this.savZoom != zoom) {

                IntPtr pTridentHTMLDocument6 = new IntPtr(-1);
                // The helper gets the browser control's window handle, and a result of IntPtr.Zero
                // is treated as no document found; the initial -1 is overwritten at once.
                pTridentHTMLDocument6 = m_ZoomClassPtr.FindHtmlDoc((int)this.myFormBrowser.Handle);
                if (pTridentHTMLDocument6 != IntPtr.Zero)
                {
                    int result = m_ZoomClassPtr.WebZoom(pTridentHTMLDocument6, zoom);
                    // savZoom changes only on a zero result, so a zoom that fails is tried again
                    // at the same rate on the next resize.
                    if (result == 0)
                    {
                        this.savZoom = zoom;
                    }
                }
                else
                {
                    MyDebug.WriteLine("browser_Zoom: FindHtmlDoc not found");
                }
            } else {
                MyDebug.WriteLine("browser_Zoom: Zoom rate not changed");
            }
        }


        /// <summary>
        /// Every message still reaches base.WndProc afterwards. Exceptions from parsing or handling
        /// a WM_COPYDATA are swallowed, so they do not propagate out of WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                int wmsg = m.Msg;
                // For WM_COPYDATA, LParam points to the COPYDATASTRUCT and WParam is the handle of
                // the sending window.
                IntPtr wparam = m.LParam;
                if (wmsg == 0x4a)   // WM_COPYDATA
                {
                    uint msgCode;
                    string[] str = StringsFromCopyData(wparam, out msgCode);
                    if (msgCode == TMSP_MSG_CODE)
                    {
                        // The sender of each accepted message becomes the owner that notifications
                        // go to and that FindParent watches.
                        this.Ownerhandle = m.WParam;

                        this.ProcessMessage(str);
                    }
                }
            } catch (Exception) {
            }
            base.WndProc(ref m);
        }


        /// <summary>
        /// WM_COPYDATAから文字列配列を取り出す
        /// </summary>
        /// <param name="lParam">COPYDATASTRUCTへのポインタ</param>
        /// <param name="msg">受信したメッセージコード</param>
        private string[] StringsFromCopyData(IntPtr lParam, out uint msg)
        {
            //データ取得
            Interop.COPYDATASTRUCT cd = (Interop.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Interop.COPYDATASTRUCT));

            //データ成形
            msg = ((UIntPtr)cd.dwData).ToUInt32();

            // Reads UTF-16 text from lpData up to the first null character.
            string s = Marshal.PtrToStringUni(cd.lpData);
            MyDebug.WriteLine("StringsFromCopyData [{0}]", s);

            List<String> lStr = new List<string>();
            // Splits the text on '\n' into fields. "x\ny" gives ["x","y"], "a\n\nb" keeps the
            // empty middle field, a trailing '\n' adds no empty last field, and an empty string
            // gives an empty array.
            for (int indx = 0; indx < s.Length; )
            {
                int newIndx = s.IndexOf('\n', indx);
                // IndexOf returns -1 when no '\n' remains, which fails this test, so the rest of
                // the string becomes the last field.
                if (indx <= newIndx)
                {
                    lStr.Add(s.Substring(indx, newIndx - indx));
                    indx = newIndx + 1;
                }
                else
                {
                    lStr.Add(s.Substring(indx, s.Length - indx));
                    break;
                }
            }
            return lStr.ToArray();
        }


        /// <summary>
        /// 受信したメッセージの処理
        /// </summary>
        /// <param name="str">受信したメッセージ</param>
        private void ProcessMessage(string[] str)
        {
            // Field 0 is the command number. A missing or non-numeric field 0, or a missing
            // argument field, throws; the catch below swallows it and the message is ignored.
            try {
                int command = int.Parse(str[0]);

                switch (command) {
                    case ((int)Req.Req_Resize):
                        // Fields 3 and 4 carry the new size; fields 1 and 2 are not read for this
                        // command.
                        int bWidth = int.Parse(str[3]);
                        int bHeight = int.Parse(str[4]);
                        // Zoom is computed from the incoming size before the form is resized.
                        // Before the first DocumentCompleted, only the resize takes effect.
                        browser_Zoom(bWidth, bHeight);//Zoom処理
                        this.Width = bWidth;    // WndProc内で、Formのサイズ合わせをする時に使用。
                        this.Height = bHeight;
                        break;

                    case ((int)Req.Req_ShowBrowser): //WinDowsStateMinimized(復帰)
                        this.WindowState = FormWindowState.Normal;
                        this.Show();    // after Req_Done's Hide
                        break;

                    case ((int)Req.Req_Home): //ホームページの表示
                        this.buttonHome_Click();
                        break;

                    case ((int)Req.Req_Back): //１つ前のページ。
                        this.buttonBack_Click();
                        break;

                    case ((int)Req.Req_Next): //次のページ
                        this.buttonNext_Click();
                        break;

                    case ((int)Req.Req_Refresh): //リフレッシュ
                        this.buttonRefresh_Click();
                        break;

                    case ((int)Req.Req_Navigate): //指定の新しいページ
                        // A request without a URL field is ignored.
                        if (str.Length >= 2) {
                            string url = str[1];
                            this.myFormBrowser.Navigate(url);
                        }
                        break;

                    case ((int)Req.Req_Done): //BrowserのHide
                        buttonDone_Click();
                        break;

                    case ((int)Req.Req_End): //インスタンスの終了
                        EndMyProject();
                        break;

                    case ((int)Req.Req_Print):
                        if (str.Length >= 2) {
                            string fileName = str[1];
                            MyDebug.WriteLine("TMSP_MSG_PRINT [{0}]", fileName);
                            // Captures the browser's rendering and saves it to the path in field
                            // 1. Nothing is written when the capture returns null.
                            System.Drawing.Bitmap image = WebBrowserCapture.CaptureImage(this.myFormBrowser);
                            if (image != null)
                            {
                                image.Save(fileName);
                            }
                        }

                        break;

                    default:
                        break;
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// 終了時に行うメソッド
        /// </summary>
        private void EndMyProject()
        {
            // Stops and disposes the owner-check timer first, then releases the zoom helper, then
            // closes the form.
            FinalizedisplayTimer();
            m_ZoomClassPtr.Dispose();
            this.Close();
        }



        /// <summary>
        /// 初期化
        /// </summary>
        private void SetInitialize()
        {
            // Runs from the constructor before m_ZoomClassPtr exists. It pins the browser to the
            // top-left corner and attaches the browser event handlers that report to the owner.
            // The designer adds the browser to Controls, so the condition holds for this form.
            int length = this.Controls.Count;
            if (length > 0 && this.myFormBrowser != null)
            {
                this.myFormBrowser.Margin = Padding.Empty;
                this.myFormBrowser.Left = 0;//webFormのｻｲｽﾞと無関係。
                this.myFormBrowser.Top = 0;
                this.myFormBrowser.PreviewKeyDown += new PreviewKeyDownEventHandler(myFormBrowser_PreviewKeyDown);
                this.myFormBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(myFormBrowser_DocumentCompleted);

                this.myFormBrowser.BeforeNavigate += new EventHandler(myFormBrowser_BeforeNavigate);
                this.myFormBrowser.BeforeNewWindow += new EventHandler(myFormBrowser_BeforeNewWindow);

                this.myFormBrowser.CanGoForwardChanged += new EventHandler(myFormBrowser_CanGoForwardChanged);
                this.myFormBrowser.CanGoBackChanged += new EventHandler(myFormBrowser_CanGoBackChanged);

                this.myFormBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(myFormBrowser_ProgressChanged);
                this.myFormBrowser.Navigated += new WebBrowserNavigatedEventHandler(myFormBrowser_Navigated);

                this.myFormBrowser.DownloadBegin += new EventHandler(myFormBrowser_DownloadBegin);
                this.myFormBrowser.DownloadComplete += new EventHandler(myFormBrowser_DownloadComplete);
                this.myFormBrowser.ShowMessage += new EventHandler<WebBrowserShowMessageEventArgs>(myFormBrowser_ShowMessage);
            }
        }

        void myFormBrowser_ShowMessage(object sender, WebBrowserShowMessageEventArgs e)
        {
            try
            {
                // Fields are the request code, the dialog's window handle, text, caption and type.
                // The value sendMsg returns becomes the dialog result, and it is zero when no
                // owner is recorded.
                string[] wParams = { ((int)Req.Req_ShowMessage).ToString(), e.HWnd.ToString(), e.Text, e.Caption, e.Type.ToString() };
                IntPtr ip = sendMsg(wParams);

                MyDebug.WriteLine("myFormBrowser_ShowMessage [{0}] [{1}]", e.HWnd.ToString("x"), ip.ToString("x"));
                // ToInt32 throws when a 64-bit value does not fit in 32 bits. The catch then skips
                // setting Handled.
                e.Result = ip.ToInt32();
                e.Handled = true;
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Both download notifications carry only the request code.
        /// </summary>
        void myFormBrowser_DownloadComplete(object sender, EventArgs e)
        {
            MyDebug.WriteLine("●●●●●myFormBrowser_DownloadComplete");
            string[] wParams = { ((int)Req.Req_DownloadComplete).ToString() };
            sendMsg(wParams);
        }

        void myFormBrowser_DownloadBegin(object sender, EventArgs e)
        {
            MyDebug.WriteLine("●●●●myFormBrowser_DownloadBegin");
            string[] wParams = { ((int)Req.Req_DownloadBegin).ToString() };
            sendMsg(wParams);
        }

        void myFormBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            MyDebug.WriteLine("◯◯myFormBrowser_Navigated [{0}] [{1}]", e.Url, this.myFormBrowser.Url);
            int req = (int)Req.Req_Navigated;

            // Sends both the event's URL and the browser's current URL. An empty string takes the
            // place of the current URL when it is null.
            string url = "";
            if (this.myFormBrowser != null)
            {
                if (null != this.myFormBrowser.Url)
                {
                    url = this.myFormBrowser.Url.ToString();
                }
            };

            string[] wParams = { req.ToString(), e.Url.ToString(), url };
            sendMsg(wParams);
        }


        void myFormBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            try
            {
                MyDebug.WriteLine("●● myFormBrowser_ProgressChanged {0} / {1}", e.CurrentProgress, e.MaximumProgress);
                int req = (int)Req.Req_ProgressChanged;
                // Current and maximum progress are sent as decimal strings.
                string[] wParams = { req.ToString(), e.CurrentProgress.ToString(), e.MaximumProgress.ToString() };
                sendMsg(wParams);
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }


        /// <summary>
        /// URLの表示処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myFormBrowser_BeforeNavigate(object sender, EventArgs e)
        {
            // Only extended navigating arguments are handled. A PDF target is cancelled and
            // reported as an exit with its URL, and BeforeNavigate is still sent afterwards in
            // both cases.
            WebBrowserExtendedNavigatingEventArgs ex = e as WebBrowserExtendedNavigatingEventArgs;
            if (ex != null) {
                if (checkPdf(ex.Url)) { //pdfの時は行わない
                    ex.Cancel = true;
                    Exitscreen(ex.Url);
                }
                MyDebug.WriteLine("●●●　myFormBrowser_BeforeNavigate " + ex.Url);
                int wParam = (int)Req.Req_BeforeNavigate;
                string[] wParams = { wParam.ToString(), ex.Url };
                sendMsg(wParams);
            }
        }

        bool checkPdf(string s)
        {
            try
            {
                char[] charsToTrim = { ' ', '/' };
                s = s.TrimEnd(charsToTrim); //余分なのを取り去る。
                s = s.Remove(0, s.Length - ".pdf".Length);
                MyDebug.WriteLine("CheckPdf [{0}]", s);
                if (string.Compare(s, ".pdf", true) == 0)
                {
                    MyDebug.WriteLine(" **PDF");
                    return true;
                }
                return false;
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
            return false;
        }


        /// <summary>
        /// URLの表示処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myFormBrowser_BeforeNewWindow(object sender, EventArgs e)
        {
            // Every new-window request is cancelled and turned into an exit notice. When the
            // arguments are not the extended type, the URL sent is empty.
            string url = string.Empty;
            WebBrowserExtendedNavigatingEventArgs ex = e as WebBrowserExtendedNavigatingEventArgs;
            if (ex != null) {
                ex.Cancel = true;

                url = ex.Url;
                MyDebug.WriteLine("BeforeNewWindow [{0}] ", url);
            }
            Exitscreen(url);
        }


        void myFormBrowser_CanGoBackChanged(object sender, EventArgs e)
        {
            int req = (int)Req.Req_CanGoBackChanged;

            // The new state is sent as "True" or "False".
            bool can = this.myFormBrowser.CanGoBack;
            string[] wParams = { req.ToString(), can.ToString() };
            sendMsg(wParams);
        }

        void myFormBrowser_CanGoForwardChanged(object sender, EventArgs e)
        {
            int req = (int)Req.Req_CanGoForwardChanged;
            bool can = this.myFormBrowser.CanGoForward;
            string[] wParams = { req.ToString(), can.ToString() };
            sendMsg(wParams);
        }


        /// <summary>
        /// 親ウィンドウにメッセージを投げる。
        /// </summary>
        /// <param name="s">送信する文字列</param>
        IntPtr sendMsg(string[] s)  //URLを渡す。
        {
            // Returns the result of Interop.SendCopyDataStrings, passing the owner as target along
            // with this form's handle and the message code. With no owner recorded, the strings
            // are dropped and IntPtr.Zero is returned. s[0] is logged, so s must not be empty.
            MyDebug.WriteLine("sendMsg [{0}] ", s[0]);
            if (this.Ownerhandle != IntPtr.Zero)
            {
                uint msgCode = TMSP_MSG_CODE;
                return Interop.SendCopyDataStrings(this.Ownerhandle, this.Handle, msgCode, s);

            }
            return IntPtr.Zero;
        }

        void sendMsgAsync(string[] s)  //URLを渡す。
        {
            MyDebug.WriteLine("postMsg [{0}] ", s[0]);
            if (this.Ownerhandle != IntPtr.Zero)
            {
                uint msgCode = TMSP_MSG_CODE;
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    Interop.SendCopyDataStrings(this.Ownerhandle, this.Handle, msgCode, s);
                }));
            }
        }

        /// <summary>
        /// サイト遷移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myFormBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Escape reports an exit with a null URL. Up and Down post one wheel notch of 120 up
            // or down to the browser window, so the arrow keys scroll the page.
            if (e.KeyCode == Keys.Escape)
            {
                Exitscreen(null);   //IE側で、Esc以外で、閉じないようにした。
            } else if (e.KeyCode == Keys.Up)
            {
                _webBrowserMessage.PostMouseWheel(this.myFormBrowser.Handle, 120);
            } else if (e.KeyCode == Keys.Down)
            {
                _webBrowserMessage.PostMouseWheel(this.myFormBrowser.Handle, -120);
            }
        }

        /// <summary>
        /// URL遷移
        /// </summary>
        /// <param name="url">通知するURL</param>
        /// Escapeで終了、Navigateに於いて、http://tmspを受け取るなどで終了。
        private void Exitscreen(string url)
        {
            MyDebug.WriteLine("Exitscreen [{0}] ", url);
            // The URL goes in the second field; the Escape key passes null, and the new-window
            // handler can pass an empty string.
            int req = (int)Req.Req_ExitWebBrowser;
            string[] wParams = { req.ToString(), url };
            sendMsg(wParams);
        }

        private void buttonHome_Click()
        {
            // GoHome()は個人情報が表示されることがあるので避ける。
            this.myFormBrowser.Navigate(this.Url);
        }

        private void buttonRefresh_Click()
        {
            this.myFormBrowser.Refresh();
        }

        private void buttonNext_Click()
        {
            // GoForward and GoBack run only when the matching Can flag is set, so with no history
            // in that direction nothing happens.
            if (this.myFormBrowser.CanGoForward)
            {
                this.myFormBrowser.GoForward();
            }
        }

        private void buttonBack_Click()
        {
            if (this.myFormBrowser.CanGoBack)
            {
                this.myFormBrowser.GoBack();
            }
        }

        void buttonDone_Click()
        {
            // Only hides the form; Req_ShowBrowser restores and shows it again.
            this.Hide();
        }


        void myFormBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            MyDebug.WriteLine("★★★　4　myFormBrowser_DocumentCompleted: Url [{0}]", e.Url);

            try
            {
                // The first completed document enables zooming and applies it at the current form
                // size. Later completions only notify the owner.
                if (!this.documentCompletedFlag)
                {
                    this.documentCompletedFlag = true;
                    this.browser_Zoom(this.Width, this.Height);
                }

                int req = (int)Req.Req_DocumentCompleted;
                string[] wParams = { req.ToString(), e.Url.ToString() };
                sendMsg(wParams);
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }

            try
            {
                // Script errors of the top window and of each frame are routed to Window_Error. A
                // handler is attached again on every completed document.
                RegisterErrorHandler(this.myFormBrowser.Document.Window);
                if (this.myFormBrowser.Document.Window.Frames != null)
                {
                    foreach (HtmlWindow frame in this.myFormBrowser.Document.Window.Frames)
                    {
                        MyDebug.WriteLine("Frame [{0}]", frame.Url);
                        RegisterErrorHandler(frame);
                    }
                }
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }



        void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // Set before reporting, so the error counts as handled even if the send below throws.
            e.Handled = true;
            try
            {
                MyDebug.WriteLine("HtmlError Url [{0}], LineNumber [{1}], Description [{2}]", e.Url, e.LineNumber, e.Description);
                // The error is sent under the Req_Version code with three labelled fields.
                string[] wParams = { ((int)Req.Req_Version).ToString(), "Url: " + e.Url, "LineNumber: " + e.LineNumber, "Description: " + e.Description };
                sendMsg(wParams);
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Target that Req_Home navigates to.
        /// </summary>
        public String Url { set; get; }
        /// <summary>
        /// Design width and height that browser_Zoom divides by; both must be non-zero for zooming
        /// to take effect.
        /// </summary>
        public int BrowserWidth { set; get; }
        public int BrowserHeight { set; get; }
        /// <summary>
        /// Zero until the first accepted WM_COPYDATA; WndProc then overwrites it with the sender of
        /// each accepted message.
        /// </summary>
        public IntPtr Ownerhandle { set; get; }

        private void RegisterErrorHandler(HtmlWindow window)
        {
            try
            {
                // A failure to attach the handler is only logged, so the other windows still get
                // theirs.
                window.Error += new HtmlElementErrorEventHandler(Window_Error);
                MyDebug.WriteLine("RegisterErrorHandler [{0}]", window.Url);
            } catch (Exception ex) {
                MyDebug.WriteLine(ex);
            }
        }

        private delegate void FindParentDispatcher();
    }
}
