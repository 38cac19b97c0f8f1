using System;
using System.Windows;
using System.Windows.Input;
using BulletinBoard.EvernoteBoard;

namespace BulletinBoard.Input
{
	/// <summary>
	/// A gesture that starts on the board background (no gadget under it). BoardTouchFactory has
	/// already deselected the gadgets. A finger that moves mostly sideways drags the boards to
	/// switch to the next or previous one; on a note grid, one that moves mostly up or down scrolls
	/// the grid. The mouse only deselects.
	/// </summary>
	class BoardBackgroundTouch : IBoardTouch
	{
		/// <summary>
		/// One axis must lead the other by more than this, as for an item's board swipe.
		/// </summary>
		const double DIRECTION_RATIO = 2;

		Board _board;
		bool _isTouch;
		Point _mouseDownPosition;
		/// <summary>
		/// Set once the move has gone past a tap: after that the gesture keeps what it became.
		/// </summary>
		bool _isDecided;
		BoardSwipeAnimation _boardSwipeAnimation;
		NoteGridViewer _scrollingGridViewer;
		bool _isCaptured;

		public BoardBackgroundTouch(Board board, bool isTouch, int stylusId)
		{
			_board = board;
			_isTouch = isTouch;
		}

		public void OnMouseDown(object sender, InputEventArgs e, Point pointOnBoard, int stylusId)
		{
			_mouseDownPosition = pointOnBoard;
		}

		public void OnMouseMove(object sender, InputEventArgs e, Point pointOnBoard, int stylusId)
		{
			if (!_isTouch)
			{
				return;
			}
			if (!_isDecided)
			{
				Vector move = pointOnBoard - _mouseDownPosition;
				if (move.Length < ItemTouch.TAP_LEN)
				{
					return;
				}
				_isDecided = true;
				// Two fingers resize the board instead (BoardBackgroundDualTouch).
				if (BoardInputHandler.IsMultiTouching)
				{
					return;
				}
				// Divide-by-zero avoided as in Flick.GetMouseMoveRatio.
				double xRatio = Math.Abs(move.X) / (Math.Abs(move.Y) + 0.0001);
				double yRatio = Math.Abs(move.Y) / (Math.Abs(move.X) + 0.0001);
				if (DIRECTION_RATIO < xRatio)
				{
					MyDebug.WriteLine("BoardBackgroundTouch: board swipe");
					_boardSwipeAnimation = new BoardSwipeAnimation(_board.Main, _board, _board.Main.GetBoardByOffset(-1), _board.Main.GetBoardByOffset(1), _mouseDownPosition);
				}
				else if (DIRECTION_RATIO < yRatio && _board.IsGridLayout())
				{
					MyDebug.WriteLine("BoardBackgroundTouch: grid scroll");
					_scrollingGridViewer = _board.EvernoteBoardGadget.NoteGridViewer;
					_scrollingGridViewer.StartTouchScroll();
				}
				else
				{
					return;
				}
				MouseStylusCapture.Capture(_board, !_isTouch);
				_isCaptured = true;
			}

			if (_boardSwipeAnimation != null)
			{
				_boardSwipeAnimation.SetLeft(pointOnBoard.X - _mouseDownPosition.X);
			}
			else if (_scrollingGridViewer != null)
			{
				_scrollingGridViewer.TouchScroll(pointOnBoard.Y - _mouseDownPosition.Y);
			}
		}

		/// <summary>
		/// A swipe ends in its animation (switch or back), even when canceled; a grid scroll
		/// ends with its inertia.
		/// </summary>
		public void OnMouseUp(object sender, InputEventArgs e, Point pointOnBoard, int stylusId, bool canceled)
		{
			if (_boardSwipeAnimation != null)
			{
				_boardSwipeAnimation.StartAnimation();
				_boardSwipeAnimation = null;
			}
			else if (_scrollingGridViewer != null)
			{
				_scrollingGridViewer.StopTouchScroll();
				_scrollingGridViewer = null;
			}
			if (_isCaptured)
			{
				MouseStylusCapture.ReleaseCapture(!_isTouch);
				_isCaptured = false;
			}
		}

		/// <summary>
		/// Always null: the background holds no gadget.
		/// </summary>
		public GadgetBase SelectedGadget
		{
			get { return null; }
		}
	}
}
