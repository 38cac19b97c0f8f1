/*
 * Lets a window be resized by dragging from a grip element. The host forwards its mouse events
 * here. MouseMove watches whether the pointer is in the grip area and sets the resize cursor. A
 * left-button press there captures the mouse and records the starting size. MouseMove then applies
 * the drag offset, and button-up ends the drag and raises Resized. While dragging, a 100 ms timer
 * also raises Resized, but only after IsSizeChanged has been set from outside.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace BulletinBoard
{
    class WindowResizeGrip
    {
        const double RESIZE_AREA = 10.0;
        const int RESIZING_TIMER_INTERVAL = 100; // ms

        /// <summary>
        /// Windows Forms timer ticking on the UI thread; it runs only between button-down and
        /// button-up of a resize drag.
        /// </summary>
        System.Windows.Forms.Timer _resizingTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Pointer position in window coordinates when the drag started; each move measures its
        /// offset from this point.
        /// </summary>
        private Point _resizeStartPos;
        private Size _resizeStartSize;
        private bool _isSizeChanged = false;
        /// <summary>
        /// Updated on every move while not dragging; it decides whether the next left-button press
        /// starts a resize.
        /// </summary>
        private bool _isResizeArea = false;
        private bool _isResizing = false;
        private FrameworkElement _resizeGrip;
        private Window _window;
    
        public WindowResizeGrip(Window window, FrameworkElement resizeGrip)
        {
            _window = window;
            _resizeGrip = resizeGrip;
            _resizingTimer.Interval = RESIZING_TIMER_INTERVAL;
            _resizingTimer.Tick += new EventHandler(resizingTimer_Tick);
        }
        public event Action Resized;

        /// <summary>
        /// Raises Resized at most once per tick, and only when IsSizeChanged was set since the last
        /// tick. Nothing in this class sets it to true.
        /// </summary>
        private void resizingTimer_Tick(object sender, EventArgs e)
        {
            if (_isSizeChanged)
            {
                if (Resized != null)
                {
                    Resized();
                }
                _isSizeChanged = false;
            }
        }


        public void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isResizing)
            {
                // Releases the capture taken in MouseLeftButtonDown. Resized is always raised at
                // the end of a drag, whether or not a size change was flagged.
                Mouse.Capture(null);
                _resizingTimer.Stop();
                _isResizing = false;
                if (Resized != null)
                {
                    Resized();
                }
            }
        }

        /// <summary>
        /// Returns true when the press starts a resize, so the host can tell that the grip took the
        /// press.
        /// </summary>
        public bool MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isResizeArea)
            {
                _isResizing = true;
                _resizeStartPos = e.GetPosition(_window);
                _resizeStartSize = new Size(_window.ActualWidth, _window.ActualHeight);
                // Clears any earlier flag, so the timer does not report a change from a previous
                // drag.
                _isSizeChanged = false;
                _resizingTimer.Start();
                Mouse.Capture(_window);
                return true;
            }
            return false;
        }

        public bool IsResizing
        {
            get { return _isResizing; }
        }

        public bool IsSizeChanged
        {
            get { return _isSizeChanged; }
            set { _isSizeChanged = value; }
        }
        public bool MouseMove(object sender, MouseEventArgs e)
        {
            if (_isResizing)
            {
                // The size is the starting size plus the total pointer offset, not a running sum.
                // For example, starting at 400x300 with an offset of (50, -400), the width becomes
                // 450 and the height is held at MinHeight.
                var delta = e.GetPosition(_window) - _resizeStartPos;
                _window.Width = Math.Max(_window.MinWidth, _resizeStartSize.Width + delta.X);
                _window.Height = Math.Max(_window.MinHeight, _resizeStartSize.Height + delta.Y);
                return true;
            }
            else
            {
                var pos = e.GetPosition(_window);
                // The grip's top-left corner in window coordinates. The resize area is everything
                // strictly to the right of and below that point.
                Point gripPos = _resizeGrip.TranslatePoint(new Point(), _window);
                _isResizeArea =
                    gripPos.X < pos.X &&
                    gripPos.Y < pos.Y;
                if (_isResizeArea)
                {
                    _window.Cursor = Cursors.SizeNWSE;
                }
                else
                {
                    _window.Cursor = Cursors.Arrow;
                }
                return false;
            }
        }
    }
}
