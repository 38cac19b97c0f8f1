/*
 * Tells a flick from a drag for one press. Down starts a timer, and if it ticks before Up the
 * gesture becomes a drag and DragStartedByTimer fires. While not dragging, Move and Up classify
 * the screen-space movement since Down as a horizontal or vertical flick, or turn a long diagonal
 * move into a drag. Up raises Flicked when a direction is set. Down must come first, since the
 * check converts points through the element it stores. Timings come from Environment.TickCount.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace BulletinBoard.Input
{
    class Flick
    {
        /// <summary>
        /// Milliseconds a press may last before the timer turns it into a drag.
        /// </summary>
        public const int DEFAULT_FLICK_MAX_INTERVAL = 200;
        public const double DEFAULT_FLICK_MIN_MOUSE_MOVE = 50;  // 50ピクセル以上マウスが移動した場合に有効とする
        /// <summary>
        /// The dominant axis must move more than this many times the other; with 3, X must be over
        /// three times Y for a left or right flick.
        /// </summary>
        public const double DEFAULT_FLICK_MIN_MOUSE_X_RATIO = 3;    // X方向の移動が多い場合はFlick

        public event Action DragStartedByTimer = delegate { };
        public event Action<FlickDirection> Flicked = delegate { };

        private FlickDirection _flickDirection;
        private Visual _element;
        private double _minMouseMove, _xyRatio;

        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread's message loop.
        /// </summary>
        private Timer _timer = new Timer();

        // 指定秒数経っていたら、フリックではない
        private bool _isFlicking;

        private Point _downPoint;
        private Point _upPoint;
        private Point _lastPoint;

        private int _downTime;

        // フリック中にある程度動くとドラッグに入る
        // フリック動作はキャンセルされる
        private bool _isDragging;
        private int _lastMoveTime;

        public Flick(int flickMaxInterval, double minMouseMove, double xyRatio)
        {
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Interval = flickMaxInterval;
            _minMouseMove = minMouseMove;
            _xyRatio = xyRatio;
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Only a press that is not already a drag starts one here. Either way flicking ends
            // and the timer stops, so it fires once per press.
            if (!_isDragging)
            {
                _isDragging = true;
                _flickDirection= FlickDirection.None;
                DragStartedByTimer();
            }
            _isFlicking = false;
            _timer.Stop();
        }

        public void Down(Point pt, int timestamp, Visual element)
        {
            timestamp = Environment.TickCount;
            _downPoint = pt;
            _lastPoint = pt;
            _downTime = timestamp;
            _flickDirection = FlickDirection.None;
            _element = element;
            _isDragging = false;

            _isFlicking = true;
            _lastMoveTime = timestamp;
            _timer.Stop();
            _timer.Start();
        }

        public void Up(Point pt, int timestamp)
        {
            timestamp = Environment.TickCount;
            _lastPoint = pt;
            _upPoint = pt;

            if (!IsDragging)
            {
                CheckFlick(timestamp);
            }
            // Duration is the time from Down to Up in milliseconds.
            Duration = timestamp - _downTime;

            MyDebug.WriteLine("Flick.Up [{0}] Vec [{1}] Time [{2}] Time after last move [{3}]",
                this.FlickDirection, this.UpPoint - this.DownPoint, this.Duration, timestamp - _lastMoveTime);

            // Up時にフリックと判定される場合はここで通知
            // イベントの順番があるので、Driverが一度状態を返してから直前の処理が取り消されるのはDriver側でやる
            if (this.FlickDirection != FlickDirection.None)
            {
                Flicked(this.FlickDirection);
            }
            if (_timer.Enabled)
            {
                _timer.Stop();
            }
            _isFlicking = false;
        }

        public void Move(Point pt, int timestamp)
        {
            timestamp = Environment.TickCount;
            _lastPoint = pt;
            if (!IsDragging)
            {
                CheckFlick(timestamp);
                _lastMoveTime = timestamp;
            }
        }

        public void Cancel()
        {
            _flickDirection = FlickDirection.None;
            if (_timer.Enabled)
            {
                _timer.Stop();
            }
            _isFlicking = false;
        }
        private void CheckFlick(int timestamp)
        {
            // Both points are converted to screen coordinates, so the measured move does not
            // depend on the element's transform or position.
            Vector move = _element.PointToScreen(_lastPoint) - _element.PointToScreen(_downPoint);
            Vector ratio = GetMouseMoveRatio();
            double moveLength = move.Length;
            double xRatio = ratio.X;
            double yRatio = ratio.Y;
            FlickDirection direction = FlickDirection.None;
            // Example with the defaults: a move of (80, 20) is about 82 long, over 50, and its X
            // ratio is about 4, over 3, so the direction is Right. A move of (60, 40) passes the
            // length test, but neither ratio exceeds 3, so the press becomes a drag.
            if (_minMouseMove < moveLength)
            {
                if (_xyRatio < xRatio)
                {
                    if (0 < move.X)
                    {
                        direction = FlickDirection.Right;
                    }
                    else
                    {
                        direction = FlickDirection.Left;
                    }
                }
                else if (_xyRatio < yRatio)
                {
                    if (0 < move.Y)
                    {
                        direction = FlickDirection.Down;
                    }
                    else
                    {
                        direction = FlickDirection.Up;
                    }
                }
                else
                {
                    _isDragging = true;
                    _flickDirection = FlickDirection.None;
                }
            }
            // A move no longer than minMouseMove resets the direction to None, so a flick must
            // still be long enough when Up checks it.
            _flickDirection = direction;
        }

        public Vector GetMouseMoveRatio()
        {
            Vector move = _element.PointToScreen(_lastPoint) - _element.PointToScreen(_downPoint);
            // Divide Zero回避
            double xRatio = (Math.Abs(move.X)) / (Math.Abs(move.Y) + 0.0001);
            // The 0.0001 keeps a purely vertical or horizontal move finite: (0, 100) gives ratios
            // 0 and 1,000,000.
            double yRatio = (Math.Abs(move.Y)) / (Math.Abs(move.X) + 0.0001);
            return new Vector(xRatio, yRatio);
        }

        public Point DownPoint
        {
            get
            {
                return _downPoint;
            }
        }

        public Point UpPoint
        {
            get
            {
                return _upPoint;
            }
        }
        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
        }

        public FlickDirection FlickDirection
        {
            get
            {
                return _flickDirection;
            }
        }

        public bool IsFlicking
        {
            get
            {
                return _isFlicking;
            }
        }

        public int Duration
        {
            get;
            private set;
        }
    }
}
