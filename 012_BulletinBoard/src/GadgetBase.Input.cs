using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BulletinBoard.EvernoteBoard;
using BulletinBoard.Gadget;
using BulletinBoard.Vega;

namespace BulletinBoard
{
	/// <summary>
	/// What a gadget's frame does with input: the press and release of the board's touch
	/// handlers, double click, pulling the pin, the tooltip and the context menu.
	/// </summary>
	public partial class GadgetBase
	{
		readonly ToolTip _toolTip = new ToolTip();
		DispatcherTimer _toolTipTimer;
		GadgetContextMenu _contextMenu;
		bool _showPin;
		bool _isPinDragging;
		Point _pinDragStart;

		void InitializeInput()
		{
			_toolTip.MaxWidth = Globals.TOOL_TIP_MAX_WIDTH;
			_toolTip.StaysOpen = false;
			ToolTip = _toolTip;
			ToolTipOpening += new ToolTipEventHandler(GadgetBase_ToolTipOpening);

			_contextMenu = new GadgetContextMenu(this, _board);
			ContextMenu = _contextMenu;
			ContextMenuOpening += new ContextMenuEventHandler(GadgetBase_ContextMenuOpening);

			pinImage.MouseMove += new MouseEventHandler(pinImage_MouseMove);
			pinImage.MouseLeftButtonUp += new MouseButtonEventHandler(pinImage_MouseLeftButtonUp);
			pinImage.LostMouseCapture += new MouseEventHandler(pinImage_LostMouseCapture);
		}

		/// <summary>
		/// Whether the pin shows now. A two-finger gesture hides it until the gadget is released.
		/// </summary>
		public bool IsPinVisible
		{
			get { return Visibility.Visible == pinImage.Visibility; }
			set { pinImage.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
		}

		/// <summary>
		/// Whether the gadget shows its pin (IBulletinBoardInternal.ShowPinOnGadget); each release
		/// of the gadget brings the pin back to this.
		/// </summary>
		public void ShowPin(bool show)
		{
			_showPin = show;
			IsPinVisible = show;
		}

		public void OnMouseDown()
		{
			CloseToolTip();
		}

		public void OnMouseUp()
		{
			IsPinVisible = _showPin;
		}

		public void SelectItem()
		{
			NoteGridViewer gridViewer = GridModeCustomize as NoteGridViewer;
			if (LayoutMode.Normal != _layoutMode && null != gridViewer)
			{
				gridViewer.SelectGadget(this);
			}
			else
			{
				_board.SelectItem(_gadgetElement, false);
			}
		}

		/// <summary>
		/// A double click or double tap opens the gadget (IGadget.OnDoubleClick) and deselects it.
		/// On the Vega home screen, a double tap on a part the gadget edits by keyboard edits it on
		/// the other screen instead.
		/// </summary>
		public void OnDoubleClick(Point pointOnGadget)
		{
			CloseToolTip();
			IGadgetKeyboardEdittable edittable = _gadget as IGadgetKeyboardEdittable;
			if (VegaSettings.IsHome && null != edittable && edittable.IsKeyboardEdittable(pointOnGadget))
			{
				VegaEditMode.EditMode(this);
				return;
			}

			_gadget.OnDoubleClick(pointOnGadget);

			if (_isSelected)
			{
				if (LayoutMode.Normal == _layoutMode)
				{
					_board.DeselectItem();
				}
				else
				{
					IsSelected = false;
				}
				DoubleClickDeselectTime = Environment.TickCount;
			}
		}

		#region Pin

		/// <summary>
		/// A press on the pin: the pin follows the pointer, and letting it go off the gadget unpins
		/// the gadget. Anywhere else it goes back in place.
		/// </summary>
		public void StartPinDragging()
		{
			_pinDragStart = Mouse.GetPosition(rotateCanvas);
			_isPinDragging = true;
			pinImage.CaptureMouse();
		}

		void pinImage_MouseMove(object sender, MouseEventArgs e)
		{
			if (_isPinDragging)
			{
				Vector offset = e.GetPosition(rotateCanvas) - _pinDragStart;
				pinTransform.X = offset.X;
				pinTransform.Y = offset.Y;
			}
		}

		void pinImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!_isPinDragging)
			{
				return;
			}
			// Cleared first: releasing the capture raises LostMouseCapture.
			_isPinDragging = false;
			Point pin = GetPinPosition() + (e.GetPosition(rotateCanvas) - _pinDragStart);
			pinImage.ReleaseMouseCapture();
			pinTransform.X = 0;
			pinTransform.Y = 0;

			// Off the gadget means farther out than the pin's own size, so a slip does not unpin.
			Rect frame = new Rect(GetSize());
			frame.Inflate(pinImage.Width, pinImage.Height);
			if (!frame.Contains(pin))
			{
				MyDebug.WriteLine("GadgetBase: pin pulled out [{0}]", _gadget);
				_board.UnpinGadget(_gadget);
			}
		}

		void pinImage_LostMouseCapture(object sender, MouseEventArgs e)
		{
			if (_isPinDragging)
			{
				_isPinDragging = false;
				pinTransform.X = 0;
				pinTransform.Y = 0;
			}
		}

		#endregion

		#region Tooltip

		/// <summary>
		/// After a tap, the tooltip a mouse would show on hover opens after the given delay.
		/// </summary>
		public void StartShowToolTipTimer(int milliseconds)
		{
			if (null == _toolTipTimer)
			{
				_toolTipTimer = new DispatcherTimer();
				_toolTipTimer.Tick += new EventHandler(toolTipTimer_Tick);
			}
			_toolTipTimer.Stop();
			_toolTipTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
			_toolTipTimer.Start();
		}

		void toolTipTimer_Tick(object sender, EventArgs e)
		{
			_toolTipTimer.Stop();
			if (PrepareToolTip())
			{
				_toolTip.PlacementTarget = this;
				_toolTip.IsOpen = true;
			}
		}

		void CloseToolTip()
		{
			if (null != _toolTipTimer)
			{
				_toolTipTimer.Stop();
			}
			_toolTip.IsOpen = false;
		}

		void GadgetBase_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (!PrepareToolTip())
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Fills the tooltip as the gadget asks (IGadget2.ToolTipOpening): its text, or the content
		/// it hands back (Custom, Replace); None, or a gadget that shows its own window and hands
		/// back nothing, leaves no tooltip. Returns false when there is none to show.
		/// </summary>
		bool PrepareToolTip()
		{
			// Another gadget's preview closes when this one's tooltip opens.
			FileGadgetPreview.GadgetToolTipOpening(_gadget);
			if (!_gadget.HasTooltip())
			{
				return false;
			}

			object content = null;
			ToolTipType type = ToolTipType.Text;
			IGadget2 gadget2 = _gadget as IGadget2;
			if (null != gadget2)
			{
				type = gadget2.ToolTipOpening(ref content);
			}
			if (ToolTipType.None == type)
			{
				return false;
			}
			if (ToolTipType.Text == type)
			{
				string text = _gadget.GetTooltipText();
				if (String.IsNullOrEmpty(text))
				{
					return false;
				}
				TextBlock textBlock = new TextBlock();
				textBlock.Text = text;
				textBlock.TextWrapping = TextWrapping.Wrap;
				content = textBlock;
			}
			if (null == content)
			{
				return false;
			}
			_toolTip.Content = content;
			return true;
		}

		#endregion

		/// <summary>
		/// A right click selects the gadget, then the menu is set up for it.
		/// </summary>
		void GadgetBase_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			CloseToolTip();
			if (!_isSelected && !CanNotSelect)
			{
				SelectItem();
			}
			_contextMenu.OnContextMenuOpening(e, LayoutMode.Normal == _layoutMode);
		}
	}
}
