/*
 * A WPF icon control built from one XML element. The constructor reads the launch target,
 * parameters, two image files, a tooltip and notification owner IDs, then shows the first image
 * and the converted caption. A click either shows the tooltip or starts the launch target as a
 * process, depending on the board's one-click tooltip mode. ChangeNotify switches between the two
 * images according to whether any incoming notification ID matches an owner ID. OnPinned must run
 * before any click, because Button_Click uses the board it stores.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Xml;
using LaptopCenter;
using LanteRix;


namespace AlnoRex
{
	public partial class SimpleIcon : System.Windows.Controls.UserControl, LaptopCenter.Icon, LaptopCenterGadget.iconOnGarlaLin
	{
		// for constructor
		private String imagefile1;
		private String imagefile2;
		private String launchitem;
		private String parameters;

		private BulletinBoard.GadgetV1.IBulletinBoard _bulletinBoard;
		private String toolTip;
		private LanteRix.RenlaNia.ConvertKeyWords keywords;
		private BitmapSource bitmap1;
		private BitmapSource bitmap2;
		/// <summary>
		/// Holds the text of every NotifyOwnerID element; ChangeNotify compares incoming IDs
		/// against these strings.
		/// </summary>
		private ArrayList OwnerIDs;
		private LaptopCenter.ILaptopCenter _laptopcenter;

		    //Constructor for the class
		public SimpleIcon(LaptopCenter.ILaptopCenter lc, String name, XmlElement xmlelement, String path){
			MyDebug.Enter();
			InitializeComponent();
			keywords = new LanteRix.RenlaNia.ConvertKeyWords();
			OwnerIDs = new System.Collections.ArrayList();
			_laptopcenter = lc;
			String lnch = "";

			// Read from XML file and keep the data in members
			XmlElement x = (XmlElement)xmlelement.SelectSingleNode("LaunchItem");
			// LaunchItem goes through keywords.convertlaunch before it is stored. An absent or
			// empty element leaves launchitem null, so IsExist returns false and a click launches
			// nothing.
			if(x != null && x.InnerText != ""){
				launchitem = keywords.convertlaunch(x.InnerText);
				lnch = x.InnerText;
			}
			XmlElement y = (XmlElement)xmlelement.SelectSingleNode("Parameters");
			if(y != null && y.InnerText != ""){
				parameters = y.InnerText;
			}
			// A LaunchItem of "welcome" or "mobility", matched case-insensitively, replaces any
			// Parameters text with a fixed /name argument; launchitem keeps its converted value.
			if(!string.IsNullOrEmpty(lnch))
			{
				if(string.Compare(lnch,"welcome",true)==0)
				{
					lnch = "";
					parameters = "/name Microsoft.WelcomeCenter";
				}
				if(string.Compare(lnch,"mobility",true)==0)
				{
					lnch = "";
					parameters = "/name Microsoft.MobilityCenter";
				}
			}

			// A null path leaves the image file names as they are written.
			x = (XmlElement)xmlelement.SelectSingleNode("ImageFile1");
			if(x != null && x.InnerText != ""){
				if(path!=null){
				    imagefile1 = System.IO.Path.Combine(path,x.InnerText);
				}else{
				    imagefile1 = x.InnerText;
				}
			}
			x = (XmlElement)xmlelement.SelectSingleNode("ImageFile2");
			if(x != null && x.InnerText != ""){
				if(path!=null){
				    imagefile2 =System.IO.Path.Combine(path,x.InnerText);
				}else{
				    imagefile2 = x.InnerText;
				}
			}
			XmlElement tt = (XmlElement)xmlelement.SelectSingleNode("ToolTip");
			if(tt != null && tt.InnerText != ""){
				toolTip = tt.InnerText;
				new TextToolTip(this, toolTip);
				ToolTipService.SetShowDuration(this, 5000);
			}
			XmlNodeList ownnode = xmlelement.SelectNodes("NotifyOwnerID");
			if(ownnode != null){
				foreach (XmlElement ownele in ownnode) {
					OwnerIDs.Add(ownele.InnerText);
				}
			}

			BitmapSource bmp;

			// set Images
			if(imagefile1!=null){
				bmp = keywords.convertImage(imagefile1);
				if(bmp!=null){
					bitmap1 = bmp;
				}else{
					bitmap1 = new BitmapImage(new Uri(imagefile1));
				}
			}
			if(imagefile2!=null){
				bitmap2 = new BitmapImage(new Uri(imagefile2));
			}

			// set UI
			image.Source = bitmap1;
			label.Text = keywords.convertContent(name);

			MyDebug.WriteLine("Exit");
		}

		//////////////////////////////////////////////////////////////////
		//  for LaptopCenter and LaptopCenterGadget
		public bool IsExist()
		{
			// Web addresses count as existing without any check. Any other target is resolved
			// through Functions.ConvertWithProgramFiles and tested with File.Exists.
			if(string.IsNullOrEmpty(launchitem)){
				return false;
			}
			String f = Functions.ConvertWithProgramFiles(launchitem);
			if(launchitem.StartsWith("http:", StringComparison.OrdinalIgnoreCase) ||
			   launchitem.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
			)
			{
				return true;
			}
			return File.Exists(f);
		}
		public String GetCaption()
		{
			return null;
		}
		public void ChangeNotify(ArrayList ids)
		{
			MyDebug.Enter();
			Boolean hit = false;
			// Sets hit if any ID in ids equals any owner ID by string value. For example, ids
			// {"A","B"} with owners {"B"} give hit = true and the second image is shown.
			foreach (String nid in ids) {
				foreach(String mid in OwnerIDs) {
					if(nid == mid){
						hit = true;
					}
				}
			}
			// Without a second image the icon never changes, whatever IDs arrive.
			if(bitmap2!=null){
				if(hit)
					image.Source = bitmap2;
				else
					image.Source = bitmap1;
			}
		}
		//////////////////////////////////////////////////////////////
		//  for LaptopCenterGadget
		public String GetTooltipText()
		{
			return null;
		}
		public void OnDoubleClicked()
		{
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// In one-click tooltip mode a click only shows the tooltip, when there is one, and
			// never launches anything.
			if(_bulletinBoard.isShowToolTipOneClick(this)){
				if(!string.IsNullOrEmpty(toolTip)){
					_bulletinBoard.showTextToolTip(toolTip, this);
				}
				return;
			}
			MyDebug.Enter();

			if(launchitem != null && launchitem != "")
			{ // can be lanuched
				try{
					// The target is resolved the same way as in IsExist and started with the
					// stored parameters. Any other Win32 error, and any non-Win32 exception, goes
					// to the laptop center's launch error message.
					String f = Functions.ConvertWithProgramFiles(launchitem);
					ProcessStartInfo psi = new ProcessStartInfo(f, parameters);
					Process.Start(psi);
				}catch(System.ComponentModel.Win32Exception e1)
				{
					if(e1.NativeErrorCode.ToString()!="1223")	// 1223 is User Cancel error
					{
						_laptopcenter.ShowLaunchErrorMessage(null,null);
					}
				}catch
				{
					_laptopcenter.ShowLaunchErrorMessage(null,null);
				}
			}
		}
		public String GetWindowMessageName()
		{
			return null;
		}
		public void OnMessage(IntPtr wParam, IntPtr lParam)
		{
		}
		public void OnPinned(BulletinBoard.GadgetV1.IBulletinBoard board)
		{
			_bulletinBoard = board;
		}
	}
}
