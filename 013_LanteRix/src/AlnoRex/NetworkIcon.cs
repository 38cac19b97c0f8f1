/*
 * Shows a network-status icon with a label in a laptop-center panel, switching between the
 * "connected" and "disconnected" image resources as network availability changes. The constructor
 * reads a registry flag and subscribes to availability events, then SetImage runs once and again
 * on each event through the dispatcher. A click either shows a one-click tooltip through the
 * bulletin board stored by OnPinned, or launches a network tool. When the event subscription
 * fails, status display is turned off: the icon stays on the connected image and no tooltip text
 * is given.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using LaptopCenterGadget;

namespace AlnoRex
{
	public partial class NetworkIcon : UserControl, LaptopCenter.Icon, iconOnGarlaLin
	{
		const string REGISTRY_KEY = @"SOFTWARE\SOLVIMEX\BulletinBoard\SOLVIMEX Board";
		const string CONFIG_FREE_PATH = @"%ProgramFiles32%\SOLVIMEX\ConfigFree\cfmain.exe";

		LaptopCenter.ILaptopCenter _laptopcenter;
		bool DisableConfigFree;
		/// <summary>
		/// Set only when subscribing to availability events throws; while true, SetImage always
		/// picks the connected image and GetTooltipText returns null.
		/// </summary>
		bool DisableDisplayStatus;
		/// <summary>
		/// Stays null until OnPinned runs; Button_Click calls through it.
		/// </summary>
		private BulletinBoard.GadgetV1.IBulletinBoard _bulletinBoard;
		private delegate void SetImageDelegate();

		public NetworkIcon(LaptopCenter.ILaptopCenter lc, string  name, XmlElement xmlelement, string path)
		{
			MyDebug.Enter();
			InitializeComponent();
			_laptopcenter = lc;

			image.Source = null;
			DisableDisplayStatus = false;
			label.Text = name;
			try
			{
				System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
			}
			catch
			{
				//Has exception in WinXP
				DisableDisplayStatus = true;
			}
			try
			{
				using (var regConfigFree = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_KEY))
				{
					if (regConfigFree != null)
					{
						// A missing or non-int value makes this cast throw, and the catch below
						// turns that into false; any nonzero number turns off the first launch
						// path in Button_Click.
						DisableConfigFree = ((int)regConfigFree.GetValue("DisableConfigFree")) != 0;
					}
					else
					{
						DisableConfigFree = false;
					}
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

		void NetworkChange_NetworkAvailabilityChanged(object o, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
		{
			MyDebug.Enter();
			// The event may arrive off the UI thread, so SetImage is marshalled to the dispatcher
			// before it touches image.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetImageDelegate(SetImage));
		}

		private void SetImage()
		{
			MyDebug.Enter();
			if (DisableDisplayStatus || System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
				image.Source = FindResource("connected") as System.Windows.Media.Imaging.BitmapImage;
			else
				image.Source = FindResource("disconnected") as System.Windows.Media.Imaging.BitmapImage;
			MyDebug.WriteLine("Exit");
		}

		public string GetCaption()
		{
			return null;
		}

		public void ChangeNotify(System.Collections.ArrayList ids)
		{
		}

		public string GetTooltipText()
		{
			if (!DisableDisplayStatus)
			{
				if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
					return (string)FindResource("NetworkConnected");
				else
					return (string)FindResource("NetworkDisconnected");
			}
			return null;
		}

		public void OnDoubleClicked()
		{
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			MyDebug.Enter();

			//BEGIN - support 1 click tooltip
	        if (_bulletinBoard.isShowToolTipOneClick(this))
	        {
	            // isShowToolTipOneClick returns false outside isVegaMode and on a quick second
	            // click on this icon, and only then does the click go on to launch a tool.
	            _bulletinBoard.showTextToolTip(this.GetTooltipText(), this);
	            return;
	        }
	        //END - support 1 click tooltip

            string fullpath = LanteRix.Functions.ConvertWithProgramFiles(CONFIG_FREE_PATH);
            // The configured tool runs only when its file exists and the registry flag is zero;
            // otherwise the Windows network center is opened, and either launch failing shows the
            // laptop center's error message.
            if (System.IO.File.Exists(fullpath) && !DisableConfigFree)
            {
                if (!LanteRix.Functions.ExecuteCommandLine(fullpath, ""))
                    _laptopcenter.ShowLaunchErrorMessage(null, null);
            }
            else //Launch Windows Default's Network Connection Way
            {
                if (!LanteRix.Functions.ExecuteCommandLine("control.exe", "/name Microsoft.NetworkAndSharingCenter"))
                    _laptopcenter.ShowLaunchErrorMessage(null, null);
            }
		}

		public string GetWindowMessageName()
		{
			return null;
		}

		public void OnMessage(IntPtr wParam, IntPtr lParam)
		{
		}

		void iconOnGarlaLin.OnPinned(BulletinBoard.GadgetV1.IBulletinBoard board)
		{
			_bulletinBoard = board;
		}
	}
}
