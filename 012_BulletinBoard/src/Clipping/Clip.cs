/*
 * Shows a movable, resizable selection rectangle on a parent canvas, filled through
 * ClipSelectionBrush with the matching part of a captured image, and raises Clipped when the user
 * accepts it by an upward flick or a double-click. A left press picks the mode. On a resize edge
 * it records the edge. Elsewhere it starts a body drag and, under VegaSettings.IsHome, a flick.
 * The press also snapshots the canvas mouse position and ClipRect, and later moves and resizes are
 * computed from that snapshot. Each change ends in UpdateClipRect(), which clamps ClipRect to the
 * canvas and pushes it to layout, brush and resize edges.
 */
using System;
using BulletinBoard.Gadget;
using BulletinBoard.Input;
using BulletinBoard.Vega;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace BulletinBoard.Clipping
{
    public partial class Clip
    {
        /// <summary>
        /// Smallest width and height in canvas units, kept both by UpdateClipRect and by the resize
        /// path in clip_MouseMove.
        /// </summary>
        private const double MIN_SIZE = 30.0;
        /// <summary>
        /// A starting rect smaller than this in both dimensions is grown to it around its centre in
        /// the constructor.
        /// </summary>
        private const double INITIAL_MIN_SIZE = 100.0;
        private const int FLICK_MAX_INTERVAL = 500;

        bool _isMouseDown;
        bool _isMouseDownOnEdge;

        GadgetResizeEdges _resizeEdges;
        ResizeEdge _mouseDownEdge;

        /// <summary>
        /// Snapshot taken on each left press. Drag and resize offset this rect by the mouse travel
        /// since the press, so clamping from earlier moves in the same press does not build up.
        /// </summary>
        Point _mouseDownPositionOnCanvas;
        Rect _mouseDownClipRect;

        Canvas _parentCanvas;
        Vector _screenOffset;
        FrameworkElement _instractionText;

        ClipSelectionBrush _selectionBrush;

        Flick _flick;

        DateTime _startTime;
        /// <summary>
        /// Used both as the hidden resize-path thickness for the edges and as the second argument
        /// of the Flick tracker.
        /// </summary>
        const double TOUCH_HIDDEN_PATH_THICKNESS = 50.0;
        /// <summary>
        /// Window in milliseconds after construction in which a double-click is handled as a press
        /// instead of accepting the clip.
        /// </summary>
        const int CLIP_DOUBLECLICK_INTERVAL = 300;

        public Clip(ImageSource captureImage, Rect rect,
                    Canvas parentCanvas, Vector screenOffset, 
                    FrameworkElement instractionText, double ratioX, double ratioY)
        {
            this.InitializeComponent();

            _parentCanvas = parentCanvas;
            _instractionText = instractionText;
            _screenOffset = screenOffset;

            // The clip places itself on the parent canvas; its position there is set later through
            // Canvas.SetLeft and Canvas.SetTop.
            parentCanvas.Children.Add(this);

            // The rect is grown only when both sides are below INITIAL_MIN_SIZE, and its centre is
            // kept. For example, 40x60 at (200,300) becomes 100x100 at (170,280). A 40x150 rect is
            // left as is.
            if (rect.Width < INITIAL_MIN_SIZE && rect.Height < INITIAL_MIN_SIZE)
            {
                double width = Math.Max(rect.Width, INITIAL_MIN_SIZE);
                double height = Math.Max(rect.Height, INITIAL_MIN_SIZE);

                double x = rect.X - ((width - rect.Width) / 2.0);
                double y = rect.Y - ((height - rect.Height) / 2.0);

                rect = new Rect(x, y, width, height);
            }

            ClipRect = rect;
            // The brush must exist before the UpdateClipRect call at the end of the constructor,
            // which calls SetSelection on it.
            _selectionBrush = new ClipSelectionBrush(captureImage, ratioX, ratioY);

            Style pathResizeStyle = this.FindResource("selectionPathStyle") as Style;
             // All four edges allow resizing, with the same minimum size that UpdateClipRect
             // keeps.
             _resizeEdges = new GadgetResizeEdges(this.canvas, pathResizeStyle, true, true, true, true, new Size(MIN_SIZE, MIN_SIZE),
                                                  TOUCH_HIDDEN_PATH_THICKNESS);

            _selectionBrush.SetSelection(_parentCanvas, ClipRect, _screenOffset);
            this.image.Fill = _selectionBrush.Brush;

            // Start of the window checked by clip_MouseDoubleClick.
            _startTime = DateTime.Now;

            this.MouseLeftButtonDown += new MouseButtonEventHandler(clip_MouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(clip_MouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(clip_MouseLeftButtonUp);
            this.MouseDoubleClick += new MouseButtonEventHandler(clip_MouseDoubleClick);

            _flick = new Flick(FLICK_MAX_INTERVAL, TOUCH_HIDDEN_PATH_THICKNESS, 0.0);
            _flick.DragStartedByTimer += this.flick_DragStartedByTimer;
            
            // Clamps the initial rect to the canvas and applies position, size, brush and edges.
            this.UpdateClipRect();
        }

        /// <summary>
        /// When the flick tracker turns the press into a drag by its timer, the clip jumps to the
        /// current mouse position, offset from the press snapshot.
        /// </summary>
        void flick_DragStartedByTimer()
        {
            this.UpdateClipRect(Mouse.GetPosition(this._parentCanvas));
        }

        /// <summary>
        /// Moves the snapshot rect by the mouse travel since the press and keeps its size. For
        /// example, a press at (50,50) on rect (100,100,200,150) with the mouse now at (70,40)
        /// gives (120,90,200,150) before clamping.
        /// </summary>
        void UpdateClipRect(Point mouseDownPositionOnCanvas)
        {
            Vector offset = mouseDownPositionOnCanvas - _mouseDownPositionOnCanvas;
            ClipRect = new Rect(_mouseDownClipRect.X + offset.X, _mouseDownClipRect.Y + offset.Y,
                                 _mouseDownClipRect.Width, _mouseDownClipRect.Height);

            this.UpdateClipRect();
        }

        /// <summary>
        /// Clamping moves a corner that crosses the canvas onto the canvas edge without moving the
        /// opposite corner, so a rect dragged partly off the canvas shrinks. Drags restart from the
        /// press snapshot, so it regains its size when dragged back during the same press.
        /// </summary>
        void UpdateClipRect()
        {
            Point tplLeft = ClipRect.TopLeft;
            Point btmRight = ClipRect.BottomRight;

            if (tplLeft.X < 0)
            {
                tplLeft.X = 0;
            }

            if (tplLeft.Y < 0)
            {
                tplLeft.Y = 0;
            }

            if (_parentCanvas.ActualWidth < btmRight.X)
            {
                btmRight.X = _parentCanvas.ActualWidth;
            }

            if (_parentCanvas.ActualHeight < btmRight.Y)
            {
                btmRight.Y = _parentCanvas.ActualHeight;
            }

            // A side left shorter than MIN_SIZE is grown rightward or downward, and pinned to the
            // canvas edge if that overflows. With canvas width 800 and X from 780 to 790, right
            // becomes 810, then right is set to 800 and left to 770.
            if (btmRight.X - tplLeft.X < MIN_SIZE)
            {
                btmRight.X = tplLeft.X + MIN_SIZE;

                if (_parentCanvas.ActualWidth < btmRight.X)
                {
                    btmRight.X = _parentCanvas.ActualWidth;
                    tplLeft.X = _parentCanvas.ActualWidth - MIN_SIZE;
                }
            }

            if (btmRight.Y - tplLeft.Y < MIN_SIZE)
            {
                btmRight.Y = tplLeft.Y + MIN_SIZE;

                if (_parentCanvas.ActualHeight < btmRight.Y)
                {
                    btmRight.Y = _parentCanvas.ActualHeight;
                    tplLeft.Y = _parentCanvas.ActualHeight - MIN_SIZE;
                }
            }

            ClipRect = new Rect(tplLeft, btmRight);
            
            Canvas.SetLeft(this, ClipRect.Left);
            Canvas.SetTop(this, ClipRect.Top);

            this.image.Width = ClipRect.Width;
            this.image.Height = ClipRect.Height;
            
            this.Width = ClipRect.Width;
            this.Height = ClipRect.Height;

            // The brush selection is refreshed so the fill follows the rect's new position and
            // size.
            _selectionBrush.SetSelection(_parentCanvas, ClipRect, _screenOffset);

            _resizeEdges.UpdateResizeEdge(new Size(ClipRect.Width, ClipRect.Height));
        }
        
        /// <summary>
        /// Ends any press. When the tracker recognises a flick in some direction, Velocity becomes
        /// the displacement between its down and up points. Only a positive dot product with
        /// VegaSettings.SecondaryToPrimaryDirection() raises Clipped.
        /// </summary>
        void clip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MyDebug.WriteLine("On MouseLeftButtonUp()");

            if (_flick.IsFlicking == true)
            {
                _flick.Up(e.GetPosition(this), e.Timestamp);

                if (_flick.FlickDirection != FlickDirection.None)
                {
                    this.Velocity = (_flick.UpPoint - _flick.DownPoint);

                    // Vegaで、底面から→のとき、底面を上と見なす。
                    Vector direction = VegaSettings.SecondaryToPrimaryDirection();

                    // Vegaで、底面から→のとき、内積はマイナス、底面から←のとき、内積はプラス。
                    double inner = Vector.Multiply(Velocity, direction);
                    MyDebug.WriteLine("Velocity [{0}] dot [{1}]", Velocity, inner);

                    if (0 < inner)
                    {
                        // 指を上にはじいた。
                        if (Clipped != null)
                        {
                            this.Clipped(this);
                        }
                    }
                }
            }
            
            // Both mode flags are cleared in every case, so moves do nothing until the next press.
            _isMouseDown = false;
            _isMouseDownOnEdge = false;
            image.ReleaseMouseCapture(); // 例：下、右、下の順に切り出し枠を動かすと、たまにキャプチャが残る。
            e.Handled = true;
        }

        /// <summary>
        /// Displacement from down point to up point of the last recognised flick; a press that ends
        /// without one leaves it unchanged.
        /// </summary>
        public Vector Velocity { get; private set; }

        /// <summary>
        /// Handles the two press modes separately. In a body drag, points go to the flick tracker
        /// while it is flicking. The second check runs after Move, so a flick that stops on this
        /// event turns into a drag on the same event. In an edge resize, the snapshot corners move
        /// by the mouse travel according to the pressed edge.
        /// </summary>
        void clip_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown == true)
            {
                // The first move after a press hides the instruction text, if one was given.
                if ((_instractionText != null) && (_instractionText.Visibility == Visibility.Visible))
                {
                    _instractionText.Visibility = Visibility.Collapsed;
                }

                if (_flick.IsFlicking == true)
                {
                    _flick.Move(e.GetPosition(this), e.Timestamp);
                }

                if (_flick.IsFlicking == false)
                {
                    Point posOnCanvase = e.GetPosition(_parentCanvas);
                    this.UpdateClipRect(posOnCanvase);
                }
            }

            if (_isMouseDownOnEdge == true)
            {
                if ((_instractionText != null) && (_instractionText.Visibility == Visibility.Visible))
                {
                    _instractionText.Visibility = Visibility.Collapsed;
                }

                Point posOnCanvase = e.GetPosition(_parentCanvas);

                Vector delta = posOnCanvase - this._mouseDownPositionOnCanvas;
                Point pt0 = this._mouseDownClipRect.TopLeft;
                Point pt1 = this._mouseDownClipRect.BottomRight;

                switch (_mouseDownEdge)
                {
                    case ResizeEdge.TOP:
                        pt0.Y += delta.Y;
                        break;
                    case ResizeEdge.BOTTOM:
                        pt1.Y += delta.Y;
                        break;
                    case ResizeEdge.LEFT:
                        pt0.X += delta.X;
                        break;
                    case ResizeEdge.RIGHT:
                        pt1.X += delta.X;
                        break;
                    case ResizeEdge.TOP_LEFT:
                        pt0.X += delta.X;
                        pt0.Y += delta.Y;
                        break;
                    case ResizeEdge.BOTTOM_RIGHT:
                        pt1.X += delta.X;
                        pt1.Y += delta.Y;
                        break;
                    case ResizeEdge.TOP_RIGHT:
                        pt1.X += delta.X;
                        pt0.Y += delta.Y;
                        break;
                    case ResizeEdge.BOTTOM_LEFT:
                        pt0.X += delta.X;
                        pt1.Y += delta.Y;
                        break;
                }

                // A resize that would make either side shorter than MIN_SIZE is dropped, and the
                // last accepted rect stays in place.
                if (Math.Abs(pt0.X - pt1.X) < MIN_SIZE || Math.Abs(pt0.Y - pt1.Y) < MIN_SIZE)
                {
                    return;
                }

                // Rect(Point, Point) takes the minimum and maximum of both points, so an edge
                // dragged more than MIN_SIZE past the opposite one gives a mirrored rect.
                ClipRect = new Rect(pt0, pt1);
                UpdateClipRect();
            }

            e.Handled = true;
        }

        void clip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        
            MyDebug.WriteLine("On MouseLeftButtonDown()");
            bool isGoodPoint = false;
            bool isInOversize = false;

            Size size = new Size(this.ActualWidth, this.ActualHeight);

            Point pt = e.GetPosition(this);
            // The hit test also gets BoardTouchFactory.IsTouch. An OVERSIZE result is narrowed to
            // a corner below.
            ResizeEdge edge = _resizeEdges.GetResizeEdge(e.OriginalSource, BoardTouchFactory.IsTouch, pt, size,
                                                         null, out isGoodPoint, ref isInOversize);
            // The snapshot is taken before branching because both drag and resize work from it.
            this._mouseDownPositionOnCanvas = e.GetPosition(_parentCanvas);
            this._mouseDownClipRect = this.ClipRect;

            if (edge != ResizeEdge.NONE)
            {
                if (edge == ResizeEdge.OVERSIZE)
                {
                    edge = _resizeEdges.GetCornerEdge(pt, size);
                }
                
                MyDebug.WriteLine("Mouse down on edge [{0}] Pos [{1}] Rect [{2}]", edge, this._mouseDownPositionOnCanvas, this._mouseDownClipRect);
                this._isMouseDownOnEdge = true;
                this._mouseDownEdge = edge;
            }
            else
            {
                // Only under VegaSettings.IsHome is the press handed to the flick tracker.
                if (VegaSettings.IsHome)
                {
                    _flick.Down(pt, e.Timestamp, this);
                }

                this._isMouseDown = true;
            }

            // Capture on the image keeps moves and the release arriving after the pointer leaves
            // the clip.
            image.CaptureMouse();

            e.Handled = true;
        }

        void clip_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MyDebug.WriteLine("On MouseDoubleClick()");

            // Within CLIP_DOUBLECLICK_INTERVAL milliseconds of construction, a double-click counts
            // as a new press; after that it accepts the clip.
            if ((DateTime.Now - _startTime).TotalMilliseconds < CLIP_DOUBLECLICK_INTERVAL)
            {
                clip_MouseLeftButtonDown(sender, e);
            }
            else
            {
                this.Clipped(this);
            }
        }

        /// <summary>
        /// In parent-canvas coordinates. After UpdateClipRect it lies inside the canvas with both
        /// sides at least MIN_SIZE, as far as the canvas is large enough.
        /// </summary>
        public Rect ClipRect { get; private set; }

        public event Action<Clip> Clipped;

        struct PointTime
        {
            public PointTime(Vector dx, int dt)
            {
                this.Dx = dx;
                this.Dt = dt;
            }

            public Vector Dx;
            public int Dt;
        }

    }
}
