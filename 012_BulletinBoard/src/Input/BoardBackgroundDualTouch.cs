/*
 * Resizes the board window with two fingers on its background. The constructor records both touch
 * points in screen coordinates, their distance and midpoint, and the visible board rectangle. The
 * first down event starts a resize session and a 20 ms timer; moves only store the matching
 * finger's latest screen position and set a flag, and each tick turns the stored positions into
 * one new rectangle. The up event ends resizing, stops the timer and forgets the lifted finger's
 * id.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.Input
{
	class BoardBackgroundDualTouch : IBoardTouch
	{
		/// <summary>
		/// Stored in place of a lifted finger's id, so its later events match neither finger.
		/// </summary>
		private const int INVALID_STYLUS_ID = -1;

		private const double MIN_DIS = 10;

		private const int TIMER_INTERVAL = 20;

		Board _board;

		int _stylusId1;

		int _stylusId2;

		Point _downPosition1;
		Point _downPosition2;

		Point _curPosition1;
		Point _curPosition2;

		System.Windows.Point _initialTouchPosition;
		System.Windows.Vector _initialVec;
		System.Windows.Vector _initialVecUnit;
		double _initialTouchDistance;
		System.Windows.Rect _initialBoardRect;
		System.Windows.Point _initialBoardCenter;
		ResizeBoard _resizeBoard;

		private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Set by moves and cleared by the timer, so a tick without new input leaves the rectangle
		/// alone.
		/// </summary>
		private bool _isPositionChanged = false;

		public BoardBackgroundDualTouch(Board board, int stylusId1, Point downPosition1, int stylusId2, Point downPosition2)
		{
			_board = board;
			_resizeBoard = _board.Main.ResizeBoard;

			_stylusId1 = stylusId1;
			_downPosition1 = board.PointToScreen(downPosition1);

			_stylusId2 = stylusId2;
			_downPosition2 = board.PointToScreen(downPosition2);

			_curPosition1 = _downPosition1;
			_curPosition2 = _downPosition2;

			_initialVec = _downPosition2 - _downPosition1;
			_initialVecUnit = _initialVec;
			_initialVecUnit.Normalize();

			_initialTouchDistance = _initialVec.Length;
			// Midpoint between the fingers; each tick keeps this point at the same relative place
			// on the board.
			_initialTouchPosition = _downPosition1 + (_initialVec / 2);

			_initialBoardRect = _board.Main.VisibleWindowRect;
			_initialBoardCenter = new Point(_initialBoardRect.Left + _initialBoardRect.Width / 2.0, _initialBoardRect.Top + _initialBoardRect.Height / 2.0);
			MyDebug.WriteLine("Visible rect ({0}), Center ({1})", _initialBoardRect, _initialBoardCenter);
			MyDebug.WriteLine("Pos ({0}) ({1})", _curPosition1, _curPosition2);

			_timer.Tick += new EventHandler(timer_Tick);
			_timer.Interval = BoardBackgroundDualTouch.TIMER_INTERVAL;
		}

		private System.Windows.Point TranslateToScreen(Point pointOnBoard)
		{
			return _board.PointToScreen(pointOnBoard);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			if (_isPositionChanged)
			{
				if (_resizeBoard.IsResizing)
				{
					var vec = _curPosition2 - _curPosition1;
					var dis = vec.Length;
					Point curTouchPosition = _curPosition1 + (vec / 2);

					Point topLeftCorner;
					System.Windows.Size newSize;

					// Width grows by the change in finger distance, not its ratio, and is clamped
					// at zero; height keeps the initial aspect ratio. Example: a 400x300 board
					// whose fingers spread from 100 to 200 pixels apart becomes 500x375.
					double width = Math.Max(0, _initialBoardRect.Width + (dis - _initialTouchDistance));
					double height = width * _initialBoardRect.Height / _initialBoardRect.Width;
					newSize = new System.Windows.Size(width, height);

					Vector baseToTouch = _initialTouchPosition - _initialBoardCenter;
					Vector baseToTouchNew = baseToTouch * width / _initialBoardRect.Width;
					// Example: with the board centered at (300,250) and the first midpoint also
					// there, the offset is zero, so a current midpoint of (300,250) and size
					// 500x375 give a top-left of (50,62.5).
					topLeftCorner = curTouchPosition - baseToTouchNew - new System.Windows.Vector(width / 2, height / 2);

					var rect = new System.Windows.Rect(topLeftCorner, newSize);
					_resizeBoard.SetBoardRect(rect.Left, rect.Top, rect.Width, rect.Height);
					MyDebug.WriteLine("Pos ({0}) ({1}) Dis {2}, {3}", _curPosition1, _curPosition2, _initialTouchDistance, dis);
					MyDebug.WriteLine("New rect ({0})", rect);
				}
				_isPositionChanged = false;
			}
		}

		public void OnMouseDown(object sender, InputEventArgs e, Point pointOnBoard, int stylusId)
		{
			// A maximized board is not resized, and a session already running is not restarted by
			// another down event.
			if (_resizeBoard.IsMaximized == false)
			{
				if (_resizeBoard.IsResizing == false)
				{
					_resizeBoard.StartResizing();
					_timer.Start();
				}
			}

			MouseStylusCapture.Capture(_board, false);
		}

		public void OnMouseMove(object sender, InputEventArgs e, Point pointOnBoard, int stylusId)
		{
			if (_resizeBoard.IsResizing == false)
				return;

			// ResizeWindow가 없거나 Hide되어 있는 상태면 이동을 무시한다.
			if (_resizeBoard.ResizeWindow == null || _resizeBoard.ResizeWindow.IsVisible == false || _resizeBoard.ResizeWindow.IsInitialized == false)
			{
				MyDebug.WriteLine("ResizeWindow is hidden");
				return;
			}

			var stylusEventArgs = (StylusEventArgs)e;
			var posOnResizeWindow = stylusEventArgs.GetPosition(_resizeBoard.ResizeWindow);
			var posOnScreen = _resizeBoard.ResizeWindow.PointToScreen(posOnResizeWindow);

			// Points outside the resize window's bounds are dropped, leaving both stored finger
			// positions unchanged.
			if ((_resizeBoard.ResizeWindow.Left <= posOnScreen.X) && (posOnScreen.X <= (_resizeBoard.ResizeWindow.Left + _resizeBoard.ResizeWindow.Width))
				&& (_resizeBoard.ResizeWindow.Top <= posOnScreen.Y) && (posOnScreen.Y <= (_resizeBoard.ResizeWindow.Top + _resizeBoard.ResizeWindow.Height)))
			{
				if (stylusId == _stylusId1)
				{
					// An unchanged position returns early, so no update is flagged for the next
					// tick.
					var vecToPoint = _curPosition1 - posOnScreen;
					if (vecToPoint.Length == 0)
						return;

					_curPosition1 = posOnScreen;
				}
				else if (stylusId == _stylusId2)
				{
					var vecToPoint = _curPosition2 - posOnScreen;
					if (vecToPoint.Length == 0)
						return;

					_curPosition2 = posOnScreen;
				}

				_isPositionChanged = true;
			}
		}

		public void OnMouseUp(object sender, InputEventArgs e, Point pointOnBoard, int stylusId, bool canceled)
		{
			MouseStylusCapture.ReleaseCapture(false);

			// Stopping the timer here drops any stored move that a tick has not yet applied.
			if (_resizeBoard.IsResizing)
			{
				_resizeBoard.EndResizing();

				_timer.Stop();
			}

			// 이미 BoardBackground로 넘어온 경우를 대비해서
			if (_stylusId1 == stylusId)
			{
				_stylusId1 = INVALID_STYLUS_ID;
			}
			else if (_stylusId2 == stylusId)
			{
				_stylusId2 = INVALID_STYLUS_ID;
			}

		}

		/// <summary>
		/// Two-finger background resizing never selects a gadget.
		/// </summary>
		public GadgetBase SelectedGadget
		{
			get
			{
				return null;
			}
		}
	}
}
