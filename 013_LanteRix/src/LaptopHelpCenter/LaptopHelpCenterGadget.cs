/*
 * Lays out a grid of icon gadgets from IconData XML entries and gives each icon at most one hover
 * popup: a web slice window, an RTF viewer or a plain text tooltip. createIcons runs from the
 * constructor. For each entry it decides whether the icon is shown, using the platform, a marker
 * file and an optional registry test, and fills the dictionaries that map each icon grid to its
 * popup data. The tooltip-opening handlers and ShowTooltip read those dictionaries; a new RTF
 * viewer is created per display, while one web slice window is reused and only hidden between
 * popups. OnPinned must run before any popup opens, because every display call goes through the
 * stored board reference.
 */
namespace LaptopHelpCenter
{
    /// <summary>
    /// Interaction logic for LaptopHelpCenterGadget.xaml
    /// </summary>
	public partial class LaptopHelpCenterGadget : System.Windows.Controls.UserControl, BulletinBoard.GadgetV1.IGadget
	{
		/// <summary>
		/// Popup size bounds in pixels. The DEF values replace missing, unparsable or non-positive
		/// sizes, and the MAX values cap larger ones.
		/// </summary>
		private const int VIEWER_DEF_HEIGHT = 240;
		private const int VIEWER_DEF_WIDTH = 320;
		private const int VIEWER_MAX_HEIGHT = 480;
		private const int VIEWER_MAX_WIDTH = 640;

		private BulletinBoard.GadgetV1.IBulletinBoard _bulletinboard;
		private BulletinBoard.GadgetV1.IBulletinBoardInternal _bulletinboardinternal;
		private System.Xml.XmlElement _xmlElement;
		/// <summary>
		/// Set once the user declines the web update prompt. From then on, web slice tooltips do
		/// nothing for the rest of this instance's life.
		/// </summary>
		private bool userSelectCancel = false;
		private LanteRix.WebSliceWindow _webSliceWindow;
		private RenlaNia.RTFViewer _rtfViewer;
		/// <summary>
		/// Holds one entry per shown icon in XML order, including nulls when createIconGadget
		/// returns none. OnPinned forwards pinning to the non-null entries.
		/// </summary>
		private System.Collections.ArrayList myGadgets;
		/// <summary>
		/// Web slice grid currently under the pointer. The download-completed handler shows the
		/// window only if this still equals the grid whose URL finished loading.
		/// </summary>
		private System.Windows.Controls.Grid currentWebSliceGrid;
		/// <summary>
		/// Grid whose popup was opened last. ShowTooltip uses it to avoid reopening a popup that is
		/// already visible for the same icon.
		/// </summary>
		private System.Windows.Controls.Grid currentToolTipGrid;
		/// <summary>
		/// Becomes true once any shown icon has a WebSlice element; OnPinned then sets hasWebAccess
		/// on the board.
		/// </summary>
		private bool hasWebSlice;

		/// <summary>
		/// Maps an icon grid to its preloaded RTF document. A grid never appears in both
		/// dictionaries, because websliceEnabled blocks the RTF branch once a web slice is attached
		/// to that entry.
		/// </summary>
		private System.Collections.Generic.Dictionary<System.Windows.Controls.Grid, System.Windows.Documents.FlowDocument> _rtfFileDictionay
			= new System.Collections.Generic.Dictionary<System.Windows.Controls.Grid, System.Windows.Documents.FlowDocument>();
		private System.Collections.Generic.Dictionary<System.Windows.Controls.Grid, viewInfo> _webSliceDictionay
			= new System.Collections.Generic.Dictionary<System.Windows.Controls.Grid, viewInfo>();


		/// <summary>
		/// nowLoadingURL is the URL the web slice window is loading, or empty when idle. currentURL
		/// is the URL it last loaded successfully. Together they decide whether ShowWebSliceTooltip
		/// waits, shows or reloads.
		/// </summary>
		private string nowLoadingURL = "";
		private string currentURL = "";


        public LaptopHelpCenterGadget(System.Xml.XmlElement elm, double width, double height)
		{
			this.InitializeComponent();
			this.hasWebSlice = false;
			this.createIcons(elm);
			// Closes the popup windows together with the application.
			// Application.Current.MainWindow must already exist when the gadget is constructed.
			System.Windows.Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
		}

		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this._webSliceWindow != null)
			{
				// Both fields are cleared after closing, so no later handler reuses a closed
				// window.
				this._webSliceWindow.WebSliceWindow_Destroy();
				this._webSliceWindow.Close();
				this._webSliceWindow = null;
			}
			if (this._rtfViewer != null)
			{
				this._rtfViewer.Close();
				this._rtfViewer = null;
			}
		}

		/// <summary>
		/// Maps a hive name, short (hkcu) or long (hkey_current_user) and compared
		/// case-insensitively, to its registry root; for example "HKLM" returns LocalMachine. Any
		/// other text returns null, which makes createIcons skip the registry test.
		/// </summary>
		private Microsoft.Win32.RegistryKey GetRootKey(string rootKeyName)
		{
			if (string.Compare(rootKeyName, "hkcr", true) == 0)
			{
				return Microsoft.Win32.Registry.ClassesRoot;
			}
			if (string.Compare(rootKeyName, "hkcu", true) == 0)
			{
				return Microsoft.Win32.Registry.CurrentUser;
			}
			if (string.Compare(rootKeyName, "hklm", true) == 0)
			{
				return Microsoft.Win32.Registry.LocalMachine;
			}
			if (string.Compare(rootKeyName, "hku", true) == 0)
			{
				return Microsoft.Win32.Registry.Users;
			}
			if (string.Compare(rootKeyName, "hkcc", true) == 0)
			{
				return Microsoft.Win32.Registry.CurrentConfig;
			}
			if (string.Compare(rootKeyName, "hkey_classes_root", true) == 0)
			{
				return Microsoft.Win32.Registry.ClassesRoot;
			}
			if (string.Compare(rootKeyName, "hkey_current_user", true) == 0)
			{
				return Microsoft.Win32.Registry.CurrentUser;
			}
			if (string.Compare(rootKeyName, "hkey_local_machine", true) == 0)
			{
				return Microsoft.Win32.Registry.LocalMachine;
			}
			if (string.Compare(rootKeyName, "hkey_users", true) == 0)
			{
				return Microsoft.Win32.Registry.Users;
			}
			if (string.Compare(rootKeyName, "hkey_current_config", true) == 0)
			{
				return Microsoft.Win32.Registry.CurrentConfig;
			}
			return null;
		}

		/// <summary>
		/// Reads the URL plus the named size child elements of node into a viewInfo. A missing URL
		/// gives an empty string. A missing or non-numeric size throws inside the try, so both
		/// sizes fall back to 320x240 together. Otherwise each size is clamped on its own; for
		/// example, Height 0 and Width 900 become 240 and 640.
		/// </summary>
		public viewInfo getViewInfo(System.Xml.XmlNode node, string height, string width)
		{
			viewInfo v;
			System.Xml.XmlNode urlNode = node.SelectSingleNode("URL");
			if (urlNode != null)
			{
				v.url = urlNode.InnerText;
			}
			else
			{
				v.url = "";
			}

			try
			{
				v.height = int.Parse(node[height].InnerText);
				v.width  = int.Parse(node[width].InnerText);
				if (v.height <= 0)
				{
					v.height = VIEWER_DEF_HEIGHT;
				}
				else if (v.height > VIEWER_MAX_HEIGHT)
				{
					v.height = VIEWER_MAX_HEIGHT;
				}
				if (v.width <= 0)
				{
					v.width = VIEWER_DEF_WIDTH;
				}
				else if (v.width > VIEWER_MAX_WIDTH)
				{
					v.width = VIEWER_MAX_WIDTH;
				}
			}
			catch
			{
				v.height = VIEWER_DEF_HEIGHT;
				v.width = VIEWER_DEF_WIDTH;
			}
			return v;

		}

		/// <summary>
		/// Creates an icon for each IconData entry that passes the visibility tests and places the
		/// n-th shown icon into the n-th child Grid of AreaDRoot. AreaDRoot must therefore hold at
		/// least as many Grids as icons shown. Popups are chosen in priority order: web slice, then
		/// RTF, then text tooltip. An exception abandons the rest of that entry's setup and does
		/// not advance the slot counter.
		/// </summary>
		public void createIcons(System.Xml.XmlElement elm)
		{
			this._xmlElement = elm;
			this.myGadgets = new System.Collections.ArrayList();

			try
			{
				System.Xml.XmlNodeList iconDataNodes = this._xmlElement.SelectNodes("IconData");
				// Index of the next free Grid slot. It advances only when an icon gadget was
				// actually created.
				int num = 0;
				bool isAMD64 = LanteRix.Functions.IsAMD64();
				if (this._xmlElement != null)
				{
					System.Windows.Controls.UIElementCollection collection = this.AreaDRoot.Children;
					foreach (System.Xml.XmlNode iconDataNode in iconDataNodes)
					{
						try
						{
							string type = LanteRix.Functions.getInterText(iconDataNode, "Type");
							string path = LanteRix.Functions.getInterText(iconDataNode, "LaunchItem");
							string path64 = LanteRix.Functions.getInterText(iconDataNode, "LaunchItem64");
							bool localPath = LanteRix.Functions.checkLocalPath(path);
							bool local64Path = LanteRix.Functions.checkLocalPath(path64);
							bool showIcon = false;
							bool websliceEnabled = false;
							// A marker file under Program Files forces every entry visible before
							// the platform test runs. The registry test below can still hide the
							// icon.
							if (System.IO.File.Exists(System.Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\SOLVIMEX\BulletinBoard\Gadgets\LanteRix\ShowAllIcons.txt")))
							{
								showIcon = true;
							}

							// On 32-bit, only LaunchItem is checked. On 64-bit, LaunchItem64 is
							// checked, or LaunchItem when LaunchItem64 is empty. For example, on
							// 64-bit a LaunchItem64 that fails checkLocalPath keeps the icon
							// hidden even if LaunchItem passes, unless the marker file exists.
							if (!isAMD64)
							{
								if (localPath)
								{
									showIcon = true;
								}
							}
							else if (local64Path || (localPath && (path64 == "")))
							{
								showIcon = true;
							}

							//URLOW57880/GOC シークレットアイコンが表示されるようにそもアイコンが2重に表示されて見えなくなるのを防ぐために追加したので。
							if (LanteRix.Functions.hasXMLElementbyName(iconDataNode,"ShowRegistry"))
							{
								try
								{
									System.Xml.XmlNode showRegistryNode = iconDataNode["ShowRegistry"];
									string keyPath = showRegistryNode["Key"].InnerText;
									string valueName = "";
									if (LanteRix.Functions.hasXMLElementbyName(showRegistryNode, "ValueName"))
									{
										valueName = showRegistryNode["ValueName"].InnerText;
									}

									string equalValue = "";
									if (LanteRix.Functions.hasXMLElementbyName(showRegistryNode, "Value"))
									{
										equalValue = showRegistryNode["Value"].InnerText;
									}

									string action = "";
									if (LanteRix.Functions.hasXMLElementbyName(showRegistryNode, "Action"))
									{
										action = showRegistryNode["Action"].InnerText;
									}

									if (valueName == @"@" || valueName == "(Default)")
									{
										valueName = "";
									}

									bool isEqual = false;
									int pos = keyPath.IndexOf(@"\");
									string rootKeyName = keyPath.Substring(0, pos);
									Microsoft.Win32.RegistryKey rootKey = this.GetRootKey(rootKeyName);
									if (rootKey != null)
									{
										Microsoft.Win32.RegistryKey key = rootKey.OpenSubKey(keyPath.Substring(pos + 1));
										if (key != null)
										{
											object val = key.GetValue(valueName);
											key.Close();

											// DWORD data arrives as int and QWORD data as long. A
											// non-numeric Value then throws in Parse, and the
											// whole registry test is abandoned.
											if (val is int)
											{
												int intValue = int.Parse(equalValue);
												if ((int)val == intValue)
												{
													isEqual = true;
												}
											}
											if (val is long)
											{
												long longValue = long.Parse(equalValue);
												if ((long)val == longValue)
												{
													isEqual = true;
												}
											}
											if (val is string)
											{
												if ((string)val == equalValue)
												{
													isEqual = true;
												}
											}

											if (isEqual)
											{
												if (action == "Hide")
												{
													showIcon = false;
												}
											}
											else
											{
												if (action == "Show")
												{
													showIcon = false;
												}
											}
										}
									}				
								}
								catch
								{

								}

							}
							//URLOW57880/GOC　追加したので　ここまで

							if (showIcon)
							{
								// The result goes into myGadgets even when null, and OnPinned
								// skips nulls later. Only a non-null gadget takes a Grid slot.
								System.Windows.UIElement iconGadget = LanteRix.Functions.createIconGadget(type, iconDataNode);
								this.myGadgets.Add(iconGadget);
								if (iconGadget != null)
								{
									// The slot is chosen by position, so the order of Grids in
									// AreaDRoot decides where each icon lands.
									System.Windows.Controls.Grid iconGadgetGrid = (System.Windows.Controls.Grid)collection[num];
									iconGadgetGrid.Cursor = System.Windows.Input.Cursors.Hand;
									iconGadgetGrid.Children.Add(iconGadget);
									if (LanteRix.Functions.hasXMLElementbyName(iconDataNode, "WebSlice"))
									{
										System.Xml.XmlNode websliceNode = iconDataNode.SelectSingleNode("WebSlice");
										if (websliceNode != null)
										{
											// websliceEnabled records that this entry already has
											// a popup. It blocks the RTF and text tooltip branches
											// that follow.
											if (!websliceEnabled)
											{
												this.hasWebSlice = true;
												try
												{
													System.Xml.XmlNode urlNode = websliceNode.SelectSingleNode("URL");
													if (urlNode != null)
													{
														viewInfo vi = getViewInfo(websliceNode, "Height", "Width");
														this._webSliceDictionay.Add(iconGadgetGrid, vi);
														iconGadgetGrid.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.webSlice_ToolTipOpening);
														iconGadgetGrid.ToolTipClosing += new System.Windows.Controls.ToolTipEventHandler(this.grid_ToolTipClosing);
														iconGadgetGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.grid_MouseLeave);
														iconGadgetGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.grid_MouseEnter);
														// A non-null ToolTip is needed for WPF to raise
														// ToolTipOpening. The handlers set Handled, so the
														// built-in tooltip never opens and the custom window
														// appears instead.
														iconGadgetGrid.ToolTip = "";
														websliceEnabled = true;
													}
												}
												catch (System.Exception)
												{
												}
											}
										}
									}

									System.Xml.XmlNode rtfNode = iconDataNode.SelectSingleNode("RTF");
									if (rtfNode != null)
									{
										if (!websliceEnabled)
										{
											// The RTF file is read once, here. A Name that expands
											// to a missing file gives this entry no RTF popup,
											// which leaves the text tooltip branch free.
											if (rtfNode["Name"].InnerText != "")
											{
												string fileName = System.Environment.ExpandEnvironmentVariables(rtfNode["Name"].InnerText);
												viewInfo vi = getViewInfo(rtfNode, "Height", "Width");
												if (System.IO.File.Exists(fileName))
												{
													this._rtfFileDictionay.Add(iconGadgetGrid, createFlowDocument(fileName, vi.height, vi.width));
													iconGadgetGrid.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.RTF_ToolTipOpening);
													iconGadgetGrid.ToolTip = "";
													websliceEnabled = true;
												}
											}
										}
									}

									System.Xml.XmlNode toolTipNode = iconDataNode.SelectSingleNode("ToolTip");
									if (toolTipNode != null)
									{
										if (!websliceEnabled)
										{
											// The instance is not stored. Any link between the
											// tooltip and the grid is made by the TextToolTip
											// constructor.
											LanteRix.TextToolTip ttp = new LanteRix.TextToolTip(iconGadgetGrid, toolTipNode.InnerText);
										}
									}

									num++;
								}
							}
						}
						catch (System.Exception)
						{
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Tracks which grid is under the pointer. Leaving the grid or closing its tooltip clears
		/// the tracked grid, so a download that finishes later will not pop up over an icon the
		/// user has already left.
		/// </summary>
		private void grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			System.Windows.Controls.Grid grid = sender as System.Windows.Controls.Grid;
			this.currentWebSliceGrid = grid;
		}

		private void grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.currentWebSliceGrid = null;
		}

		private void grid_ToolTipClosing(object sender, System.Windows.Controls.ToolTipEventArgs e)
		{
			this.currentWebSliceGrid = null;
		}

		private void webSlice_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
		{
			// If web updates are not allowed, the user is asked. Accepting writes NetworkUpdate=1
			// under the current user's key and shows nothing this time; declining sets
			// userSelectCancel, so later hovers do nothing. The popup is shown only when updates
			// are allowed and a network is available.
			e.Handled = true;
			if (!this.userSelectCancel)
			{
				if (!LanteRix.Others.BoardWebUpdate.isUpdatable())
				{
					bool isUpdate = this._bulletinboard.ShowWebUpdateConfirmDialog();
					if (isUpdate)
					{
						// OpenSubKey returns null when the key is missing. SetValue then throws
						// inside the try, the exception is swallowed, and nothing is written.
						using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard", true))
						{
							try
							{
								subKey.SetValue("NetworkUpdate", 1, Microsoft.Win32.RegistryValueKind.DWord);
							}
							catch
							{
							}
						}
						return;
					}
					this.userSelectCancel = true;
				}
				else if ((sender is System.Windows.Controls.Grid) && System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
				{
					System.Windows.Controls.Grid grid = (System.Windows.Controls.Grid)sender;
					this.ShowWebSliceTooltip(grid);
				}
			}
		}

		/// <summary>
		/// Closes any RTF viewer and hides the web window, then handles one of four cases. With no
		/// window yet, it creates one for this URL and waits for the download event. If the same
		/// URL is still loading, it does nothing. If this URL is already loaded, it shows the
		/// window at once. For any other URL, it reloads the existing window. The loading cases set
		/// the AppStarting cursor and clear currentURL until _host_OnDownloadCompleted runs. A grid
		/// with no web slice entry throws KeyNotFoundException.
		/// </summary>
		private void ShowWebSliceTooltip(System.Windows.Controls.Grid s)
		{
			this.closeCurrentViewer();
			viewInfo vi = this._webSliceDictionay[s];
			if (this._webSliceWindow == null)
			{
				LanteRix.WebSliceWindow webSliceWindow = new LanteRix.WebSliceWindow(vi.width, vi.height, vi.url);
				
				//URLOW57764/FOC もとのままだとタスクバーに有害なゴミが表示されてしまいます。
				webSliceWindow.ShowInTaskbar = false;
				
				this._webSliceWindow = webSliceWindow;
				this._webSliceWindow._host.OnDownloadCompleted += new TosWebSliceHelper.BrowserWindowHost.DownloadCompleted(this._host_OnDownloadCompleted);
				s.Cursor = System.Windows.Input.Cursors.AppStarting;
				this.currentWebSliceGrid = s;
				this.currentToolTipGrid  = s;
				this.currentURL = "";
				this.nowLoadingURL = vi.url;
				
			}
			else if (string.Compare(this.nowLoadingURL,vi.url) == 0)
			{ 
				// nothing to do
			}
			else if (string.Compare(this.currentURL, vi.url) == 0)
			{
				// isVega selects between two argument sets: a delay of 0.0 with true, or 1500.0
				// with false. The same pair is used at every popup call in this class.
				if (this._bulletinboard.isVega)
				{
					this._bulletinboard.ShowGadgetPopupWindow(this._webSliceWindow, s, 0.0, null, true);
				}
				else
				{
					this._bulletinboard.ShowGadgetPopupWindow(this._webSliceWindow, s, 1500.0, null, false);
				}

				this._webSliceWindow.Show();
				this._webSliceWindow.Topmost = true;
			}
			else
			{
				s.Cursor = System.Windows.Input.Cursors.AppStarting;
				this.currentWebSliceGrid = s;
				this.currentToolTipGrid = s;
				this.currentURL = "";
				this.nowLoadingURL = vi.url;
				this._webSliceWindow.WebSliceWindow_Reload(vi.width, vi.height, vi.url);
			}
		}

		/// <summary>
		/// Ignores completions for any URL other than the one being loaded, so a late result from a
		/// replaced request cannot change state. For a matching URL it resets every web slice
		/// grid's cursor to Hand. It then shows the window only if the load succeeded and the grid
		/// owning that URL is still the hovered one. Otherwise it just records the URL, or clears
		/// it on failure. If several grids share the URL, the last one in dictionary order is
		/// chosen.
		/// </summary>
		private void _host_OnDownloadCompleted(bool DownloadResult, bool ScalingResult, string strUrl)
		{
			string url = strUrl;
			if (string.Compare(this.nowLoadingURL, url) != 0)
			{
				return ;
			}
			this.nowLoadingURL = "";
			System.Collections.Generic.Dictionary<System.Windows.Controls.Grid, viewInfo>.KeyCollection keys = this._webSliceDictionay.Keys;
			viewInfo vi;
			System.Windows.Controls.Grid currentGrid = null;
			foreach (System.Windows.Controls.Grid key in keys)
			{
				vi = this._webSliceDictionay[key];
				if (string.Compare(vi.url, url) == 0)
				{
					currentGrid = key;
				}
				key.Cursor = System.Windows.Input.Cursors.Hand;
			}
			if ((currentGrid != null) && (this.currentWebSliceGrid == currentGrid))
			{
				if (DownloadResult)
				{
					this.currentURL = strUrl;
					if (this._bulletinboard.isVega)
					{
						this._bulletinboard.ShowGadgetPopupWindow(this._webSliceWindow, this.currentWebSliceGrid, 0.0, null, true);
					}
					else
					{
						this._bulletinboard.ShowGadgetPopupWindow(this._webSliceWindow, this.currentWebSliceGrid, 1500.0, null, false);
					}
					
					this._webSliceWindow.Show();
					this._webSliceWindow.Topmost = true;
				}
				else
				{
					this.currentURL = "";
				}
			}
			else if (DownloadResult)
			{
				this.currentURL = strUrl;
			}
			else
			{
				this.currentURL = "";
			}
		}

		private void RTF_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
		{
			e.Handled = true;
			if (sender is System.Windows.Controls.Grid)
			{
				System.Windows.Controls.Grid grid = (System.Windows.Controls.Grid)sender;
				this.ShowRTFTooltip(grid);
			}
		}

		private void ShowRTFTooltip(System.Windows.Controls.Grid s)
		{
			// The document is looked up before anything is closed, so an unknown grid throws and
			// leaves the current viewer open.
			System.Windows.Documents.FlowDocument flowDocument = this._rtfFileDictionay[s];
			this.closeCurrentViewer();
			this.currentToolTipGrid = s;
			this._rtfViewer = new RenlaNia.RTFViewer();

			//URLOW57764/FOC　もとのままだとタスクバーに有害なゴミが表示されてしまいます。
			this._rtfViewer.ShowInTaskbar = false;
			
			this._rtfViewer.scrollViewer.Document = flowDocument;
			// The viewer size is the document's page size capped at 640x480. For example, a page
			// of 320x600 gives a 320x480 viewer.
			if (flowDocument.PageWidth > VIEWER_MAX_WIDTH)
			{
				this._rtfViewer.Width = VIEWER_MAX_WIDTH;
			}
			else
			{
				this._rtfViewer.Width = flowDocument.PageWidth;

			}
			if (flowDocument.PageHeight > VIEWER_MAX_HEIGHT)
			{
				this._rtfViewer.Height = VIEWER_MAX_HEIGHT;
			}
			else
			{
				this._rtfViewer.Height = flowDocument.PageHeight;
			}
			if (this._bulletinboard.isVega)
			{
				this._bulletinboard.ShowGadgetPopupWindow(this._rtfViewer, s, 0.0, null, true);
			}
			else
			{
				this._bulletinboard.ShowGadgetPopupWindow(this._rtfViewer, s, 1500.0, null, false);
			}
			
			
			this._rtfViewer.Topmost = true;
		}

		/// <summary>
		/// Public way to show an icon's popup outside the hover path. It returns early if the same
		/// icon's popup is already visible. Otherwise RTF takes precedence over web slice, and a
		/// grid found in neither dictionary does nothing.
		/// </summary>
		public void ShowTooltip(System.Windows.Controls.Grid iconGadgetGrid)
		{
			if (this.currentToolTipGrid != null && this.currentToolTipGrid == iconGadgetGrid)
			{
				if (this._rtfViewer != null && this._rtfViewer.IsVisible)
				{
					return;
				}
				if (this._webSliceWindow != null && this._webSliceWindow.IsVisible)
				{
					return;
				}
			}
			if (this._rtfFileDictionay.ContainsKey(iconGadgetGrid))
			{
				this.ShowRTFTooltip(iconGadgetGrid);
				return;
			}
			if (this._webSliceDictionay.ContainsKey(iconGadgetGrid))
			{
				this.ShowWebSliceTooltip(iconGadgetGrid);
			}
		}

		private void closeCurrentViewer()
		{
			if (this._rtfViewer != null)
			{
				// Detaching the document first lets the cached FlowDocument be handed to a new
				// viewer, because a WPF element can have only one parent at a time.
				this._rtfViewer.scrollViewer.Document = null;
				this._rtfViewer.Close();
				this._rtfViewer = null;
			}
			
			
			//URLOW57764/FOC　閉じるのではなく隠すのに変更しないとちゃんとツールチップが出てこない。
			if (this._webSliceWindow != null && this._webSliceWindow.IsVisible)
			{
				// Hiding keeps the loaded page and currentURL valid, so the same URL can be shown
				// again without reloading.
				this._webSliceWindow.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Loads the RTF file into a new FlowDocument through TextRange.Load, then wires its
		/// hyperlinks. A missing or unreadable file is swallowed and yields an empty document that
		/// still gets the page size. With zero padding, the page size is the content area.
		/// </summary>
		internal System.Windows.Documents.FlowDocument createFlowDocument(string fileName, int heith, int width)
		{
			System.Windows.Documents.FlowDocument flowDocument = new System.Windows.Documents.FlowDocument();
			try
			{
				using (System.IO.FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					var textRange = new System.Windows.Documents.TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
					textRange.Load(fileStream, System.Windows.DataFormats.Rtf);
					System.Collections.Generic.List<System.Windows.Documents.Block> blocks = new System.Collections.Generic.List<System.Windows.Documents.Block>(flowDocument.Blocks);
					this.checkBlocks(blocks);
				}
			}
			catch
			{
			}
			flowDocument.PageWidth = width;
			flowDocument.PageHeight = heith;
			flowDocument.PagePadding = new System.Windows.Thickness(0.0, 0.0, 0.0, 0.0);
			return flowDocument;
		}

		internal void checkBlocks(System.Collections.Generic.List<System.Windows.Documents.Block> blocks)
		{
			foreach (System.Windows.Documents.Block block in blocks)
			{
				if (block is System.Windows.Documents.Table)
				{
					System.Windows.Documents.Table table = (System.Windows.Documents.Table)block;
					var rowGroups = table.RowGroups;
					foreach (var rowGroup in rowGroups)
					{
						var rows = rowGroup.Rows;
						foreach (var row in rows)
						{
							var cells = row.Cells;
							foreach (var cell in cells)
							{
								System.Collections.Generic.List<System.Windows.Documents.Block> childBlocks = new System.Collections.Generic.List<System.Windows.Documents.Block>(cell.Blocks);
								checkBlocks(childBlocks);
							}
						}
					}
				}

				if (block is System.Windows.Documents.List)
				{
					System.Windows.Documents.List list = (System.Windows.Documents.List)block;
					foreach (System.Windows.Documents.ListItem listItem in list.ListItems)
					{
						System.Collections.Generic.List<System.Windows.Documents.Block> childBlocks = new System.Collections.Generic.List<System.Windows.Documents.Block>(listItem.Blocks);
						checkBlocks(childBlocks);
					}
				}

				if (block is System.Windows.Documents.Section)
				{
					System.Windows.Documents.Section section = (System.Windows.Documents.Section)block;
					System.Collections.Generic.List<System.Windows.Documents.Block> childBlocks = new System.Collections.Generic.List<System.Windows.Documents.Block>(section.Blocks);
					checkBlocks(childBlocks);
				}

				if (block is System.Windows.Documents.Paragraph)
				{
					System.Windows.Documents.Paragraph paragraph = (System.Windows.Documents.Paragraph)block;
					foreach (System.Windows.Documents.Inline inline in paragraph.Inlines)
					{
						if (inline is System.Windows.Documents.Hyperlink)
						{
							System.Windows.Documents.Hyperlink hyperlink = (System.Windows.Documents.Hyperlink)inline;
							try
							{
								string rep = System.Uri.UnescapeDataString(hyperlink.NavigateUri.ToString());
								string expUri = System.Environment.ExpandEnvironmentVariables(rep);
								System.Uri targetURI = new System.Uri(expUri);
								// File URIs get a handler only if the file exists when the
								// document is built. Other URIs always get one, and a URI that
								// fails to parse is skipped.
								if (targetURI.IsFile && targetURI.IsAbsoluteUri)
								{
									if (System.IO.File.Exists(targetURI.LocalPath))
									{
										// The lambda captures targetURI, so the target is fixed at
										// load time.
										hyperlink.Click += (object o, System.Windows.RoutedEventArgs re) =>
										{
											System.Diagnostics.Process.Start(targetURI.LocalPath);
										};
									}
								}
								else
								{
									hyperlink.Click += (object o, System.Windows.RoutedEventArgs re) =>
									{
										System.Diagnostics.Process.Start(targetURI.ToString());
									};
								}
							}
							catch (System.Exception)
							{}
						}
					}
				}
			}
		}

		#region IGadget メンバ

		public System.Windows.FrameworkElement GetFrameworkElement()
		{
			return this;
		}

		public string GetGadgetClassName()
		{
			return typeof(LaptopHelpCenterGadget).FullName;
		}

		public System.Windows.Size GetSize()
		{
			return new System.Windows.Size(this.ActualWidth, this.ActualHeight);
		}

		public string GetTooltipText()
		{
			return null;
		}

		public bool HasTooltip()
		{
			return false;
		}

		public bool IsDraggable(System.Windows.Point pointOnGadget)
		{
			return false;
		}

		public bool IsHeightResizable()
		{
			return false;
		}

		public BulletinBoard.GadgetV1.ResizeType IsResizable()
		{
			return BulletinBoard.GadgetV1.ResizeType.None;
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

		public void OnDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Stores the board, which every popup call relies on, and passes pinning on to each
		/// created child gadget. The cast throws if the board does not implement
		/// IBulletinBoardInternal.
		/// </summary>
		public void OnPinned(BulletinBoard.GadgetV1.IBulletinBoard board)
		{
			this._bulletinboard = board;
			this._bulletinboardinternal = (BulletinBoard.GadgetV1.IBulletinBoardInternal)board;
			if (this.hasWebSlice)
			{
				this._bulletinboard.hasWebAccess = true;
			}
			foreach (BulletinBoard.GadgetV1.IGadget gadget in this.myGadgets)
			{
				if (gadget != null)
				{
					gadget.OnPinned(this._bulletinboard);
				}
			}
		}

		public void OnUnpinned()
		{
		}

		/// <summary>
		/// Writes copies of the IconData entries received at construction, not any state changed
		/// since. Each copy keeps the inner XML but not the attributes of the IconData element
		/// itself.
		/// </summary>
		public void Serialize(System.Xml.XmlElement xmlElement, string xmlFilePath)
		{
			System.Xml.XmlElement source = this._xmlElement;
			System.Xml.XmlDocument ownerDocument = xmlElement.OwnerDocument;
			try
			{
				System.Xml.XmlNodeList nodes = source.SelectNodes("IconData");
				if (source != null)
				{
					foreach (System.Xml.XmlNode node in nodes)
					{
						System.Xml.XmlElement element = ownerDocument.CreateElement("IconData");
						element.InnerXml = node.InnerXml;
						xmlElement.AppendChild(element);
					}
				}
			}
			catch
			{
			}
		}

		public void SetSize(System.Windows.Size size, BulletinBoard.GadgetV1.ResizeEdge edge)
		{
		}

		#endregion
		#region structure
		/// <summary>
		/// Popup settings for a web slice or RTF icon: the URL, empty if none, and the size as
		/// clamped by getViewInfo.
		/// </summary>
		public struct viewInfo
		{
			public string url;
			public int height;
			public int width;
		}
		#endregion
	}
}
