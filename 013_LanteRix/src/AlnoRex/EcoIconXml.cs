/*
 * Shows a launcher icon whose enabled or disabled picture follows the state reported by an
 * external tray window, and starts an executable under Program Files when clicked. The constructor
 * registers a named window message, asks the tray window for its state through PollStatus, and
 * then SetImage picks the "enable" or "disable" bitmap resource from _enable. OnMessage and
 * session switches repeat the same poll-then-redraw pair. The click path needs _bulletinBoard,
 * which only OnPinned sets. ecoIconFactory builds the control for the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using LaptopCenter;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Xml;

using BulletinBoard.GadgetV1;
using LaptopCenterGadget;
using LanteRix;

namespace AlnoRex{
	public partial class ecoIcon : UserControl, LaptopCenter.Icon, iconOnGarlaLin{
		private ILaptopCenter _laptopcenter;
		bool _enable;
		string _path;
		/// <summary>
		/// Id returned by RegisterWindowMessage; every process that registers the same string gets
		/// the same id, so the tray window can recognise the query.
		/// </summary>
		int tecomsg;
		IBulletinBoard _bulletinBoard;

		public ecoIcon(ILaptopCenter lc, string name, XmlElement xmlelement, string path){
			MyDebug.Enter();
			InitializeComponent();
			_laptopcenter=lc;
			image.Source=null;
			label.Text=name;
			_enable=false;
			_path=Functions.ConvertWithProgramFiles("%ProgramFiles%\\SOLVIMEX\\TECO\\TEco.exe");
			tecomsg=RegisterWindowMessage("REGISTER_MSG_TECO_NOTIFY");
			// PollStatus must run before SetImage, because SetImage only reads _enable.
			PollStatus();
			SetImage();

			// Re-reads the state whenever the user session switches, such as on lock or unlock.
			Microsoft.Win32.SystemEvents.SessionSwitch+=new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
			MyDebug.WriteLine("Exit");
			}

		void SystemEvents_SessionSwitch(object o,SessionSwitchEventArgs e){
			MyDebug.Enter();
			PollStatus();
			SetImage();
			}

		public bool IsExist(){
			bool retcode;
			retcode=File.Exists(_path);
			return retcode;
			}

		void SetImage(){
			MyDebug.Enter();
			if(_enable){
				image.Source=this.FindResource("enable") as BitmapImage;
				}else{
				image.Source=this.FindResource("disable") as BitmapImage;
				}
			}

		//============================================================
		// Iconインタフェース ここから

		public string GetCaption(){
			return null;
			}
		public void ChangeNotify(ArrayList ids){
			}

		/// <summary>
		/// The text comes from resources and follows the last polled _enable, so it is only as
		/// fresh as the last poll.
		/// </summary>
		public string GetTooltipText(){
			if(_enable)return (string)this.FindResource("EcoOn");
			return (string)this.FindResource("EcoOff");
			}

		public void OnDoubleClicked(){}

		//Iconインタフェース ここまで
		//============================================================
		// 操作部分
		void Button_Click(object sender,RoutedEventArgs e)
		{
			MyDebug.Enter();
			// When the board is in show-tooltip-on-click mode, a click only shows the tooltip and
			// nothing is launched.
			if(_bulletinBoard.isShowToolTipOneClick(this)){
				_bulletinBoard.showTextToolTip(GetTooltipText(),this);
				return;
				}
			// A false result from the launch is reported through the host's launch error message.
			if(!Functions.ExecuteCommandLine(_path,"")){
				_laptopcenter.ShowLaunchErrorMessage(null,null);
				}
			}
		//============================================================
		// TECO通知対策
		[DllImport("user32.dll")]
		public static extern System.IntPtr FindWindow(string lpClassName,string lpWindowName); // TECOトレイウィンドウ検索用
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern int RegisterWindowMessage(string message);

		public string GetWindowMessageName(){
			return "SolvimexEcoUtilityNotify";
			}
		/// <summary>
		/// Both parameters are ignored; every notification triggers a full re-poll and redraw.
		/// </summary>
		public void OnMessage(IntPtr wParam, IntPtr lParam){
			PollStatus();
			SetImage();
			}

		private void PollStatus(){
			IntPtr hwnd;
			// The tray window is looked up by its window title only; the class name is not used.
			hwnd=FindWindow(null,"TECO_TRAY_WND_NAME");
			int  ret;
			// Sends the registered message with wParam 5 and waits for the tray window's reply.
			ret=SendMessage(hwnd,tecomsg,(IntPtr)5,IntPtr.Zero);
			// Only a reply of exactly 1 counts as enabled; any other value sets _enable to false.
			_enable=(ret==1)?true:false;
			}

		void iconOnGarlaLin.OnPinned(IBulletinBoard board){
			_bulletinBoard=board;
			}

		};

	public class ecoIconFactory : LaptopCenter.IconFactory{
		public LaptopCenter.Icon CreateIcon(ILaptopCenter lc, string name, XmlElement xmlelm, string path){
			return new ecoIcon(lc, name, xmlelm, path);
			}
		}
}
