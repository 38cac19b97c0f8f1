/*
 * Holds the settings of one icon gadget: label text, 32- and 64-bit launch commands with
 * parameters, image source, tooltip and background flag. It reads them from XML child elements,
 * writes them back, and drives an Image and an optional TextBlock from them. The constructor and
 * Changed both set the raw fields, then call LoadResource to resolve "string:" keys into display
 * copies, then LoadImage to refresh the picture and label. That order matters because LoadImage
 * puts the resolved label text into the TextBlock. EditProperty opens a GlobalPropertyDialog
 * seeded with the current values and passes this object in as its NotifyChanged target. OnAction
 * turns the launch item into a command to run.
 */
using System;
using System.Xml;
using System.Windows.Controls;
using LanteRix;
using Microsoft.Win32;

namespace IconGadget
{
	class IconGadgetGlobal : GlobalPropertyDialog.NotifyChanged
	{
		#region Public members
		/// <summary>
		/// Raw values as stored in the settings XML; _content and _tooltip may hold a "string:"
		/// resource key instead of text.
		/// </summary>
		public string _content;
		public string _launchitem;
		public string _parameters;
		public string _launchitem64;
		public string _parameters64;
		public string _imagefile;
		public bool _fillbackground;
		public string _tooltip;
		#endregion

		#region Public members for MUI
		/// <summary>
		/// Display copies of _content and _tooltip filled by LoadResource: either the raw value or
		/// the resource string it names.
		/// </summary>
		public string __content;
		public string __tooltip;
		#endregion

		#region Private members
		/// <summary>
		/// Controls belonging to the hosting gadget; LoadImage writes into them, and _label may be
		/// null.
		/// </summary>
		Image _image;
		TextBlock _label;
		#endregion

		#region  Native API to Load/Create/Delete win32 object
		/// <summary>
		/// Win32 calls used by LoadImage to pull an icon out of a module's resources; each handle
		/// is released with DestroyIcon or FreeLibrary after use.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern IntPtr LoadImage(IntPtr hInstance, Int32 filename, UInt32 uType, Int32 cxDesired, Int32 cyDesired, UInt32 fuLoad);
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern IntPtr DestroyIcon(IntPtr hIcon);
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(string lpFilename);
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern IntPtr FreeLibrary(IntPtr hModule);
		#endregion

		#region Public methods
		public IconGadgetGlobal(XmlElement elm, Image image, TextBlock label)
		{
			MyDebug.Enter();
			string temp = "";

			// Every child element is optional; a missing one leaves its field null, or false for
			// the background flag.
			if (elm != null)
			{
				var content = elm.SelectSingleNode("Content");
				if (content != null)
				{
					_content = content.InnerText;
				}

				content = elm.SelectSingleNode("LaunchItem");
				if (content != null)
				{
					temp = content.InnerText;
					temp = Functions.ConvertDMIinParmeter(temp);
					// Quotes are stripped from the launch path after
					// Functions.ConvertDMIinParmeter, so "\"C:\app.exe\"" is stored as C:\app.exe;
					// parameters keep their quotes.
					this._launchitem = temp.Replace("\"","");
				}

				content = elm.SelectSingleNode("Parameters");
				if (content != null)
				{
					temp = content.InnerText;
					this._parameters = Functions.ConvertDMIinParmeter(temp);
				}

				content = elm.SelectSingleNode("LaunchItem64");
				if (content != null)
				{
					temp = content.InnerText;
					temp = Functions.ConvertDMIinParmeter(temp);
					this._launchitem64 = temp.Replace("\"","");
				}

				content = elm.SelectSingleNode("Parameters64");
				if (content != null)
				{
					temp = content.InnerText;
					this._parameters64 = Functions.ConvertDMIinParmeter(temp);
				}

				content = elm.SelectSingleNode("ImageFile");
				if (content != null)
				{
					_imagefile = content.InnerText;
				}

				content = elm.SelectSingleNode("ToolTip");
				if (content != null)
				{
					_tooltip = content.InnerText;
				}

				content = elm.SelectSingleNode("Background");
				if (content != null)
				{
					// Only the exact text "true" sets the flag; "True" or "1" give false.
					_fillbackground = (content.InnerText == "true") ? true : false;
				}
			}
			else
			{
				// インストール直後のデフォルトを設定
				_content = "Content";
				_imagefile = "manual";
			}
			_image = image;
			_label = label;

			// LoadResource has to run first so that LoadImage can copy the resolved __content into
			// the label.
			LoadResource();
			this.LoadImage();
		}

		// Called from IconGadgetGlobal only
		private void LoadImage()
		{
			// Picks an image in stages, using path as a token. A stage that produces the image
			// sets path to null so the later stages skip. If every stage fails, the built-in
			// "manual" bitmap is used.
			MyDebug.Enter();
			System.Windows.Media.Imaging.BitmapSource image = null;
			string path;
			if (this._imagefile != null)
			{
				#region Prepare __helpimagePath 
				// Load Icon image
				path = _imagefile;

				// Names are matched case-insensitively against bitmaps held as resources. A
				// throwaway IconGadget(0, 0) is created only to reach its FindResource.
				if (string.Compare(path, "manual", true) == 0
					|| string.Compare(path, "help", true) == 0
					|| string.Compare(path, "web01", true) == 0
					|| string.Compare(path, "web02", true) == 0
					|| string.Compare(path, "web03", true) == 0
					|| string.Compare(path, "support", true) == 0 )
				{
					// These images are inside our resources. 
					MyDebug.WriteLine("Load internal bitmap {0}", path);
					IconGadget ig = new IconGadget(0, 0);
					image = ig.FindResource(path) as System.Windows.Media.Imaging.BitmapImage;
					// image array has set, Done 
					path = null;
				}
				
				// Named aliases are rewritten into the icon:index,file form so the next branch
				// loads them like any other win32 resource path.
				if (string.Compare(path, "welcome", true) == 0)
				{
					// Prepare for win32 resource path
					path = @"icon:1076,branding\shellbrd\shellbrd.dll";
				}

				if (string.Compare(path, "mobility", true) == 0)
				{
					// Prepare for win32 resource path
					path = @"icon:100,mblctr.exe";
				}

				// The expected form is "icon:index,file". For "icon:100,mblctr.exe" the index is
				// 100 and the file is mblctr.exe. A missing comma or a non-numeric index throws
				// here, outside any try, so the exception leaves LoadImage.
				if (path != null && path.Length >= 5 && string.Compare(path.Substring(0, 5), @"icon:", true) == 0)
				{
					// Load win32 resource, icon:index,filepath
					MyDebug.WriteLine("Load win32 resource");
					string[] strparam = path.Substring(5).Split(',');
					int icon_index = int.Parse(strparam[0]);
					string res_path = strparam[1];
					MyDebug.WriteLine("Resource: {0} {1}", res_path, icon_index); 
					
					IntPtr lib = LoadLibrary(res_path);
					if (lib != IntPtr.Zero)
					{
						// The resource index goes in as the name argument; uType 1 asks for an
						// icon at 256x256 with no load flags.
						IntPtr iconptr = LoadImage(lib, icon_index, 1, 256, 256, 0);
						if (iconptr != IntPtr.Zero)
						{
							// The icon is copied into a WPF BitmapSource before DestroyIcon
							// releases the native handle.
							System.Drawing.Icon ico = System.Drawing.Icon.FromHandle(iconptr);
							image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
																			ico.Handle,
																			System.Windows.Int32Rect.Empty, 
																			System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
							DestroyIcon(iconptr);
						}
						// If the module loads but the icon does not, image stays null and the
						// fallback below supplies the manual bitmap.
						FreeLibrary(lib);
					}
					// image array has set, Done 
					path = null;
				}

				// path may set not null. If already try to load  win32 resource, set to null.
				if (path != null)
				{
					// Any other value is treated as a file path or URI after
					// Functions.ConvertWithProgramFiles. A load failure is only logged and leaves
					// image null.
					try
					{
						string __imagePath = Functions.ConvertWithProgramFiles(path);
						MyDebug.WriteLine("Load image file [{0}]", __imagePath);

						image = new System.Windows.Media.Imaging.BitmapImage(new Uri(__imagePath, UriKind.RelativeOrAbsolute));
					}
					catch (Exception e)
					{
						MyDebug.WriteLine(e);
					}
				}
				#endregion
			}
			// If image has null, load default icon.
			if (image == null)
			{
				MyDebug.WriteLine("Load manual image because fail to loading");
				IconGadget ig = new IconGadget(0, 0);
				image = ig.FindResource("manual") as System.Windows.Media.Imaging.BitmapImage;
			}
			
			// _image must be non-null here. The label shows __content, which is why LoadResource
			// must have run before this point.
			_image.Source = image;
			if( _label != null ){
				_label.Text = this.__content;
			}
		}


		/// <summary>
		/// Returns whether a command was started. Three keywords are checked first,
		/// case-insensitively. "support" opens the SupportURL value under the OEM information key
		/// in HKLM. The two help keywords open a Home.html under Program Files through its MUI
		/// path. Anything else runs through ExecuteCommandLine3264 with both the 32- and 64-bit
		/// command pairs. A null launch item returns false.
		/// </summary>
		public bool OnAction()
		{
			MyDebug.Enter();

			if (string.Compare(_launchitem,"support", true) == 0)
			{
				try
				{
					RegistryKey oemkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation");
					String sSupportUrl = (String)oemkey.GetValue("SupportURL");
					// Any failure reading the key or value, including a missing key, is caught and
					// reported as false.
					return Functions.ExecuteCommandLine(sSupportUrl, "");
				}
				catch
				{
					return false;
				}
			}

			if (string.Compare(_launchitem, "Bulletin_Help", true) == 0)
			{
				string ParameterPath = @"%ProgramFiles%\SOLVIMEX\BulletinBoard\HELP\Home.html";
				string sHelpName = Functions.ConvertWithProgramFiles(ParameterPath);
				string sMUIPath = Functions.GetMUIPath(sHelpName);

				return Functions.ExecuteCommandLine(sMUIPath ,"");
			}

			if (string.Compare(_launchitem, "timeline_help", true) == 0)
			{
				string ParameterPath = @"%ProgramFiles%\SOLVIMEX\ReelTime\HELP\Home.html";
				string sHelpName = Functions.ConvertWithProgramFiles(ParameterPath);
				string sMUIPath = Functions.GetMUIPath(sHelpName);

				return Functions.ExecuteCommandLine(sMUIPath, "");
			}
		

			// run normally
			if (_launchitem != null)
			{
				return Functions.ExecuteCommandLine3264(_launchitem, _parameters, _launchitem64, _parameters64);
			}
			return false;
		}

		public void EditProperty(System.Windows.Window window)
		{
			MyDebug.Enter();
			// The dialog receives the raw values, not the resolved display copies, so "string:"
			// keys stay editable.
			GlobalPropertyDialog.Data d = default(GlobalPropertyDialog.Data);

			d.content = _content;
			d.imagefile = _imagefile;
			d.parameters = _parameters;
			d.launchitem = _launchitem;
			d.parameters64 = _parameters64;
			d.launchitem64 = _launchitem64;
			d.fillbackground = _fillbackground;
			d.tooltip = _tooltip;
			GlobalPropertyDialog prop = new GlobalPropertyDialog(this,
															d,
															true, true, true, false);
			prop.Owner = window;
			// Modal call: EditProperty returns only after the dialog, owned by the given window,
			// has closed.
			prop.ShowDialog();
		}

		/// <summary>
		/// Appends one child per setting under the element names the constructor reads. Raw values
		/// are written, so "string:" keys are kept, and the background flag becomes "true" or
		/// "false".
		/// </summary>
		public void SaveXml(XmlElement xmlElement)
		{
			MyDebug.Enter();
			XmlElement eContent = xmlElement.OwnerDocument.CreateElement("Content");
			eContent.InnerText = _content;
			xmlElement.AppendChild(eContent);

			XmlElement l = xmlElement.OwnerDocument.CreateElement("LaunchItem");
			l.InnerText = _launchitem;
			xmlElement.AppendChild(l);

			XmlElement p = xmlElement.OwnerDocument.CreateElement("Parameters");
			p.InnerText = _parameters;
			xmlElement.AppendChild(p);

			l = xmlElement.OwnerDocument.CreateElement("LaunchItem64");
			l.InnerText = _launchitem64;
			xmlElement.AppendChild(l);

			p = xmlElement.OwnerDocument.CreateElement("Parameters64");
			p.InnerText = _parameters64;
			xmlElement.AppendChild(p);

			XmlElement eImageFile = xmlElement.OwnerDocument.CreateElement("ImageFile");
			eImageFile.InnerText = _imagefile;
			xmlElement.AppendChild(eImageFile);

			XmlElement eTooltip = xmlElement.OwnerDocument.CreateElement("ToolTip");
			eTooltip.InnerText = _tooltip;
			xmlElement.AppendChild(eTooltip);

			XmlElement eFillbackground = xmlElement.OwnerDocument.CreateElement("Background");
			eFillbackground.InnerText = (_fillbackground) ? "true" : "false";
			xmlElement.AppendChild(eFillbackground);
		}

		/// <summary>
		/// A value of the form "string:key" is replaced by the resource string named key, so
		/// "string:Manual" looks up "Manual". Only values longer than 8 characters are checked, so
		/// a one-character key such as "string:X" stays as literal text. FindResource throws when
		/// the key is absent.
		/// </summary>
		public void LoadResource()
		{
			__content = _content;
			if (__content != null
				&& __content.Length > 8
				&& string.Compare(__content.Substring(0, 7), "string:", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				IconGadget ig = new IconGadget(0, 0);
				__content = (string)ig.FindResource(__content.Substring(7));
			}
			__tooltip = _tooltip;
			if (__tooltip != null
				&& __tooltip.Length > 8
				&& string.Compare(__tooltip.Substring(0, 7), "string:", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				IconGadget ig = new IconGadget(0, 0);
				__tooltip = (string)ig.FindResource(__tooltip.Substring(7));
			}
		}
		#endregion

		/// <summary>
		/// Replaces every setting with the dialog data, then refreshes display copies, image and
		/// label in the same order as the constructor.
		/// </summary>
		public void Changed(GlobalPropertyDialog.Data data)
		{
			MyDebug.Enter();
			_content = data.content;
			_fillbackground = data.fillbackground;
			_imagefile = data.imagefile;
			_launchitem = data.launchitem;
			_parameters = data.parameters;
			this._launchitem64 = data.launchitem64;
			_parameters64 = data.parameters64;
			_tooltip = data.tooltip;
			LoadResource();
			this.LoadImage();
		}
	}
}
