/*
 * Shows the overall Windows Security Center health as an icon image and opens the Security Center
 * applet on click. The constructor reads the combined health of all provider types into _status
 * and registers a native change callback through wscapi.dll. When Security Center reports a
 * change, the callback passes the work to the control's dispatcher, which reads the health again
 * and refreshes the image. SetImage and GetTooltipText both map the same _status field to
 * resources. The finalizer unregisters the callback and then releases the handle that keeps the
 * callback delegate alive.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using BulletinBoard.GadgetV1;
using LaptopCenter;

namespace AlnoRex
{
    /// <summary>
    /// Interaction logic for SecurityIcon.xaml
    /// </summary>
    public partial class SecurityIcon : System.Windows.Controls.UserControl, Icon, LaptopCenterGadget.iconOnGarlaLin
    {
        /// <summary>
        /// Used by WscCallback to run WscCallbackInvoked through the dispatcher.
        /// </summary>
        private delegate void WscCallbackInvokedDelegate();

        /// <summary>
        /// The members keep their default values 0 to 3 (GOOD, NOTMONITORED, POOR, SNOOZE), so the
        /// native call can write its integer health code straight into a field of this type.
        /// </summary>
        public enum WSC_SECURITY_PROVIDER_HEALTH
        {
            WSC_SECURITY_PROVIDER_HEALTH_GOOD,
            WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED,
            WSC_SECURITY_PROVIDER_HEALTH_POOR,
            WSC_SECURITY_PROVIDER_HEALTH_SNOOZE
        }

        /// <summary>
        /// Provider kinds are single bits so they can be ORed together into one query mask.
        /// </summary>
        private const uint WSC_SECURITY_PROVIDER_FIREWALL = 0x1;
        private const uint WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS = 0x2;
        private const uint WSC_SECURITY_PROVIDER_ANTIVIRUS = 0x4;
        private const uint WSC_SECURITY_PROVIDER_ANTISPYWARE = 0x8;
        private const uint WSC_SECURITY_PROVIDER_INTERNET_SETTINGS = 0x10;
        private const uint WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL = 0x20;
        private const uint WSC_SECURITY_PROVIDER_SERVICE = 0x40;
        private const uint WSC_SECURITY_PROVIDER_NONE = 0x0;
        /// <summary>
        /// The OR of the seven bits is 0x7F (1+2+4+8+0x10+0x20+0x40 = 127), so one query covers
        /// every provider kind listed above.
        /// </summary>
        private const uint WSC_SECURITY_PROVIDER_ALL = WSC_SECURITY_PROVIDER_FIREWALL | WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS | WSC_SECURITY_PROVIDER_ANTIVIRUS | WSC_SECURITY_PROVIDER_ANTISPYWARE | WSC_SECURITY_PROVIDER_INTERNET_SETTINGS | WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL | WSC_SECURITY_PROVIDER_SERVICE;

        /// <summary>
        /// The last health value read; SetImage and GetTooltipText both read it, and it is written
        /// at construction and after each change notification.
        /// </summary>
        private WSC_SECURITY_PROVIDER_HEALTH _status;
        private string _name;
        private LaptopCenter.ILaptopCenter _laptopcenter;
        /// <summary>
        /// Filled by WscRegisterForChanges and later passed to WscUnRegisterChanges in the
        /// finalizer.
        /// </summary>
        private IntPtr wschandle;
        /// <summary>
        /// The native entry point for WscCallback that is handed to wscapi.
        /// </summary>
        private IntPtr delegatepointer;
        /// <summary>
        /// Holds the callback delegate so the garbage collector does not collect it while native
        /// code can still call through delegatepointer.
        /// </summary>
        private GCHandle gchandle;
        /// <summary>
        /// Set only in OnPinned, and Button_Click calls through it, so the icon must be pinned
        /// before it is clicked.
        /// </summary>
        private IBulletinBoard _bulletinBoard;

        /// <summary>
        /// The returned result code is ignored by both callers, so _status carries whatever value
        /// the call leaves in it.
        /// </summary>
        [DllImport("wscapi.dll")]
        public static extern uint WscGetSecurityProviderHealth(uint providers, ref WSC_SECURITY_PROVIDER_HEALTH status);

        /// <summary>
        /// Matches the native callback shape: it receives the context pointer that was registered
        /// and returns an int.
        /// </summary>
        public delegate int THREAD_START_ROUTINE(IntPtr lpvoid);

        [DllImport("wscapi.dll")]
        public static extern uint WscRegisterForChanges(IntPtr Reserved, ref IntPtr handle, IntPtr callback, IntPtr lpvoid);

        [DllImport("wscapi.dll")]
        public static extern uint WscUnRegisterChanges(IntPtr handle);

        /// <summary>
        /// Always reports that the icon exists.
        /// </summary>
        public bool IsExist()
        {
            return true;
        }

        public SecurityIcon(ILaptopCenter lc, string name, XmlElement xmlelm, string path)
        {
            MyDebug.Enter();
            this.InitializeComponent();
            _laptopcenter = lc;
            _name = name;
            // Gives _status a defined starting value before the native read fills it in.
            _status = WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_GOOD;
            WscGetSecurityProviderHealth(WSC_SECURITY_PROVIDER_ALL, ref _status);

            // The delegate is only a local variable, so the GCHandle below is what keeps it
            // reachable after the constructor returns.
            THREAD_START_ROUTINE f = new THREAD_START_ROUTINE(WscCallback);
            gchandle = GCHandle.Alloc(f);
            delegatepointer = Marshal.GetFunctionPointerForDelegate(f);

            // A zero context pointer is registered, so WscCallback receives IntPtr.Zero.
            WscRegisterForChanges(IntPtr.Zero, ref wschandle, delegatepointer, IntPtr.Zero);

            label.Text = name;
            // Must come after InitializeComponent, because SetImage writes to the image element
            // declared in XAML.
            SetImage();
            MyDebug.WriteLine("Exit");
        }

        /// <summary>
        /// Unregisters before freeing the GCHandle, so the delegate stays alive as long as wscapi
        /// can still invoke it.
        /// </summary>
        ~SecurityIcon()
        {
            MyDebug.Enter();
            WscUnRegisterChanges(wschandle);
            gchandle.Free();
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous: the calling thread waits until the UI thread has
        /// re-read the status and swapped the image, and only then returns 0.
        /// </summary>
        private int WscCallback(IntPtr lpvoid)
        {
            MyDebug.Enter();
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new WscCallbackInvokedDelegate(WscCallbackInvoked));
            return 0;
        }

        public void WscCallbackInvoked()
        {
            MyDebug.Enter();
            // Queries all provider kinds again, the same way as the constructor.
            WscGetSecurityProviderHealth(WSC_SECURITY_PROVIDER_ALL, ref _status);
            SetImage();
        }

        /// <summary>
        /// GOOD maps to "icon" and POOR to "icon_2". NOTMONITORED, SNOOZE and any other value map
        /// to "icon_1".
        /// </summary>
        private void SetImage()
        {
            if (_status == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_GOOD)
            {
                image.Source = this.FindResource("icon") as BitmapImage;
            }
            else if (_status == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_POOR)
            {
                image.Source = this.FindResource("icon_2") as BitmapImage;
            }
            else if (_status == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED)
            {
                image.Source = this.FindResource("icon_1") as BitmapImage;
            }
            else
            {
                image.Source = this.FindResource("icon_1") as BitmapImage;
            }
        }

        /// <summary>
        /// When the board is set to show tooltips on a single click, the status text is shown.
        /// Otherwise the Security Center applet is launched, and a launch failure shows the
        /// localized "LaunchError" message.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MyDebug.Enter();
            if (_bulletinBoard.isShowToolTipOneClick(this) == true)
            {
                _bulletinBoard.showTextToolTip(GetTooltipText(), this);
            }
            else
            {
                bool r = LanteRix.Functions.ExecuteCommandLine("control.exe", "/name Microsoft.SecurityCenter");
                if (r == false)
                {
                    _laptopcenter.ShowErrorMessage((string)FindResource("LaunchError"), null, null);
                }
            }
        }

        public string GetCaption()
        {
            return null;
        }

        public void ChangeNotify(System.Collections.ArrayList list)
        {
        }

        /// <summary>
        /// Returns null for SNOOZE or any other value that is not GOOD, POOR or NOTMONITORED.
        /// </summary>
        public string GetTooltipText()
        {
            string s;
            if (_status == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_GOOD)
            {
                s = (string)FindResource("SecurityGood");
            }
            else if (_status == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_POOR)
            {
                s = (string)FindResource("SecurityPoor");
            }
            else if (_status == WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED)
            {
                s = (string)FindResource("SecurityNotMonitored");
            }
            else
            {
                s = null;
            }
            return s;
        }

        public void OnDoubleClicked()
        {
        }

        public string GetWindowMessageName()
        {
            return null;
        }

        public void OnMessage(System.IntPtr wParam, System.IntPtr lParam)
        {
        }

        /// <summary>
        /// Explicit interface implementation: this is the only place _bulletinBoard is assigned.
        /// </summary>
        void LaptopCenterGadget.iconOnGarlaLin.OnPinned(IBulletinBoard board)
        {
            _bulletinBoard = board;
        }
    }
}
