using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
	/// <summary>
	/// The frame of one pinned gadget on a board: position, size, angle, scale, selection, pin.
	/// Position is the pin, in the coordinates of the board's GadgetsCanvas. rotateCanvas turns
	/// about the pin by Angle (degrees) and holds the resize edges and the pin; scaleCanvas inside
	/// it holds the gadget's element at Scale. The gadget's own size (IGadget.GetSize/SetSize,
	/// GetGadgetSize, State.size) is the unscaled one; GetSize and SetSize speak the size on the
	/// board.
	/// </summary>
	public partial class GadgetBase : UserControl
	{
		public class State
		{
			public IGadget gadget;
			public Guid guid;
			public Point position;
			/// <summary>
			/// The gadget's own size, before Scale.
			/// </summary>
			public Size size;
			public double angle;
			public double scale;
		}
		public enum LayoutMode
		{
			Normal,
			GridLayout,
			GridLayoutSearchWindow
		}

		/// <summary>
		/// Distance of the pin below the top edge; a gadget lower than twice this has it at half
		/// its height.
		/// </summary>
		const double PIN_TOP = 10;

		readonly IGadget _gadget;
		readonly Board _board;
		readonly LayoutMode _layoutMode;
		readonly FrameworkElement _gadgetElement;
		readonly GadgetResizeEdges _resizeEdges;
		readonly RotateTransform _rotateTransform = new RotateTransform();
		readonly ScaleTransform _scaleTransform = new ScaleTransform();
		Point _position;
		bool _isSelected;
		bool _isEditable;
		State _pushedState;

		/// <summary>
		/// The board adds the frame to its GadgetsCanvas (a grid cell adds it to its own grid) and
		/// calls the gadget's OnPinned itself.
		/// </summary>
		public GadgetBase(IGadget gadget, Board board, LayoutMode mode)
		{
			InitializeComponent();

			_gadget = gadget;
			_board = board;
			_layoutMode = mode;
			_gadgetElement = gadget.GetFrameworkElement();

			// A gadget put back by undo, or moved from another board, still sits in its old frame.
			Panel oldParent = _gadgetElement.Parent as Panel;
			if (null != oldParent)
			{
				oldParent.Children.Remove(_gadgetElement);
			}
			scaleCanvas.Children.Add(_gadgetElement);
			scaleCanvas.RenderTransform = _scaleTransform;
			rotateCanvas.RenderTransform = _rotateTransform;

			// On a grid the frame only marks the selection with its corners: cells are neither
			// resized nor turned, and carry no pin.
			bool isFree = LayoutMode.Normal == mode;
			_resizeEdges = new GadgetResizeEdges(rotateCanvas, (Style)FindResource("selectionPathStyle"),
				!isFree || ResizeType.None != gadget.IsResizable() || gadget.IsRotatable(),
				isFree && gadget.IsWidthResizable(), isFree && gadget.IsHeightResizable(), false,
				new Size(_gadgetElement.MinWidth, _gadgetElement.MinHeight),
				GadgetResizeEdges.DEFAULT_TOUCH_HIDDEN_PATH_THICKNESS);
			ShowPin(isFree);

			InitializeInput();
			_gadgetElement.SizeChanged += new SizeChangedEventHandler(gadgetElement_SizeChanged);
			UpdateFrame();
		}

		public static Point GetPinPosition(Size size)
		{
			return new Point(size.Width / 2, Math.Min(PIN_TOP, size.Height / 2));
		}

		/// <summary>
		/// The pin in the frame's own (unturned) coordinates, from its top-left corner.
		/// </summary>
		public Point GetPinPosition()
		{
			return GetPinPosition(GetSize());
		}

		public IGadget Gadget { get { return _gadget; } }
		public FrameworkElement GadgetElement { get { return _gadgetElement; } }
		public Guid Guid { get; set; }

		public double Angle
		{
			get { return _rotateTransform.Angle; }
			set { _rotateTransform.Angle = value; }
		}

		public double Scale
		{
			get { return _scaleTransform.ScaleX; }
			set
			{
				_scaleTransform.ScaleX = value;
				_scaleTransform.ScaleY = value;
				UpdateFrame();
			}
		}

		/// <summary>
		/// The pin on the board. Resizing and scaling keep it in place.
		/// </summary>
		public Point Position
		{
			get { return _position; }
			set
			{
				_position = value;
				UpdateFrame();
			}
		}

		/// <summary>
		/// The top-left corner of the unturned frame on the board.
		/// </summary>
		public Point TopLeft
		{
			get { return _position - (Vector)GetPinPosition(); }
			set { Position = value + (Vector)GetPinPosition(); }
		}

		/// <summary>
		/// Set by the board (SelectItem, DeselectItem) or the note grid; shows or hides the resize
		/// edges and raises Deselected when a selection ends.
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				bool isDeselected = _isSelected && !value;
				_isSelected = value;
				UpdateFrame();
				if (isDeselected && null != Deselected)
				{
					Deselected(this);
				}
			}
		}

		public bool IsEditable
		{
			get { return _isEditable; }
			set
			{
				_isEditable = value;
				IGadgetInternal gadgetInternal = _gadget as IGadgetInternal;
				if (null != gadgetInternal)
				{
					gadgetInternal.SetEditable(value);
				}
			}
		}

		public bool IsLabel
		{
			get
			{
				IGadgetLabel label = _gadget as IGadgetLabel;
				return null != label && label.HasLabel();
			}
		}

		public bool CanNotSelect
		{
			get { return HasProperty(GadgetProperties.CanNotSelect); }
		}

		/// <summary>
		/// Environment.TickCount when a double click last deselected the gadget.
		/// </summary>
		public int DoubleClickDeselectTime { get; private set; }

		public State PushedState { get { return _pushedState; } }

		/// <summary>
		/// The note grid that shows the gadget in a grid layout.
		/// </summary>
		public IGridModeCustomize GridModeCustomize { get; set; }

		public event Action<GadgetBase> Deselected;

		/// <summary>
		/// The gadget's own size, before Scale; the element's laid-out size for a gadget that does
		/// not tell it.
		/// </summary>
		public Size GetGadgetSize()
		{
			Size size = _gadget.GetSize();
			if (Double.IsNaN(size.Width) || Double.IsNaN(size.Height) || size.Width <= 0 || size.Height <= 0)
			{
				size = WpfUtility.GetSafeSize(_gadgetElement);
			}
			return size;
		}

		/// <summary>
		/// The size on the board: the gadget's size times Scale, unturned.
		/// </summary>
		public Size GetSize()
		{
			Size size = GetGadgetSize();
			return new Size(size.Width * Scale, size.Height * Scale);
		}

		/// <summary>
		/// The size of the box around the turned gadget.
		/// </summary>
		public Size GetBoundingSize()
		{
			Size size = GetSize();
			double radian = Angle * Math.PI / 180;
			double cos = Math.Abs(Math.Cos(radian));
			double sin = Math.Abs(Math.Sin(radian));
			return new Size(size.Width * cos + size.Height * sin, size.Width * sin + size.Height * cos);
		}

		/// <summary>
		/// Sets the size on the board (as GetSize gives it): the gadget gets it divided by Scale.
		/// </summary>
		public void SetSize(Size size)
		{
			SetSize(size, ResizeEdge.None);
		}

		public void SetSize(Size size, ResizeEdge edge)
		{
			_gadget.SetSize(new Size(size.Width / Scale, size.Height / Scale), edge);
			UpdateFrame();
		}

		/// <summary>
		/// Makes the turned gadget fit a width x height cell (Tile): a resizable gadget is resized,
		/// any other is scaled down. A gadget that already fits is left as it is.
		/// </summary>
		public void Shrink(double width, double height)
		{
			Size bounding = GetBoundingSize();
			double ratio = Math.Min(width / bounding.Width, height / bounding.Height);
			if (ratio < 1)
			{
				if (ResizeType.None != _gadget.IsResizable())
				{
					Size size = GetSize();
					SetSize(new Size(size.Width * ratio, size.Height * ratio), ResizeEdge.Corner);
				}
				else
				{
					Scale = Scale * ratio;
				}
			}
		}

		public State SaveState()
		{
			State state = new State();
			state.gadget = _gadget;
			state.guid = Guid;
			state.position = Position;
			state.size = GetGadgetSize();
			state.angle = Angle;
			state.scale = Scale;
			return state;
		}

		/// <summary>
		/// Applies the layout of a state; the gadget and guid stay, since a state may come from
		/// another gadget (ImportBoard).
		/// </summary>
		public void LoadState(State state)
		{
			_gadget.SetSize(state.size, ResizeEdge.None);
			Angle = state.angle;
			Scale = state.scale;
			Position = state.position;
		}

		/// <summary>
		/// Keeps the current state as PushedState: the start of a move or resize, for undo.
		/// </summary>
		public void PushState()
		{
			_pushedState = SaveState();
		}

		/// <summary>
		/// Called after a resize, move or turn: lays the frame out again for the current size, and
		/// the board is to be saved.
		/// </summary>
		public void UpdateResizeEdge()
		{
			UpdateFrame();
			_board.OnGadgetUpdated(_gadget);
		}

		/// <summary>
		/// Board.HitTestGadget asks the gadget under a press which resize edge it is on, whether it
		/// is on the pin (source is the element pressed), and whether the point can start a drag at
		/// once (IGadget.IsDraggable). pointOnBoard is in the board's GadgetsCanvas coordinates.
		/// </summary>
		public ResizeEdge GetResizeEdge(object source, Point pointOnBoard, bool isTouch, out bool isOnPin, out bool isDrag)
		{
			Point pointOnGadget = _board.GadgetsCanvas.TranslatePoint(pointOnBoard, _gadgetElement);
			isDrag = _gadget.IsDraggable(pointOnGadget);
			return _resizeEdges.GetResizeEdge(source, isTouch, pointOnGadget, GetSize(), pinImage, out isOnPin, ref isDrag);
		}

		/// <summary>
		/// Hit test of a gadget on a note grid: point is in the coordinates of the grid's board.
		/// </summary>
		public bool HitTestEdgeGrid(Point point, out bool isDrag)
		{
			Point pointOnGadget = _board.TranslatePoint(point, _gadgetElement);
			Size size = GetGadgetSize();
			bool isHit = 0 <= pointOnGadget.X && pointOnGadget.X <= size.Width && 0 <= pointOnGadget.Y && pointOnGadget.Y <= size.Height;
			isDrag = isHit && _gadget.IsDraggable(pointOnGadget);
			return isHit;
		}

		public override string ToString()
		{
			return "GadgetBase(" + _gadget + ")";
		}

		void gadgetElement_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateFrame();
		}

		/// <summary>
		/// Lays out the frame for the current size and scale, keeping the pin at Position: the
		/// frame's corner, the turning origin, the pin, and the resize edges while selected.
		/// </summary>
		void UpdateFrame()
		{
			Size size = GetSize();
			Point pin = GetPinPosition(size);
			rotateCanvas.Width = size.Width;
			rotateCanvas.Height = size.Height;
			if (0 < size.Width && 0 < size.Height)
			{
				rotateCanvas.RenderTransformOrigin = new Point(pin.X / size.Width, pin.Y / size.Height);
			}
			Canvas.SetLeft(pinImage, pin.X - pinImage.Width / 2);
			Canvas.SetTop(pinImage, pin.Y - pinImage.Height / 2);
			Canvas.SetLeft(this, _position.X - pin.X);
			Canvas.SetTop(this, _position.Y - pin.Y);

			if (_isSelected)
			{
				_resizeEdges.UpdateResizeEdge(size);
			}
			else
			{
				_resizeEdges.HideResizeEdge();
			}
		}

		bool HasProperty(GadgetProperties property)
		{
			IGadget2 gadget2 = _gadget as IGadget2;
			return null != gadget2 && GetGadgetPropertyResult.True == gadget2.GetGadgetProperty(property);
		}
	}
}
