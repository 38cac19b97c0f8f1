/*
 * Draws and hit-tests a gadget's resize handles on the gadget's canvas. Each handle is a pair: a
 * thin visible selection path with the given style, and a wider hidden path beneath it that
 * enlarges the area a mouse or finger can grab. The constructor creates only the pairs its flags
 * allow. UpdateResizeEdge then lays them out for the current size and shows them, HideResizeEdge
 * hides them again, and GetResizeEdge maps the element under the pointer back to an edge. The
 * hidden top path is always created; when the top is not resizable it acts as the pin grip instead
 * of a resize edge.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using BulletinBoard.Gadget;
using BulletinBoard.Input;

namespace BulletinBoard
{
    /// <summary>
    /// リサイズの4辺取得用クラス
    /// </summary>
    class GadgetResizeEdges
    {
        /// <summary>
        /// The longest arm of a visible handle, in gadget units. UpdateResizeEdge shortens it to a
        /// quarter of the side minus one on small gadgets.
        /// </summary>
        private const int SELECTION_FRAME_LENGTH = 16;
        private const int TOUCH_SELECTION_FRAME_LENGTH = 30;
        private const double MIN_SIZE = 10;
        /// <summary>
        /// How far inside the frame line the inner edge of a hidden path's stroke sits, whatever
        /// the stroke's thickness.
        /// </summary>
        private const double SELECTION_EDGE_THICKNESS = 5.0;
        /// <summary>
        /// Hidden path stroke width for mouse input; touch input uses _touchHiddenPathThickness
        /// scaled by the gadget's zoom.
        /// </summary>
        private const double MOUSE_HIDDEN_PATH_THICKNESS = 10.0;
        /// <summary>
        /// Also caps the arm length of the hidden paths, for mouse and touch alike.
        /// </summary>
        public const double DEFAULT_TOUCH_HIDDEN_PATH_THICKNESS = 30.0;

        private bool _isTopResizable = false;

        /// <summary>
        /// The on-screen stroke width wanted for hidden paths in touch mode, before
        /// GetHiddenPathThickness scales it by zoom.
        /// </summary>
        private double _touchHiddenPathThickness;

        private Path _selectionPathCorner = null;
        private Path _selectionPathLeft = null;
        private Path _selectionPathRight = null;
        private Path _selectionPathBottom = null;
        private Path _selectionPathTop = null;

        /// <summary>
        /// Hidden hit paths, each drawn outward from its visible partner. Each is null when the
        /// matching flag was off, except the top one, which is always created.
        /// </summary>
        private Path _hiddenPathCorner = null;
        private Path _hiddenPathLeft = null;
        private Path _hiddenPathRight = null;
        private Path _hiddenPathBottom = null;
        private Path _hiddenPathTop = null;

        private double _hiddenPathOutsideThickness;
        /// <summary>
        /// Handles are laid out for at least this size: the constructor's minSize times
        /// MIN_SIZE_RATIO.
        /// </summary>
        public Size _minSize;
        /// <summary>
        /// Read only in the constructor, so changing it afterwards does not alter _minSize.
        /// </summary>
        public double MIN_SIZE_RATIO = 0.75;

        /// <summary>
        /// The canvas whose parent is measured on screen to scale the touch thickness.
        /// </summary>
        private Canvas _parentCanvas;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GadgetResizeEdges(Canvas canvas, Style style,
                bool isResizable, bool isWidthResizable, bool isHeightResizable, bool isTopResizable, Size minSize,
                double touchHiddenPathThickness)
        {
            // FindResource throws if the key is missing, and the as-cast gives null if the
            // resource is not a Style.
            Style selectionHiddenPathStyle = App.Current.FindResource("selectionHiddenPathStyle") as Style;

            if (isResizable == true)
            {
                // Each hidden path is added to the canvas before its visible partner. The visible
                // path is therefore drawn above it and wins hit tests where the two overlap.
                _hiddenPathCorner = new Path();
                _hiddenPathCorner.Style = selectionHiddenPathStyle;
                canvas.Children.Add(_hiddenPathCorner);

                _selectionPathCorner = new Path();
                _selectionPathCorner.Style = style;
                canvas.Children.Add(_selectionPathCorner);

                // With a resizable top, the corner shows the all-direction sizing cursor;
                // otherwise it shows the hand that the hidden top path also uses.
                if (isTopResizable == true)
                {
                    _hiddenPathCorner.Cursor = Cursors.SizeAll;
                    _selectionPathCorner.Cursor = Cursors.SizeAll;
                }
                else
                {
                    _hiddenPathCorner.Cursor = Cursors.Hand;
                    _selectionPathCorner.Cursor = Cursors.Hand;
                }
            }

            // Width resizing always adds both the left and the right pair together.
            if (isWidthResizable == true)
            {
                _hiddenPathLeft = new Path();
                _hiddenPathLeft.Style = selectionHiddenPathStyle;
                canvas.Children.Add(_hiddenPathLeft);

                _hiddenPathRight = new Path();
                _hiddenPathRight.Style = selectionHiddenPathStyle;
                canvas.Children.Add(_hiddenPathRight);

                _selectionPathLeft = new Path();
                _selectionPathLeft.Style = style;
                canvas.Children.Add(_selectionPathLeft);

                _selectionPathRight = new Path();
                _selectionPathRight.Style = style;
                canvas.Children.Add(_selectionPathRight);

                _hiddenPathLeft.Cursor = Cursors.SizeWE;
                _hiddenPathRight.Cursor = Cursors.SizeWE;
                _selectionPathLeft.Cursor = Cursors.SizeWE;
                _selectionPathRight.Cursor = Cursors.SizeWE;
            }

            // Height resizing adds only a bottom pair; the top edge depends on isTopResizable
            // alone.
            if (isHeightResizable == true)
            {
                _hiddenPathBottom = new Path();
                _hiddenPathBottom.Style = selectionHiddenPathStyle;
                canvas.Children.Add(_hiddenPathBottom);

                _selectionPathBottom = new Path();
                _selectionPathBottom.Style = style;
                canvas.Children.Add(_selectionPathBottom);

                _hiddenPathBottom.Cursor = Cursors.SizeNS;
                _selectionPathBottom.Cursor = Cursors.SizeNS;
            }

            // The visible top handle exists only for a resizable top, but its hidden path is
            // created below in every case.
            if (isTopResizable == true)
            {
                _selectionPathTop = new Path();
                _selectionPathTop.Style = style;
                canvas.Children.Add(_selectionPathTop);
                _selectionPathTop.Cursor = Cursors.SizeNS;
            }

            _hiddenPathTop = new Path();
            _hiddenPathTop.Style = selectionHiddenPathStyle;
            canvas.Children.Add(_hiddenPathTop);

            if (isTopResizable == true)
            {
                _hiddenPathTop.Cursor = Cursors.SizeNS;
            }
            else
            {
                _hiddenPathTop.Cursor = Cursors.Hand;
            }

            _isTopResizable = isTopResizable;

            // Example: a minSize of 40×20 gives a _minSize of 30×15.
            _minSize = new Size(minSize.Width * MIN_SIZE_RATIO, minSize.Height * MIN_SIZE_RATIO);

            _parentCanvas = canvas;

            _touchHiddenPathThickness = touchHiddenPathThickness;
        }

        /// <summary>
        /// リサイズエッジ表示をアップデートする
        /// </summary>
        public void UpdateResizeEdge(Size size)
        {
            // もともと小さい場合は最小サイズで計算
            if (size.Width < _minSize.Width)
                size.Width = _minSize.Width;
            // size is a copy of the caller's struct, so this clamping does not change the caller's
            // value.
            if (size.Height < _minSize.Height)
                size.Height = _minSize.Height;

            // 最大値を計算
            // 縦横の4分の1を最大に
            double widthMax = size.Width / 4 - 1;
            // Example: a size of 200×100 gives widthMax 49 and heightMax 24, so the visible arms
            // are 16 and 16 and the hidden arms are 30 and 24. Keeping arms under a quarter of the
            // side leaves a gap between the corner arms and the side bars, which reach one arm
            // length either side of the middle.
            double heightMax = size.Height / 4 - 1;
            // 選択用ハンドル
            double selectionWidth = Math.Min(SELECTION_FRAME_LENGTH, widthMax);
            double selectionHeight = Math.Min(SELECTION_FRAME_LENGTH, heightMax);

            // 動きやすさの変更
            double hiddenPathThickness = GetHiddenPathThickness();
            // The hidden line sits this far outside the frame, and half its stroke lies on each
            // side of it, so the stroke's inner edge always stays SELECTION_EDGE_THICKNESS inside
            // the frame. With the mouse, 10 gives an offset of 0 and a stroke spanning 5 on either
            // side of the frame line. With touch at 30, the offset is 10 and the stroke runs from
            // 25 outside to 5 inside.
            double hiddenPathToPathWidth = hiddenPathThickness / 2 - SELECTION_EDGE_THICKNESS;
            _hiddenPathOutsideThickness = hiddenPathThickness / 2 + hiddenPathToPathWidth;

            // 動きやすさ用ハンドル
            double hiddenWidth = Math.Min(DEFAULT_TOUCH_HIDDEN_PATH_THICKNESS, widthMax);
            double hiddenHeight = Math.Min(DEFAULT_TOUCH_HIDDEN_PATH_THICKNESS, heightMax);

            #region set Path (ジオメトリ説明用コメント)

            // Four L-shaped polylines, one per corner in the order top-left, top-right,
            // bottom-left, bottom-right. Each arm runs selectionWidth along the top or bottom and
            // selectionHeight along the side.
            if (_selectionPathCorner != null)
            {
                #region 十字型減る場合

                /// ｜￣
                /// ー＋

                PathGeometry gmt = new PathGeometry();

                // figure1
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(selectionWidth, 0));
                    linesegment.Points.Add(new Point(0, 0));
                    linesegment.Points.Add(new Point(0, selectionHeight));
                    figure.Segments.Add(linesegment);
                    // Starting the figure at the polyline's first point repeats that point, which
                    // only adds a zero-length segment.
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // figure2
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(size.Width - selectionWidth, 0));
                    linesegment.Points.Add(new Point(size.Width, 0));
                    linesegment.Points.Add(new Point(size.Width, selectionHeight));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // figure3
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(0, size.Height - selectionHeight));
                    linesegment.Points.Add(new Point(0, size.Height));
                    linesegment.Points.Add(new Point(selectionWidth, size.Height));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // figure4
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(size.Width, size.Height - selectionHeight));
                    linesegment.Points.Add(new Point(size.Width, size.Height));
                    linesegment.Points.Add(new Point(size.Width - selectionWidth, size.Height));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                _selectionPathCorner.Data = gmt;
                _selectionPathCorner.Visibility = Visibility.Visible;

                #endregion
            }

            // The same four L shapes, pushed outward by hiddenPathToPathWidth on both axes and
            // with arms of hiddenWidth and hiddenHeight. With the mouse offset of 0, they lie on
            // the frame line.
            if (_hiddenPathCorner != null)
            {
                #region 十字型減る場合

                /// ｜￣
                /// ー＋

                PathGeometry gmt = new PathGeometry();

                // figure1
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(hiddenWidth, -hiddenPathToPathWidth));
                    linesegment.Points.Add(new Point(-hiddenPathToPathWidth, -hiddenPathToPathWidth));
                    linesegment.Points.Add(new Point(-hiddenPathToPathWidth, hiddenHeight));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // figure2
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(size.Width - hiddenWidth, -hiddenPathToPathWidth));
                    linesegment.Points.Add(new Point(size.Width + hiddenPathToPathWidth, -hiddenPathToPathWidth));
                    linesegment.Points.Add(new Point(size.Width + hiddenPathToPathWidth, hiddenHeight));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // figure3
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(-hiddenPathToPathWidth, size.Height - hiddenHeight));
                    linesegment.Points.Add(new Point(-hiddenPathToPathWidth, size.Height + hiddenPathToPathWidth));
                    linesegment.Points.Add(new Point(hiddenWidth, size.Height + hiddenPathToPathWidth));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // figure4
                {
                    PathFigure figure = new PathFigure();
                    PolyLineSegment linesegment = new PolyLineSegment();
                    linesegment.Points.Add(new Point(size.Width + hiddenPathToPathWidth, size.Height - hiddenHeight));
                    linesegment.Points.Add(new Point(size.Width + hiddenPathToPathWidth, size.Height + hiddenPathToPathWidth));
                    linesegment.Points.Add(new Point(size.Width - hiddenWidth, size.Height + hiddenPathToPathWidth));
                    figure.Segments.Add(linesegment);
                    figure.StartPoint = linesegment.Points[0];
                    gmt.Figures.Add(figure);
                }

                // The thickness is reset on every update because it depends on touch mode and zoom
                // at that moment.
                _hiddenPathCorner.StrokeThickness = hiddenPathThickness;
                _hiddenPathCorner.Data = gmt;
                _hiddenPathCorner.Visibility = Visibility.Visible;

                #endregion
            }

            // Vertical bars centred on the middle of each side, reaching selectionHeight above and
            // below. For a height of 100 and an arm of 16, each bar runs from 34 to 66.
            if (_selectionPathLeft != null && _selectionPathRight != null)
            {
                LineGeometry lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(0, size.Height / 2.0 + selectionHeight);
                lineGeometry.EndPoint = new Point(0, size.Height / 2.0 - selectionHeight);
                _selectionPathLeft.Data = lineGeometry;
                _selectionPathLeft.Visibility = Visibility.Visible;

                lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(size.Width, size.Height / 2.0 + selectionHeight);
                lineGeometry.EndPoint = new Point(size.Width, size.Height / 2.0 - selectionHeight);
                _selectionPathRight.Data = lineGeometry;
                _selectionPathRight.Visibility = Visibility.Visible;
            }

            if (_hiddenPathLeft != null && _hiddenPathRight != null)
            {
                LineGeometry lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(-hiddenPathToPathWidth, size.Height / 2.0 + hiddenHeight);
                lineGeometry.EndPoint = new Point(-hiddenPathToPathWidth, size.Height / 2.0 - hiddenHeight);
                _hiddenPathLeft.Data = lineGeometry;
                _hiddenPathLeft.Visibility = Visibility.Visible;

                lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(size.Width + hiddenPathToPathWidth, size.Height / 2.0 + hiddenHeight);
                lineGeometry.EndPoint = new Point(size.Width + hiddenPathToPathWidth, size.Height / 2.0 - hiddenHeight);
                _hiddenPathRight.Data = lineGeometry;
                _hiddenPathRight.Visibility = Visibility.Visible;

                _hiddenPathLeft.StrokeThickness = hiddenPathThickness;
                _hiddenPathRight.StrokeThickness = hiddenPathThickness;
            }

            // A horizontal bar centred on the bottom edge, reaching selectionWidth to either side.
            if (_selectionPathBottom != null)
            {
                LineGeometry lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(size.Width / 2.0 + selectionWidth, size.Height);
                lineGeometry.EndPoint = new Point(size.Width / 2.0 - selectionWidth, size.Height);
                _selectionPathBottom.Data = lineGeometry;
                _selectionPathBottom.Visibility = Visibility.Visible;
            }

            if (_hiddenPathBottom != null)
            {
                LineGeometry lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(size.Width / 2.0 + hiddenWidth, size.Height + hiddenPathToPathWidth);
                lineGeometry.EndPoint = new Point(size.Width / 2.0 - hiddenWidth, size.Height + hiddenPathToPathWidth);
                _hiddenPathBottom.Data = lineGeometry;
                _hiddenPathBottom.Visibility = Visibility.Visible;

                _hiddenPathBottom.StrokeThickness = hiddenPathThickness;
            }

            if (_selectionPathTop != null)
            {
                LineGeometry lineGeometry = new LineGeometry();

                lineGeometry.StartPoint = new Point(size.Width / 2.0 + selectionWidth, 0);
                lineGeometry.EndPoint = new Point(size.Width / 2.0 - selectionWidth, 0);
                _selectionPathTop.Data = lineGeometry;
                _selectionPathTop.Visibility = Visibility.Visible;
            }

            if (_hiddenPathTop != null)
            {
                // In touch mode the top hit path is laid out even when the top is not resizable.
                // With a mouse and a fixed top, this block is skipped, so the path keeps whatever
                // geometry and visibility it already had, which is no geometry until a touch
                // update has set one.
                if (this._isTopResizable || IsTouch)
                {
                    LineGeometry lineGeometry = new LineGeometry();

                    lineGeometry.StartPoint = new Point(size.Width / 2.0 + hiddenWidth, -hiddenPathToPathWidth);
                    lineGeometry.EndPoint = new Point(size.Width / 2.0 - hiddenWidth, -hiddenPathToPathWidth);
                    _hiddenPathTop.Data = lineGeometry;
                    _hiddenPathTop.Visibility = Visibility.Visible;

                    _hiddenPathTop.StrokeThickness = hiddenPathThickness;
                }
            }

            #endregion
        }

        /// <summary>
        /// Read on every call, so a change of input mode takes effect at the next UpdateResizeEdge.
        /// </summary>
        private bool IsTouch
        {
            get
            {
                return BoardTouchFactory.IsTouch;
            }
        }

        private double GetHiddenPathThickness()
        {
            // デフォルトはマウス操作の太さでタッチなら増やす
            double thickness = MOUSE_HIDDEN_PATH_THICKNESS;
            if (IsTouch)
            {
                thickness = _touchHiddenPathThickness;
                // ガジェットのサイズから拡大率を求める
                try
                {
                    // Measures how many screen pixels 100 gadget units cover horizontally and
                    // divides by that, so the hit strip keeps the same on-screen width at any
                    // zoom. Example: at zoom 2, dist is 200 and 30 × 100 / 200 gives 15 units,
                    // which is 30 pixels on screen.
                    FrameworkElement gadgetshell = (FrameworkElement)_parentCanvas.Parent;
                    Point origin = gadgetshell.PointToScreen(new Point(0, 0));
                    Point temp = gadgetshell.PointToScreen(new Point(100, 100));
                    double dist = temp.X - origin.X;
                    thickness = _touchHiddenPathThickness * 100 / dist;
                }
                catch (Exception e)
                {
                    // If the canvas has no FrameworkElement parent, or that parent is not on
                    // screen, the error is logged and the unscaled touch thickness set above is
                    // returned.
                    MyDebug.WriteLine(e);
                }
            }
            return thickness;
        }

        /// <summary>
        /// Only obj decides the result, matched by reference against each handle. At most one
        /// comparison can match, because every handle is its own Path and a missing handle is null,
        /// which never equals a non-null obj. Any other element returns None.
        /// </summary>
        public ResizeEdge GetResizeEdge(object obj, bool isTouch,
                Point pt, Size size, FrameworkElement pinImage, out bool isPin, ref bool isDrag)
        {
            isPin = false;
            ResizeEdge edge = ResizeEdge.None;

            if (obj != null)
            {
                if (_selectionPathCorner == obj || _hiddenPathCorner == obj)
                {
                    edge = ResizeEdge.Corner;
                }
                if (_selectionPathLeft == obj || _hiddenPathLeft == obj)
                {
                    edge = ResizeEdge.Left;
                }
                if (_selectionPathRight == obj || _hiddenPathRight == obj)
                {
                    edge = ResizeEdge.Right;
                }
                if (_selectionPathBottom == obj || _hiddenPathBottom == obj)
                {
                    edge = ResizeEdge.Bottom;
                }
                if (_selectionPathTop == obj || _hiddenPathTop == obj)
                {
                    // The hidden top path over a fixed top is the pin grip: it sets isPin and
                    // leaves the edge None. The visible top path exists only for a resizable top,
                    // so it always reports Top.
                    if (_hiddenPathTop == obj && !_isTopResizable)
                    {
                        isPin = true;
                    }
                    else
                    {
                        edge = ResizeEdge.Top;
                    }
                }
                // ピン画像は「ピンで固定」状態にならないように。
                if (pinImage != null && pinImage == obj)
                {
                    isPin = true;
                }
            }

            return edge;
        }


        /// <summary>
        /// Picks the corner nearest pt by straight-line distance. Example: for a size of 200×100
        /// and pt (190, 20), the distances are about 191, 22, 206 and 81, so the result is
        /// TopRight.
        /// </summary>
        public ResizeEdge GetCornerEdge(Point pt, Size size)
        {
            double[] array = new double[4];

            Vector temp = pt - new Point(0, 0);
            array[0] = temp.Length;

            temp = pt - new Point(size.Width, 0);
            array[1] = temp.Length;

            temp = pt - new Point(0, size.Height);
            array[2] = temp.Length;

            temp = pt - new Point(size.Width, size.Height);
            array[3] = temp.Length;

            int index = Utility.GetMinIndex(array);

            // The cases map indexes 0 to 3 in the order the distances were stored; any other index
            // throws.
            switch (index)
            {
                case 0:
                    return ResizeEdge.TopLeft;
                case 1:
                    return ResizeEdge.TopRight;
                case 2:
                    return ResizeEdge.BottomLeft;
                case 3:
                    return ResizeEdge.BottomRight;
                default:
                    throw new IndexOutOfRangeException();
            }

        }

        /// <summary>
        /// Hidden elements take no hit tests, so the handles stop catching input while their
        /// geometry is kept. A hidden top path over a fixed top stays hidden with the mouse,
        /// because UpdateResizeEdge shows it again only for a resizable top or in touch mode.
        /// </summary>
        public void HideResizeEdge()
        {
            if (_selectionPathLeft != null)
            {
                _selectionPathLeft.Visibility = Visibility.Hidden;
            }
            if (_selectionPathRight != null)
            {
                _selectionPathRight.Visibility = Visibility.Hidden;
            }
            if (_selectionPathBottom != null)
            {
                _selectionPathBottom.Visibility = Visibility.Hidden;
            }
            if (_selectionPathCorner != null)
            {
                _selectionPathCorner.Visibility = Visibility.Hidden;
            }
            if (_selectionPathTop != null)
            {
                _selectionPathTop.Visibility = Visibility.Hidden;
            }

            if (_hiddenPathCorner != null)
            {
                _hiddenPathCorner.Visibility = Visibility.Hidden;
            }
            if (_hiddenPathLeft != null)
            {
                _hiddenPathLeft.Visibility = Visibility.Hidden;
            }
            if (_hiddenPathRight != null)
            {
                _hiddenPathRight.Visibility = Visibility.Hidden;
            }
            if (_hiddenPathBottom != null)
            {
                _hiddenPathBottom.Visibility = Visibility.Hidden;
            }
            if (_hiddenPathTop != null)
            {
                _hiddenPathTop.Visibility = Visibility.Hidden;
            }
        }
    }
}
