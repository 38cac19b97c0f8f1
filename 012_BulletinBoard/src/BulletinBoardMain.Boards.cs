using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using BulletinBoard.Archive;
using BulletinBoard.Share;
using BulletinBoard.XmlSpec;

namespace BulletinBoard
{
	/// <summary>
	/// The boards: made, added, removed (to the recycle bin), hidden, reordered and switched. The
	/// current board is on canvasBase; the others stay loaded on the hidden dummyCanvas, so that
	/// their previews and the swipe between boards can draw them. Each board has a folder of its
	/// own in the boards folder (Boards\&lt;board guid&gt; for a board made here), with its file
	/// (Board.xml) and its gadgets' files; Boards.xml names the file with its folder.
	/// </summary>
	public partial class BulletinBoardMain
	{
		readonly List<Board> _boards = new List<Board>();
		Board _currentBoard;
		List<BoardInfo> _recycleBinBoards = new List<BoardInfo>();
		/// <summary>
		/// Boards whose previews are drawn again once changes stop for Globals.UPDATE_PREVIEW_DELAY.
		/// </summary>
		readonly HashSet<Board> _previewsToUpdate = new HashSet<Board>();
		DispatcherTimer _previewTimer;

		public event BoardEvent BoardAdded;
		public event BoardEvent BoardRemoved;
		public event BoardEvent BoardHidden;
		public event BoardEvent BoardColorChanged;
		public event BoardEvent CurrentBoardChanged;
		public event BoardEvent BoardOrderChanged;
		public event BoardEvent BoardPreviewUpdated;

		public List<Board> Boards { get { return _boards; } }
		public Board CurrentBoard { get { return _currentBoard; } }

		/// <summary>
		/// The board of a web page that the taskbar shows live (its cache is drawn again on every
		/// request of the taskbar); none unless one is set.
		/// </summary>
		public Board MarketPlaceBoard { get; internal set; }

		/// <summary>
		/// The user's own boards are at most Globals.MAX_BOARDS.
		/// </summary>
		public bool CanAddBoard
		{
			get { return _boards.Count(b => !b.IsSharedBoard() && !b.IsEvernoteBoard()) < Globals.MAX_BOARDS; }
		}

		/// <summary>
		/// Shared and Evernote boards are at most Globals.MAX_SHARED_BOARDS.
		/// </summary>
		public bool CanAddSharedBoard
		{
			get { return _boards.Count(b => b.IsSharedBoard() || b.IsEvernoteBoard()) < Globals.MAX_SHARED_BOARDS; }
		}

		/// <summary>
		/// Evernote boards can be added (and boards imported) while logged on to Evernote.
		/// </summary>
		public bool IsAddEvernoteButtonEnable
		{
			get { return Configuration.EnableEvernote && EvernoteBoard.EvernoteBoardMain.IsLoggedOn && CanAddSharedBoard; }
		}

		public bool CheckAddBoard()
		{
			if (CanAddBoard)
			{
				return true;
			}
			AppMessage.AppMessageBox("BOARD_FULL", MessageBoxButton.OK, MessageBoxImage.Information);
			return false;
		}

		bool CheckAddSharedBoard()
		{
			if (CanAddSharedBoard)
			{
				return true;
			}
			AppMessage.AppMessageBox("BOARD_FULL", MessageBoxButton.OK, MessageBoxImage.Information);
			return false;
		}

		#region Making boards

		/// <summary>
		/// A bare board at board size; the caller gives it its file and storage.
		/// </summary>
		public Board CreateBoard()
		{
			Board board = new Board(this, _gadgetFactories);
			board.Width = BoardSize.Width;
			board.Height = BoardSize.Height;
			board.BoardUpdated += board_BoardUpdated;
			board.NotifyChanged += board_NotifyChanged;
			return board;
		}

		/// <summary>
		/// An empty board with a guid, a folder and a file of its own, not yet added. A board of
		/// the defaults (/edit) has no guid: each user's copy gets one of its own when it is read.
		/// </summary>
		public Board CreateNewBoard()
		{
			Board board = CreateBoard();
			Guid guid = Guid.NewGuid();
			board.Guid = App.IsEditting ? Guid.Empty : guid;
			board.FileName = BoardXml.BOARD_FILE_NAME;
			board.SetStorage(new LocalStorage(GetBoardDirectory(guid)), null);
			return board;
		}

		/// <summary>
		/// Adds a new board and shows it; null when no board can be added.
		/// </summary>
		public Board AddNewBoard()
		{
			if (!CheckAddBoard())
			{
				return null;
			}
			Board board = CreateNewBoard();
			AddBoard(board);
			SetCurrentBoard(board);
			return board;
		}

		/// <summary>
		/// A board's folder, under the boards folder: named after the board's guid for a board
		/// made here, the folder part of its Boards.xml file name for one made elsewhere (the
		/// defaults, a board of an old list: the boards folder itself).
		/// </summary>
		string GetBoardDirectory(Guid guid)
		{
			return Path.Combine(UserBoardsStorage.RootDir, guid.ToString());
		}

		string GetBoardDirectory(BoardInfo info)
		{
			string folder = Path.GetDirectoryName(info.BoardFileName);
			if (!string.IsNullOrEmpty(folder))
			{
				return Path.Combine(UserBoardsStorage.RootDir, folder);
			}
			return UserBoardsStorage.RootDir;
		}

		/// <summary>
		/// The board's file as Boards.xml names it: its folder, relative to the boards folder, and
		/// its name.
		/// </summary>
		string GetBoardFileName(Board board)
		{
			LocalStorage local = board.LocalStorage as LocalStorage;
			string root = UserBoardsStorage.RootDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			if (local != null && string.Equals(Path.GetDirectoryName(local.RootDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), root, StringComparison.OrdinalIgnoreCase))
			{
				return Path.Combine(Path.GetFileName(local.RootDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), board.FileName);
			}
			return board.FileName;
		}

		/// <summary>
		/// Makes the board of a Boards.xml entry (called UnserializeBoard by the Evernote part):
		/// its folder, share storage and state, then its file. Not added to the boards.
		/// </summary>
		public Board DeserializeBoardFromBoardInfo(BoardInfo info)
		{
			Board board = CreateBoard();
			board.Guid = info.Guid;
			board.FileName = Path.GetFileName(info.BoardFileName);
			board.CacheFileName = info.BoardImageCacheFileName;
			board.IsEditableBoard = info.IsBoardEdittable;
			board.IsHidden = info.IsHidden;
			board.SetStorage(new LocalStorage(GetBoardDirectory(info)), info.BoardRemoteStorage);
			if (!string.IsNullOrEmpty(info.BoardBackground))
			{
				board.SetBorderBackgroundResourceName(info.BoardBackground, false);
			}

			// The board's Evernote gadget finds the cache of its notebook through this.
			EvernoteBoard.EvernoteBoardInfo evernoteInfo = _evernoteBoardMain.BoardInfoDeserialized(info);
			if (evernoteInfo != null)
			{
				board.SetEvernoteBoardInfo(evernoteInfo);
			}

			XDocument doc = LoadXml(board.LocalStorage, board.FileName, true);
			DeserializeResult result = board.Deserialize(doc);
			BoardDeserialize.DefaultDeserializeResultHandler(board, result);
			// A board of the defaults comes without a guid: it gets one of its own.
			if (board.Guid == Guid.Empty && !App.IsEditting)
			{
				board.Guid = Guid.NewGuid();
			}
			return board;
		}

		/// <summary>
		/// What Boards.xml keeps of a board.
		/// </summary>
		BoardInfo CreateBoardInfo(Board board)
		{
			BoardInfo info = new BoardInfo();
			info.Guid = board.Guid;
			info.BoardFileName = GetBoardFileName(board);
			info.BoardImageCacheFileName = board.CacheFileName;
			info.BoardBackground = board.BorderBackgroundResourceName;
			info.BoardLabel = board.GetLabel();
			info.IsBoardEdittable = board.IsEditableBoard;
			info.IsHidden = board.IsHidden;
			info.BoardRemoteStorage = board.RemoteStorage;
			if (board.EvernoteBoardInfo != null)
			{
				XElement settings = new XElement(BoardSettingNoteXml.BOARD_ROOT);
				board.EvernoteBoardInfo.SerializeBoardInfo(settings);
				info.EvernoteBoardSettings = settings;
			}
			return info;
		}

		/// <summary>
		/// Reads Boards.xml, makes its boards and shows the one that was current. A user with no
		/// board gets an empty one.
		/// </summary>
		void DeserializeBoards(Guid currentBoardGuid)
		{
			List<BoardInfo> infos = new List<BoardInfo>();
			string path = _dataStore.BoardsFilePath;
			try
			{
				if (File.Exists(path) || File.Exists(path + Globals.BACKUP_EXT))
				{
					BoardsXmlFile.Deserialize(LoadXml(path, true), infos, _recycleBinBoards);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("READ_SETTING_ERROR", ErrorCode.DeserializeSettings, ex, path);
			}

			foreach (BoardInfo info in infos)
			{
				try
				{
					Board board = DeserializeBoardFromBoardInfo(info);
					AddBoard(board);
					// Only a board that got its guid here has to be saved.
					if (board.Guid == info.Guid)
					{
						_changedBoards.Remove(board);
					}
				}
				catch (Exception ex)
				{
					ErrorMessage.ShowErrorMessage("READ_SETTING_ERROR", ErrorCode.DeserializeBoard, ex, info.BoardFileName);
				}
			}

			if (_boards.Count == 0)
			{
				AddBoard(CreateNewBoard());
			}
			Board current = _boards.FirstOrDefault(b => b.Guid == currentBoardGuid && !b.IsHidden);
			SetCurrentBoard(current ?? _boards.FirstOrDefault(b => !b.IsHidden) ?? _boards[0]);
		}

		#endregion Making boards

		#region Adding and removing

		/// <summary>
		/// Adds a board at the end of the boards (it becomes current only when there is none).
		/// </summary>
		public void AddBoard(Board board)
		{
			if (_boards.Contains(board))
			{
				return;
			}
			Panel parent = board.Parent as Panel;
			if (parent != null)
			{
				parent.Children.Remove(board);
			}
			_boards.Add(board);
			board.UpdateAutoSyncTimer();
			dummyCanvas.Children.Add(board);

			BoardContextMenu menu = new BoardContextMenu(this, board, false);
			board.ContextMenu = menu;
			board.ContextMenuOpening += menu.OnContextMenuOpening;

			_changedBoards.Add(board);
			if (!board.IsHidden)
			{
				_taskbarThumbnails.AddBoard(board);
			}
			if (BoardAdded != null)
			{
				BoardAdded(board, null);
			}
			if (_currentBoard == null)
			{
				SetCurrentBoard(board);
			}
			SettingChanged();
		}

		/// <summary>
		/// Asks, then removes the board to the recycle bin; an Evernote board is deleted with its
		/// notebook.
		/// </summary>
		public void AskAndRemoveBoard(Board board)
		{
			HideToolList();
			if (AppMessage.AppMessageBox("ASK_DELETE_BOARD", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}
			if (board.IsEvernoteBoard())
			{
				if (board.EvernoteBoardGadget != null)
				{
					board.EvernoteBoardGadget.OnDeleteBoard();
				}
				RemoveBoard(board, false);
			}
			else
			{
				RemoveBoard(board, true);
			}
		}

		/// <summary>
		/// Takes a board off; toRecycleBin keeps it in the recycle bin (the oldest ones beyond
		/// Globals.MAX_RECYCLED_BOARDS are deleted), otherwise its folder is deleted.
		/// </summary>
		public void RemoveBoard(Board board, bool toRecycleBin)
		{
			int index = _boards.IndexOf(board);
			if (index < 0)
			{
				return;
			}
			if (board == _currentBoard)
			{
				CloseToolOnToolbar();
				Board next = _boards.Skip(index + 1).Concat(_boards.Take(index)).FirstOrDefault(b => !b.IsHidden);
				if (next != null)
				{
					SetCurrentBoard(next);
				}
			}
			if (toRecycleBin)
			{
				SerializeSingleBoard(board, false);
			}
			_boards.Remove(board);
			board.UpdateAutoSyncTimer();
			_changedBoards.Remove(board);
			_previewsToUpdate.Remove(board);
			Panel parent = board.Parent as Panel;
			if (parent != null)
			{
				parent.Children.Remove(board);
			}
			BoardContextMenu menu = board.ContextMenu as BoardContextMenu;
			if (menu != null)
			{
				board.ContextMenuOpening -= menu.OnContextMenuOpening;
				menu.Close();
				board.ContextMenu = null;
			}
			_taskbarThumbnails.RemoveBoardFromTaskbarThumbnail(board);
			if (board.IsEvernoteBoard())
			{
				_evernoteBoardMain.EvernoteBoardRemoved(board);
			}
			if (board == MarketPlaceBoard)
			{
				MarketPlaceBoard = null;
			}

			if (toRecycleBin)
			{
				_recycleBinBoards.Insert(0, CreateBoardInfo(board));
				while (Globals.MAX_RECYCLED_BOARDS < _recycleBinBoards.Count)
				{
					DeleteRecycledBoard(_recycleBinBoards[_recycleBinBoards.Count - 1]);
				}
			}
			else
			{
				board.Delete();
			}

			if (_currentBoard == board)
			{
				_currentBoard = null;
			}
			if (BoardRemoved != null)
			{
				BoardRemoved(board, null);
			}
			if (_boards.Count == 0)
			{
				AddBoard(CreateNewBoard());
			}
			else if (_currentBoard == null)
			{
				SetCurrentBoard(_boards[0]);
			}
			SerializeBoardsList();
		}

		void DeleteRecycledBoard(BoardInfo info)
		{
			_recycleBinBoards.Remove(info);
			try
			{
				string dir = GetBoardDirectory(info);
				if (dir != UserBoardsStorage.RootDir && Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		/// <summary>
		/// The recycle bin changed its list (a board restored or deleted).
		/// </summary>
		public void SetRecycleBinBoards(List<BoardInfo> infos)
		{
			_recycleBinBoards = infos;
			SerializeBoardsList();
		}

		/// <summary>
		/// The recycle bin keeps the boards it shows loaded here, out of sight.
		/// </summary>
		public void AddToDummyBoard(FrameworkElement element)
		{
			Panel parent = element.Parent as Panel;
			if (parent != null)
			{
				parent.Children.Remove(element);
			}
			dummyCanvas.Children.Add(element);
		}

		public void RemoveFromDummyBoard(UIElement element)
		{
			if (dummyCanvas.Children.Contains(element))
			{
				dummyCanvas.Children.Remove(element);
			}
		}

		/// <summary>
		/// A hidden board stays in the boards but is not shown, switched to or on the taskbar. The
		/// last board shown cannot be hidden.
		/// </summary>
		public void HideBoard(Board board, bool hide)
		{
			if (board.IsHidden == hide || !_boards.Contains(board))
			{
				return;
			}
			if (hide && _boards.Count(b => !b.IsHidden) <= 1)
			{
				return;
			}
			if (hide && board == _currentBoard)
			{
				SetCurrentBoard(GetBoardByOffset(1));
			}
			board.IsHidden = hide;
			_taskbarThumbnails.ShowBoardTaskbarThumbnail(board, !hide);
			if (BoardHidden != null)
			{
				BoardHidden(board, hide);
			}
			SerializeBoardsList();
		}

		/// <summary>
		/// Moves a board to the given place in the boards.
		/// </summary>
		public void ChangeBoardOrder(Board board, int index)
		{
			int oldIndex = _boards.IndexOf(board);
			if (oldIndex < 0)
			{
				return;
			}
			_boards.RemoveAt(oldIndex);
			index = Math.Max(0, Math.Min(index, _boards.Count));
			_boards.Insert(index, board);
			_taskbarThumbnails.ChangeBoardOrder(board, Math.Min(oldIndex, index));
			if (BoardOrderChanged != null)
			{
				BoardOrderChanged(board, index);
			}
			SerializeBoardsList();
		}

		/// <summary>
		/// Writes the board to an archive (.tbb) the user names.
		/// </summary>
		public void ArchiveBoard(Board board)
		{
			HideToolList();
			Window window = LocalApp.GetMainWindow();
			var dialog = new Microsoft.Win32.SaveFileDialog();
			dialog.Filter = App.GetArchiveFileFilter();
			dialog.DefaultExt = Globals.ARCHIVE_EXT;
			string label = board.GetLabel();
			dialog.FileName = string.IsNullOrEmpty(label) ? Path.GetFileNameWithoutExtension(board.FileName) : string.Join("_", label.Split(Path.GetInvalidFileNameChars()));
			if (dialog.ShowDialog(window) != true)
			{
				return;
			}
			// The archive is made from the saved board.
			SerializeSingleBoard(board, false);
			ArchiveWriter writer = new ArchiveWriter();
			writer.InitializeProgressBar(window);
			writer.Archive(board, dialog.FileName);
		}

		/// <summary>
		/// Opens a board someone shared (the share setting dialog).
		/// </summary>
		public void OpenSharedBoard()
		{
			HideToolList();
			if (CheckAddSharedBoard())
			{
				ShareManager.OpenSharedBoard(this);
			}
		}

		#endregion Adding and removing

		#region Switching

		public void SetCurrentBoard(Board board)
		{
			SetCurrentBoard(board, AnimationDirection.None);
		}

		/// <summary>
		/// Shows the board. With a direction the boards slide (BoardSwipeAnimation, which comes
		/// back here without one): Left brings the board in from the right, Right from the left.
		/// </summary>
		internal void SetCurrentBoard(Board board, AnimationDirection direction)
		{
			if (board == null || !_boards.Contains(board))
			{
				return;
			}
			if (board == _currentBoard)
			{
				MoveBoardToDummyCanvas(board, false);
				return;
			}
			if (direction != AnimationDirection.None && BoardSwipeAnimation.IsAnimating)
			{
				// One switch at a time.
				return;
			}
			if (direction != AnimationDirection.None && _currentBoard != null && IsVisible)
			{
				BoardSwipeAnimation animation;
				if (direction == AnimationDirection.Left)
				{
					animation = new BoardSwipeAnimation(this, _currentBoard, GetBoardByOffset(-1), board, new Point());
					animation.StartSwitchAnimation(-1, board);
				}
				else
				{
					animation = new BoardSwipeAnimation(this, _currentBoard, board, GetBoardByOffset(1), new Point());
					animation.StartSwitchAnimation(1, board);
				}
				return;
			}

			CloseToolOnToolbar();
			Board previous = _currentBoard;
			if (previous != null)
			{
				MoveBoardToDummyCanvas(previous, true);
				previous.OnBoardDeselected(board);
			}
			if (board.IsDeserializeDelaying)
			{
				board.DeserializeDelayed();
			}
			_currentBoard = board;
			MoveBoardToDummyCanvas(board, false);
			SetBoardBackgroundBrush(board.BorderBackground);
			board.OnBoardSelected(previous);
			board.FocusBoard();

			_taskbarThumbnails.SetActive(board);
			UpdateToolbarButtons();
			if (CurrentBoardChanged != null)
			{
				CurrentBoardChanged(board, previous);
			}
			SettingChanged();
		}

		/// <summary>
		/// With toDummy the board leaves canvasBase for the hidden canvas, otherwise it comes to
		/// canvasBase.
		/// </summary>
		public void MoveBoardToDummyCanvas(Board board, bool toDummy)
		{
			Panel to = toDummy ? (Panel)dummyCanvas : canvasBase;
			if (board.Parent == to)
			{
				return;
			}
			Panel from = board.Parent as Panel;
			if (from != null)
			{
				from.Children.Remove(board);
			}
			to.Children.Add(board);
			Canvas.SetLeft(board, 0);
			Canvas.SetTop(board, 0);
		}

		/// <summary>
		/// The board offset places from the current one among the boards shown, going round.
		/// </summary>
		public Board GetBoardByOffset(int offset)
		{
			List<Board> shown = _boards.Where(b => !b.IsHidden || b == _currentBoard).ToList();
			if (shown.Count == 0)
			{
				return _currentBoard;
			}
			int index = Math.Max(0, shown.IndexOf(_currentBoard));
			int count = shown.Count;
			return shown[((index + offset) % count + count) % count];
		}

		public void SwitchToNextBoard()
		{
			Board next = GetBoardByOffset(1);
			if (next != _currentBoard)
			{
				SetCurrentBoard(next, AnimationDirection.Left);
			}
		}

		public void SwitchToPrevBoard()
		{
			Board previous = GetBoardByOffset(-1);
			if (previous != _currentBoard)
			{
				SetCurrentBoard(previous, AnimationDirection.Right);
			}
		}

		/// <summary>
		/// Interop.WM_SWITCH_BOARD: shows the board of that index.
		/// </summary>
		public void SwitchBoard(int index)
		{
			if (0 <= index && index < _boards.Count && !_boards[index].IsHidden)
			{
				SetCurrentBoard(_boards[index]);
			}
		}

		#endregion Switching

		#region Look

		/// <summary>
		/// The frame around the board shows the board's background.
		/// </summary>
		public void SetBoardBackgroundBrush(Brush brush)
		{
			boardBorder.Background = brush;
		}

		/// <summary>
		/// color is a brush name of App.xaml (bg_color_N) or a colour (#AARRGGBB).
		/// </summary>
		public void SetBoardBackgroundColor(Board board, string color)
		{
			board.SetBorderBackgroundResourceName(color, true);
			if (BoardColorChanged != null)
			{
				BoardColorChanged(board, color);
			}
			_taskbarThumbnails.Update(board);
		}

		public void SetCurrentBoardBackgroundColor(string color)
		{
			if (_currentBoard != null)
			{
				SetBoardBackgroundColor(_currentBoard, color);
			}
		}

		#endregion Look

		#region Board events

		void board_BoardUpdated(Board board, object param)
		{
			if (!_boards.Contains(board))
			{
				return;
			}
			_changedBoards.Add(board);
			SettingChanged();

			_previewsToUpdate.Add(board);
			if (_previewTimer == null)
			{
				_previewTimer = new DispatcherTimer();
				_previewTimer.Interval = TimeSpan.FromMilliseconds(Globals.UPDATE_PREVIEW_DELAY);
				_previewTimer.Tick += previewTimer_Tick;
			}
			_previewTimer.Stop();
			_previewTimer.Start();
		}

		void previewTimer_Tick(object sender, EventArgs e)
		{
			_previewTimer.Stop();
			foreach (Board board in _previewsToUpdate.ToList())
			{
				_previewsToUpdate.Remove(board);
				if (BoardPreviewUpdated != null)
				{
					BoardPreviewUpdated(board, null);
				}
				_taskbarThumbnails.Update(board);
			}
			_taskbarThumbnails.Invalidate();
		}

		/// <summary>
		/// True when something draws the boards' previews (the boards list is open).
		/// </summary>
		public bool IsBoardPreviewUpdatedRegistered()
		{
			return BoardPreviewUpdated != null;
		}

		/// <summary>
		/// A gadget asked for, or dropped, the notify mark: the board's taskbar thumbnail and the
		/// program's taskbar button show it.
		/// </summary>
		void board_NotifyChanged(Board board, object param)
		{
			bool anyBoard = _boards.Any(b => b.IsNotifying);
			_taskbarThumbnails.ShowNotifyIcon(board, board.IsNotifying, anyBoard, board.IsEvernoteBoard());
		}

		/// <summary>
		/// The taskbar asked for the icon of the marketplace board's thumbnail: its picture is
		/// taken again for the next peek.
		/// </summary>
		public void OnTaskbarThumbnailGetIcon(Board board)
		{
			board.IsCaptureChanged = true;
		}

		#endregion Board events
	}
}
