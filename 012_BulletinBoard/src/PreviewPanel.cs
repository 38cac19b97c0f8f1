using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace BulletinBoard
{
	/// <summary>
	/// The panel of board previews shown by the boards list, the preview mode and the recycle bin:
	/// one design.PreviewButton per board, holding a BoardPreview, in the order of the given boards,
	/// and last the new-board buttons when a board can be added.
	/// The current board is drawn live; the other boards show their cache bitmap, which
	/// UpdateBoardPreview draws again.
	/// </summary>
	public class PreviewPanel
	{
		/// <summary>
		/// Room kept around the preview inside its button, where the button shows its checked state.
		/// </summary>
		private const double BUTTON_FRAME = 3;

		private BulletinBoardMain _main;
		private Panel _panel;
		private Dictionary<Board, design.PreviewButton> _previewButtons = new Dictionary<Board, design.PreviewButton>();
		private AddBoardButtons _newBoardButton;

		public PreviewPanel(BulletinBoardMain main, Panel panel)
		{
			_main = main;
			_panel = panel;
		}

		/// <summary>
		/// The button of each board, in panel order.
		/// </summary>
		public Dictionary<Board, design.PreviewButton> PreviewButtons
		{
			get { return _previewButtons; }
		}

		/// <summary>
		/// The new-board buttons, last in the panel when InitializePreview was given canAddBoard.
		/// </summary>
		public FrameworkElement NewBoardButton
		{
			get { return _newBoardButton; }
		}

		/// <summary>
		/// Raised after a new-board button was clicked and the board was added. The board is null
		/// when none was added (the dialog of an Evernote board cancelled, or an existing notebook
		/// added through its settings note).
		/// </summary>
		public event Action<Board> NewBoardClicked;

		/// <summary>
		/// Raised when the button of a board is clicked.
		/// </summary>
		public event Action<Board> BoardClicked;

		/// <summary>
		/// Builds the panel again from the boards. Each preview is height high and as wide as the
		/// board's shape gives; itemSize returns the room one button takes in the panel, margins
		/// included.
		/// </summary>
		public void InitializePreview(List<Board> boards, double height, bool canAddBoard, bool showShadow, ref Size itemSize)
		{
			foreach (design.PreviewButton oldButton in _previewButtons.Values)
			{
				CloseContextMenu(oldButton);
			}
			_panel.Children.Clear();
			_previewButtons.Clear();

			Size boardSize = _main.BoardSize;
			double width = height * boardSize.Width / boardSize.Height;
			Thickness margin = new Thickness(Globals.PREVIEW_BUTTON_MARGIN_HEIGHT / 2);
			itemSize = new Size(width + margin.Left + margin.Right, height + margin.Top + margin.Bottom);

			foreach (Board board in boards)
			{
				design.PreviewButton button = new design.PreviewButton();
				button.Width = width;
				button.Height = height;
				button.Margin = margin;
				button.Padding = new Thickness(0);
				button.title = board.GetLabel();
				button.IsChecked = board == _main.CurrentBoard;
				if (showShadow)
				{
					button.Effect = new DropShadowEffect();
				}

				// Only the current board changes under the user's hand: it is drawn live.
				BoardPreview preview = new BoardPreview(board, board != _main.CurrentBoard);
				preview.Width = width - BUTTON_FRAME * 2;
				preview.Height = height - BUTTON_FRAME * 2;
				preview.Background = board.BorderBackground;
				preview.SetPreview(board.GetPreviewElement(preview.Width, preview.Height, preview.IsCache));
				if (board.IsSharedBoard())
				{
					preview.ShowShareImage(preview.Height * Globals.SHARE_IMAGE_HEIGHT_RATIO);
				}
				BoardContextMenu menu = new BoardContextMenu(_main, board, true);
				preview.ContextMenu = menu;
				preview.ContextMenuOpening += menu.OnContextMenuOpening;

				button.Content = preview;
				button.Click += previewButton_Click;
				_panel.Children.Add(button);
				_previewButtons.Add(board, button);
			}

			if (canAddBoard)
			{
				if (_newBoardButton == null)
				{
					_newBoardButton = new AddBoardButtons();
					_newBoardButton.buttonAddPersonalBoard.Content = App.GetResourceString("TOOLTIP_ADD_PERSONAL_BOARD");
					_newBoardButton.buttonAddEvernoteBoard.Content = App.GetResourceString("TOOLTIP_ADD_EVERNOTE_BOARD");
					_newBoardButton.buttonAddPersonalBoard.Click += buttonAddPersonalBoard_Click;
					_newBoardButton.buttonAddEvernoteBoard.Click += buttonAddEvernoteBoard_Click;
				}
				_newBoardButton.Width = width;
				_newBoardButton.Height = height;
				_newBoardButton.Margin = margin;
				_newBoardButton.buttonAddPersonalBoard.IsEnabled = _main.CanAddBoard;
				_newBoardButton.buttonAddEvernoteBoard.IsEnabled = _main.IsAddEvernoteButtonEnable;
				_panel.Children.Add(_newBoardButton);
			}
		}

		private void previewButton_Click(object sender, RoutedEventArgs e)
		{
			if (BoardClicked != null)
			{
				BoardClicked(GetBoardFromPanelChild(sender));
			}
		}

		private void buttonAddPersonalBoard_Click(object sender, RoutedEventArgs e)
		{
			if (!_main.CheckAddBoard())
			{
				return;
			}
			try
			{
				OnNewBoardClicked(_main.AddNewBoard());
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		private void buttonAddEvernoteBoard_Click(object sender, RoutedEventArgs e)
		{
			// AddNewEvernoteBoard asks for the notebook and shows its own errors.
			OnNewBoardClicked(_main.EvernoteBoardMain.AddNewEvernoteBoard());
		}

		private void OnNewBoardClicked(Board board)
		{
			if (NewBoardClicked != null)
			{
				NewBoardClicked(board);
			}
		}

		/// <summary>
		/// The board of a panel child; null for the new-board buttons.
		/// </summary>
		public Board GetBoardFromPanelChild(object child)
		{
			BoardPreview preview = GetBoardPreviewFromPanelChild(child);
			return preview != null ? preview.Board : null;
		}

		/// <summary>
		/// The preview that a board button holds; null for the new-board buttons.
		/// </summary>
		public BoardPreview GetBoardPreviewFromPanelChild(object child)
		{
			design.PreviewButton button = child as design.PreviewButton;
			return button != null ? button.Content as BoardPreview : null;
		}

		public void RemoveBoard(Board board)
		{
			design.PreviewButton button;
			if (_previewButtons.TryGetValue(board, out button))
			{
				CloseContextMenu(button);
				_panel.Children.Remove(button);
				_previewButtons.Remove(board);
			}
		}

		public void UpdateBoardBackgroundColor(Board board)
		{
			BoardPreview preview = GetBoardPreview(board);
			if (preview != null)
			{
				preview.Background = board.BorderBackground;
			}
		}

		/// <summary>
		/// Draws the board's preview and label again, after the board changed.
		/// </summary>
		public void UpdateBoardPreview(Board board)
		{
			BoardPreview preview = GetBoardPreview(board);
			if (preview != null)
			{
				preview.textName.Text = board.GetLabel();
				_previewButtons[board].title = board.GetLabel();
				preview.SetPreview(board.GetPreviewElement(preview.Width, preview.Height, preview.IsCache));
			}
		}

		/// <summary>
		/// Checks the button of the new current board only; that board is drawn live from now on
		/// and the one before shows its cache bitmap.
		/// </summary>
		public void UpdateCurrentBoard(Board board)
		{
			foreach (KeyValuePair<Board, design.PreviewButton> kv in _previewButtons)
			{
				bool isCurrent = kv.Key == board;
				kv.Value.IsChecked = isCurrent;
				BoardPreview preview = (BoardPreview)kv.Value.Content;
				if (preview.IsCache == isCurrent)
				{
					preview.IsCache = !isCurrent;
					preview.SetPreview(kv.Key.GetPreviewElement(preview.Width, preview.Height, preview.IsCache));
				}
			}
		}

		private BoardPreview GetBoardPreview(Board board)
		{
			design.PreviewButton button;
			if (_previewButtons.TryGetValue(board, out button))
			{
				return GetBoardPreviewFromPanelChild(button);
			}
			return null;
		}

		private void CloseContextMenu(design.PreviewButton button)
		{
			BoardPreview preview = GetBoardPreviewFromPanelChild(button);
			BoardContextMenu menu = preview != null ? preview.ContextMenu as BoardContextMenu : null;
			if (menu != null)
			{
				preview.ContextMenuOpening -= menu.OnContextMenuOpening;
				menu.Close();
			}
		}
	}
}
