/*
 * Moves, rotates and scales one selected gadget with two touch contacts. Down, move and up events
 * go to a Windows 7 multitouch ManipulationProcessor. Its delta events only accumulate
 * translation, rotation in degrees and a scale factor in fields. A 20 ms Windows Forms timer
 * applies those amounts to the gadget and resets them. Two stylus-id slots track the contacts: the
 * timer starts once both are filled, and once both are empty the gadget is re-selected and the
 * timer stops.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BulletinBoard.Gadget;
using System.Windows.Forms;
using Windows7.Multitouch.Manipulation;


namespace BulletinBoard.Input
{
    internal class ItemDualTouch : IBoardTouch
    {
        /// <summary>
        /// Marks an empty stylus slot; OnMouseUp writes it, and OnMouseDown fills only a slot that
        /// holds it.
        /// </summary>
        const int INVALID_STYLUS_ID = -1;
        const double MIN_DIS = 10;
        const double MIN_SCALE = 0.3;
        const int TIMER_INTERVAL = 20;
        
        double _deltaX, _deltaY;
        double _angleDelta;
        /// <summary>
        /// Scale accumulates by multiplication, so its neutral value is 1: ScaleDelta 1.1 and then
        /// 1.2 before a tick gives 1.32, and the tick multiplies width and height by that.
        /// </summary>
        double _scaleDelta = 1.0;

        Board _board;
        int _stylusId1, _stylusId2;
        Point _curPosition1, _curPosition2;

        GadgetBase _selectedGadget;
        Size _originalSize;
        double _originalAngle;
        Point _originalPosition;
        double _initialTouchDistance;
        double _initialTouchAngle;
        Point _initialTouchPosition;

        /// <summary>
        /// Midpoint of the two contacts as a fraction of the gadget size, e.g. (0.25, 0.5) for a
        /// midpoint at (50, 40) in a 200 x 80 gadget; each tick uses it to find the rotation point.
        /// </summary>
        Point _initialTouchPositionOnGadgetRatio;
        Timer _timer = new Timer();
        ManipulationProcessor _processor = new ManipulationProcessor(ProcessorManipulations.ALL);


        public ItemDualTouch(Board board, GadgetBase selectedGadget, int stylusId1, Point downPosition1, int stylusId2, Point downPosition2)
        {
            _board = board;
            _selectedGadget = selectedGadget;

            _stylusId1 = stylusId1;
            _stylusId2 = stylusId2;

            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Interval = TIMER_INTERVAL;
            Initialize(downPosition1, downPosition2);

            _processor.ProcessDown((uint)stylusId1, new System.Drawing.PointF((float)downPosition1.X, (float)downPosition1.Y));
            _processor.ProcessDown((uint)stylusId2, new System.Drawing.PointF((float)downPosition2.X, (float)downPosition2.Y));
            _processor.ManipulationDelta += new EventHandler<Windows7.Multitouch.Manipulation.ManipulationDeltaEventArgs>(processor_ManipulationDelta);

        }

        void processor_ManipulationDelta(object sender, Windows7.Multitouch.Manipulation.ManipulationDeltaEventArgs e)
        {
            // The processor reports rotation in radians, while the gadget's Angle is in degrees.
            double angleDelta = e.RotationDelta * 180 / Math.PI;
            _deltaX += e.TranslationDelta.Width;
            _deltaY += e.TranslationDelta.Height;
            _angleDelta += angleDelta;
            _scaleDelta *= e.ScaleDelta;
  

        }

        /// <summary>
        /// The gadget state is saved first, so when the board rejects the result, the whole tick
        /// (rotation, size and position) is undone. Deltas are cleared even after a rejection or
        /// exception, so that movement is dropped rather than retried.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (_deltaX != 0 || _deltaY != 0 || _angleDelta != 0 || _scaleDelta != 1)
            {
                try
                {
                    GadgetBase.State state = _selectedGadget.SaveState();
                    // The midpoint's offset from the pin is rotated by the current and the new
                    // angle. The difference, subtracted from the translation, keeps the touch
                    // point in place. For an offset of (100, 0), Angle 0 and 90 added: curTP (100,
                    // 0), newTP (0, 100), ddd (-100, 100), so the translation changes by (+100,
                    // -100).
                    if (_angleDelta != 0)
                    {
                        // 位置の変動量補正
                        // タッチ中点のピンからの距離 Dp = 現時点のタッチ中点 Tc - 現時点のピン位置Pc
                        Point curTouchPosition = new Point(_selectedGadget.GetSize().Width * _initialTouchPositionOnGadgetRatio.X, _selectedGadget.GetSize().Height * _initialTouchPositionOnGadgetRatio.Y);
                        Point curPinPosition = _selectedGadget.GetPinPosition();
                        Vector delta = curTouchPosition - curPinPosition;
                        // Dpを現時点のアングルで回転させた座標Dp'
                        // 回転後(アングル増えた後の)のタッチ中点のピンからの距離
                        // タッチ中点の差分 Dp' - Dp
                        double curAngle = _selectedGadget.Angle * Math.PI / 180;
                        double newAngle = (_selectedGadget.Angle + _angleDelta) * Math.PI / 180;
                        var curTP = new Point(Math.Cos(curAngle) * delta.X - Math.Sin(curAngle) * delta.Y, Math.Sin(curAngle) * delta.X + Math.Cos(curAngle) * delta.Y);
                        var newTP = new Point(Math.Cos(newAngle) * delta.X - Math.Sin(newAngle) * delta.Y, Math.Sin(newAngle) * delta.X + Math.Cos(newAngle) * delta.Y);
                        var ddd = newTP - curTP;
                        _deltaX -= ddd.X;
                        _deltaY -= ddd.Y;
                        _selectedGadget.Angle += _angleDelta;
                        
                    }


                    var curSize = _selectedGadget.GetSize();
                    _selectedGadget.SetSize(new Size(curSize.Width * _scaleDelta, curSize.Height * _scaleDelta));

                    var cur = _selectedGadget.Position;
                    _selectedGadget.Position = new Point(cur.X + _deltaX, cur.Y + _deltaY);
                    _selectedGadget.UpdateLayout();

                    // Validity is checked after UpdateLayout, so the board sees the new size,
                    // angle and position together.
                    if (_board.IsGadgetPositionValid(_selectedGadget) == true)
                    {
                        _selectedGadget.UpdateResizeEdge();
                    }
                    else
                    {
                        _selectedGadget.LoadState(state);
                    }
                }
                catch (Exception ee)
                {
                    MyDebug.WriteLine(ee);
                }
            }
           
            _deltaX = 0;
            _deltaY = 0;
            _angleDelta = 0;
            _scaleDelta = 1;
        }

        /// <summary>
        /// Records the gesture's starting geometry; it runs in the constructor and again whenever a
        /// contact fills a free slot, so the midpoint ratio refers to the current pair.
        /// </summary>
        private void Initialize(Point downPosition1, Point downPosition2)
        {
            _curPosition1 = downPosition1;
            _curPosition2 = downPosition2;

            _originalSize = _selectedGadget.GetSize();
            _originalAngle = _selectedGadget.Angle;
            _originalPosition = _selectedGadget.Position;

            Vector curTouchDistanceVector = downPosition2 - downPosition1;
            _initialTouchDistance = curTouchDistanceVector.Length;
            _initialTouchDistance = Math.Max(_initialTouchDistance, MIN_DIS);
            _initialTouchAngle = Math.Atan2(curTouchDistanceVector.Y, curTouchDistanceVector.X) * 180.0 / Math.PI;
            _initialTouchPosition = downPosition1 + (curTouchDistanceVector / 2);
            // The midpoint is mapped from canvas coordinates into the gadget element's own
            // coordinates, then divided by the gadget size; a zero width or height gives an
            // infinite or NaN ratio.
            _initialTouchPositionOnGadgetRatio = _board.GadgetsCanvas.TranslatePoint(_initialTouchPosition, _selectedGadget.GadgetElement);
            _initialTouchPositionOnGadgetRatio.X = _initialTouchPositionOnGadgetRatio.X / _selectedGadget.GetGadgetSize().Width;
            _initialTouchPositionOnGadgetRatio.Y = _initialTouchPositionOnGadgetRatio.Y / _selectedGadget.GetGadgetSize().Height;


        }

        /// <summary>
        /// A contact is taken only when exactly one slot is free. With both slots free, or both
        /// full as with a third finger, the id is neither stored nor passed to the processor, and
        /// Initialize is not rerun. Pin hiding, the gadget's OnMouseDown and capture still happen
        /// on every call.
        /// </summary>
        public void OnMouseDown(object sender, InputEventArgs e, Point pointOnBoard, int stylusId)
        {
            bool isNewStylus = false;
            Point down1 = _curPosition1;
            Point down2 = _curPosition2;

            if (_stylusId1 == INVALID_STYLUS_ID && _stylusId2 != INVALID_STYLUS_ID)
            {
                _stylusId1 = stylusId;
                down1 = pointOnBoard;

                isNewStylus = true;
                MyDebug.WriteLine("OnMouseDown: stylus1 [{0}]", stylusId);
                _processor.ProcessDown((uint)stylusId, new System.Drawing.PointF((float)pointOnBoard.X, (float)pointOnBoard.Y));
            }
            else if (_stylusId1 != INVALID_STYLUS_ID && _stylusId2 == INVALID_STYLUS_ID)
            {
                _stylusId2 = stylusId;
                down2 = pointOnBoard;

                isNewStylus = true;
                MyDebug.WriteLine("OnMouseDown: stylus2 [{0}]", stylusId);
                _processor.ProcessDown((uint)stylusId, new System.Drawing.PointF((float)pointOnBoard.X, (float)pointOnBoard.Y));
            }

            if (isNewStylus == true)
            {
                // 3点目以上からは無視. 初期化はしない.
                Initialize(down1, down2);
            }

            if (_timer.Enabled == false && IsDualTouching == true)
            {
                _timer.Start();
            }


            _selectedGadget.IsPinVisible = false;
            _selectedGadget.OnMouseDown();

            MouseStylusCapture.Capture(sender as IInputElement, false);
        }

        public void OnMouseMove(object sender, InputEventArgs e, Point pointOnBoard, int stylusId)
        {
            _processor.ProcessMove((uint)stylusId, new System.Drawing.PointF((float)pointOnBoard.X, (float)pointOnBoard.Y));
        }

        /// <summary>
        /// Every up goes to the processor, then the matching slot, if any, is cleared. While one
        /// contact remains the timer keeps running and applies whatever deltas the processor still
        /// reports. Only when both slots are empty is the gadget re-selected and the timer stopped.
        /// </summary>
        public void OnMouseUp(object sender, InputEventArgs e, Point pointOnBoard, int stylusId, bool canceled)
        {
            _processor.ProcessUp((uint)stylusId, new System.Drawing.PointF((float)pointOnBoard.X, (float)pointOnBoard.Y));

            MyDebug.WriteLine("OnMouseUp {0}", stylusId);

            MouseStylusCapture.ReleaseCapture(false);
            
            if (_stylusId1 == stylusId)
            {
                _stylusId1 = INVALID_STYLUS_ID;
            }
            else if (_stylusId2 == stylusId)
            {
                _stylusId2 = INVALID_STYLUS_ID;
            }

            if (_stylusId1 == INVALID_STYLUS_ID && _stylusId2 == INVALID_STYLUS_ID)
            {
                _selectedGadget.SelectItem();
                if (_timer.Enabled == true && IsDualTouching == false)
                {
                    _timer.Stop();
                }
            }
            _selectedGadget.OnMouseUp();
        }

        private bool IsDualTouching
        {
            get
            {
                return _stylusId1 != INVALID_STYLUS_ID && _stylusId2 != INVALID_STYLUS_ID;
            }
        }

        public GadgetBase SelectedGadget
        {
            get { return _selectedGadget; }
        }
    }
}
