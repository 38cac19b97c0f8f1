/*
 * Handles a single touch or mouse press on a board gadget and turns it into one of several
 * gestures: a flick, a board swipe, a grid scroll, a drag, a resize or rotate, or a tap or double
 * tap. OnMouseDown only records the press. OnMouseMove feeds the flick tracker until it reports a
 * drag, then runs DoMouseDown once to pick the mode and queues moves for a 20 ms timer that calls
 * ProcessMouseMove. OnMouseUp finishes the active mode, detects taps against the static
 * LastTapInfo, and pushes one undo command for finished drags and edge resizes. Dragging off the
 * window or onto the boards list hands the gesture to DoDragDrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using BulletinBoard.Gadget;
using System.ComponentModel;

using System.Windows.Threading;
using System.Threading;
using BulletinBoard.Vega;
using BulletinBoard.Undo;
using BulletinBoard.EvernoteBoard;

namespace BulletinBoard.Input {
	/// <summary>
	/// Each instance is bound to the board, stylus, gadget, edge and drag flag given to its
	/// constructor, and keeps per-press state in the fields below.
	/// </summary>
	class ItemTouch : IBoardTouch {

		/// <summary>
		/// Non-null only while the press has become a horizontal board swipe. OnMouseMove and
		/// OnMouseUp test it first.
		/// </summary>
		BoardSwipeAnimation _boardSwipeAnimation;
		/// <summary>
		/// Non-null only while the press has become a vertical grid scroll. It is checked right
		/// after the swipe animation.
		/// </summary>
		NoteGridViewer _scrollingGridViewer;
		/// <summary>
		/// Makes DoMouseDown run at most once per press. OnMouseDown resets it, and OnMouseUp reads
		/// it to tell a deferred selection from a real drag or resize.
		/// </summary>
		bool _isDoMouseDownCalled;

		public ItemTouch(Board board, bool isTouch, int stylusId, GadgetBase selectedGadget, ResizeEdge selectedEdge, bool isDrag) {
			_board = board;
			_isTouch = isTouch;
			_stylusId = stylusId;
			_selectedGadget = selectedGadget;
			_selectedEdge = selectedEdge;
			_isDrag = isDrag;

			// Only touch input gets a Flick tracker. With the mouse, _flick stays null, so the
			// first move goes straight to DoMouseDown.
			if (isTouch) {
				int flickDuration = ITEM_FLICK_MAX_INTERVAL;
				// A positive ItemFlickDuration setting replaces the 500 ms default. Zero or a
				// negative value keeps the default.
				if (0 < VegaSettings.ItemFlickDuration) {
					flickDuration = VegaSettings.ItemFlickDuration;
				}
				_flick = new Flick(flickDuration, DOUBLE_TAP_LEN, 3);
				_flick.DragStartedByTimer += new Action(flick_DragStartedByTimer);
			}
			// A Windows Forms timer raises Tick on the UI thread's message loop. OnMouseMove only
			// sets _mouseMoved, so at most one ProcessMouseMove runs per 20 ms tick, using the
			// latest point.
			_timer = new System.Windows.Forms.Timer();
			_timer.Tick += new EventHandler(timer_Tick);
			_timer.Interval = TIMER_INTERVAL;
			_timer.Start();
			// Captured before DoMouseDown can select the gadget. The upward-flick unpin in
			// OnMouseUp therefore fires only for a gadget that was already selected when the press
			// began.
			_wasSelected = _selectedGadget.IsSelected;
		}

		/// <summary>
		/// The latest move is cached so timer_Tick and flick_DragStartedByTimer can replay it
		/// later.
		/// </summary>
		object _lastSender;
		InputEventArgs _lastEvent;
		Point _lastPointOnBoard;
		int _lastStylusId;
		bool _isProcessingMouseMove;
		bool _mouseMoved;
		/// <summary>
		/// Unpin window for an upward flick, relative to the gadget Position: under 30 px
		/// horizontally either way, under 150 px downward (any distance upward passes), and a flick
		/// shorter than 100 ms.
		/// </summary>
		const double FLICK_UNPIN_RANGE_WIDTH = 30;
		const double FLICK_UNPIN_RANGE_HEIGHT = 150;
		const int FLICK_UNPIN_DURATION = 100;	// 0.1 s
        
        /// <summary>
        /// Replays only the most recent move. Moves that arrive between ticks are dropped, and the
        /// flag is cleared after processing.
        /// </summary>
        void timer_Tick(object sender, EventArgs e) {
            if (_mouseMoved) {
				ProcessMouseMove(_lastSender, _lastPointOnBoard);
                _mouseMoved = false;
            }
		}

		/// <summary>
		/// Runs when the flick tracker decides, by its timer, that the held press is a drag. It
		/// picks the mode, then replays the last move if one was seen; _lastSender is still null
		/// when no move has arrived.
		/// </summary>
		private void flick_DragStartedByTimer() {
			DoMouseDown();
			if (_lastSender != null) {
				OnMouseMove(_lastSender, _lastEvent, _lastPointOnBoard, _lastStylusId);
			}
		}

		const int TIMER_INTERVAL = 20;
		const int ITEM_FLICK_MAX_INTERVAL = 500;

		/// <summary>
		/// TAP_LEN and TAP_INTERVAL define a tap (under 10 px and under 100 ms). DOUBLE_TAP_LEN
		/// also sets the flick tracker's distance and the margin around a gadget before a late drag
		/// starts.
		/// </summary>
		public const double TAP_LEN = 10;
		public const int TAP_INTERVAL = 100;
		public const double DOUBLE_TAP_LEN = 50;
		public const int DOUBLE_TAP_INTERVAL = 500;
		public const int TOOLTIP_DELAY = 700;

		/// <summary>
		/// Snapshots the board's selection and pushes each gadget's state. PushedState then serves
		/// as the base for corner rotate and scale and as the "before" state of the undo command.
		/// It runs after selection, so a gadget selected by this press is included.
		/// </summary>
		private void StoreSelectedGadgets() {
			// gadgetsをいっぺん退避せずに直接selectedGadgetsを再利用すると、戻る処理がおかしくなってしまう。
            _draggingGadgets = _board.GetSelectedGadgets();
			foreach (GadgetBase gadget in _draggingGadgets) {
				gadget.PushState();	// Store original state for undo & move gadgets.
			}
		}

        /// <summary>
        /// Record of one completed tap. It is compared with the next tap to detect a double tap.
        /// </summary>
        public class TapInfo {
            public int Timestamp;
            public GadgetBase Gadget;
            public Point PointOnBoard;
        }

		/// <summary>
		/// Static, so it is shared by all instances. A double tap can therefore span two separate
		/// presses, each with its own ItemTouch.
		/// </summary>
		public static TapInfo LastTapInfo { get; set; }
		/// <summary>
		/// When true, grid layouts skip the touch grid scroll in DoMouseDown and the vertical flick
		/// scroll in OnMouseUp.
		/// </summary>
		public bool IsGridTouchEmuration { get; set; }

		#region InputHandler members

		public GadgetBase SelectedGadget {
			get { return _selectedGadget; }
		}

		public int StylusId {
			get { return _stylusId; }
		}

		public bool IsTouch {
			get { return _isTouch; }
		}

		public Point DownPosition {
			get {
				return _mouseDownPosition;
			}
		}

		/// <summary>
		/// False until a DragItem exists and reports dragging. It stays false throughout resizing.
		/// </summary>
		public bool IsDragging {
			get {
				return null != _dragItem && _dragItem.IsDragging;
			}
		}

        public bool IsMultiSelection {
			get {
				// Queries the board on every call, so it reflects the current selection, not the
				// snapshot in DraggingGadgets.
				return 1 < _board.GetSelectedGadgets().Count;
			}
		}

        /// <summary>
        /// True whenever an edge was supplied, until OnMouseUp resets the edge to NONE.
        /// </summary>
        public bool IsResiaing {
			get {
				return _selectedEdge != ResizeEdge.NONE;
			}
		}

        /// <summary>
        /// Null until StoreSelectedGadgets runs during DoMouseDown.
        /// </summary>
        public List<GadgetBase> DraggingGadgets {
			get {
                return _draggingGadgets;
			}
		}

        /// <summary>
        /// Records the press without selecting or capturing anything. Selection waits for
        /// DoMouseDown on the first real move, or for OnMouseUp if there was none.
        /// </summary>
        public void OnMouseDown(object sender, InputEventArgs e, Point pointOnBoard, int stylusId) {
            MyDebug.WriteLine("OnMouseDown [{0}] wasSelected [{1}]", e.Source, _wasSelected);
			if (_flick != null) {
				_flick.Down(pointOnBoard, e.Timestamp, _board);
			}
			_mouseDownPosition = pointOnBoard;
			// Two clocks are kept: e.Timestamp is used for tap timing, and TickCount is compared
			// with the gadget's DoubleClickDeselectTime on the same clock.
			_mouseDownTime = e.Timestamp;
			_mouseDownTick = Environment.TickCount;
			_selectedGadget.OnMouseDown();
			_isDoMouseDownCalled = false;
            MyDebug.WriteLine("ItemTouch.OnMouseDown Captured [{0}] Keyboard.FocusedElement [{1}]", Mouse.Captured, Keyboard.FocusedElement);
		}

		/// <summary>
		/// Chooses the mode for this press once: board swipe, grid scroll, edge resize, or
		/// selection with an optional drag. Each chosen mode that captures input sets _isCaptured
		/// so OnMouseUp releases it.
		/// </summary>
		private void DoMouseDown() {
			if (_isDoMouseDownCalled) {
				return;
			}
			_isDoMouseDownCalled = true;

			// Board switching by dragging applies only to a single-finger touch on an unselected
			// gadget with the setting enabled.
			if (!BoardInputHandler.IsMultiTouching && VegaSettings.ItemDragBoardSwitch && _isTouch && !_selectedGadget.IsSelected) {
				Vector ratio = _flick.GetMouseMoveRatio();
				MyDebug.WriteLine("ItemTouch: DoMouseDown : ratio [{0}]", ratio);
				// A horizontal ratio above 2 chooses a board swipe. Otherwise, in a grid layout, a
				// vertical ratio above 2 chooses grid scrolling. Both return early, so nothing is
				// selected and no gadget states are pushed.
				if (2 < ratio.X) {
					MyDebug.WriteLine("ItemTouch: DoMouseDown : board swipe");
					// The animation gets the neighbouring boards at offsets -1 and +1, plus the
					// press point that OnMouseMove measures horizontal distance from.
					_boardSwipeAnimation = new BoardSwipeAnimation(_board.Main, _board, _board.Main.GetBoardByOffset(-1), _board.Main.GetBoardByOffset(1), _mouseDownPosition);
					MouseStylusCapture.Capture(_board, !IsTouch);
					_isCaptured = true;
					return;
				} else if (_board.IsGridLayout() && !IsGridTouchEmuration && 2 < ratio.Y) {
					MyDebug.WriteLine("ItemTouch: DoMouseDown : grid scroll");
					_scrollingGridViewer = _board.EvernoteBoardGadget.NoteGridViewer;
					_scrollingGridViewer.StartTouchScroll();
					MouseStylusCapture.Capture(_board, !IsTouch);
					_isCaptured = true;
					return;
				}
			}

			// Edge press. In a grid the viewer selects the gadget. Side and bottom edges call
			// SelectItem with false. Corner and scale edges keep the current selection, so
			// DragCornerMoved can rotate or scale every selected gadget together.
			if (_selectedEdge != ResizeEdge.NONE) {
				if (_board.IsGridLayout()) {
					_board.EvernoteBoardGadget.NoteGridViewer.SelectGadget(_selectedGadget);
				} else if (ResizeEdge.LEFT == _selectedEdge || ResizeEdge.RIGHT == _selectedEdge || ResizeEdge.BOTTOM == _selectedEdge) {
					FrameworkElement element = _selectedGadget.GadgetElement;
					_board.SelectItem(element, false);
				}
				StoreSelectedGadgets();

				MyDebug.WriteLine("ClickEdge {0}, {1}", _selectedGadget, _selectedEdge);
				// _originalSize is the fixed base that DragBottomMoved and DragSideMoved add the
				// projected movement to on each move.
				_originalSize = _selectedGadget.GetSize();
				_originalAngle = _selectedGadget.Angle;
				_originalScale = _selectedGadget.Scale;
				_board.SetTop(_selectedGadget);
				// Capture goes to the gadgets canvas so moves keep arriving after the pointer
				// leaves the gadget.
				MouseStylusCapture.Capture(_board.GadgetsCanvas, !IsTouch);
				_isCaptured = true;
			} else {
				// With _isDrag the DragItem is created before selection, starting from the press
				// position rather than the current point.
				if (_isDrag) {
					StartDragging(_mouseDownPosition);
				}
				SelectSelectedGadget();
				StoreSelectedGadgets();
			}
		}

		/// <summary>
		/// Handles three cases: an unselectable gadget is left alone; an unselected gadget is
		/// selected through the grid viewer or the board, with Ctrl adding to the selection; a
		/// selected gadget is raised and kept selected.
		/// </summary>
		private void SelectSelectedGadget() {
			if (!_selectedGadget.IsSelected) {
				if (_selectedGadget.CanNotSelect) {
					MyDebug.WriteLine("Click gadget [{0}] CanNotSelect", _selectedGadget);
					return;
				} else {
                    MyDebug.WriteLine("Click gadget [{0}]", _selectedGadget);
					if (_board.IsGridLayout()) {
						_board.EvernoteBoardGadget.NoteGridViewer.SelectGadget(_selectedGadget);
					} else {
						_board.SelectItem(_selectedGadget.GadgetElement, WpfUtility.IsCtrlKeyDown());
					}
					// SelectItemでkeyboard focusがつくので、tooltipが表示されなくなってしまう。
					int initialShowDelay = ToolTipService.GetInitialShowDelay(_selectedGadget);
					ToolTipService.SetInitialShowDelay(_selectedGadget, 0);
					ToolTipService.SetInitialShowDelay(_selectedGadget, initialShowDelay);
					return;
				}
			} else {
                MyDebug.WriteLine("Click selected gadget [{0}]", _selectedGadget);
				// The selection set is left unchanged, so a multi-selection can be dragged by any
				// member.
				_board.SetTop(_selectedGadget);
				_selectedGadget.IsSelected = true;
				return;
			}
		}

		/// <summary>
		/// DragItem works in its own parent's coordinates, so the point is translated from the
		/// gadgets canvas first. The bool passed is true for mouse input.
		/// </summary>
		private void StartDragging(Point pointOnBoard) {
			_dragItem = new DragItem(_board, !IsTouch);
			_dragItem.SetArea(_board.Main.boardBorder);
			_dragItem.OnMouseLeftButtonDownOnElement(_selectedGadget.GadgetElement, _board.GadgetsCanvas.TranslatePoint(pointOnBoard, _dragItem.Parent));
		}

        /// <summary>
        /// The cached values are updated before any branch so that timers replay the newest move.
        /// </summary>
        public void OnMouseMove(object sender, InputEventArgs e, Point pointOnBoard, int stylusId) {
			_lastSender = sender;
			_lastEvent = e;
            _lastPointOnBoard = pointOnBoard;
            _lastStylusId = stylusId;

			// Swipe follows the horizontal distance from the press. For example, a press at x=100
			// and a pointer at x=40 give SetLeft(-60).
			if (_boardSwipeAnimation != null) {
				double distance = pointOnBoard.X - _mouseDownPosition.X;
				_boardSwipeAnimation.SetLeft(distance);
			} else if (_scrollingGridViewer != null) {
				double distance = pointOnBoard.Y - _mouseDownPosition.Y;
				_scrollingGridViewer.TouchScroll(distance);
			} else  {
				// While the flick tracker has not declared a drag, each move only feeds it and
				// returns. No selection or mode choice happens until it does.
				if (_flick != null && !_flick.IsDragging) {
					_flick.Move(pointOnBoard, e.Timestamp);
					if (!_flick.IsDragging) {
						return;
					}
				}
				DoMouseDown();
				// Without an edge and without a DragItem (no _isDrag), a drag starts late once the
				// pointer leaves the gadget plus a margin. The drag is anchored at the press
				// position.
				if (_selectedEdge == ResizeEdge.NONE && null == _dragItem) {
					Point pointOnGadget = _board.GadgetsCanvas.TranslatePoint(pointOnBoard, _selectedGadget.GadgetElement);
					Size size = WpfUtility.GetSafeSize(_selectedGadget.GadgetElement);
					if (0 < size.Width && 0 < size.Height) {
						// The 50 board-pixel margin is converted to gadget units. At scale 2 it
						// becomes 25 local units.
						double margin = DOUBLE_TAP_LEN / _selectedGadget.Scale;
						bool inside = -margin < pointOnGadget.X && pointOnGadget.X < size.Width + margin && -margin < pointOnGadget.Y && pointOnGadget.Y < size.Height + margin;
						if (!inside) {
							StartDragging(_mouseDownPosition);
							DragItem_DragStart(sender);
						}
					}
				}
				// Otherwise the move is only flagged, and the next timer tick processes it.
				if (_timer == null) {
					ProcessMouseMove(sender, pointOnBoard);
				} else {
					_mouseMoved = true;
				}
			}
		}

        private void ProcessMouseMove(object sender, Point pointOnBoard) {
			// Guards against re-entry. DragDrop.DoDragDrop below runs a blocking modal loop that
			// keeps pumping messages, so timer ticks could call back into this method.
			if (_isProcessingMouseMove) {
				MyDebug.WriteLine("ProcessingMouseMove: ProcessingMouseMove");
				return;
			}
			_isProcessingMouseMove = true;
			try {
				if (null != _dragItem) {
					if (_dragItem.IsDragging) {
						_dragItem.OnMouseMove_Dragging(sender, _board.GadgetsCanvas.TranslatePoint(pointOnBoard, _dragItem.Parent));
						// Handing off to OLE drag and drop is skipped while multi-touching.
						if (!BoardInputHandler.IsMultiTouching) {
							if (!_board.Main.IsOnVislbleWindow(pointOnBoard)) {
								DoDragDropGadget();
							} else if (_board.Main.IsOnFullscreenBoardsList(pointOnBoard)) {
								DoDragDropToPreview();
							} else {
                                BulletinBoardMain main = _board.Main;
				                // If the pointer is strictly inside the boards button, the boards
				                // list opens, the button is checked, and a preview drag starts.
				                Point pointOnBoardsButton = _board.GadgetsCanvas.TranslatePoint(pointOnBoard, main.buttonBoards);
				                if (0 < pointOnBoardsButton.X && 0 < pointOnBoardsButton.Y && pointOnBoardsButton.X < main.buttonBoards.ActualWidth && pointOnBoardsButton.Y < main.buttonBoards.ActualHeight) {
                                    MyDebug.WriteLine("ProcessMouseMove: Mouse on boards button");
					                main.ShowBoardsList(false);
					                main.buttonBoards.IsChecked = true;
					                DoDragDropToPreview();
                                } else if (VegaSettings.IsHome && BoardTouchFactory.IsTouch && pointOnBoardsButton.Y < main.buttonBoards.ActualHeight) {
                                    MyDebug.WriteLine("ProcessMouseMove: DoDragDrop from Vega Home");
                                    DoDragDropGadget();
                                }
							}
						}
					} else if (_dragItem.OnMouseMove_TestDragStart(sender, _board.GadgetsCanvas.TranslatePoint(pointOnBoard, _dragItem.Parent))) {
						DragItem_DragStart(sender);
					}
				} else if (ResizeEdge.NONE != _selectedEdge) {
					// Side and bottom edges resize only _selectedGadget. Corner and scale edges go
					// to DragCornerMoved, which updates each gadget's resize edge itself.
					switch (_selectedEdge) {
						case ResizeEdge.BOTTOM:
							DragBottomMoved(pointOnBoard);
							_selectedGadget.UpdateResizeEdge();
							break;
						case ResizeEdge.LEFT:
							DragSideMoved(pointOnBoard, -1);
							_selectedGadget.UpdateResizeEdge();
							break;
						case ResizeEdge.RIGHT:
							DragSideMoved(pointOnBoard, +1);
							_selectedGadget.UpdateResizeEdge();
							break;
						case ResizeEdge.UPPERLEFT:
						case ResizeEdge.UPPERRIGHT:
						case ResizeEdge.LOWERLEFT:
						case ResizeEdge.LOWERRIGHT:
						case ResizeEdge.SCALE:
							DragCornerMoved(pointOnBoard);
							break;
					}
				}
			} catch(Exception excep) {
				MyDebug.WriteLine(excep);
			} finally {
				_isProcessingMouseMove = false;
			}
		}

		/// <summary>
		/// Relies on _draggingGadgets having been filled by StoreSelectedGadgets during
		/// DoMouseDown.
		/// </summary>
		private void DragItem_DragStart(object sender) {
            List<FrameworkElement> gadgetElements = new List<FrameworkElement>();
			foreach (GadgetBase gadget in _draggingGadgets) {
				gadgetElements.Add(gadget.GadgetElement);
			}
			_dragItem.DragStart(gadgetElements, sender);
		}

		public void OnMouseUp(object sender, InputEventArgs e, Point pointOnBoard, int stylusId, bool canceled) {
			// A swipe or grid scroll ends by finishing its animation or scroll, stopping the timer
			// and releasing capture. It returns before any tap or undo handling.
			if (_boardSwipeAnimation != null) {
				_boardSwipeAnimation.StartAnimation();
				_selectedGadget.OnMouseUp();
				if (null != _timer) {
					_timer.Stop();
				}
				if(_isCaptured) {
					MouseStylusCapture.ReleaseCapture(!IsTouch);
					_isCaptured = false;
				}
				return;
			} else if (_scrollingGridViewer != null) {
				_scrollingGridViewer.StopTouchScroll();
				_selectedGadget.OnMouseUp();
				if (null != _timer) {
					_timer.Stop();
				}
				if(_isCaptured) {
					MouseStylusCapture.ReleaseCapture(!IsTouch);
					_isCaptured = false;
				}
				return;
			}

			bool isEdgeDragged = false;
			bool flickProceeded = false;
			// The flick decision is made only if the tracker never turned the press into a drag.
			// Up supplies the final points and direction.
			if (_flick != null && !_flick.IsDragging) {
				_flick.Up(pointOnBoard, e.Timestamp);
				if (!_flick.IsDragging && !canceled) {
					// Flick gesture
					MyDebug.WriteLine("ItemTouch.OnMouseUp: Flick [{0}]", _flick.FlickDirection);
					// A right flick switches to the previous board and a left flick to the next.
					// Both consume the release.
					if (_flick.FlickDirection == FlickDirection.Right) {
						_board.Main.SwitchToPrevBoard();
						flickProceeded = true;
					} else if (_flick.FlickDirection == FlickDirection.Left) {
						_board.Main.SwitchToNextBoard();
						flickProceeded = true;
					} else if (_board.IsGridLayout() && !IsGridTouchEmuration) {
						// Vertical flick speed in a grid is 1000 × dy / Duration. For example, dy
						// = -200 px over 100 ms gives -2000. Duration must be positive, which
						// avoids division by zero. flickProceeded stays false here, so the release
						// continues.
						if ((_flick.FlickDirection == FlickDirection.Up || _flick.FlickDirection == FlickDirection.Down) && 0 < _flick.Duration) {
							const double FLICK_SCROLL_SCALE = 1000;
							double speedInPix = FLICK_SCROLL_SCALE * (_flick.UpPoint.Y - _flick.DownPoint.Y) / _flick.Duration;
							_board.EvernoteBoardGadget.NoteGridViewer.FlickVertical(speedInPix);
						}
					} else {
						// On a free layout an upward flick consumes the release even when the
						// unpin test fails. A downward flick consumes nothing.
						if (_flick.FlickDirection == FlickDirection.Up) {
							// Press point relative to the gadget Position. For example, a press at
							// (120,80) on a gadget at (100,20) gives (20,60), which passes both
							// range tests.
							Vector offsetOfMinus = DownPosition - _selectedGadget.Position;
							bool unpin = _wasSelected && Math.Abs(offsetOfMinus.X) < FLICK_UNPIN_RANGE_WIDTH && offsetOfMinus.Y < FLICK_UNPIN_RANGE_HEIGHT && _flick.Duration < FLICK_UNPIN_DURATION && _selectedGadget.IsPinVisible;
                            MyDebug.WriteLine("FlickUp : unpin [{0}] offset [{1}] duration [{2}] was selected [{3}]", unpin, offsetOfMinus, _flick.Duration, _wasSelected);
							if (unpin) {
								_board.UnpinSelectedGadgets(null);
							}
							flickProceeded = true;
						}
					}
				}
			}
			// Set when a drag finishes with a move. It keeps that release from also counting as a
			// tap.
			bool doNexVerticalFlick = false;
			if (!flickProceeded) {
				if (_isDoMouseDownCalled) {
					if (null != _dragItem) {
						// A true result means the drag really moved. Its final offset is applied
						// to every stored gadget, and isEdgeDragged is set so an undo command is
						// pushed. _dragItem is cleared either way.
						if (_dragItem.OnMouseLeftButtonUp(sender)) {
							FrameworkElement cursorItem;
							Vector offset;
							_dragItem.OnDragFinished(out cursorItem, out offset);
							isEdgeDragged = true;
							_board.MoveGadgets(_draggingGadgets, offset, false, false);
							doNexVerticalFlick = true;
						}
                        _dragItem = null;
                    } else {
						if (ResizeEdge.NONE != _selectedEdge) {
							isEdgeDragged = true;
						}
						foreach (GadgetBase gadget in _draggingGadgets) {
							_board.ChangePositionToFitInWindow(gadget);
						}
					}
				} else {
					// DoMouseDown never ran, so select now, unless a double-click deselect
					// happened later than 50 ms before this press. For example, with the press at
					// tick 10000, a deselect at 10020 gives 20 and the gadget is skipped; a
					// deselect at 9900 gives -100 and it is selected. afterDoubleClickTime is only
					// logged.
					int afterDoubleClickTime = Environment.TickCount - _selectedGadget.DoubleClickDeselectTime;
					int doubleClickToMouseDownTime = _selectedGadget.DoubleClickDeselectTime - _mouseDownTick;
                    MyDebug.WriteLine("OnMouseUp: DoMouseDown was not called. DoubleClickDeselectTime - mouseDownTick [{0}] timeAfterDoubleClick [{1}]", doubleClickToMouseDownTime, afterDoubleClickTime);
					if (-50 < doubleClickToMouseDownTime) {
                        MyDebug.WriteLine("OnMouseUp: Double tapped after mouse down. do not select.");
					} else {
						SelectSelectedGadget();
					}
				}
			}

			// Releases capture taken in DoMouseDown, before tap processing.
			if (_isCaptured) {
				MouseStylusCapture.ReleaseCapture(!IsTouch);
				_isCaptured = false;
			}

			Vector downToUp = (pointOnBoard - DownPosition);
			int timeInterval = e.Timestamp - _mouseDownTime;
			// For example, a movement of (6,8) has length 10, which is not under TAP_LEN, so it is
			// not a tap even when quick.
			bool isTap = downToUp.Length < TAP_LEN && timeInterval < TAP_INTERVAL;
			MyDebug.WriteLine("Is Tap [{0}] [{1}] ({2}) Interval [{3}]", isTap, downToUp.Length, downToUp, timeInterval);

			// A release counts as a tap only when not canceled, not on an edge, not consumed by a
			// flick, and not ending a drag.
			if (!canceled 
				&& _selectedEdge == ResizeEdge.NONE
				&& !flickProceeded
				&& isTap
				&& !doNexVerticalFlick
				) {

                if (IsTouch) {
					_selectedGadget.StartShowToolTipTimer(TOOLTIP_DELAY);
				}

				TapInfo currentTap = new TapInfo();
				currentTap.Gadget = _selectedGadget;
				currentTap.PointOnBoard = pointOnBoard;
				currentTap.Timestamp = e.Timestamp;
				// Mouse taps use the system double-click time and size. Touch taps use 500 ms and
				// 50 px. Both taps must hit the same gadget.
				if (null != LastTapInfo) {
					int dobuleTapInterval = System.Windows.Forms.SystemInformation.DoubleClickTime;
					double dobuleTapWidth = System.Windows.Forms.SystemInformation.DoubleClickSize.Width; // = 4 default
					double dobuleTapHeight = System.Windows.Forms.SystemInformation.DoubleClickSize.Height; // = 4 default
					if (IsTouch) {
						dobuleTapInterval = DOUBLE_TAP_INTERVAL;
						dobuleTapWidth = DOUBLE_TAP_LEN;
						dobuleTapHeight = DOUBLE_TAP_LEN;
					}
					int interval = currentTap.Timestamp - LastTapInfo.Timestamp;
					// Positions are compared in screen coordinates, so board transforms do not
					// change the distance test.
					Vector mouseMove = _board.PointToScreen(currentTap.PointOnBoard) - _board.PointToScreen(LastTapInfo.PointOnBoard);
					bool isDoubleTap = interval < dobuleTapInterval && Math.Abs(mouseMove.X) < dobuleTapWidth && Math.Abs(mouseMove.Y) < dobuleTapHeight && currentTap.Gadget == LastTapInfo.Gadget;
					MyDebug.WriteLine("IsDoubleTap [{0}] Mouse [{1}] Interval [{2}]", isDoubleTap, mouseMove, interval);
					if (isDoubleTap) {
						// If the board recorded a double click after the previous tap, that pair
						// is already handled and OnDoubleClick is not called again.
						if (LastTapInfo.Timestamp < _board.LastDoubleClickTimestamp) {
                            MyDebug.WriteLine("Double clicked last tap [{0}] double click [{1}]", LastTapInfo.Timestamp, _board.LastDoubleClickTimestamp);
						} else {
							MyDebug.WriteLine("OnDoubleClick - start");
							currentTap.Gadget.OnDoubleClick(_board.GadgetsCanvas.TranslatePoint(pointOnBoard, currentTap.Gadget.GadgetElement));
							MyDebug.WriteLine("OnDoubleClick - end");
						}
					}
				}
				// The current tap is stored even after a double tap, so a third quick tap pairs
				// with the second. Any non-tap release clears the chain.
				LastTapInfo = currentTap;
			} else {
				LastTapInfo = null;
			}

			_selectedGadget.OnMouseUp();
			// One undo command covers all stored gadgets. It pairs each PushedState from
			// StoreSelectedGadgets with the state saved now. Grid layouts push no command.
			if (isEdgeDragged && null != _draggingGadgets && !_board.IsGridLayout()) {
				List<GadgetBase.State> prevStates = new List<GadgetBase.State>();
				List<GadgetBase.State> nextStates = new List<GadgetBase.State>();
				foreach (GadgetBase gadget in _draggingGadgets) {
					prevStates.Add(gadget.PushedState);
					nextStates.Add(gadget.SaveState());
				}
				MyDebug.WriteLine("Finish drag edge {0} Items {1}", _selectedEdge, nextStates.Count);
				_board.PushUndoCommand(new GadgetStateUndoCommand(_board, prevStates, nextStates));
			}
			// Resetting the edge makes IsResiaing false once the release is done.
			_selectedEdge = ResizeEdge.NONE;
			if (null != _timer) {
				if (_timer.Enabled) {
					_timer.Stop();
				}
			}
		}

		#endregion

		#region BoardDragDrop members

		bool _cancelDrag;

		/// <summary>
		/// Moves the in-board drag into an OLE drag. The drag visual is hidden and board drops are
		/// disabled. If the pointer re-enters the board border (or, when allowed, the boards
		/// button), _cancelDrag is set, the OLE drag is canceled, and the in-board drag resumes.
		/// </summary>
		private void DoDragDrop(object data, DragDropEffects allowedEffects, bool cancelOnBoardsButton) {
			try {
				_dragItem.Show(false);
				_board.EnableDrop = false;
				_cancelDrag = false;

				// Handlers are removed in finally with new delegate instances. This works because
				// delegates with the same target and method compare equal.
				_board.BoardBorder.DragEnter += new DragEventHandler(BoardBorder_DragEnter);
				_board.BoardBorder.QueryContinueDrag += new QueryContinueDragEventHandler(BoardBorder_QueryContinueDrag);
				if (cancelOnBoardsButton) {
					_board.Main.buttonBoards.DragEnter += new DragEventHandler(buttonBoards_DragEnter);
					_board.Main.buttonBoards.AllowDrop = true;
				}

				// Capture state is pushed because the OLE drag takes over the pointer. It is
				// popped when the drag is canceled and cleared otherwise.
				MouseStylusCapture.PushState();

                MyDebug.WriteLine("DoDragDrop -- Start : board [{0}]", _board);
				// Blocks until the drop or cancel. A true _cancelDrag afterwards means the pointer
				// came back, so the visual is shown and capture is restored.
				DragDropEffects effect = DragDrop.DoDragDrop(_board, data, allowedEffects);
                MyDebug.WriteLine("DoDragDrop -- End : [{0}] Canceled [{1}] board [{2}] dragItem [{3}]", effect, _cancelDrag, _board, _dragItem);

                // なぜか、Altが押されていると、DoDragDropが終了してしまう。
                // このときの動作はvanishが設定されているときなのでキャンセルを利用する。

				if (_cancelDrag) {
					_dragItem.Show(true);
					MouseStylusCapture.PopState();
					return;
				} else {
					// A completed OLE drag ends the in-board drag for good, so the release path in
					// OnMouseUp finds no DragItem.
					if (null != _dragItem) {
						_dragItem.CancelDrag();
						_dragItem.ReleaseCapture();
						_dragItem = null;
					}
					MouseStylusCapture.ClearState();
				}
			} catch (Exception e) {
				MyDebug.WriteLine(e);
			} finally {
				_board.BoardBorder.DragEnter -= new DragEventHandler(BoardBorder_DragEnter);
				_board.BoardBorder.QueryContinueDrag -= new QueryContinueDragEventHandler(BoardBorder_QueryContinueDrag);
				if (cancelOnBoardsButton) {
					_board.Main.buttonBoards.DragEnter -= new DragEventHandler(buttonBoards_DragEnter);
					_board.Main.buttonBoards.AllowDrop = false;
				}
				_cancelDrag = false;
				_board.EnableDrop = true;
			}
		}

		/// <summary>
		/// Only gadgets implementing IGadgetDragDrop that allow dragging start a drag. The gadget
		/// fills in the data and the effect from the other dragged gadgets, with the pressed gadget
		/// itself excluded.
		/// </summary>
		private void DoDragDropGadget() {
			IGadgetDragDrop gadgetDragDrop = _selectedGadget.Gadget as IGadgetDragDrop;
			if (null != gadgetDragDrop) {
				if (gadgetDragDrop.CanDrag()) {
					List<IGadget> draggingGadgets = new List<IGadget>();
					foreach (GadgetBase gadget in _draggingGadgets) {
						if (gadget.Gadget != _selectedGadget.Gadget) {
							draggingGadgets.Add(gadget.Gadget);
						}
					}
					try {
						object data = null;
						int effect = 0;
						MyDebug.WriteLine("DoDragDropGadget");
						// The effect comes back as an int and is cast to DragDropEffects. Entering
						// the boards button cancels this drag.
						gadgetDragDrop.GetDragDropDataObject(draggingGadgets, ref data, ref effect);
						DoDragDrop(data, (DragDropEffects)effect, true);
					} catch (Exception e) {
						MyDebug.WriteLine(e);
					}
				} else {
					return;
				}
			}
			return;
		}

		/// <summary>
		/// Evernote boards drag note guids as a move, and shared caches start no drag. Other boards
		/// drag a marker format allowing copy or move.
		/// </summary>
		private void DoDragDropToPreview() {
            MyDebug.WriteLine("DoDragDropToPreview");
			DataObject data = new DataObject();
			if (_board.IsEvernoteBoard()) {
				if (!_board.EvernoteBoardGadget.EvernoteCache.IsShared) {
					DragNotes.StartDragNotesFromBoard(data, _board, _board.EvernoteBoardGadget.GetSelectedNoteGuids());
					DoDragDrop(data, DragDropEffects.Move, false);
				} else {
					return;
				}
			} else {
				data.SetData("BulletinBoardGadgets", "");
				DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move, false);
			}
		}

		/// <summary>
		/// While _cancelDrag is set, every query answers Cancel, which makes DragDrop.DoDragDrop
		/// return.
		/// </summary>
		private void BoardBorder_QueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
			if (_cancelDrag) {
				e.Action = DragAction.Cancel;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Re-entering the board border means the pointer came back to the board, so the OLE drag
		/// is canceled.
		/// </summary>
		private void BoardBorder_DragEnter(object sender, DragEventArgs e) {
            MyDebug.WriteLine("BoardBorder_DragEnter: cancel drag");
			_cancelDrag = true;
		}

		private void buttonBoards_DragEnter(object sender, DragEventArgs e) {
            MyDebug.WriteLine("buttonBoards_DragEnter: cancel drag");
			_cancelDrag = true;
		}
		#endregion

		Point _mouseDownPosition;
		int _mouseDownTime;
		/// <summary>
		/// Tick count at the press, compared with the gadget's DoubleClickDeselectTime in
		/// OnMouseUp.
		/// </summary>
		int _mouseDownTick;
		Size _originalSize;
		double _originalAngle;
		double _originalScale;
        /// <summary>
        /// NONE means a move or select press. Any other value selects a resize branch in
        /// DoMouseDown, ProcessMouseMove and OnMouseUp.
        /// </summary>
        ResizeEdge _selectedEdge;
        DragItem _dragItem;
        /// <summary>
        /// Snapshot of the selection taken by StoreSelectedGadgets. It is used for dragging,
        /// fitting, corner transforms and undo.
        /// </summary>
        List<GadgetBase> _draggingGadgets;

		Board _board;
		GadgetBase _selectedGadget;

		bool _isCaptured;
		int _stylusId;
		Flick _flick;
		bool _isTouch;
		bool _wasSelected;
        System.Windows.Forms.Timer _timer;
		bool _isDrag;

		/// <summary>
		/// Rotates and scales every stored gadget about the selected gadget's Position, comparing
		/// the press vector with the current vector. Results are applied to each PushedState, so
		/// they are absolute from the press and never cumulative.
		/// </summary>
		private void DragCornerMoved(Point pointOnBoard) {
			Vector fromDownToCenter = _mouseDownPosition - _selectedGadget.Position;
			double fromDownToCenterLength = fromDownToCenter.Length;
			double downAngle = Math.Atan2(fromDownToCenter.Y, fromDownToCenter.X);

			Point mousePosOnBoard = pointOnBoard;
			Vector fromMouseToCenter = mousePosOnBoard - _selectedGadget.Position;
			double fromMouseToCenterLength = fromMouseToCenter.Length;
			double angle = Math.Atan2(fromMouseToCenter.Y, fromMouseToCenter.X);

			// Angle difference in degrees. For example, a press at (100,0) from Position and a
			// pointer at (0,100) give 90. A pointer at (200,0) gives scale 2.
			double diffAngle = (double)(180 * (angle - downAngle) / Math.PI);
			double diffScale = fromMouseToCenterLength / fromDownToCenterLength;

			MyDebug.WriteLine("DragCorner scale {0}, angle {1}", diffScale, diffAngle);

			bool shiftPressed = WpfUtility.IsShiftKeyDown();

			foreach (GadgetBase gadget in _draggingGadgets) {
				// Rotate
				if (gadget.Gadget.IsRotatable()) {
					// Calc angle in PushedState
					double prevAngle = gadget.PushedState.angle + diffAngle;

					if (shiftPressed) {
						// round angle
						int intAngle = (int)(prevAngle);
						// With Shift the angle snaps to 15 degrees after truncation. For example,
						// 37.8 becomes 37, whose remainder 7 rounds up to 45; -20 has a C#
						// remainder of -5, giving -15.
						int intAngleMod = intAngle % 15;
						int newAngle;
						if (intAngleMod < 7) {
							newAngle = intAngle - intAngleMod;
						} else {
							newAngle = intAngle - intAngleMod + 15;
						}
						MyDebug.WriteLine("TickAngle {0} -> {1}", prevAngle, newAngle);
						prevAngle = (newAngle);
					}

					// The new angle is tried and laid out, then reverted if the board reports the
					// position as invalid.
					double oldAngle = gadget.Angle;
					gadget.Angle = prevAngle;
					gadget.UpdateLayout();

					// Check
					bool isPosValid = _board.IsGadgetPositionValid(gadget);
					if (!isPosValid) {
						gadget.Angle = oldAngle;
					}
				}

				// Scale
				if (gadget.Gadget.IsResizable() != ResizeType.NONE) {
					double newScale = diffScale * gadget.PushedState.scale;
					if (shiftPressed && gadget.Gadget.IsResizable() == ResizeType.UNIFORM) {
						// With Shift, uniform gadgets snap any scale strictly between 0.95 and
						// 1.05 to exactly 1.
						if (0.95 < newScale && newScale < 1.05) {
							newScale = 1.0;
						}
					}
					// Size is the pushed size times the scale. For example, 200×100 at 1.5 becomes
					// 300×150.
					double prevWidth = gadget.PushedState.size.Width * newScale;
					double prevHeight = gadget.PushedState.size.Height * newScale;

					_board.ChangeGadgetSize(gadget, prevWidth, prevHeight, ResizeEdge.SCALE);
				}

				gadget.UpdateResizeEdge();
			}
		}

		private void DragBottomMoved(Point pointOnBoard) {
			Point mousePos = pointOnBoard;
			Vector mouseMove = mousePos - _mouseDownPosition;
			// The downward axis (0,1) is passed through the rotate canvas transform and
			// normalized. Projecting the movement onto it gives the height change along the
			// gadget's own axis.
			Point bottomVector = new Point(0, 1);
			if (null != _selectedGadget.rotateCanvas.RenderTransform) {
				bottomVector = _selectedGadget.rotateCanvas.RenderTransform.Transform(bottomVector);
			}
			Vector bottomDir = new Vector(bottomVector.X, bottomVector.Y);
			bottomDir.Normalize();
			// Unrotated example: a move of (5,30) projects to 30, so the height grows by 30 and
			// the width stays at its original value.
			double move = bottomDir.X * mouseMove.X + bottomDir.Y * mouseMove.Y;
			double newHeight = _originalSize.Height + move;
			_board.ChangeGadgetSize(_selectedGadget, _originalSize.Width, newHeight, ResizeEdge.BOTTOM);
		}

		/// <summary>
		/// xDirection is -1 for the left edge and +1 for the right. It sets which way along the
		/// gadget's rotated horizontal axis counts as growth.
		/// </summary>
		private void DragSideMoved(Point pointOnBoard, double xDirection) {
			Point mousePos = pointOnBoard;
			Vector mouseMove = mousePos - _mouseDownPosition;
			Point sideVector = new Point(xDirection, 0);
			if (null != _selectedGadget.rotateCanvas.RenderTransform) {
				sideVector = _selectedGadget.rotateCanvas.RenderTransform.Transform(sideVector);
			}
			Vector sideDir = new Vector(sideVector.X, sideVector.Y);
			sideDir.Normalize();
			double move = sideDir.X * mouseMove.X + sideDir.Y * mouseMove.Y;
			// The projection is doubled. For example, dragging the left edge 20 px outward
			// projects to 20 on (-1,0) and adds 40 to the width.
			double newWidth = _originalSize.Width + move * 2;

			if (0 < xDirection) {
				_board.ChangeGadgetSize(_selectedGadget, newWidth, _originalSize.Height, ResizeEdge.RIGHT);
			} else {
				_board.ChangeGadgetSize(_selectedGadget, newWidth, _originalSize.Height, ResizeEdge.LEFT);
			}
		}
	}
}
