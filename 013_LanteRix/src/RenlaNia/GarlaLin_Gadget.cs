/*
 * Hosts a board of child gadgets inside a bulletin board and passes most board calls through to
 * the real board it is pinned to. OnPinned stores the board, loads settings, builds the layout
 * with createBoard and starts a background web-update thread; WebUpdated rebuilds the layout after
 * clearing the old elements. createBoard picks the layout XML, preferring a revision folder named
 * in a user-settings Summary.xml, and places one gadget per Gadget node through the factories from
 * CreateGadgetFactories. Child gadgets added later are wrapped and tracked in _addedGadget, so
 * that removal, unpinning and pin display reach the wrapper. It also shows one-click tooltip
 * windows and a notify marker driven by two flags.
 */
using System;
using System.IO;
using System.Threading;

using System.Globalization;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

using System.Xml;
using System.Xml.XPath;

using Microsoft.Win32;

using BulletinBoard.Gadget;

using MessageCenterGadget;
using BoardCaptionGadget;
using BackPanelGadget;
using GettingStarted;
using LanteRix.RenlaNia;
using LanteRix.Others;


namespace RenlaNia
{
	/// <summary>
	/// Interaction logic for RenlaNia.xaml
	/// </summary>
	public partial class GarlaLin_Gadget : UserControl, IGadget, IGadgetTNC, IGadgetLabel, BulletinBoard.GadgetV1.IBulletinBoard, BulletinBoard.GadgetV1.IBulletinBoardInternal, IWebUpdateTarget
	{
		private IBulletinBoard _IBulletinBoard;
		private IBulletinBoardInternal _IBulletinBoardInternal;
		/// <summary>
		/// When true, the next createBoard removes the elements it placed last time before adding
		/// new ones, then clears the flag.
		/// </summary>
		public bool boardUpdated = false;
		private Thread _webUpdateThread;

		RenlaNiaSettings _settings;
        public bool isVegaMode = false;
        public string title { get; set; }

        public string XmlFilePath { get; set; }
		/// <summary>
		/// Elements createBoard put on the board canvas, kept so a rebuild can remove exactly
		/// those.
		/// </summary>
		private List<FrameworkElement> gadgetList = new List<FrameworkElement>();
		/// <summary>
		/// Layout numbers in the XML are parsed with this culture, so a value like "12.5" reads the
		/// same whatever the user's locale.
		/// </summary>
		private CultureInfo enUSCulture = new System.Globalization.CultureInfo("en-US");


		/// <summary>
		/// Maps each child gadget passed to AddGadget to the wrapper handed to the real board;
		/// RemoveGadget, UnpinGadget and ShowPinOnGadget look the wrapper up here, and an unknown
		/// gadget makes the indexer throw KeyNotFoundException.
		/// </summary>
		private Dictionary<BulletinBoard.GadgetV1.IGadget, BulletinBoard.Gadget.IGadget> _addedGadget = new Dictionary<BulletinBoard.GadgetV1.IGadget, BulletinBoard.Gadget.IGadget>();

		//One click tooltip support
        internal TimeSpan intervalClick = new TimeSpan(5000000);
        /// <summary>
        /// At most one tooltip window is open at once: showTextToolTip closes the previous one, and
        /// MainWindow_Closing closes the last.
        /// </summary>
        private textToolTip currentTextToolTipWindow;
        internal UIElement previousClickItem = null;
        internal DateTime previousClickTime = DateTime.MinValue;
		//One click tooltip support

		private MessageCenterGadget.MessageCenterGadget _messageCenterGadget;

		private bool _isGarlaLinUpdated;
		private bool _hasNotificationNote;
		private bool _hasWebAccessItem = false;


		public GarlaLin_Gadget(string xmlFilePath)
		{
			XmlFilePath = xmlFilePath;

            InitializeComponent();

            // 5,000,000 ticks of 100 ns each is 0.5 seconds, the window inside which a second
            // click on the same item counts as a repeat.
            intervalClick = new TimeSpan(5000000);
            Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
		}

	    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            if (currentTextToolTipWindow != null)
                currentTextToolTipWindow.Close();
		}

		// set textblock for tooltip
		public TextBlock setTextBlockforToolTip(string toolTip)
		{
			// A tooltip written as "string:" plus a key, compared case-insensitively, is replaced
			// by the resource with that key; e.g. "String:Help" looks up "Help". The key must be
			// at least one character long, since the prefix alone is left as literal text.
			var textBlock = new TextBlock();


			// Localized ToolTip
			if (toolTip.Length > 7 && String.Compare(toolTip.Substring(0, 7), "string:", true) == 0)
				toolTip = (string)FindResource(toolTip.Substring(7));

			textBlock.Text = toolTip;
			textBlock.TextAlignment = TextAlignment.Left;
			textBlock.VerticalAlignment = VerticalAlignment.Center;
			// Text wider than 300 units wraps onto more lines instead of widening the tooltip.
			textBlock.MaxWidth = 300;
			textBlock.TextWrapping = TextWrapping.Wrap;

			return textBlock;
		}


		// set tooltip
		public ToolTip setToolTip(string toolTip)
		{
            ToolTip tt = new ToolTip();
            TextBlock tb = setTextBlockforToolTip(toolTip);
            
            tt.Content = tb;

            return tt;
		}


		// Register Gadget
		private void AddFactory(ref Dictionary<string, BulletinBoard.GadgetV1.IGadgetFactory> factories, BulletinBoard.GadgetV1.IGadgetFactory factory)
		{
			// Keyed by the factory's class name, which must match the ClassName element in the
			// layout XML; two factories with the same name make Add throw ArgumentException.
			factories.Add(factory.GetGadgetClassName(), factory);
		}


		// Uupdate list
		private Dictionary<string, BulletinBoard.GadgetV1.IGadgetFactory> CreateGadgetFactories()
		{
			// Only gadgets whose class name appears here can be placed by createBoard; any other
			// ClassName fails the lookup, and that node is skipped.
			Dictionary<string, BulletinBoard.GadgetV1.IGadgetFactory> factories = new Dictionary<string, BulletinBoard.GadgetV1.IGadgetFactory>();

			AddFactory(ref factories, new GettingStarted.GettingStartedFactory());
			AddFactory(ref factories, new MessageCenterGadget.MessageCenterGadgetFactory());
			AddFactory(ref factories, new BoardCaptionGadget.BoardCaptionGadgetFactory());
			AddFactory(ref factories, new BackPanelGadget.BackPanelGadgetFactory());
		    AddFactory(ref factories, new LaptopCenterGadget.LaptopCenterGadgetFactory());
            AddFactory(ref factories, new LaptopSASCenter.LaptopSASCenterFactory());
            AddFactory(ref factories, new LaptopHelpCenter.LaptopHelpCenterGadgetFactory());
            AddFactory(ref factories, new LaptopExArea.LaptopExAreaGadgetFactory());


            AddFactory(ref factories, new IconGadget.IconGadgetFactory());
            AddFactory(ref factories, new IconGadget.IconGadget2Factory());
            AddFactory(ref factories, new IconGadget.IconGadget3Factory());
            AddFactory(ref factories, new IconGadget.IconGadget4Factory());
            AddFactory(ref factories, new IconGadget.IconGadget5Factory());
            AddFactory(ref factories, new IconGadget.IconGadget6Factory());
		    AddFactory(ref factories, new IconGadget.IconGadget7Factory());


            return factories;
		}


		// show tooltip in window format othre than popup, callback function for tooltip
		public void showTextToolTip(string toolTip, FrameworkElement target)
		{
			var toolTipString = setTextBlockforToolTip(toolTip);

			//Release previous showing tooltip window.
			if (currentTextToolTipWindow != null)
			{
				currentTextToolTipWindow.toolTipGrid.Children.Clear();
				currentTextToolTipWindow.Close();
				currentTextToolTipWindow = null;
			}

			//Create new tooltip window without taskbar icon.
			currentTextToolTipWindow = new textToolTip();
			currentTextToolTipWindow.ShowInTaskbar = false;

			toolTipString.Margin = new Thickness(15, 5, 15, 5);
			currentTextToolTipWindow.toolTipGrid.Children.Add(toolTipString);

			//Show off-screen and hide actually to calculte size.
			currentTextToolTipWindow.Visibility = Visibility.Hidden;
			currentTextToolTipWindow.Left = 10000;
			currentTextToolTipWindow.Top = 10000;
			currentTextToolTipWindow.Show();
			currentTextToolTipWindow.Hide();

			// Only after the hidden show has laid the window out is it made visible again for the
			// popup call below.
			currentTextToolTipWindow.Visibility = Visibility.Visible;
			
			_IBulletinBoard.ShowGadgetPopupWindow(currentTextToolTipWindow, target, 0, null, true);
		}


		// judge whether show tooltip when one click
        public bool isShowToolTipOneClick(UIElement clickItem)
        {
            // Outside isVegaMode no click is treated as a tooltip click. In that mode the first
            // click on an item returns true and records it; a second click on the same item within
            // intervalClick returns false and forgets the item, so a third click shows the tooltip
            // again. E.g. clicks at 0 s and 0.3 s give true then false; clicks at 0 s and 0.8 s
            // give true twice.
            if(isVegaMode)
            {
                if ((previousClickItem != null) && (previousClickItem == clickItem))
                {
                    TimeSpan timediff = DateTime.Now - previousClickTime;
                    if (TimeSpan.Compare(timediff, intervalClick) < 0)
                    {
                        previousClickItem = null;
                        return false;
                    }
                }

                previousClickItem = clickItem;
                previousClickTime = DateTime.Now;
                
                return true;
            }
            return false;
        }
		
		// get exact Solvimex Board Info xml path byAD Tag
		public string getWebInfoXML(string summaryPath)
		{
			// Returns "" when Summary.xml is missing, has no REV element, is malformed or names a
			// revision folder without the info file; otherwise it returns the full path of that
			// file.
			string infoPath = "";
			if(File.Exists(summaryPath))
			{
				string folderName="";
                XmlReader xmlReader = XmlReader.Create(summaryPath);
                try
                {
                    while (xmlReader.Read())
                    {
                        // Only the first REV element counts; its text is the name of a folder
                        // beside Summary.xml.
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "REV")
                        {
                            // get the REV node infomation
                            folderName = xmlReader.ReadString();
                            break;
                        }
                    }
                }
                catch (XmlException)
                {
                    folderName = "";
                }
                finally
                {
                    xmlReader.Close();
                }
                if(folderName != "")
                {
                    // E.g. a Summary.xml in a folder D holding REV text "r7" gives D\r7, and the
                    // info file is looked for inside it.
                    string webFilePath = System.IO.Path.GetDirectoryName(summaryPath);
                    string revPath = System.IO.Path.Combine(webFilePath, folderName);

                    string finalPath = System.IO.Path.Combine(revPath, "SOLVIMEXGadgetInfo.xml");
                    if (File.Exists(finalPath))
                    {
                        infoPath = finalPath;
                    }

                    // delete old folder
                    string[] folders = Directory.GetDirectories(webFilePath);
                    string curPath = System.IO.Path.GetDirectoryName(this.XmlFilePath);
                    foreach(string folder in folders)
                    {
                        if(folder != revPath && !string.Equals(folder, curPath, StringComparison.OrdinalIgnoreCase))
						{
                            try
                            {
                                Directory.Delete(folder, true);
                            }
                            catch { }
						}
                    }
                }
			}

			return infoPath;
		}

		// create board item
		public void createBoard()
		{
			// hasWebAccess is reset here and set again by whichever layout source is chosen below;
			// showDialog later reads it.
			hasWebAccess = false;

			string webPath = _IBulletinBoardInternal.GetUserSettingsDirectory();
        	String summaryPath = System.IO.Path.Combine(_IBulletinBoardInternal.GetUserSettingsDirectory(), "GarlaLin/Summary.xml");
			
			string finalPath = getWebInfoXML(summaryPath);
			// A downloaded revision layout wins over any path already held; a layout beside the
			// assembly is used only when no path is held yet.
			if (finalPath != "")
			{
				this.XmlFilePath = finalPath;

				hasWebAccess = true;
			}
			else if(string.IsNullOrEmpty(XmlFilePath))
			{
                // 0> init OS language xml
                // 1> init mui xml
                // 2> check Summary.xml is existed

				
				string asmPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
				string xmlPath = System.IO.Path.Combine(asmPath, "SOLVIMEXGadgetInfo.xml");
				string muiXmlPath = LanteRix.Functions.GetMUIPath(xmlPath);

		        // hasWebAccess is set only when GetMUIPath returns a path and that path's folder
		        // also has a Summary.xml.
		        if (!string.IsNullOrEmpty(muiXmlPath))
		        {
					xmlPath = muiXmlPath; // Get and use MUI File
					
		            string localPath = System.IO.Path.GetDirectoryName(xmlPath);
					if (File.Exists(System.IO.Path.Combine(localPath, "Summary.xml")))
					    hasWebAccess = true;
                }

                this.XmlFilePath = xmlPath;              			
			}
			
			Dictionary<string, BulletinBoard.GadgetV1.IGadgetFactory> factories = CreateGadgetFactories();
		
			// When the chosen file is missing, no gadgets are placed; if a rebuild was pending,
			// the old elements stay and boardUpdated stays true.
			if(File.Exists(XmlFilePath))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, Load does not fetch external resources referenced by the
				// document.
				doc.XmlResolver = null;
				doc.Load(XmlFilePath);

				XmlNodeList nlist = doc.SelectNodes("//Gadget");

                // Only elements from the previous build are removed, so anything else on the
                // canvas stays.
                if (boardUpdated)
				{
					// UPDATE - begin
                    var canvasTemp = _IBulletinBoard.GetBoardCanvas();
					
					foreach (var fwelement in gadgetList)
					{
						canvasTemp.Children.Remove(fwelement);
					}

					gadgetList.Clear();

                    boardUpdated = false;
					// UPDATE - end
				}
				
				foreach (XmlNode node in nlist)
				{
					// Each node is handled on its own: a missing element, unknown class name,
					// unparsable number or factory failure is logged, and the loop goes on with
					// the next node.
					try
					{
						string className = node.SelectSingleNode("ClassName").InnerText;
						BulletinBoard.GadgetV1.IGadgetFactory factory = factories[className];
						
						double height = Double.Parse(node.SelectSingleNode("Layout/Height").InnerText, enUSCulture.NumberFormat);
						double width = Double.Parse(node.SelectSingleNode("Layout/Width").InnerText, enUSCulture.NumberFormat);
						// The Layout width and height are passed to the factory and also serve as
						// fallbacks for the size used in positioning below.
						BulletinBoard.GadgetV1.IGadget gadget = factory.Deserialize(node.SelectSingleNode("GadgetSettings") as XmlElement, XmlFilePath, width, height);

						// Children are pinned to this gadget, so their board calls come through
						// the IBulletinBoard members below.
						gadget.OnPinned(this);

                        var gadgetLabel = gadget as BulletinBoard.GadgetV1.IGadgetLabel;
                        // Each labelled child overwrites title, so the last one in document order
                        // supplies GetLabel's text.
                        if (gadgetLabel != null)
                            this.title = gadgetLabel.GetLabel(); 
	
						FrameworkElement frameworkElement = gadget.GetFrameworkElement();
					
						Canvas canvas = _IBulletinBoard.GetBoardCanvas();
						canvas.Children.Add(frameworkElement);
						gadgetList.Add(frameworkElement);
	                    
						// Size precedence per axis: the gadget's reported size if nonzero, else
						// the element's explicit size if set and nonzero, else the Layout value.
						Size gadgetSize = gadget.GetSize();
						if(gadgetSize.Width != 0)
							width = gadgetSize.Width;
						else if(!double.IsNaN(frameworkElement.Width) && frameworkElement.Width != 0)
							width = frameworkElement.Width;
						if(gadgetSize.Height != 0)
							height = gadgetSize.Height;
						else if(!double.IsNaN(frameworkElement.Height) && frameworkElement.Height != 0)
							height = frameworkElement.Height;
	                    
						double x = Double.Parse(node.SelectSingleNode("Layout/X").InnerText, enUSCulture.NumberFormat);
						double y = Double.Parse(node.SelectSingleNode("Layout/Y").InnerText, enUSCulture.NumberFormat);
						int z = Int32.Parse(node.SelectSingleNode("Layout/Z").InnerText, enUSCulture.NumberFormat);
						// X is the horizontal centre, and Y sits 1% of the height below the top
						// edge; e.g. X 200 and Y 50 with width 100 and height 40 give left 150 and
						// top 49.6.
						Canvas.SetLeft(frameworkElement, x - width * 0.5);
						Canvas.SetTop(frameworkElement, y - height * 0.01);
						Panel.SetZIndex(frameworkElement, z);

                        // The last MessageCenterGadget placed is kept for the board-selected
                        // animation.
                        if (gadget is MessageCenterGadget.MessageCenterGadget)
                            this._messageCenterGadget = gadget as MessageCenterGadget.MessageCenterGadget;
					}
					catch (Exception ex)
					{
						MyDebug.WriteLine(ex);
					}
				}
			}

			// The real board is told about this gadget's settings even when no layout was loaded.
			_IBulletinBoard.OnGadgetSettingUpdated(this);    //fix the bug - shift off at start
		}


		// Product the Pop-up Window
		public void showDialog()
		{
			// Keeps the NetworkAccessRequired value under the current user's key in step with
			// hasWebAccess. The first time (value absent) it records 1 or 0, and if there is web
			// access it asks the user once, storing the answer as NetworkUpdate 1 or 0; later
			// calls only rewrite NetworkAccessRequired when it disagrees, and never ask again. A
			// non-int value or any registry error is swallowed.
			using (RegistryKey localMachine = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard"))
			{
                try
                {
                    var value = localMachine.GetValue("NetworkAccessRequired");

                    // if first check NetworkAccessRequired
                    if (value == null)
                    {
                        if (hasWebAccess)
                        {
                            localMachine.SetValue("NetworkAccessRequired", 1, RegistryValueKind.DWord);

                            bool isOK = ShowWebUpdateConfirmDialog();

                            if (isOK)
                                localMachine.SetValue("NetworkUpdate", 1, RegistryValueKind.DWord);
                            else
                                localMachine.SetValue("NetworkUpdate", 0, RegistryValueKind.DWord);
                        }
                        else
                        {
                            localMachine.SetValue("NetworkAccessRequired", 0, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        if (((int)value) == 1)
                        {
                            if (!hasWebAccess)
                            {
                                localMachine.SetValue("NetworkAccessRequired", 0, RegistryValueKind.DWord);
                            }
                        }
                        else
                        {
                            if (hasWebAccess)
                            {
                                localMachine.SetValue("NetworkAccessRequired", 1, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
                catch
                {
                }
			}
		}


		// Solvimex Board Update
		public void WebUpdated()
		{
			// boardUpdated must be set before createBoard so the previous layout's elements are
			// removed; the update flag then drives the notify marker.
			boardUpdated = true;

            // Create Board
            createBoard();
            
            IsGarlaLinUpdated = true;
		}


        #region IGadget Members

		public string GetDebugString()
		{
			return "RenlaNia";
		}

		public string GetDescription()
		{
			return "RenlaNia";
		}

		public FrameworkElement GetFrameworkElement()
		{
			return this;
		}

		public string GetGadgetClassName()
		{
			return typeof(GarlaLin_Gadget).FullName;
		}

		public Size GetSize()
		{
			return new Size(this.ActualWidth, this.ActualHeight);
		}

		public string GetTooltipText()
		{
			return "";
		}

		public bool HasTooltip()
		{
			return false;
		}

		public bool IsDraggable(Point pointOnGadget)
		{
			return false;
		}

		public bool IsHeightResizable()
		{
			return false;
		}

		public ResizeType IsResizable()
		{
			return ResizeType.None;
		}

		public bool IsRotatable()
		{
			return false;
		}

		public bool IsSerializable()
		{
			return false;
		}

		public bool IsWidthResizable()
		{
			return false;
		}

		public void OnDestroy()
		{
		}

		public void OnDoubleClick(Point pointOnGadget)
		{
		}
		
		public void callWebupdate()
		{
			// kick webupdate thread
			string webFilePath = _IBulletinBoardInternal.GetUserSettingsDirectory();
			// The update runs on its own thread with the settings folder and the layout path
			// chosen by createBoard, so it must be called after createBoard; the thread is kept so
			// that closing the board can abort it.
			BoardWebUpdate update = new BoardWebUpdate(this, webFilePath, XmlFilePath);
            _webUpdateThread = new Thread(new ThreadStart(update.startUpdateS));
			_webUpdateThread.Start();
		}

		public void OnPinned(BulletinBoard.Gadget.IBulletinBoard board)
		{
			// Order matters: the board references must be set before settings, createBoard and
			// callWebupdate use them, and createBoard must set XmlFilePath before the update
			// thread starts.
			_IBulletinBoard = board;
			_IBulletinBoardInternal = board as IBulletinBoardInternal;
            isVegaMode = _IBulletinBoardInternal.IsVega();
	        _settings = new RenlaNiaSettings();
            _settings.Deserialize(_IBulletinBoardInternal.GetUserSettingsDirectory());
            // Restores the saved update flag, which may show the notify marker at once.
            IsGarlaLinUpdated = _settings.IsGarlaLinUpdated;

			createBoard();
			callWebupdate();

			_IBulletinBoard.BoardSelected += this.bulletinBoard_BoardSelected;
			_IBulletinBoard.BulletinBoardClosing += this.bulletinBoard_BulletinBoardClosing;
		}

		private void bulletinBoard_BulletinBoardClosing(IBulletinBoard board, object param)
		{
            // Abort WebUpdate Thread
			if(_webUpdateThread != null)
				_webUpdateThread.Abort();

            // The update flag is saved so an unseen update still shows the marker next time.
            _settings.IsGarlaLinUpdated = IsGarlaLinUpdated;
            _settings.Serialize();
		}

        // Flash MessageCenter When Click GarlaLin
        private void bulletinBoard_BoardSelected(IBulletinBoard board, object param)
        {
            if(_messageCenterGadget != null)
                _messageCenterGadget.AnimateNotificationNotes();

            // Selecting the board counts as seeing the update, so the marker clears unless a
            // notification note is still pending.
            if (IsGarlaLinUpdated)
            {
                IsGarlaLinUpdated = false;
            }

            // showDialog runs on every selection but asks the user only when no
            // NetworkAccessRequired value is stored yet.
            showDialog();   // Delay to Board Combile Finish
        }

		private void AboartWebUpdateThread()
		{
			// Abort WebUpdate Thread
			if(_webUpdateThread != null)
				_webUpdateThread.Abort();
		}

		public void OnUnpinned()
		{
		}

		public void Serialize(System.Xml.Linq.XElement xmlElement, IGadgetStorage storage)
		{
			// Read back by RenlaNiaFactory.Deserialize.
			if (!string.IsNullOrEmpty(XmlFilePath))
				xmlElement.Add(new System.Xml.Linq.XElement("XmlPath", XmlFilePath));
		}

		public void SetSize(System.Windows.Size size, ResizeEdge edge) 
		{
			this.Width = size.Width;
			this.Height = size.Height;
		}

        #endregion


        #region IGadgetTNC Members

		public bool IsTNC()
		{
			return true;
		}

		public bool IsVolatile()
		{
			return false;
		}

        #endregion


        #region IGadgetLabel Members

        public string GetLabel()
		{
			// Falls back from a child's label to the label of a fresh rogoControl, then, if
			// creating it or reading its content fails, to labels.defaulttitle.
			if (this.title != null && this.title != "")
				return this.title;
			
            try
            {
                var emptyControl = new GarlaLin.rogoControl();
                return (string)emptyControl.label.Content;
            }
            catch
            {
                return labels.defaulttitle;
            }
		}

		public bool HasLabel()
		{
			return true;
		}

        #endregion


        #region IBulletinBoard Members

		public Window GetWindow()
		{
			return Application.Current.MainWindow;
		}

		public FrameworkElement GetBoard()
		{
			return _IBulletinBoard.GetBoard();
		}
		

		/// <summary>
		/// Child notifications are reported to the real board as changes of this gadget, not of the
		/// child.
		/// </summary>
		public void OnGadgetSettingUpdated(BulletinBoard.GadgetV1.IGadget gadget)
		{
			_IBulletinBoard.OnGadgetSettingUpdated(this);
		}

		public void OnGadgetUpdated(BulletinBoard.GadgetV1.IGadget gadget)
		{
			_IBulletinBoard.OnGadgetUpdated(this);
		}

		public void OnGadgetSizeChanged(BulletinBoard.GadgetV1.IGadget gadget)
		{
			_IBulletinBoard.OnGadgetSizeChanged(this);
		}

		public int GetClassGadgetCountOnBoard(string gadgetClassName)
		{
			return _IBulletinBoard.GetClassGadgetCountOnBoard(gadgetClassName);
		}

		public int GetClassGadgetCountOnAllBoard(string gadgetClassName)
		{
			return _IBulletinBoard.GetClassGadgetCountOnAllBoard(gadgetClassName);
		}

		/// <summary>
		/// Removing a gadget that was never added throws KeyNotFoundException before the real board
		/// is called.
		/// </summary>
		public void RemoveGadget(BulletinBoard.GadgetV1.IGadget gadget)
		{
			var baseIGadget = _addedGadget[gadget];
			_IBulletinBoard.RemoveGadget(baseIGadget);
			_addedGadget.Remove(gadget);
		}

		public void UnpinGadget(BulletinBoard.GadgetV1.IGadget gadget)
		{
			var baseIGadget = _addedGadget[gadget];
			_IBulletinBoard.UnpinGadget(baseIGadget);
			_addedGadget.Remove(gadget);
		}

		public string GetBoardXmlFilePath()
		{
			return XmlFilePath;
		}

		public void AddGadget(BulletinBoard.GadgetV1.IGadget gadget, System.Windows.Point pt)
		{
			// The real board receives a wrapper around the child, and the mapping lets later calls
			// made with the child find that wrapper.
			var igadget = new IGadgetWrapper(gadget, this);
			_IBulletinBoard.AddGadget(igadget, pt);
			_addedGadget.Add(gadget, igadget);
		}

        public Size GetBoardSize()
        {
            return _IBulletinBoard.GetBoardSize();
        }

        public Thickness GetTransparentArea()
        {
            return _IBulletinBoard.GetTransparentArea();
        }

        public void ShowErrorMessage(string text, string errorInfo, Exception ex)
        {
            _IBulletinBoard.ShowErrorMessage(text, errorInfo, ex);
        }

        public string GetTempDirectory()
        {
            return _IBulletinBoard.GetTempDirectory();
        }

        #endregion


        #region IBulletinBoardInternal Members

        /// <summary>
        /// Reports true for any gadget, whether or not it was added.
        /// </summary>
        public bool IsGadgetOnBoard(BulletinBoard.GadgetV1.IGadget gadget)
        {
            return true;
        }

        public FrameworkElement GetParentOfFactoryImage(BulletinBoard.GadgetV1.IGadgetFactory factory)
        {
            return null;
        }

        public System.Windows.Controls.Canvas GetBoardCanvas()
        {
            return _IBulletinBoard.GetBoardCanvas();
        }


        public bool IsEditting()
        {
            return ((IBulletinBoardInternal)_IBulletinBoard).IsEditting();
        }

        public void SetTopMost(bool topMost)
        {
            ((IBulletinBoardInternal)_IBulletinBoard).SetTopMost(topMost);
        }

        public void ShowGarlaLin()
        {
            ((IBulletinBoardInternal)_IBulletinBoard).ShowGarlaLin();
        }

        public void SetForegroundWindow()
        {
            ((IBulletinBoardInternal)_IBulletinBoard).SetForegroundWindow();
        }

        public string GetUserSettingsDirectory()
        {
            return ((IBulletinBoardInternal)_IBulletinBoard).GetUserSettingsDirectory();
        }

        public void ShowPinOnGadget(BulletinBoard.GadgetV1.IGadget gadget, bool show)
        {
            var origGadget = _addedGadget[gadget];
            ((IBulletinBoardInternal)_IBulletinBoard).ShowPinOnGadget(origGadget, show);
        }

        void BulletinBoard.GadgetV1.IBulletinBoard.ShowGadgetPopupWindow(Window popupWindow, FrameworkElement gadgetElement, double timeout, Action closeAction, bool allowShift)
        {
            _IBulletinBoard.ShowGadgetPopupWindow(popupWindow, gadgetElement, timeout, closeAction, allowShift);
        }
             
		public bool HasNotificationNote 
		{
			get
			{
				return _hasNotificationNote;
			}
			set
			{
				// UpdateNotify runs only on a real change, so setting the same value again does
				// not call the board.
				if(_hasNotificationNote != value)
				{
					_hasNotificationNote = value;

					UpdateNotify();
				}
			}
		}

		public bool IsGarlaLinUpdated
		{
			get 
			{
				return _isGarlaLinUpdated;
			}
			set 
			{
				if(_isGarlaLinUpdated != value)
				{
					_isGarlaLinUpdated = value;

					UpdateNotify();
				}
			}
		}

		void UpdateNotify()
		{
			// The marker shows while either an unseen update or a notification note exists; e.g.
			// after the board is selected with a note pending, it stays on.
			bool toShow = IsGarlaLinUpdated || HasNotificationNote;
			_IBulletinBoard.ShowNotify(this, toShow);
		}

		bool ShowWebUpdateConfirmDialog()
		{
			var content = new WebUpdateConfirmDialog();
			var childWindowHost = _IBulletinBoard.GetChildWindowHost();
			var result = childWindowHost.ShowChildWindow(content, null, ChildWindowButton.YesNo);
			// Only a Yes answer counts as consent; No or any other result returns false.
			return result == ChildWindowResult.Yes;
		}

		public void WriteErrorLog(string text, Exception ex)
		{
            _IBulletinBoard.WriteErrorLog(this, text, ex);
		}
        #endregion

		public bool hasWebAccess
		{
			get
			{
				return _hasWebAccessItem;
			}
            set
            {
                if (_hasWebAccessItem != value)
                    _hasWebAccessItem = value;
            }
		}

		bool BulletinBoard.GadgetV1.IBulletinBoard.ShowWebUpdateConfirmDialog()
		{
			return ShowWebUpdateConfirmDialog();
		}

        public bool isVega
        {
            get
            {
                return isVegaMode;
            }
        }

		private static class labels
		{
		    internal const string defaulttitle = "SOLVIMEX Board";
		}

	}
}
