using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using EmbeddedBrowser;

namespace BulletinBoard
{
    /// <summary>
    /// Shows a web page (the /navigate switch) in FormBrowser.exe, the borderless IE browser
    /// program beside AlbeLio.exe, over the owner window, with the browser toolbar
    /// (ButtonsControl) above it. Full screen puts the browser on the whole screen and the
    /// toolbar into the floating full-screen bar. Done, Escape in the browser, a page that
    /// opens a new window or a PDF, or a navigation to http://tmsp hide the browser; it stays
    /// running for the next page and ends with the program.
    /// </summary>
    class EmbeddedBrowserHost
    {
        const int WM_COPYDATA = 0x004A;
        // FormBrowser navigating here means the page is done with the browser.
        const string END_URL = "http://tmsp";

        readonly Window _owner;
        readonly BrowserWindow _browserWindow = new BrowserWindow();
        readonly FormBrowserConnection _connection;
        readonly ButtonsControl _buttons = new ButtonsControl();
        readonly FullScreenButtonControl _fullScreenBar = new FullScreenButtonControl();
        readonly WaitingBar _waitingBar = new WaitingBar();
        readonly Window _toolbar;
        bool _fullScreen;

        public EmbeddedBrowserHost(Window owner)
        {
            _owner = owner;
            _browserWindow.FormWndProc += BrowserWindow_FormWndProc;
            _connection = new FormBrowserConnection(_browserWindow.Handle);

            _toolbar = new Window();
            _toolbar.WindowStyle = WindowStyle.None;
            _toolbar.ResizeMode = ResizeMode.NoResize;
            _toolbar.ShowInTaskbar = false;
            _toolbar.Topmost = true;
            _toolbar.SizeToContent = SizeToContent.WidthAndHeight;
            _toolbar.Owner = owner;
            _toolbar.Content = _buttons;
            _waitingBar.Owner = owner;

            _buttons.buttonBack.Click += (s, e) => _connection.Send(Req.Req_Back);
            _buttons.buttonNext.Click += (s, e) => _connection.Send(Req.Req_Next);
            _buttons.buttonRefresh.Click += (s, e) => _connection.Send(Req.Req_Refresh);
            _buttons.buttonHome.Click += (s, e) => _connection.Send(Req.Req_Home);
            _buttons.buttonFullscreen.Click += (s, e) => SetFullScreen(true);
            _buttons.buttonExitscreen.Click += (s, e) => SetFullScreen(false);
            _buttons.buttonDone.Click += (s, e) => Done();
        }

        /// <summary>
        /// Opens url in the browser, starting FormBrowser.exe when it is not running.
        /// </summary>
        public void Navigate(string url)
        {
            _toolbar.Show();
            Int32Rect bounds = PlaceToolbar();
            if (_connection.IsRunning)
            {
                _connection.Send(Req.Req_Navigate, url);
                _connection.Send(Req.Req_ShowBrowser);
                _connection.Place(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }
            else
            {
                _buttons.buttonBack.IsEnabled = false;
                _buttons.buttonNext.IsEnabled = false;
                _connection.Start(bounds.X, bounds.Y, bounds.Width, bounds.Height, url, Process_Exited);
            }
            ShowWaitingBar(true);
        }

        /// <summary>
        /// Ends FormBrowser, e.g. when the program ends (it also ends by itself within seconds
        /// once this program's window is gone).
        /// </summary>
        public void Close()
        {
            _connection.Send(Req.Req_End);
            HideAll();
            _browserWindow.Dispose();
        }

        void Done()
        {
            _connection.Send(Req.Req_Done);
            HideAll();
        }

        void HideAll()
        {
            ShowWaitingBar(false);
            if (_fullScreen)
            {
                SetFullScreen(false);
            }
            _toolbar.Hide();
        }

        /// <summary>
        /// Puts the toolbar at the top of the owner window, or at the top centre of its screen in
        /// full screen, and returns where the browser goes, in pixels: below the toolbar over the
        /// rest of the owner window, or the whole screen.
        /// </summary>
        Int32Rect PlaceToolbar()
        {
            _toolbar.UpdateLayout();
            IntPtr toolbar = new WindowInteropHelper(_toolbar).Handle;
            Rect owner = Interop.GetWindowRect(_owner);
            Rect bar = Interop.GetWindowRect(toolbar);
            if (_fullScreen)
            {
                System.Drawing.Rectangle screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(_owner).Handle).Bounds;
                Interop.SetWindowPos(toolbar, IntPtr.Zero, screen.Left + (screen.Width - (int)bar.Width) / 2, screen.Top, 0, 0, Interop.SWP_NOSIZE);
                return new Int32Rect(screen.Left, screen.Top, screen.Width, screen.Height);
            }
            Interop.SetWindowPos(toolbar, IntPtr.Zero, (int)owner.Left, (int)owner.Top, 0, 0, Interop.SWP_NOSIZE);
            return new Int32Rect((int)owner.Left, (int)(owner.Top + bar.Height), (int)owner.Width, (int)(owner.Height - bar.Height));
        }

        void SetFullScreen(bool fullScreen)
        {
            _fullScreen = fullScreen;
            // The buttons move into the full-screen bar and back.
            if (fullScreen)
            {
                _toolbar.Content = null;
                _fullScreenBar.buttonGrid.Children.Add(_buttons);
                _toolbar.Content = _fullScreenBar;
            }
            else
            {
                _fullScreenBar.buttonGrid.Children.Remove(_buttons);
                _toolbar.Content = _buttons;
            }
            _buttons.buttonFullscreen.Visibility = fullScreen ? Visibility.Collapsed : Visibility.Visible;
            _buttons.buttonExitscreen.Visibility = fullScreen ? Visibility.Visible : Visibility.Collapsed;
            Int32Rect bounds = PlaceToolbar();
            _connection.Place(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        void ShowWaitingBar(bool show)
        {
            if (!show)
            {
                _waitingBar.Hide();
                return;
            }
            _waitingBar.Show();
            _waitingBar.UpdateLayout();
            // Centred on the owner window.
            Rect owner = Interop.GetWindowRect(_owner);
            Rect bar = Interop.GetWindowRect(new WindowInteropHelper(_waitingBar).Handle);
            Interop.SetWindowPos(new WindowInteropHelper(_waitingBar).Handle, IntPtr.Zero, (int)(owner.Left + (owner.Width - bar.Width) / 2), (int)(owner.Top + (owner.Height - bar.Height) / 2), 0, 0, Interop.SWP_NOSIZE);
        }

        IntPtr BrowserWindow_FormWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_COPYDATA)
            {
                return IntPtr.Zero;
            }
            string[] fields = _connection.Receive(wParam, lParam);
            if (fields == null)
            {
                return IntPtr.Zero;
            }
            handled = true;
            return OnReport(fields);
        }

        /// <summary>
        /// A report from FormBrowser; the result is its reply (the button chosen for a message box).
        /// </summary>
        IntPtr OnReport(string[] fields)
        {
            switch ((Req)int.Parse(fields[0]))
            {
                case Req.Req_ShowMessage:
                    return ShowMessageBox.Show(new IntPtr(long.Parse(fields[1])), fields[2], fields[3], uint.Parse(fields[4]));

                case Req.Req_CanGoBackChanged:
                    _buttons.buttonBack.IsEnabled = bool.Parse(fields[1]);
                    break;

                case Req.Req_CanGoForwardChanged:
                    _buttons.buttonNext.IsEnabled = bool.Parse(fields[1]);
                    break;

                case Req.Req_DownloadBegin:
                    ShowWaitingBar(true);
                    break;

                case Req.Req_DownloadComplete:
                case Req.Req_DocumentCompleted:
                    ShowWaitingBar(false);
                    break;

                case Req.Req_BeforeNavigate:
                    if (fields[1].StartsWith(END_URL, StringComparison.OrdinalIgnoreCase))
                    {
                        // After FormBrowser's event has returned.
                        _owner.Dispatcher.BeginInvoke(new Action(Done));
                    }
                    break;

                case Req.Req_ExitWebBrowser:
                    // A page it does not show itself (a new window, a PDF) goes to the default browser.
                    string url = fields[1];
                    _owner.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Done();
                        if (url != "")
                        {
                            Process.Start(url);
                        }
                    }));
                    break;

                case Req.Req_Version:
                    MyDebug.WriteLine("FormBrowser: {0}", string.Join(" ", fields, 1, fields.Length - 1));
                    break;

                default:
                    break;
            }
            return IntPtr.Zero;
        }

        void Process_Exited(object sender, EventArgs e)
        {
            _owner.Dispatcher.BeginInvoke(new Action(HideAll));
        }
    }

    /// <summary>
    /// The board program's end of the conversation with FormBrowser.exe, through WM_COPYDATA
    /// messages with code 1234 whose fields are joined by '\n', the first being an
    /// EmbeddedBrowser.Req: it starts the program, places it, sends it commands and reads its
    /// reports.
    /// </summary>
    class FormBrowserConnection
    {
        public const uint TMSP_MSG_CODE = 1234;
        public const string EXE_NAME = "FormBrowser.exe";

        readonly IntPtr _owner;
        Process _process;

        /// <summary>
        /// owner is the window that receives FormBrowser's reports.
        /// </summary>
        public FormBrowserConnection(IntPtr owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// FormBrowser's window, known from its first report; zero until then.
        /// </summary>
        public IntPtr BrowserHandle { get; private set; }

        public bool IsRunning
        {
            get { return _process != null && !_process.HasExited; }
        }

        /// <summary>
        /// Starts FormBrowser.exe from this program's folder at x, y with that size (pixels) on
        /// url, which is also its home page; exited runs, on another thread, when it ends.
        /// </summary>
        public void Start(int x, int y, int width, int height, string url, EventHandler exited)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(FormBrowserConnection).Assembly.Location), EXE_NAME);
            BrowserHandle = IntPtr.Zero;
            _process = new Process();
            _process.StartInfo = new ProcessStartInfo(exe, Arguments(x, y, width, height, url, _owner));
            _process.EnableRaisingEvents = true;
            _process.Exited += exited;
            _process.Start();
        }

        /// <summary>
        /// FormBrowser's command line: x y width height "url" owner (the decimal handle).
        /// </summary>
        public static string Arguments(int x, int y, int width, int height, string url, IntPtr owner)
        {
            return string.Format("{0} {1} {2} {3} \"{4}\" {5}", x, y, width, height, url, owner.ToInt64());
        }

        /// <summary>
        /// The fields of a message: the Req code, then the values.
        /// </summary>
        public static string[] Fields(Req req, params object[] values)
        {
            string[] fields = new string[values.Length + 1];
            fields[0] = ((int)req).ToString();
            for (int i = 0; i < values.Length; i++)
            {
                fields[i + 1] = Convert.ToString(values[i], CultureInfo.InvariantCulture);
            }
            return fields;
        }

        /// <summary>
        /// Sends a command and returns FormBrowser's reply; nothing is sent while its window is
        /// not known.
        /// </summary>
        public IntPtr Send(Req req, params object[] values)
        {
            if (BrowserHandle == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            return Interop.SendCopyDataStrings(BrowserHandle, _owner, TMSP_MSG_CODE, Fields(req, values));
        }

        /// <summary>
        /// Moves FormBrowser to x, y (pixels) in front of other windows, and has it take that size
        /// and zoom its page to it.
        /// </summary>
        public void Place(int x, int y, int width, int height)
        {
            if (BrowserHandle != IntPtr.Zero)
            {
                Interop.SetWindowPos(BrowserHandle, IntPtr.Zero, x, y, 0, 0, Interop.SWP_NOSIZE);
            }
            Send(Req.Req_Resize, x, y, width, height);
        }

        /// <summary>
        /// The fields of a WM_COPYDATA from FormBrowser (wParam is its window), or null for a
        /// message with another code.
        /// </summary>
        public string[] Receive(IntPtr wParam, IntPtr lParam)
        {
            uint code;
            string[] fields = ReadCopyData(lParam, out code);
            if (code != TMSP_MSG_CODE)
            {
                return null;
            }
            BrowserHandle = wParam;
            return fields;
        }

        /// <summary>
        /// The code and the fields (Interop.SplitCopyDataStrings) of the COPYDATASTRUCT at lParam;
        /// empty fields keep their place.
        /// </summary>
        public static string[] ReadCopyData(IntPtr lParam, out uint code)
        {
            Interop.COPYDATASTRUCT cd = (Interop.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Interop.COPYDATASTRUCT));
            code = cd.dwData.ToUInt32();
            return Interop.SplitCopyDataStrings(Marshal.PtrToStringUni(cd.lpData));
        }
    }
}
