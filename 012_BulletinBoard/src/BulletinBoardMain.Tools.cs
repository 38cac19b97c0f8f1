using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BulletinBoard.Clipping;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using BulletinBoard.Vega;

namespace BulletinBoard
{
	/// <summary>
	/// The toolbar and the tools: the drop-down lists below the toolbar buttons (boards, gadgets,
	/// recycle bin, Evernote menu), the tools that take the place of the toolbar buttons (pen,
	/// background colours, clipping on Vega, recycle bin), the boards strip of the maximized
	/// window, the preview mode, and the hit tests the board's input asks for.
	/// </summary>
	public partial class BulletinBoardMain
	{
		ToolListDropDown _toolListDropDown;
		FrameworkElement _toolOnToolbar;
		BoardsList _fullScreenBoardsList;
		RecycleBinTool _recycleBinTool;
		PreviewMode _previewMode;

		/// <summary>
		/// The pen tool is open: the board's input goes to the ink.
		/// </summary>
		public bool IsPencilTool
		{
			get { return _toolOnToolbar is PencilTool; }
		}

		void InitializeToolbar()
		{
			buttonEvernote.Visibility = Configuration.EnableEvernote ? Visibility.Visible : Visibility.Collapsed;
			buttonShare.Visibility = Configuration.EnableShare ? Visibility.Visible : Visibility.Collapsed;
			try
			{
				if (VegaSettings.IsVega && CameraApp.Exists())
				{
					buttonCamera.Visibility = Visibility.Visible;
					buttonCamera.ToolTip = CameraApp.CameraButtonTooltip;
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		/// <summary>
		/// What can be done on the current board.
		/// </summary>
		void UpdateToolbarButtons()
		{
			bool editable = _currentBoard != null && _currentBoard.IsRunningEdittable();
			bool free = editable && !_currentBoard.IsGridLayout();
			buttonGadgets.IsEnabled = free;
			buttonPencil.IsEnabled = free;
			buttonBackground.IsEnabled = free;
			buttonClipping.IsEnabled = editable;
			UpdateShareButtonState();
		}

		/// <summary>
		/// The share button shares the current board, or synchronizes it when it is shared.
		/// </summary>
		public void UpdateShareButtonState()
		{
			Board board = _currentBoard;
			buttonShare.IsEnabled = board != null && board.IsRunningEdittable() && !board.IsEvernoteBoard() && !board.IsHidden;
			string text = (board != null && board.IsSharedBoard()) ? "SYNCHRONIZE" : "TOOLTIP_SHARE";
			buttonShare.SetResourceReference(ContentProperty, text);
			buttonShare.SetResourceReference(ToolTipProperty, text);
		}

		#region Drop-down lists

		/// <summary>
		/// Shows a list below its toolbar button (one list at a time).
		/// </summary>
		void ShowToolList(FrameworkElement toolList, FrameworkElement button)
		{
			HideToolList();
			_toolListDropDown = new ToolListDropDown();
			_toolListDropDown.SetContent(toolList);
			toolListCanvas.Children.Add(_toolListDropDown);
			PlaceToolList(button);
		}

		void PlaceToolList(FrameworkElement button)
		{
			_toolListDropDown.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Point pt = button.TranslatePoint(new Point(0, button.ActualHeight), toolListCanvas);
			// Kept inside the view.
			double left = Math.Max(0, Math.Min(pt.X, mainGrid.Width - _toolListDropDown.DesiredSize.Width));
			Canvas.SetLeft(_toolListDropDown, left);
			Canvas.SetTop(_toolListDropDown, pt.Y);
			_toolListDropDown.Tag = button;
		}

		/// <summary>
		/// Shows a list below its button, as wide as its panel's items need.
		/// </summary>
		public void ShowToolListAndAdjust(FrameworkElement toolList, FrameworkElement button, Panel panel)
		{
			panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			toolList.MinWidth = Math.Min(panel.DesiredSize.Width, mainGrid.Width);
			ShowToolList(toolList, button);
		}

		/// <summary>
		/// Closes the drop-down list that is open, if any.
		/// </summary>
		public void HideToolList()
		{
			buttonBoards.IsChecked = false;
			ToolListDropDown dropDown = _toolListDropDown;
			if (dropDown == null)
			{
				return;
			}
			_toolListDropDown = null;
			FrameworkElement list = dropDown.ListContent;
			dropDown.RemoveContent();
			toolListCanvas.Children.Remove(dropDown);

			BoardsList boardsList = list as BoardsList;
			if (boardsList != null)
			{
				boardsList.Close();
			}
			if (list is RecycleBin && _recycleBinTool != null)
			{
				RecycleBinTool tool = _recycleBinTool;
				_recycleBinTool = null;
				tool.CloseTool();
			}
		}

		/// <summary>
		/// The boards list lost boards: its frame takes its size again.
		/// </summary>
		public void TrimBoardsList(BoardsList list)
		{
			if (_toolListDropDown != null && _toolListDropDown.ListContent == list)
			{
				_toolListDropDown.Adjust();
				PlaceToolList((FrameworkElement)_toolListDropDown.Tag);
			}
		}

		/// <summary>
		/// Opens the boards list below the boards button (faded in with animation).
		/// </summary>
		public void ShowBoardsList(bool animation)
		{
			if (_toolListDropDown != null && _toolListDropDown.ListContent is BoardsList)
			{
				return;
			}
			ShowToolList(new BoardsList(this), buttonBoards);
			buttonBoards.IsChecked = true;
			if (animation)
			{
				_toolListDropDown.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
			}
		}

		void buttonBoards_Click(object sender, RoutedEventArgs e)
		{
			if (_toolListDropDown != null && _toolListDropDown.ListContent is BoardsList)
			{
				HideToolList();
			}
			else
			{
				ShowBoardsList(true);
			}
		}

		/// <summary>
		/// The list of the gadgets the user can add (in /edit, the editor's); a click adds one to
		/// the current board.
		/// </summary>
		void buttonGadgets_Click(object sender, RoutedEventArgs e)
		{
			if (_toolListDropDown != null && _toolListDropDown.Tag == buttonGadgets)
			{
				HideToolList();
				return;
			}
			WrapPanel panel = new WrapPanel();
			panel.MaxWidth = mainGrid.Width / 2;
			foreach (IGadgetFactory factory in App.IsEditting ? _gadgetFactories.GetInternalGadgetFactories() : _gadgetFactories.GetUserGadgetFactories())
			{
				try
				{
					GadgetsListItem item = new GadgetsListItem();
					item.SetFactory(factory);
					item.OnDisplay(_currentBoard);
					item.Margin = new Thickness(2);
					IGadgetFactory itemFactory = factory;
					item.Click += (s, args) => AddGadget(itemFactory);
					panel.Children.Add(item);
				}
				catch (Exception ex)
				{
					ErrorMessage.ShowErrorMessage(null, ErrorCode.FailedToLoadGadgetFactory, ex, factory.GetGadgetClassName());
				}
			}
			ShowToolList(panel, buttonGadgets);
			// Told once their items are in the list, which GetParentOfFactoryImage looks for.
			foreach (GadgetsListItem item in panel.Children)
			{
				try
				{
					item.GetFactory().OnDisplay(_currentBoard);
				}
				catch (Exception ex)
				{
					ErrorMessage.ShowErrorMessage(null, ErrorCode.FailedToLoadGadgetFactory, ex, item.GetFactory().GetGadgetClassName());
				}
			}
		}

		/// <summary>
		/// A new gadget of the factory, at a free place of the current board.
		/// </summary>
		void AddGadget(IGadgetFactory factory)
		{
			HideToolList();
			Board board = _currentBoard;
			if (board == null || !board.CheckAddGadget())
			{
				return;
			}
			try
			{
				Guid guid = Guid.NewGuid();
				Size size = board.DefaultGadgetSize;
				IGadget gadget = factory.CreateGadget(size.Width, size.Height, board.GetStorage(guid), null);
				if (gadget != null)
				{
					board.AddGadget(gadget, board.GetRandomAddPoint(), true, GadgetAddSource.USER, guid);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.Run, ex, factory.GetGadgetClassName());
			}
		}

		void buttonRecycleBin_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			RecycleBin recycleBin = new RecycleBin(this);
			recycleBin.SetupBoards(_recycleBinBoards, _gadgetFactories.GetGadgetFactories());
			_recycleBinTool = new RecycleBinTool(this, recycleBin);
			ShowToolOnToolbar(_recycleBinTool);
			ShowToolList(recycleBin, buttonRecycleBin);
		}

		#endregion Drop-down lists

		#region Tools on the toolbar

		/// <summary>
		/// A tool takes the place of the toolbar buttons until it is closed.
		/// </summary>
		public void ShowToolOnToolbar(FrameworkElement tool)
		{
			if (_toolOnToolbar == tool)
			{
				return;
			}
			if (!(tool is RecycleBinTool))
			{
				HideToolList();
			}
			CloseToolOnToolbar();
			_toolOnToolbar = tool;
			Panel parent = tool.Parent as Panel;
			if (parent != null)
			{
				parent.Children.Remove(tool);
			}
			toolbarTool.Children.Add(tool);
			toolbarTool.Visibility = Visibility.Visible;
			toolbarButtons.Visibility = Visibility.Hidden;
		}

		public void HideToolOnToolbar(FrameworkElement tool)
		{
			if (_toolOnToolbar != tool)
			{
				return;
			}
			_toolOnToolbar = null;
			toolbarTool.Children.Remove(tool);
			toolbarTool.Visibility = Visibility.Collapsed;
			toolbarButtons.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Closes the tool on the toolbar the way its own Done button does.
		/// </summary>
		void CloseToolOnToolbar()
		{
			FrameworkElement tool = _toolOnToolbar;
			if (tool == null)
			{
				return;
			}
			if (tool is PencilTool)
			{
				((PencilTool)tool).CloseTool();
			}
			else if (tool is BackgroundColorTool)
			{
				((BackgroundColorTool)tool).CloseTool();
			}
			else if (tool is RecycleBinTool)
			{
				_recycleBinTool = null;
				((RecycleBinTool)tool).CloseTool();
			}
			else if (tool is ClippingTool)
			{
				((ClippingTool)tool).CloseTool();
			}
			HideToolOnToolbar(tool);
		}

		void buttonPencil_Click(object sender, RoutedEventArgs e)
		{
			if (_currentBoard != null)
			{
				ShowToolOnToolbar(new PencilTool(this));
			}
		}

		void buttonBackground_Click(object sender, RoutedEventArgs e)
		{
			ShowToolOnToolbar(new BackgroundColorTool(this));
		}

		void buttonClipping_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			new ClippingWindow().ShowCaptureWindow(LocalApp.GetMainWindow(), this);
		}

		void buttonShare_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			Board board = _currentBoard;
			if (board == null)
			{
				return;
			}
			if (board.IsSharedBoard())
			{
				board.ManualSync();
			}
			else
			{
				ShareManager.ShareBoard(board);
			}
		}

		void buttonRestore_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			new RestoreBoardWindow().Restore(this);
		}

		void buttonCamera_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			CameraApp.RunCameraApp();
		}

		void buttonVersion_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			VersionDlg dialog = new VersionDlg();
			dialog.Owner = LocalApp.GetMainWindow();
			dialog.ShowDialog();
		}

		void buttonMinimize_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			LocalApp.Miminize();
		}

		void buttonMaximize_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			_resizeBoard.Maximize(!_resizeBoard.IsMaximized);
		}

		void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			LocalApp.CloseMainWindow();
		}

		/// <summary>
		/// The toolbar's own background moves the window.
		/// </summary>
		void toolbarBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!(e.OriginalSource is FrameworkElement) || e.OriginalSource is Button || _resizeBoard.IsMaximized)
			{
				return;
			}
			HideToolList();
			LocalApp.DragMove();
		}

		#endregion Tools on the toolbar

		#region Preview mode and the boards strip

		/// <summary>
		/// The window gives way to a small one with the boards' previews; a board, the new board
		/// button or its maximize button bring the window back.
		/// </summary>
		void buttonPreviewMode_Click(object sender, RoutedEventArgs e)
		{
			HideToolList();
			CloseToolOnToolbar();
			Window window = LocalApp.GetMainWindow();
			_previewMode = new PreviewMode(this, _boards);
			_previewMode.SizeToContent = SizeToContent.WidthAndHeight;
			_previewMode.WindowStartupLocation = WindowStartupLocation.Manual;
			_previewMode.Left = window.Left;
			_previewMode.Top = window.Top;
			_previewMode.Closed += (s, args) => _previewMode = null;
			_previewMode.Show();
			window.Hide();
		}

		public void RestoreFromPreviewMode()
		{
			if (_previewMode != null)
			{
				PreviewMode previewMode = _previewMode;
				_previewMode = null;
				previewMode.Close();
			}
			LocalApp.GetMainWindow().Show();
			SetForegroundWindow();
		}

		/// <summary>
		/// The maximized window shows the boards in a strip below the board frame, in the bottom
		/// of MainFrameMargin.
		/// </summary>
		void ShowFullScreenBoardsList(bool show)
		{
			MainWindow window = (MainWindow)LocalApp.GetMainWindow();
			if (_fullScreenBoardsList != null)
			{
				window.windowGrid.Children.Remove(_fullScreenBoardsList);
				_fullScreenBoardsList.Close();
				_fullScreenBoardsList = null;
			}
			Thickness margin = MainFrameMargin;
			window.viewBox.Margin = margin;
			if (show && 0 < margin.Bottom)
			{
				_fullScreenBoardsList = new BoardsList(this, ResizeBoard.GetWorkArea().Width, margin.Bottom);
				_fullScreenBoardsList.VerticalAlignment = VerticalAlignment.Bottom;
				_fullScreenBoardsList.HorizontalAlignment = HorizontalAlignment.Center;
				window.windowGrid.Children.Add(_fullScreenBoardsList);
			}
		}

		#endregion Preview mode and the boards strip

		#region Hit tests

		/// <summary>
		/// The board's own background (not a gadget): its parts and the frame around it.
		/// </summary>
		public bool IsBackground(object source)
		{
			if (source == canvasBase || source == boardBorder || source is Board)
			{
				return true;
			}
			Board board = _currentBoard;
			return board != null && (source == board.BoardBorder || source == board.GadgetsCanvas || source == board.InkBoard);
		}

		/// <summary>
		/// A point of the current board's gadgets canvas is inside the window.
		/// </summary>
		public bool IsOnVislbleWindow(Point pointOnBoard)
		{
			Window window = LocalApp.GetMainWindow();
			if (_currentBoard == null || !window.IsAncestorOf(_currentBoard.GadgetsCanvas))
			{
				return false;
			}
			Point pt = _currentBoard.GadgetsCanvas.TranslatePoint(pointOnBoard, window);
			return 0 <= pt.X && 0 <= pt.Y && pt.X <= window.ActualWidth && pt.Y <= window.ActualHeight;
		}

		/// <summary>
		/// A point of the current board's gadgets canvas is on a board of the boards strip.
		/// </summary>
		public bool IsOnFullscreenBoardsList(Point pointOnBoard)
		{
			if (_fullScreenBoardsList == null || _currentBoard == null)
			{
				return false;
			}
			Point pt = _currentBoard.GadgetsCanvas.TranslatePoint(pointOnBoard, _fullScreenBoardsList);
			return _fullScreenBoardsList.IsPointOnPreview(pt);
		}

		public bool TryGetEvernoteGadgetFactoryWrapper(string className, out IGadgetFactory factory)
		{
			return _gadgetFactories.TryGetEvernoteGadgetFactoryWrapper(className, out factory);
		}

		/// <summary>
		/// A child window over the main window for a gadget's or a setting's dialog.
		/// </summary>
		public IBulletinBoardChildWindowHost GetChildWindowHost()
		{
			BulletinBoardChildWindow window = new BulletinBoardChildWindow();
			window.Owner = LocalApp.GetMainWindow();
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			return window;
		}

		#endregion Hit tests
	}
}
