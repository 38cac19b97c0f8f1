using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BulletinBoard.Gadget;
using BulletinBoard.Input;
using BulletinBoard.Share;
using BulletinBoard.Vega;
using BulletinBoard.XmlSpec;

namespace BulletinBoard
{
	/// <summary>
	/// A board: the canvas that holds the pinned gadgets, its ink, its storage and share state.
	/// The tree is Board > BoardBorder > GadgetsCanvas, which holds one GadgetBase per pinned
	/// gadget and the InkBoard, kept above them. The board paints no background of its own: the
	/// main window shows BorderBackground behind it.
	/// </summary>
	public partial class Board : Canvas, IBulletinBoard, IBulletinBoardInternal
	{
		public class AddGadgetParam { public double Angle; public double Scale; public int ZIndex; }

		/// <summary>
		/// Size given to a gadget that is created without one (drops, notes, restored layouts
		/// without a size).
		/// </summary>
		const double DEFAULT_GADGET_WIDTH = 150;
		const double DEFAULT_GADGET_HEIGHT = 150;
		const string GARLALIN_CLASS_NAME = "RenlaNia.GarlaLin_Gadget";

		BulletinBoardMain _main;
		GadgetFactories _gadgetFactories;
		BoardDragDrop _dragDrop;
		string _borderBackgroundResourceName;
		Brush _borderBackground;
		bool _isEditableBoard = true;
		bool _isHidden;
		double _topMargin;
		/// <summary>
		/// Guids handed out before a gadget is pinned (AddReservedGuid, and the gadget being added
		/// while GadgetAdding runs), so that GetStorage(IGadget) finds its storage.
		/// </summary>
		Dictionary<IGadget, Guid> _reservedGuids = new Dictionary<IGadget, Guid>();
		/// <summary>
		/// Gadgets that asked for the notify mark through ShowNotify.
		/// </summary>
		List<IGadget> _notifyingGadgets = new List<IGadget>();

		internal Board(BulletinBoardMain main, GadgetFactories gadgetFactories)
		{
			_main = main;
			_gadgetFactories = gadgetFactories;
			GadgetFacories = gadgetFactories.GetGadgetFactories();
			GadgetBases = new Dictionary<FrameworkElement, GadgetBase>();
			LocalCopy = new LocalCopy(this);
			FileName = BoardXml.BOARD_FILE_NAME;
			EnableDrop = true;
			Focusable = true;
			FocusVisualStyle = null;

			// The transparent brush makes the whole border a drop and hit-test target.
			BoardBorder = new Border();
			BoardBorder.Background = Brushes.Transparent;
			GadgetsCanvas = new Canvas();
			GadgetsCanvas.ClipToBounds = true;
			BoardBorder.Child = GadgetsCanvas;
			Children.Add(BoardBorder);

			InkBoard = new InkBoard();
			GadgetsCanvas.Children.Add(InkBoard);

			SizeChanged += new SizeChangedEventHandler(Board_SizeChanged);
			PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Board_PreviewMouseLeftButtonDown);
			KeyDown += new KeyEventHandler(Board_KeyDown);

			SetBorderBackgroundResourceName(Configuration.DefaultBackgroundBrushName, false);

			_dragDrop = new BoardDragDrop(this);
			_dragDrop.DropTargetElement = GadgetsCanvas;
			_dragDrop.EnableDrop(BoardBorder);
			BoardInputHandler.Attach(this);
		}

		void Board_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Canvas children are not stretched: the parts follow the board's size by hand.
			BoardBorder.Width = e.NewSize.Width;
			BoardBorder.Height = e.NewSize.Height;
			InkBoard.Width = e.NewSize.Width;
			InkBoard.Height = e.NewSize.Height;
			MarkChanged();
		}

		#region State

		public BulletinBoardMain Main { get { return _main; } }
		public Guid Guid { get; set; }
		/// <summary>
		/// Name of the board XML in LocalStorage; Board.xml unless the program sets another.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// A hidden board is kept but shown only as a placeholder in the boards list.
		/// </summary>
		public bool IsHidden
		{
			get { return _isHidden; }
			set
			{
				_isHidden = value;
				IsPreviewChanged = true;
			}
		}

		public bool IsEditableBoard
		{
			get { return _isEditableBoard; }
			set
			{
				_isEditableBoard = value;
				bool editable = IsRunningEdittable();
				foreach (GadgetBase gadgetBase in GadgetBases.Values)
				{
					gadgetBase.IsEditable = editable;
				}
			}
		}

		public bool IsEvernoteGridLayoutDummyBoard { get; set; }

		public bool CanAddGadget
		{
			get { return GadgetBases.Count < Globals.MAX_GADGETS; }
		}

		public bool CanUntile { get; set; }
		public bool EnableDrop { get; set; }

		/// <summary>
		/// True when the cache bitmap no longer shows the board; GetCacheBitmapSource clears it.
		/// </summary>
		public bool IsCaptureChanged { get; set; }

		/// <summary>
		/// True when the board's previews should be redrawn; the one who redraws them clears it.
		/// </summary>
		public bool IsPreviewChanged { get; set; }
		public bool IsSkipAutoSync { get; set; }
		public int BoardIndex { get { return _main.Boards.IndexOf(this); } }
		public int LastDoubleClickTimestamp { get; private set; }
		public long ChangeLogTime { get; set; }

		/// <summary>
		/// Name, relative to LocalStorage, of the PNG that SaveCacheBitmap writes and a board not
		/// yet loaded shows.
		/// </summary>
		public string CacheFileName { get; set; }

		#endregion

		#region Look and parts

		public Size DefaultGadgetSize
		{
			get { return new Size(DEFAULT_GADGET_WIDTH, DEFAULT_GADGET_HEIGHT); }
		}

		public Size CacheBitmapSize
		{
			get { return GetBoardSize(); }
		}

		public Brush BorderBackground { get { return _borderBackground; } }

		public string BorderBackgroundResourceName
		{
			get { return _borderBackgroundResourceName; }
			set { SetBorderBackgroundResourceName(value, true); }
		}

		/// <summary>
		/// The background set while the board's own XML waits to be read; it is applied again
		/// after DeserializeDelayed unless someone clears it first.
		/// </summary>
		public string BrushNameBeforeDeserializeDelayed { get; set; }

		public Border BoardBorder { get; private set; }
		public Canvas GadgetsCanvas { get; private set; }
		public InkBoard InkBoard { get; private set; }
		public Dictionary<FrameworkElement, GadgetBase> GadgetBases { get; private set; }
		public Dictionary<string, IGadgetFactory> GadgetFacories { get; private set; }

		/// <summary>
		/// The name is a brush resource (bg_color_N) or a colour string (#AARRGGBB). An empty name
		/// keeps the default brush. With updateMain, the main window's border follows at once when
		/// this is the current board.
		/// </summary>
		public void SetBorderBackgroundResourceName(string name, bool updateMain)
		{
			_borderBackgroundResourceName = name;
			_borderBackground = FindBackgroundBrush(name);
			if (_borderBackground == null)
			{
				_borderBackground = FindBackgroundBrush(Configuration.DefaultBackgroundBrushName);
			}
			if (IsDeserializeDelaying)
			{
				BrushNameBeforeDeserializeDelayed = name;
			}
			if (updateMain && _main.CurrentBoard == this && _borderBackground != null)
			{
				_main.SetBoardBackgroundBrush(_borderBackground);
			}
			MarkChanged();
		}

		static Brush FindBackgroundBrush(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			try
			{
				if (Application.Current != null)
				{
					Brush brush = Application.Current.TryFindResource(name) as Brush;
					if (brush != null)
					{
						return brush;
					}
				}
				return (Brush)new BrushConverter().ConvertFromString(name);
			}
			catch (Exception e)
			{
				MyDebug.WriteLine(e);
			}
			return null;
		}

		/// <summary>
		/// Keeps the gadgets below the given distance from the top (the Evernote label strip).
		/// </summary>
		public void SetTopMargin(double margin)
		{
			_topMargin = margin;
		}

		public bool IsRunningEdittable()
		{
			return IsEditableBoard || App.IsEditting;
		}

		/// <summary>
		/// The gadgets of an Evernote board are notes kept by the Evernote cache, not by the board.
		/// </summary>
		public bool CanArchive()
		{
			return !IsEvernoteBoard();
		}

		public bool IsGridLayout()
		{
			return IsEvernoteBoard() && EvernoteBoardGadget != null && EvernoteBoardGadget.IsGridLayout;
		}

		public string GetLabel()
		{
			IGadgetLabel label = FindLabelGadget();
			if (label != null)
			{
				return label.GetLabel();
			}
			return string.Empty;
		}

		IGadgetLabel FindLabelGadget()
		{
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				IGadgetLabel label = gadgetBase.Gadget as IGadgetLabel;
				if (label != null && label.HasLabel())
				{
					return label;
				}
			}
			return null;
		}

		#endregion

		#region Events to the program

		/// <summary>
		/// Raised whenever what the board holds or shows changes (gadgets, layout, ink, background),
		/// so that the program saves it and redraws its previews.
		/// </summary>
		public event BoardEvent BoardUpdated;

		/// <summary>
		/// Raised when the first gadget asks for the notify mark or the last one drops it; the
		/// parameter is the new state (bool).
		/// </summary>
		public event BoardEvent NotifyChanged;

		public bool IsNotifying
		{
			get { return 0 < _notifyingGadgets.Count; }
		}

		/// <summary>
		/// Records a change: the cache bitmap and the previews are stale and the board must be
		/// saved. Changes made while the board is being read are part of the load.
		/// </summary>
		void MarkChanged()
		{
			if (_isDeserializing)
			{
				return;
			}
			IsCaptureChanged = true;
			IsPreviewChanged = true;
			if (BoardUpdated != null)
			{
				BoardUpdated(this, null);
			}
		}

		public void OnBoardUpdated()
		{
			IsCaptureChanged = true;
			IsPreviewChanged = true;
			if (BoardUpdated != null)
			{
				BoardUpdated(this, null);
			}
		}

		/// <summary>
		/// The program calls this when the board becomes the current one.
		/// </summary>
		public void OnBoardSelected(object param)
		{
			if (BoardSelected != null)
			{
				BoardSelected(this, param);
			}
		}

		/// <summary>
		/// The program calls this when another board becomes the current one.
		/// </summary>
		public void OnBoardDeselected(object param)
		{
			DeselectItem();
			if (BoardDeselected != null)
			{
				BoardDeselected(this, param);
			}
		}

		/// <summary>
		/// The program calls this on every board when it is about to close.
		/// </summary>
		public void OnBulletinBoardClosing()
		{
			if (BulletinBoardClosing != null)
			{
				BulletinBoardClosing(this, null);
			}
		}

		public void OnBoardDragEntering(DragDropEventArg arg)
		{
			if (BoardDragEntering != null)
			{
				BoardDragEntering(this, arg);
			}
		}

		public void OnBoardDropping(DragDropEventArg arg)
		{
			if (BoardDropping != null)
			{
				BoardDropping(this, arg);
			}
		}

		#endregion

		#region IBulletinBoard

		public event BoardEventHandler BoardSelected;
		public event BoardEventHandler BoardDeselected;
		public event BoardEventHandler BulletinBoardClosing;
		public event EventHandler<GadgetAddingEventArgs> GadgetAdding;
		public event EventHandler<GadgetAddedEventArgs> GadgetAdded;
		public event DragDropHandler BoardDragEntering;
		public event DragDropHandler BoardDropping;
		public event EventHandler<GadgetsUnpinningEventArgs> GadgetsUnpinning;
		public event EventHandler<GadgetsUnpinnedEventArgs> GadgetsUnpinned;

		public FrameworkElement GetBoard()
		{
			return this;
		}

		public void OnGadgetSettingUpdated(IGadget gadget)
		{
			MarkChanged();
		}

		public void OnGadgetUpdated(IGadget gadget)
		{
			MarkChanged();
		}

		public void OnGadgetSizeChanged(IGadget gadget)
		{
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			if (gadgetBase != null)
			{
				gadgetBase.UpdateLayout();
				gadgetBase.UpdateResizeEdge();
			}
			MarkChanged();
		}

		public int GetClassGadgetCountOnBoard(string gadgetClassName)
		{
			int count = 0;
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				if (gadgetBase.Gadget.GetGadgetClassName() == gadgetClassName)
				{
					count++;
				}
			}
			return count;
		}

		public int GetClassGadgetCountOnAllBoard(string gadgetClassName)
		{
			int count = 0;
			foreach (Board board in _main.Boards)
			{
				count += board.GetClassGadgetCountOnBoard(gadgetClassName);
			}
			return count;
		}

		public bool HasLabel()
		{
			return FindLabelGadget() != null;
		}

		public Size GetBoardSize()
		{
			if (0 < ActualWidth && 0 < ActualHeight)
			{
				return new Size(ActualWidth, ActualHeight);
			}
			if (!double.IsNaN(Width) && !double.IsNaN(Height) && 0 < Width && 0 < Height)
			{
				return new Size(Width, Height);
			}
			return _main.BoardSize;
		}

		/// <summary>
		/// The margin of the main window around the board, where the desktop shows through.
		/// </summary>
		public Thickness GetTransparentArea()
		{
			return _main.MainFrameMargin;
		}

		public void ShowErrorMessage(string text, string errorInfo, Exception ex)
		{
			ErrorMessage.ShowAppErrorMessage(text, errorInfo, ex);
		}

		public string GetTempDirectory()
		{
			string dir = Path.Combine(_main.UserSettingsStorage.RootDir, FileSpec.TEMP_DIR);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public bool IsGadgetOnBoard(IGadget gadget)
		{
			return FindGadgetBase(gadget) != null;
		}

		/// <summary>
		/// The item of the gadget list that shows the factory's image, if the list is open.
		/// </summary>
		public FrameworkElement GetParentOfFactoryImage(IGadgetFactory factory)
		{
			Window window = LocalApp.GetMainWindow();
			if (window == null)
			{
				return null;
			}
			foreach (DependencyObject obj in WpfUtility.Descendants(window))
			{
				GadgetsListItem item = obj as GadgetsListItem;
				if (item != null && item.GetFactory() == factory)
				{
					return item;
				}
			}
			return null;
		}

		public Canvas GetBoardCanvas()
		{
			return GadgetsCanvas;
		}

		public IBulletinBoardChildWindowHost GetChildWindowHost()
		{
			return _main.GetChildWindowHost();
		}

		public void ShowNotify(IGadget gadget, bool show)
		{
			bool before = IsNotifying;
			if (show)
			{
				if (!_notifyingGadgets.Contains(gadget))
				{
					_notifyingGadgets.Add(gadget);
				}
			}
			else
			{
				_notifyingGadgets.Remove(gadget);
			}
			if (before != IsNotifying && NotifyChanged != null)
			{
				NotifyChanged(this, IsNotifying);
			}
		}

		public void ShowGadgetPopupWindow(Window popupWindow, FrameworkElement gadgetElement, double timeout,
		                                  Action closeAction, bool allowShift)
		{
			FileGadgetPreview.ShowGadgetPopupWindow(popupWindow, gadgetElement, timeout, closeAction, allowShift);
		}

		public void WriteErrorLog(IGadget gadget, string text, Exception ex)
		{
			string info = null;
			if (gadget != null)
			{
				info = gadget.GetGadgetClassName();
			}
			ErrorMessage.WriteErrorLog(text, info, ex);
		}

		/// <summary>
		/// A gadget asks to leave its board: the next board is shown if this one is current.
		/// </summary>
		public void LeaveCurrentBoard()
		{
			if (_main.CurrentBoard == this)
			{
				_main.SwitchToNextBoard();
			}
		}

		public void ShowToolOnToolbar(FrameworkElement tool)
		{
			_main.ShowToolOnToolbar(tool);
		}

		public void HideToolOnToolbar(FrameworkElement tool)
		{
			_main.HideToolOnToolbar(tool);
		}

		public Size GetDefaultGadgetSize()
		{
			return DefaultGadgetSize;
		}

		public bool IsEvernoteBoard()
		{
			return EvernoteBoardInfo != null;
		}

		#endregion

		#region IBulletinBoardInternal

		public bool IsEditting()
		{
			return App.IsEditting;
		}

		public void SetTopMost(bool topMost)
		{
			LocalApp.SetTopMost(topMost);
		}

		/// <summary>
		/// Shows the board that holds the GarlaLin gadget.
		/// </summary>
		public void ShowGarlaLin()
		{
			foreach (Board board in _main.Boards)
			{
				if (0 < board.GetClassGadgetCountOnBoard(GARLALIN_CLASS_NAME))
				{
					_main.SetCurrentBoard(board);
					return;
				}
			}
		}

		public void SetForegroundWindow()
		{
			_main.SetForegroundWindow();
		}

		public string GetUserSettingsDirectory()
		{
			return _main.UserSettingsStorage.RootDir;
		}

		public void ShowPinOnGadget(IGadget gadget, bool show)
		{
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			if (gadgetBase != null)
			{
				gadgetBase.ShowPin(show);
			}
		}

		public void ShowHelp()
		{
			LibrettoHome.ShowHelp();
		}

		public bool IsVega()
		{
			return VegaSettings.IsVega;
		}

		public bool IsVegaHome()
		{
			return VegaSettings.IsHome;
		}

		/// <summary>
		/// Puts the program's string into a text element or a content element.
		/// </summary>
		public void LoadResourceString(object target, string resourceId)
		{
			string text = App.GetResourceString(resourceId);
			if (target is TextBlock)
			{
				((TextBlock)target).Text = text;
			}
			else if (target is TextBox)
			{
				((TextBox)target).Text = text;
			}
			else if (target is HeaderedItemsControl)
			{
				((HeaderedItemsControl)target).Header = text;
			}
			else if (target is ContentControl)
			{
				((ContentControl)target).Content = text;
			}
		}

		/// <summary>
		/// A PinIt note's text box is ready: in Vega mode its menu gets the finger-sized items.
		/// </summary>
		public void PinItLoaded(object richTextBox)
		{
			RichTextBox box = richTextBox as RichTextBox;
			if (box != null && box.ContextMenu != null)
			{
				VegaSettings.SetupContextMenu(box.ContextMenu);
			}
		}

		/// <summary>
		/// Adds a new board that holds the given gadget.
		/// </summary>
		public void AddMarketPlaceBoard(string name, BitmapSource buttonIcon, IGadget gadget)
		{
			Board board = _main.AddNewBoard();
			if (board != null)
			{
				_main.MarketPlaceBoard = board;
				Size size = board.GetBoardSize();
				board.AddGadget(gadget, new Point(size.Width / 2, size.Height / 2), false, GadgetAddSource.API, Guid.Empty);
			}
		}

		#endregion
	}
}
