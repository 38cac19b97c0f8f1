/*
 * Shows up to six icons in a 3×2 grid as one board gadget. OnPinned keeps the board references and
 * starts a HiddenForm. It then builds icons through IconFactories from this module's folder in the
 * configured order and places each one that exists in its cell. For each placed icon it records a
 * registered window message and wires the click and tooltip handlers. Finally it registers the
 * gadget with MessageCenterGadget. A left click remembers the clicked icon so the board's
 * double-click can be forwarded to it, and ChangeNotify passes id lists on to every placed icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.GadgetV1;
using System.Xml;
using LaptopCenter;
using System.Windows.Input;
using System.IO;
using System.Reflection;
using System.Collections;
using MessageCenterGadget;
using LanteRix;

namespace LaptopCenterGadget
{
	/// <summary>
	/// LaptopCenterGadget.xaml の相互作用ロジック
	/// </summary>
	public partial class LaptopCenterGadget : UserControl, IGadget, ILaptopCenter
	{
		#region Public constant
		public const string SETTINGFILE_NAME = "IconSettings.xml";
		#endregion

		#region Private members
		// スキン仕様：最大6個
		private const int maxitems = 6;
		private IBulletinBoard _bulletinboard;
		private IBulletinBoardInternal _bulletinboardinternal;
		#endregion

		#region Public members
		/// <summary>
		/// Indexed by slot; an empty slot keeps a null icon and windowmessage 0.
		/// </summary>
		public IconInstance[] icons;
		#endregion

		internal struct OrderData
		{
			public int column;
			public int row;
			public OrderData(int c, int r)
			{
				column = c;
				row = r;
			}
		}
		/// <summary>
		/// orderdata[i] is the grid cell for slot i: slots 0–2 fill row 0 from left to right and
		/// slots 3–5 fill row 1, so slot 4 goes to column 1, row 1.
		/// </summary>
		private OrderData[] orderdata = new OrderData[]{
			new OrderData(0,0),
			new OrderData(1,0),
			new OrderData(2,0),
			new OrderData(0,1),
			new OrderData(1,1),
			new OrderData(2,1),
		};

		// muifile
		private IconFactories factories;
		private LaptopCenter.Icon selected_object;
		private HiddenForm hidden_form;
		/// <summary>
		/// Settings element from the constructor, kept until OnPinned hands it to IconFactories.
		/// </summary>
		private XmlElement additionalGadget;

		#region Public methods
		public struct IconInstance
		{
			public LaptopCenter.Icon icon;
			public int windowmessage;
		}
		public LaptopCenterGadget(XmlElement elm, double width, double height)
		{
			MyDebug.Enter();
			// 最大アイテム数
			icons = new IconInstance[maxitems];
			additionalGadget = elm;
			InitializeComponent();
		}

		/// <summary>
		/// The tooltip is rebuilt each time it opens, so it shows the icon's current text. A null
		/// text is handled by assigning an invisible ToolTip rather than cancelling the event.
		/// </summary>
		private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			Icon iconObject = (Icon)sender;
			FrameworkElement fe = (FrameworkElement)sender;

			TextBlock _tb = new TextBlock();

			string text = iconObject.GetTooltipText();

			if (text == null)
			{
				// Hide tooltip
				ToolTip _tp = new ToolTip();
				_tp.Visibility = Visibility.Hidden;
				fe.ToolTip = _tp;
			}
			else
			{
				_tb.Text = text;
				_tb.TextAlignment = TextAlignment.Center;
				// With a 255-unit maximum width, long tooltip text wraps onto further lines
				// instead of widening the tooltip.
				_tb.MaxWidth = 255;
				_tb.TextWrapping = TextWrapping.Wrap; // ちゃんとラップしてくれないので手動で
				ToolTip _tp = new ToolTip();
				_tp.Content = _tb;
				_tp.Visibility = Visibility.Visible;
				fe.ToolTip = _tp;
			}
		}

		public void ShowErrorMessage(string s1, string s2, Exception ex)
		{
			_bulletinboard.ShowErrorMessage(s1, s2, ex);
		}
		public void ShowLaunchErrorMessage(string s2, Exception ex)
		{
			_bulletinboard.ShowErrorMessage((string)this.FindResource("LaunchError"), s2, ex);
		}
		#endregion

		#region IGadget interface methods
		public FrameworkElement GetFrameworkElement()
		{
			return this;
		}
		public string GetGadgetClassName()
		{
			return typeof(LaptopCenterGadget).FullName;
		}
		public void OnDoubleClick(MouseButtonEventArgs e)
		{
			if (selected_object != null)
			{
				selected_object.OnDoubleClicked();
			}
		}
		public bool IsWidthResizable()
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
		public bool HasTooltip()
		{
			return false;
		}
		public string GetTooltipText()
		{
			return null;
		}
		/* ガジェットそのもをつかむ場合はこれを使う */
		public bool IsDraggable(Point pointOnGadget)
		{
			return true;
		}
		public bool IsSerializable()
		{
			return true;
		}
		public void Serialize(XmlElement elm, string xmlFilePath)
		{
			_ = elm.OwnerDocument;
		}
		public void OnPinned(IBulletinBoard board)
		{
			// These references must be set before ShowErrorMessage, ShowLaunchErrorMessage or
			// RClickUp can work.
			_bulletinboard = board;
			_bulletinboardinternal = (IBulletinBoardInternal)board;

			// Message Waiting for Laptop Center Plug-in and Sleep State Notify
			hidden_form = new HiddenForm(this);
			hidden_form.Start();

			// 引数(muiFilePath)を指定してパスが指定されていない場合はカレントフォルダから読み込む
			string muiFilePath = "";

			// Resources are looked up in the folder of the module that contains this code.
			string sExePath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			muiFilePath = Path.GetDirectoryName(sExePath);

			factories = new IconFactories(muiFilePath, 
										"", 
										(string)this.FindResource("Language"),
										additionalGadget);

			int i;
			// 最大アイテム数(maxitems)を上回るアイテムは表示しない
			for (i = 0; i < maxitems; i++)
			{
				// GetOrder() must supply at least six entries. A null icon, or one whose IsExist
				// is false, leaves slot i and its grid cell empty; later icons do not move up to
				// fill the gap.
				LaptopCenter.Icon iObject = factories.CreateIconFactory(factories.GetOrder()[i], this);

				if (iObject != null)
				{
					if (iObject.IsExist() == true)
					{
						icons[i].icon = iObject;

						string name = iObject.GetWindowMessageName();
						if (name != null)
						{
							icons[i].windowmessage = HiddenForm.RegisterWindowMessage(name);
						}
						else
						{
							// 0 marks an icon that has no window message name.
							icons[i].windowmessage = 0;
						}

						FrameworkElement element = iObject as FrameworkElement;
						grid.Children.Add(element);
						Grid.SetColumn(element, orderdata[i].column);
						Grid.SetRow(element, orderdata[i].row);
						if (iObject is iconOnGarlaLin)
						{
							iconOnGarlaLin iconObject = (iconOnGarlaLin)iObject;
							iconObject.OnPinned(_bulletinboard);
						}
						element.MouseLeftButtonUp += LButtonClicked;
						// Only icons that have tooltip text at pin time get a ToolTip and the
						// opening handler.
						if (iObject.GetTooltipText() != null)
						{
							ToolTip tp = new ToolTip();
							tp.PlacementTarget = element;

							element.ToolTipOpening += UserControl_ToolTipOpening;
							element.ToolTip = tp;
						}
					}
				}
			}

			// インスタンスを登録しておく
			MessageCenterGadget.MessageCenterGadget.SetLaptopCenter(this);
		}
		public void OnUnpinned()
		{
		}
		public void OnDestroy()
		{
		}
		public Size GetSize()
		{
			return new Size(this.ActualWidth, this.ActualHeight);
		}
		public void SetSize(Size size, ResizeEdge edge)
		{
		}
		#endregion

		#region ILaptopCenter interface methods
		public bool IsDraggable(MouseButtonEventArgs e)
		{
			// ガジェット全体が移動可能
			return true;
		}
		#endregion
		private void LButtonClicked(object sender, MouseButtonEventArgs e)
		{
			// sender must be an Icon. The selection is only ever replaced by another click, never
			// cleared here.
			selected_object = (Icon)sender;
		}

		private void RClickUp(object sender, MouseButtonEventArgs e)
		{
			if (!_bulletinboardinternal.IsEditting())
			{
				// 編集モードでない場合はプロパティ表示をしない
				return;
			}
            // The property dialog is modal and owned by the board window.
            PropertyDialog d = new PropertyDialog(this);
            Window owner = _bulletinboard.GetWindow();
			d.Owner = owner;
			d.ShowDialog();
		}

		public void ChangeNotify(ArrayList ids)
		{
			// icons is a struct array, so the foreach copies each entry; only the icon reference
			// is used, and empty slots are skipped.
			foreach (IconInstance i in icons)
			{
				if (i.icon != null)
				{
					i.icon.ChangeNotify(ids);
				}
			}
		}
	}
}
