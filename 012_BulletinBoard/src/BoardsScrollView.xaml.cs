/*
 * A horizontal carousel that shows as many items of a hosted panel as fit between a left and a
 * right arrow button, and scrolls by whole items. SetPanel must be called before anything else,
 * because ScrollPos, ItemCount and UpdateItems all read the panel. UpdateItems measures how many
 * items fit and stores the largest scroll position in _scrollSize. The ScrollPos setter clamps to
 * that range and slides the panel with a short Canvas.Left animation. The arrows and the mouse
 * wheel only change ScrollPos, and UpdateButton keeps the arrows enabled according to the current
 * position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BulletinBoard
{
    /// <summary>
    /// BoardsScrollView.xaml の相互作用ロジック
    /// </summary>
    public partial class BoardsScrollView : UserControl
    {
        /// <summary>
        /// Wheel delta that counts as one notch; one notch scrolls one item.
        /// </summary>
        const int WHEEL_DELTA_UNIT = 120;
        /// <summary>
        /// TimeSpan ticks are 100 ns, so the slide lasts 0.1 second.
        /// </summary>
        const long SCROLL_DURATION_TICK = 1000000;

        event Action _itemsUpdated;
        /// <summary>
        /// Wheel delta gathered toward the next whole notch; it is reset whenever the wheel turns
        /// the other way.
        /// </summary>
        int _whellDeltaSum;
        int _lastWheelDelta;
        int _scrollSize;
        int _scrollPos;
        Panel _panel;

        public event Action ItemsUpdated {
            add { _itemsUpdated += value; }
            remove { _itemsUpdated -= value; }
        }

        public BoardsScrollView()
        {
            InitializeComponent();
            buttonLeft.Click += new RoutedEventHandler( buttonLeft_Click );
            buttonRight.Click += new RoutedEventHandler( buttonRight_Click );
            this.MouseWheel += new MouseWheelEventHandler( BoardsScrollView_MouseWheel );
        }

        /// <summary>
        /// Deltas add up only while they keep the same sign; a reversal restarts the sum from the
        /// new delta. Example: 60 then 60 gives 120, so one step left (ScrollPos - 1) and a
        /// remainder of 0. By contrast, 60 then -60 leaves -60 and no step. Positive deltas scroll
        /// toward the first item.
        /// </summary>
        void BoardsScrollView_MouseWheel( object sender, MouseWheelEventArgs e ) {
            MyDebug.WriteLine( "MouseWheel {0}", e.Delta );
            int delta = e.Delta;
            if( ( 0 < delta && 0 < _lastWheelDelta ) || (delta < 0 && _lastWheelDelta < 0) ) {
                _whellDeltaSum += delta;
            }
            else {
                _whellDeltaSum = delta;
            }
            _lastWheelDelta = delta;

            while( WHEEL_DELTA_UNIT <= _whellDeltaSum ) {
                _whellDeltaSum -= WHEEL_DELTA_UNIT;
                this.ScrollPos -= 1;
            }
            while( _whellDeltaSum <= -WHEEL_DELTA_UNIT ) {
                _whellDeltaSum += WHEEL_DELTA_UNIT;
                this.ScrollPos += 1;
            }
        }

        void buttonRight_Click( object sender, RoutedEventArgs e ) {
            this.ScrollPos += 1;
        }

        void buttonLeft_Click( object sender, RoutedEventArgs e ) {
            this.ScrollPos -= 1;
        }

        /// <summary>
        /// The panel becomes a child of the canvas, and every later size change of it triggers a
        /// new measurement.
        /// </summary>
        public void SetPanel( Panel panel ) {
            _panel = panel;
            panel.SizeChanged += new SizeChangedEventHandler( panel_SizeChanged );
            canvas.Children.Add( _panel );
        }

        public int ScrollPos {
            get {
                return _scrollPos;
            }
            set {
                // The clamp order matters: first to 0, then to _scrollSize, then to the last
                // child. An empty panel ends at 0 and scrolls to the origin.
                _scrollPos = value;
                if( _scrollPos < 0 ) { _scrollPos = 0; }
                if( _scrollSize < _scrollPos ) { _scrollPos = _scrollSize; }
                if( _panel.Children.Count <= _scrollPos ) { _scrollPos = _panel.Children.Count - 1; }
                if( _scrollPos < 0 ) { _scrollPos = 0; }

                // The target is the left edge of the item at the clamped index, in panel
                // coordinates. An empty panel uses the origin.
                var pos = 0 < _panel.Children.Count ? _panel.Children[_scrollPos].TranslatePoint( new Point(0,0), _panel ) : new Point(0,0);

                var duration = new TimeSpan( SCROLL_DURATION_TICK );
                var da = new DoubleAnimation();
                // Canvas.Left is NaN until first set, so the animation then starts from 0.
                var left = Canvas.GetLeft( _panel );
                if ( Double.IsNaN( left ) ) {
                    left = 0;
                }
                da.From = left;
                da.To = -pos.X;
                da.BeginTime = new TimeSpan( 0 );
                da.Duration = new Duration( duration );
                // Besides animating, the end value -pos.X is stored as the local Canvas.Left
                // value.
                _panel.BeginAnimation( Canvas.LeftProperty, da );
                Canvas.SetLeft( _panel, -pos.X );
                UpdateButton();
            }
        }

        public int ScrollSize {
            get { return _scrollSize; }
        }

        public int ItemCount {
            get { return _panel.Children.Count; }
        }

        /// <summary>
        /// With _scrollSize 0, both arrows end up disabled.
        /// </summary>
        void UpdateButton() {
            buttonLeft.IsEnabled = 0 < _scrollPos;
            buttonRight.IsEnabled = _scrollPos < _scrollSize;
        }

        void panel_SizeChanged( object sender, SizeChangedEventArgs e ) {
            UpdateItems();
        }

        /// <summary>
        /// Runs on every panel resize and can be called directly. It measures the room between the
        /// arrows and finds the first item that does not fit. That item's left edge becomes the
        /// visible width. The number of items that do fit gives the scroll range, and ItemsUpdated
        /// is raised at the end.
        /// </summary>
        public void UpdateItems() {
            MyDebug.WriteLine( "UpdateItems: panel {0} grid {1}", _panel.ActualWidth, grid.ActualWidth );
            buttonLeft.Visibility = Visibility.Visible;
            buttonRight.Visibility = Visibility.Visible;

            grid.UpdateLayout(); // grid.ActualWidth could be wrong just after it changed its size, so call this function.
            // With zero width nothing can be measured. The method leaves the arrows visible and
            // does not raise ItemsUpdated.
            if( 0 == grid.ActualWidth ) {
                MyDebug.WriteLine("UpdateItems: grid.ActualWidth is zero");
                return;
            }

            // The available width is the grid minus each arrow's width and both margins. Example:
            // grid 500 and arrows 30 wide with margins 5 each side gives 500 - 40 - 40 = 420.
            var maxWidth = grid.ActualWidth;
            var btnRWidth = buttonRight.Width + buttonRight.Margin.Left;
            var btnLWidth = buttonLeft.Width + buttonLeft.Margin.Left;
            maxWidth -= btnRWidth + buttonRight.Margin.Right;
            maxWidth -= btnLWidth + buttonLeft.Margin.Right;

            MyDebug.WriteLine("UpdateItems: Max width {0}", maxWidth);

            double viewWidth = maxWidth; // 表示できる views の折り返し位置
            int visibleCount = 0; // 表示できる views の数
            int scrollSize;
            // An item fits while its right edge (left edge plus Width) is at most maxWidth. The
            // first one past it sets viewWidth to its own left edge, so no item is shown partly.
            // When every item fits, viewWidth stays maxWidth.
            foreach( FrameworkElement item in _panel.Children ) {
                var x = item.TranslatePoint( new Point( item.Width, 0 ), _panel );
                MyDebug.WriteLine( "Item {0} X {1}", visibleCount, x.X );
                if( maxWidth < x.X ) {
                    var y = item.TranslatePoint( new Point( 0, 0 ), _panel );
                    viewWidth = y.X;
                    break;
                }
                ++visibleCount;
            }
            MyDebug.WriteLine( "Visible count {0} width {1}", visibleCount, viewWidth );

            // Example: 8 items of which 5 fit gives a scroll range of 0..3.
            scrollSize = _panel.Children.Count - visibleCount;
            _scrollSize = scrollSize;
            // The panel is narrower than the visible width only when no item overflowed.
            // _scrollSize is zeroed before ScrollPos is set, so the clamp lands on 0.
            if ( _panel.ActualWidth < viewWidth ) {
                // バーが不要な時は、実際のサイズにあわせる。バーに合わせると滑ってしまうので。
                buttonLeft.Visibility = Visibility.Hidden;
                buttonRight.Visibility = Visibility.Hidden;
                _scrollSize = 0;
                ScrollPos = 0;
                canvas.Width = _panel.ActualWidth;
                canvas.Clip = null;
            }
            else {
                canvas.Width = viewWidth;
                // Clipping at viewWidth hides the items to the right of the visible ones.
                canvas.Clip = new RectangleGeometry( new Rect( 0, 0, viewWidth, canvas.ActualHeight ) );
            }
            UpdateButton();

            if( _itemsUpdated != null ) {
                _itemsUpdated();
            }
        }

        double PanelWidth {
            get { return _panel.ActualWidth; }
        }

        double ViewWidth {
            get { return canvas.ActualWidth; }
        }

    }
}
