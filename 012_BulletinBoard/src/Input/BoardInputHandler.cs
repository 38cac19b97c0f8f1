using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.Input
{
	/// <summary>
	/// Routes a board's mouse, stylus and touch input to the IBoardTouch that
	/// BoardTouchFactory.OnMouseDown picks for each gesture. A board calls Attach once when it is
	/// created. Points are handed on in the coordinates of the board's GadgetsCanvas.
	/// The mouse (left button) and each stylus contact have their own gesture; a second contact
	/// turns a one-finger gesture into a two-finger one: on a gadget ItemDualTouch, on the
	/// background BoardBackgroundDualTouch, which then gets the events of both contacts.
	/// </summary>
	static class BoardInputHandler
	{
		/// <summary>
		/// The stylus id handed on with mouse input.
		/// </summary>
		const int MOUSE_ID = -1;

		static IBoardTouch _mouseTouch;
		static Board _mouseBoard;
		/// <summary>
		/// The gesture of each stylus contact that is down; a contact with no gesture is left out.
		/// </summary>
		static readonly Dictionary<int, IBoardTouch> _touches = new Dictionary<int, IBoardTouch>();
		static readonly Dictionary<int, Point> _touchPoints = new Dictionary<int, Point>();
		static readonly HashSet<int> _contacts = new HashSet<int>();

		/// <summary>
		/// True while more than one stylus contact is down.
		/// </summary>
		public static bool IsMultiTouching
		{
			get { return 1 < _contacts.Count; }
		}

		/// <summary>
		/// Preview events, so that a gadget that handles the press itself still moves and is
		/// selected like any other.
		/// </summary>
		public static void Attach(Board board)
		{
			board.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(board_PreviewMouseLeftButtonDown);
			board.PreviewMouseMove += new MouseEventHandler(board_PreviewMouseMove);
			board.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(board_PreviewMouseLeftButtonUp);
			board.PreviewStylusDown += new StylusDownEventHandler(board_PreviewStylusDown);
			board.PreviewStylusMove += new StylusEventHandler(board_PreviewStylusMove);
			board.PreviewStylusUp += new StylusEventHandler(board_PreviewStylusUp);
		}

		#region Mouse

		static void board_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Mouse events promoted from a stylus are handled as stylus events.
			if (null != e.StylusDevice)
			{
				return;
			}
			Board board = (Board)sender;
			BoardTouchFactory.IsTouch = false;
			// A press whose release was never seen ends first.
			EndMouseTouch(sender, e, true);

			Point pointOnBoard = e.GetPosition(board.GadgetsCanvas);
			IBoardTouch touch = BoardTouchFactory.OnMouseDown(board, sender, e, pointOnBoard, false, MOUSE_ID);
			if (null != touch)
			{
				_mouseTouch = touch;
				_mouseBoard = board;
				touch.OnMouseDown(sender, e, pointOnBoard, MOUSE_ID);
			}
		}

		static void board_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (null != e.StylusDevice || null == _mouseTouch)
			{
				return;
			}
			// The button came up where the board did not see it (a drag and drop ended there).
			if (MouseButtonState.Pressed != e.LeftButton)
			{
				EndMouseTouch(sender, e, true);
				return;
			}
			_mouseTouch.OnMouseMove(sender, e, e.GetPosition(_mouseBoard.GadgetsCanvas), MOUSE_ID);
		}

		static void board_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (null != e.StylusDevice)
			{
				return;
			}
			EndMouseTouch(sender, e, false);
		}

		static void EndMouseTouch(object sender, InputEventArgs e, bool canceled)
		{
			IBoardTouch touch = _mouseTouch;
			if (null != touch)
			{
				_mouseTouch = null;
				touch.OnMouseUp(sender, e, Mouse.GetPosition(_mouseBoard.GadgetsCanvas), MOUSE_ID, canceled);
			}
		}

		#endregion

		#region Stylus

		static void board_PreviewStylusDown(object sender, StylusDownEventArgs e)
		{
			Board board = (Board)sender;
			int stylusId = e.StylusDevice.Id;
			Point pointOnBoard = e.GetPosition(board.GadgetsCanvas);
			BoardTouchFactory.IsTouch = true;
			_contacts.Add(stylusId);
			_touchPoints[stylusId] = pointOnBoard;

			IBoardTouch current = _touches.Values.FirstOrDefault();
			if (null == current)
			{
				IBoardTouch touch = BoardTouchFactory.OnMouseDown(board, sender, e, pointOnBoard, true, stylusId);
				if (null != touch)
				{
					_touches[stylusId] = touch;
					touch.OnMouseDown(sender, e, pointOnBoard, stylusId);
				}
				return;
			}

			// A finger that comes back to a two-finger gesture on a gadget takes the free slot.
			if (current is ItemDualTouch)
			{
				_touches[stylusId] = current;
				current.OnMouseDown(sender, e, pointOnBoard, stylusId);
				return;
			}
			if (1 != _touches.Count)
			{
				return;
			}

			int firstId = _touches.Keys.First();
			Point firstPoint = _touchPoints[firstId];
			IBoardTouch dual = null;
			if (current is ItemTouch && null != current.SelectedGadget && !board.IsGridLayout())
			{
				current.OnMouseUp(sender, e, firstPoint, firstId, true);
				dual = new ItemDualTouch(board, current.SelectedGadget, firstId, firstPoint, stylusId, pointOnBoard);
			}
			else if (current is BoardBackgroundTouch)
			{
				current.OnMouseUp(sender, e, firstPoint, firstId, true);
				dual = new BoardBackgroundDualTouch(board, firstId, firstPoint, stylusId, pointOnBoard);
			}
			if (null != dual)
			{
				MyDebug.WriteLine("BoardInputHandler: dual touch [{0}] [{1}] [{2}]", dual, firstId, stylusId);
				_touches[firstId] = dual;
				_touches[stylusId] = dual;
				dual.OnMouseDown(sender, e, pointOnBoard, stylusId);
			}
		}

		static void board_PreviewStylusMove(object sender, StylusEventArgs e)
		{
			int stylusId = e.StylusDevice.Id;
			IBoardTouch touch;
			if (_touches.TryGetValue(stylusId, out touch))
			{
				Point pointOnBoard = e.GetPosition(((Board)sender).GadgetsCanvas);
				_touchPoints[stylusId] = pointOnBoard;
				touch.OnMouseMove(sender, e, pointOnBoard, stylusId);
			}
		}

		static void board_PreviewStylusUp(object sender, StylusEventArgs e)
		{
			int stylusId = e.StylusDevice.Id;
			_contacts.Remove(stylusId);
			_touchPoints.Remove(stylusId);
			IBoardTouch touch;
			if (_touches.TryGetValue(stylusId, out touch))
			{
				_touches.Remove(stylusId);
				touch.OnMouseUp(sender, e, e.GetPosition(((Board)sender).GadgetsCanvas), stylusId, false);
			}
		}

		#endregion
	}
}
