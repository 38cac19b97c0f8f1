/*
 * Shows on the board whether any network connection is available, and opens network settings when
 * clicked. The constructor subscribes to network availability changes, reads a machine-wide
 * registry switch and draws the first image. Each later change is passed to the UI thread, which
 * redraws through SetImage. Button_Click relies on the board stored by OnPinned to decide whether
 * a single click shows the tooltip or launches the configuration tool at CONFIG_FREE_PATH, with
 * the Windows Network and Sharing Center as the fallback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LaptopCenter;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Collections;
using System.Xml;
using System.IO;
using LaptopCenterGadget;
using BulletinBoard.GadgetV1;
using LanteRix;


namespace AlnoRex
{
    public partial class NetworkIcon : UserControl, Icon, iconOnGarlaLin
    {
        /// <summary>
        /// Machine-wide key. Only its DisableConfigFree value is read, and only in the constructor.
        /// </summary>
        private const string REGISTRY_KEY = @"SOFTWARE\SOLVIMEX\BulletinBoard\SOLVIMEX Board";

        /// <summary>
        /// Holds a %ProgramFiles32% token that Functions.ConvertWithProgramFiles replaces before
        /// Button_Click checks whether the file exists.
        /// </summary>
        private const string CONFIG_FREE_PATH = @"%ProgramFiles32%\SOLVIMEX\ConfigFree\cfmain.exe";
        private ILaptopCenter _laptopcenter;

        private bool DisableConfigFree;
        private bool DisableDisplayStatus;

        private IBulletinBoard _bulletinBoard; // 自アイコンが所属するBoardを入れておく。ShowToolTipOneClickで使う。

        public NetworkIcon(ILaptopCenter lc, string name, XmlElement xmlelement, string path)
        {
            MyDebug.Enter();
            this.InitializeComponent();
            _laptopcenter = lc;
            this.image.Source = null;
            DisableDisplayStatus = false;

            this.label.Text = name;
            try
            {
                // If subscribing throws, DisableDisplayStatus is set. The icon then always shows
                // connected and offers no tooltip text.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            }
            catch
            {
                DisableDisplayStatus = true;
            }
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY))
                {
                    // A missing value unboxes null and throws, and so does a value that is not an
                    // integer. The catch maps both cases to false, which keeps the tool enabled.
                    if (k != null)
                        DisableConfigFree = ((int)k.GetValue("DisableConfigFree") != 0);
                    else
                        DisableConfigFree = false;
                }
            }
            catch
            {
                DisableConfigFree = false;
            }

            SetImage();
            MyDebug.WriteLine("Exit");
        }

        public bool IsExist()
        {
            return true;
        }
        void NetworkChange_NetworkAvailabilityChanged(object o, NetworkAvailabilityEventArgs e)
        {
            MyDebug.Enter();
            // The event arrives on a background thread. Invoke runs SetImage on the UI thread,
            // which owns image, and waits for it to finish.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetImageDelegate(SetImage));
        }

        private delegate void SetImageDelegate();

        private void SetImage()
        {
            MyDebug.Enter();
            if (DisableDisplayStatus || NetworkInterface.GetIsNetworkAvailable())
                this.image.Source = this.FindResource("connected") as BitmapImage;
            else
                this.image.Source = this.FindResource("disconnected") as BitmapImage;
            MyDebug.WriteLine("Exit");
        }

        public string GetCaption()
        {
            return null;
        }

        public void ChangeNotify(ArrayList ids)
        {
        }

        public string GetTooltipText()
        {
            if (!DisableDisplayStatus)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                    return System.Windows.Application.Current.FindResource("TOSBOARD_NETWORK_CONNECT") as String;
                else
                    return System.Windows.Application.Current.FindResource("TOSBOARD_NETWORK_DISCONNECT") as String;
            }
            // Null means there is no tooltip while status display is off.
            return null;
        }

        public void OnDoubleClicked()
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MyDebug.Enter();
            // _bulletinBoard is set only by OnPinned. When the board wants one-click tooltips, the
            // click shows the status text and launches nothing.
            if (_bulletinBoard.isShowToolTipOneClick(this))
            {
                _bulletinBoard.showTextToolTip(GetTooltipText(), this);
                return;
            }
            //ConfigFreeのネットワーク設定画面を表示
            string expath = Functions.ConvertWithProgramFiles(CONFIG_FREE_PATH);

            // Both conditions are needed. An installed but disabled tool falls through to
            // control.exe, and a failed launch on either path shows the same error message.
            if (File.Exists(expath) && (DisableConfigFree == false))
            {
                if (!Functions.ExecuteCommandLine(expath, ""))
                {
                    _laptopcenter.ShowLaunchErrorMessage(null, null);
                }
            }
            else
            {
                if (!Functions.ExecuteCommandLine("control.exe", "/name Microsoft.NetworkAndSharingCenter"))
                {
                    _laptopcenter.ShowLaunchErrorMessage(null, null);
                }
            }
        }

        public string GetWindowMessageName()
        {
            return null;
        }

        public void OnMessage(IntPtr wParam, IntPtr lParam)
        {
        }
        void iconOnGarlaLin.OnPinned(IBulletinBoard board)
        {
            _bulletinBoard = board;
        }
    }
}
