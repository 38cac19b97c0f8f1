/*
 * Top-level window that registers itself with LocalApp.SetMainWindow, hosts a BulletinBoardMain in
 * its viewBox and forwards its Closing, StateChanged, Activated and Deactivated events to it. Once
 * the window handle exists, SourceInitialized disables the system menu and flicks, may force the
 * window to the foreground, and adds WndProc as a Win32 message hook. WndProc routes mouse wheel,
 * board switch, session end, copy data, window position, work area and rotation messages to the
 * board object.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Vega;

namespace BulletinBoard
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Standard Win32 message and SPI identifiers that WndProc matches.
        /// </summary>
        private const int WM_SETTINGCHANGE = 0x001A;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_COPYDATA = 0x004A;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_TABLET_FLICK = 0x02CB;
        private const int SPI_SETWORKAREA = 0x002F;

        /// <summary>
        /// Registered message ID, set only when VegaSettings.IsVega is true; it stays zero
        /// otherwise, and WndProc checks that before comparing.
        /// </summary>
        private uint uiCYTERO_BeginRotation;

        private BulletinBoardMain bulletinBoardMain;

        public MainWindow()
        {
            // Registering first lets dialogs created later use LocalApp.GetMainWindow() as their
            // Owner.
            LocalApp.SetMainWindow(this);

            this.Title = App.MainWindowName;

            this.InitializeComponent();

            bulletinBoardMain = new BulletinBoardMain();
            this.viewBox.Child = bulletinBoardMain;

            this.Closing += (sender, e) => bulletinBoardMain.BulletinBoardMain_Closing(sender, e);
            this.StateChanged += (sender, e) => bulletinBoardMain.BulletinBoardMain_StateChanged(sender, e);
            this.Activated += (sender, e) => bulletinBoardMain.BulletinBoardMain_Activated(sender, e);
            this.Deactivated += (sender, e) => bulletinBoardMain.BulletinBoardMain_Deactivated(sender, e);

            this.SourceInitialized += new EventHandler(BulletinBoardMain_SourceInitialized);

            if (VegaSettings.IsVega)
            {
                uiCYTERO_BeginRotation = (uint)ApiHelper.RegisterBeginRotationMessage();
            }
        }

        internal BulletinBoardMain BulletinBoardMain
        {
            get { return bulletinBoardMain; }
        }

        private void BulletinBoardMain_SourceInitialized(object sender, EventArgs e)
        {
            MyDebug.WriteLine("SourceInitialized");

            global::Interop.DisableSystemMenu(this);

            // When App.IsLaunchForeground is set, the window is forced to the foreground using its
            // new handle.
            if (App.IsLaunchForeground)
            {
                MyDebug.WriteLine("IsLaunchForeground");
                ApiHelper.SetForegroundWindowAbsolute(new WindowInteropHelper(this).Handle);
            }

            try
            {
                // The hook is added as soon as the handle exists, so that a window started hidden
                // (/hide) already takes a second instance's command line; a failure is only
                // logged, and the window then runs without any of the message handling below.
                global::Interop.DisableFlick(this);

                var helper = new WindowInteropHelper(this);
                HwndSource source = HwndSource.FromHwnd(helper.Handle);
                source.AddHook(new HwndSourceHook(WndProc));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Each branch only forwards to bulletinBoardMain. handled is left untouched except for
        /// WM_QUERYENDSESSION, so WPF still processes these messages. An exception from a handler
        /// is logged rather than propagated into the message loop.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_MOUSEWHEEL)
                {
                    bulletinBoardMain.OnMouseWheel(wParam, lParam);
                }
                else if (msg == global::Interop.WM_SWITCH_BOARD)
                {
                    bulletinBoardMain.SwitchBoard(wParam.ToInt32());
                }
                else if (msg == WM_QUERYENDSESSION)
                {
                    // While App.IsEditting is true, the boards are not serialized here.
                    if (App.IsEditting == false)
                    {
                        bulletinBoardMain.Serialize();
                        handled = false;
                        return new IntPtr(1);
                    }
                }
                else if (msg == WM_COPYDATA)
                {
                    bulletinBoardMain.OnCopyData(wParam, lParam);
                }
                else if (msg == WM_TABLET_FLICK)
                {
                    MyDebug.WriteLine("WM_TABLET_FLICK");
                }
                else if (msg == WM_WINDOWPOSCHANGED)
                {
                    // For WM_WINDOWPOSCHANGED, lParam points to a WINDOWPOS whose x, y, cx and cy
                    // become the new window rect.
                    var windowPos = (global::Interop.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(global::Interop.WINDOWPOS));
                    var rect = new Rect(windowPos.x, windowPos.y, windowPos.cx, windowPos.cy);
                    bulletinBoardMain.ResizeBoard.WindowPosChanged(rect);
                }
                else if (msg == WM_SETTINGCHANGE)
                {
                    // WM_SETTINGCHANGE arrives for many settings; only SPI_SETWORKAREA, a change
                    // of the work area, is passed on.
                    if (wParam.ToInt32() == SPI_SETWORKAREA)
                    {
                        bulletinBoardMain.ResizeBoard.WorkareaChanged();
                    }
                }
                else if (uiCYTERO_BeginRotation != 0 && msg == uiCYTERO_BeginRotation)
                {
                    MyDebug.WriteLine("WndProc: CYTERO_BeginRotation [{0}]", uiCYTERO_BeginRotation.ToString("x"));
                    bulletinBoardMain.OnBeginRotation();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }

            return IntPtr.Zero;
        }
    }
}
