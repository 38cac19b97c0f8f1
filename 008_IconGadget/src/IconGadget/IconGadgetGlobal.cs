/*
 * Holds the settings of one icon gadget and drives the Image and TextBlock it is given. The
 * settings are a caption, a launch target with arguments for 32-bit and 64-bit systems, an image
 * spec, a tooltip and a background flag. The constructor reads them from an XML element, or uses
 * defaults when there is none, then calls LoadResource to resolve "string:" keys and LoadImage to
 * set the picture. Changed repeats that pair with values from the property dialog that
 * EditProperty opens, and SaveXml writes the element names the constructor reads. OnAction starts
 * the launch target, and OnPinned must have stored the board before the "bulletin_help" action
 * runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BulletinBoard.Gadget;

namespace IconGadget
{
	class IconGadgetGlobal : LanteRix.GlobalPropertyDialog.NotifyChanged
	{
		/// <summary>
		/// Settings in stored form, which SaveXml writes back. Launch items and parameters hold
		/// their text after DMI token expansion, and launch items also lose their double quotes, so
		/// a save keeps the expanded values.
		/// </summary>
		public string _content;
		public string _launchitem;
		public string _parameters;
		public string _launchitem64;
		public string _parameters64;
		public string _imagefile;
		public bool _fillbackground;		
		public string _tooltip;

		/// <summary>
		/// Display text for the caption and tooltip after LoadResource resolves a "string:" key;
		/// the raw fields keep the key so it can be saved.
		/// </summary>
		public string __content;
		public string __tooltip;

		private Image _image = null;
		private TextBlock _label = null;

		private IBulletinBoard _board = null;

		/// <summary>
		/// The file name is declared as int so an icon resource id can be passed directly in the
		/// integer-resource form.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr LoadImage(IntPtr hInstance, int filename, uint uType, int cxDesired, int cyDesired, uint fuLoad);

		[DllImport("user32.dll")]
		public static extern IntPtr DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// LoadImage brackets each icon extraction with LoadLibrary and FreeLibrary, freeing the
		/// module once the bitmap source is built.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(string lpFilename);

		[DllImport("kernel32.dll")]
		public static extern IntPtr FreeLibrary(IntPtr hModule);

		public IconGadgetGlobal(XElement elm,Image image,TextBlock label)
		{
			MyDebug.Enter();

			string param = "";
			if (elm != null) {
				XElement child = XmlHelper.SelectSingleNode(elm, "Content");
				if (child != null) {
					this._content = child.Value;
				}
				child = XmlHelper.SelectSingleNode(elm, "LaunchItem");
				if (child != null) {
					// DMI tokens are replaced with machine values at load time, and quotes are
					// removed so the launch item is a single file name.
					param = LanteRix.Functions.ConvertDMIinParmeter(child.Value);
					this._launchitem = param.Replace("\"", "");
				}
				child = XmlHelper.SelectSingleNode(elm, "Parameters");
				if (child != null) {
					this._parameters = LanteRix.Functions.ConvertDMIinParmeter(child.Value);
				}
				child = XmlHelper.SelectSingleNode(elm, "LaunchItem64");
				if (child != null) {
					param = LanteRix.Functions.ConvertDMIinParmeter(child.Value);
					this._launchitem64 = param.Replace("\"","");
				}
				child = XmlHelper.SelectSingleNode(elm, "Parameters64");
				if (child != null) {
					this._parameters64 = LanteRix.Functions.ConvertDMIinParmeter(child.Value);
				}
				child = XmlHelper.SelectSingleNode(elm, "ImageFile");
				if (child != null) {
					this._imagefile = child.Value;
				}
				child = XmlHelper.SelectSingleNode(elm, "ToolTip");
				if (child != null) {
					this._tooltip = child.Value;
				}
				child = XmlHelper.SelectSingleNode(elm, "Background");
				if (child != null) {
					// Only the exact text "true" sets the flag; "True" or any other text leaves it
					// false.
					this._fillbackground = child.Value == "true" ? true : false;
				}
			} else {
				// A gadget with no XML gets the caption "Content" and the built-in "manual"
				// picture.
				this._content = "Content";
				this._imagefile = "manual";
			}

			this._image = image;
			this._label = label;
			// LoadResource must run first, because LoadImage copies __content into the label.
			LoadResource();

			this.LoadImage();
		}

		/// <summary>
		/// Tries in turn a built-in bitmap key, an alias rewritten to an icon spec, an
		/// "icon:id,file" spec, and finally a file path. Any of these that yields nothing leaves a
		/// null source, and the built-in "manual" bitmap is used instead.
		/// </summary>
		private void LoadImage()
		{
			MyDebug.Enter();

			BitmapSource bitmapsource = null;

			if (this._imagefile != null) {
				string imagefile = this._imagefile;
				switch(imagefile) {
				case "manual":
				case "help":
				case "web01":
				case "web02":
				case "web03":
				case "support":
					MyDebug.WriteLine("Load internal bitmap {0}",imagefile);
					// The temporary IconGadget2 is used only to reach its resources; clearing
					// imagefile skips the icon and file branches.
					IconGadget2 icongadget2 = new IconGadget2(0, 0);
					bitmapsource = icongadget2.FindResource(imagefile) as BitmapImage;
					imagefile = null;
					break;
				case "welcome":
					imagefile = "icon:1075,branding\\shellbrd\\shellbrd.dll";
					break;
				case "mobility":
					imagefile = "icon:100,mblctr.exe";
					break;
				}
				// Example: "icon:100,mblctr.exe" splits into id 100 and module "mblctr.exe", and a
				// 256x256 icon with that id is requested.
				if((imagefile != null)&&(imagefile.Length >= 5)&&(imagefile.Substring(0,5) == "icon:")) {
					MyDebug.WriteLine("Load win32 resource");
					string f = imagefile.Substring(5);
					string[] vs = f.Split(new char[]{','});
					int index = int.Parse(vs[0]);
					string dllname = vs[1];
					MyDebug.WriteLine("Resource: {0} {1}",dllname,index);
					IntPtr hinst = LoadLibrary(dllname);
					if (hinst != IntPtr.Zero) {
						IntPtr iconHandle = LoadImage(hinst, index, /*IMAGE_ICON*/1U, 256, 256, 0);
						if (iconHandle != IntPtr.Zero) {
							System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(iconHandle);
							bitmapsource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
								icon.Handle,
								System.Windows.Int32Rect.Empty,
								BitmapSizeOptions.FromEmptyOptions()
								);
							// The icon handle is destroyed only after the BitmapSource has been
							// created from it.
							DestroyIcon(iconHandle);
						}
						FreeLibrary(hinst);
					}
					// Cleared even when extraction failed, so an icon spec is never treated as a
					// file path.
					imagefile = null;
				}
				if(imagefile != null) {
					MyDebug.WriteLine("Load image file {0}",imagefile);
					try {
						// Path tokens are expanded first; any exception thrown here is swallowed
						// and leaves bitmapsource null.
						string file = LanteRix.Functions.ConvertWithProgramFiles(imagefile);
						bitmapsource = new BitmapImage(new Uri(file,UriKind.RelativeOrAbsolute));
					} catch {
					}
				}
			}
			if(bitmapsource == null) {
					MyDebug.WriteLine("Load manual image because fail to loading");
				IconGadget2 icongadget2 = new IconGadget2(0, 0);
				bitmapsource = icongadget2.FindResource("manual") as BitmapImage;
			}
			this._image.Source = bitmapsource;

			// The label is optional; without one only the picture changes.
			if (this._label != null) {
				this._label.Text = this.__content;
			}
		}

		/// <summary>
		/// Returns whether a launch was started. "support" opens the SupportURL value under the
		/// OEMInformation key, "bulletin_help" in any case asks the board for help, and
		/// "timeline_help" opens the localized help page. Any other non-null item goes to
		/// ExecuteCommandLine3264, which chooses the 64-bit pair on AMD64.
		/// </summary>
		public bool OnAction()
		{
			MyDebug.Enter();

			bool ret;

			if (this._launchitem == "support") {
				try {
					// A missing key makes support null, and the call on it throws inside the try,
					// giving false. A missing value gives a null url, for which ExecuteCommandLine
					// returns false.
					RegistryKey support = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation");
					string url = (string)support.GetValue("SupportURL");
					ret = LanteRix.Functions.ExecuteCommandLine(url, "");
				} catch {
					ret = false;
				}
			} else if(string.Compare(this._launchitem, "bulletin_help", true) == 0) {
				((IBulletinBoardInternal)this._board).ShowHelp();
				return true;
			} else if(this._launchitem == "timeline_help") {
				string timelinepath = LanteRix.Functions.ConvertWithProgramFiles(@"%ProgramFiles%\SOLVIMEX\ReelTime\HELP\Home.html");
				// GetMUIPath returns null when no localized file is found, and ExecuteCommandLine
				// then returns false.
				string mandinatedpath = LanteRix.Functions.GetMUIPath(timelinepath);
				return LanteRix.Functions.ExecuteCommandLine(mandinatedpath, "");
			} else if (this._launchitem != null) {
				return LanteRix.Functions.ExecuteCommandLine3264(this._launchitem, this._parameters, this._launchitem64, this._parameters64);
			} else {
				ret = false;
			}

			return ret;
		}

		public void OnPinned(IBulletinBoard board)
		{
			this._board = board;
		}

		/// <summary>
		/// Copies the current settings into a dialog Data object and shows the dialog modally over
		/// window. This instance is passed as the listener, whose Changed method takes the same
		/// Data type.
		/// </summary>
		public void EditProperty(Window window)
		{
			MyDebug.Enter();

			LanteRix.GlobalPropertyDialog.Data data;

			data = new LanteRix.GlobalPropertyDialog.Data();
			data.content = this._content;
			data.imagefile = this._imagefile;
			data.parameters = this._parameters;
			data.launchitem = this._launchitem;
			data.parameters64 = this._parameters64;
			data.launchitem64 = this._launchitem64;
			data.fillbackground = this._fillbackground;
			data.tooltip = this._tooltip;

			LanteRix.GlobalPropertyDialog dlg = new LanteRix.GlobalPropertyDialog(this,data,true,true,true,false);
			dlg.Owner = window;
			dlg.ShowDialog();

		}

		/// <summary>
		/// A null field is written as an empty element, which the constructor later reads back as
		/// an empty string rather than null.
		/// </summary>
		public void SaveXml(XElement xmlElement)
		{
			MyDebug.Enter();

			xmlElement.Add(new XElement("Content", this._content));
			xmlElement.Add(new XElement("LaunchItem", this._launchitem));
			xmlElement.Add(new XElement("Parameters", this._parameters));
			xmlElement.Add(new XElement("LaunchItem64", this._launchitem64));
			xmlElement.Add(new XElement("Parameters64", this._parameters64));
			xmlElement.Add(new XElement("ImageFile", this._imagefile));
			xmlElement.Add(new XElement("ToolTip", this._tooltip));
			xmlElement.Add(new XElement("Background", this._fillbackground ? "true" : "false"));
		}
		/// <summary>
		/// Resolves "string:key" text by looking the key up in IconGadget2's resources, then in the
		/// application's. A missing or non-string result leaves the raw text. The length test needs
		/// more than 8 characters, so keys must have at least two; "string:Title" looks up "Title".
		/// </summary>
		public void LoadResource()
		{
			this.__content = this._content;

			if((__content != null) && (__content.Length > 8) && (__content.Substring(0,7) == "string:")) {
				IconGadget2 icongadget = new IconGadget2(0,0);
				object oo = icongadget.TryFindResource(__content.Substring(7));
				if (oo is string) {
					__content = (string)oo;
				} else {
					oo = Application.Current.TryFindResource(__content.Substring(7));
					if (oo is string) {
						__content = (string)oo;
					}
				}
			}		

			this.__tooltip = this._tooltip;

			if((__tooltip != null) && (__tooltip.Length > 8) && (__tooltip.Substring(0,7) == "string:")) {
				IconGadget2 icongadget = new IconGadget2(0,0);
				object oo = icongadget.TryFindResource(__tooltip.Substring(7));
				if (oo is string) {
					__tooltip = (string)oo;
				} else {
					oo = Application.Current.TryFindResource(__tooltip.Substring(7));
					if (oo is string) {
						__tooltip = (string)oo;
					}
				}
			}
		}
		/// <summary>
		/// Unlike the constructor, this applies no DMI expansion or quote stripping, then refreshes
		/// display text and picture in the same order as the constructor.
		/// </summary>
		public void Changed(LanteRix.GlobalPropertyDialog.Data data)
		{
			MyDebug.Enter();

			this._content = data.content;
			this._fillbackground = data.fillbackground;
			this._imagefile = data.imagefile;
			this._launchitem = data.launchitem;
			this._parameters = data.parameters;
			this._launchitem64 = data.launchitem64;
			this._parameters64 = data.parameters64;
			this._tooltip = data.tooltip;

			LoadResource();
			LoadImage();
		}
	}
}
