/*
 * Shows a preview window near the mouse for a board element and hides it once the cursor has
 * stayed off both the preview and that element for a given time. ShowGadgetPopupWindow stores the
 * mouse position relative to the owner window. It positions the window through
 * SetPopupWindowPosition and GetPreviewWindowPosition, makes it visible and starts a WinForms
 * timer. Each tick tests whether the cursor is over the popup (a Win32 hit test) or over the
 * target element, then either resets the away counter or adds the interval to it. When the counter
 * reaches the timeout, HidePopupWindow stops the timer, runs the close action or parks the window
 * off-screen, and clears the stored references. Only one popup is tracked at a time, and showing a
 * new one hides the previous one first.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Input;
using BulletinBoard.Vega;

namespace BulletinBoard.Preview
{
    /// <summary>
    /// Boardのプレビューを表示する為のウインドウを持つクラス
    /// </summary>
    class GadgetPopupWindow
    {
        /// <summary>
        /// Tick period in milliseconds. The same value is added to _closePreviewTime on every tick,
        /// so the away counter and _timeout are both in milliseconds.
        /// </summary>
        const int CLOSE_PREVIEW_TIMER_INTERVAL = 100;
        /// <summary>
        /// Gap between the cursor and the preview edge, used only when _allowShift is set.
        /// </summary>
        const double MOUSE_SPACE = 15;

        /// <summary>
        /// A WinForms timer raises Tick on the thread that created it, so when this object is built
        /// on the UI thread the tick handler can read WPF windows and the mouse directly.
        /// </summary>
        private System.Windows.Forms.Timer _closePreviewTimer;
        private Window _ownerWindow;
        /// <summary>
        /// Optional hide callback. When it is null, the window is moved off-screen on hide instead.
        /// It is cleared after every hide, so it runs at most once per show.
        /// </summary>
        private Action _closeAction;

        private Window _popupWindow;
        private FrameworkElement _gadgetElement;
        /// <summary>
        /// Milliseconds the cursor must stay off both the popup and the target before the popup
        /// hides.
        /// </summary>
        private double _timeout;
        /// <summary>
        /// Milliseconds the cursor has been away so far. Any tick that finds the cursor back on the
        /// popup or target resets it to 0.
        /// </summary>
        private double _closePreviewTime;
        /// <summary>
        /// Mouse position relative to _ownerWindow, captured at show time. SetPopupWindowPosition
        /// reuses it rather than reading the current cursor.
        /// </summary>
        private System.Windows.Point _showMousePos;
        /// <summary>
        /// Chooses placement: left of and below the cursor with a margin when true, or at the
        /// cursor and pulled back into the work area when false.
        /// </summary>
        private bool _allowShift;
        
        public GadgetPopupWindow(Window ownerWindow)
        {
            _ownerWindow = ownerWindow;

            _closePreviewTimer = new System.Windows.Forms.Timer();
            _closePreviewTimer.Tick += new EventHandler(closePreviewTimer_Tick);
            _closePreviewTimer.Interval = CLOSE_PREVIEW_TIMER_INTERVAL;
        }

        public void ShowGadgetPopupWindow(Window popupWindow,
            FrameworkElement gadgetElement, double timeout, Action closeAction, bool allowShift)
        {
            MyDebug.WriteLine("ShowGadgetPopupWindow: timeout {0}", timeout);

            if(VegaSettings.IsHome == true)
            {
                //TitleがVega用で無かったらスライドの隙間に入ってしまう
                //なので、TopMost指定しておく
                popupWindow.Topmost = true;
            }

            // Runs before the new fields are stored, so the previous popup's close action fires
            // and its references are cleared. Hiding also stops the timer, which is why Start
            // comes after it.
            HidePopupWindow();
            _closePreviewTimer.Start();
            _closePreviewTime = 0;
            _closeAction = closeAction;
            _allowShift = allowShift;

            // The popup appears without taking focus from the owner window.
            popupWindow.ShowActivated = false;
            _timeout = timeout;
            _popupWindow = popupWindow;
            _gadgetElement = gadgetElement;
            // Must be captured before SetPopupWindowPosition, which reads _showMousePos.
            _showMousePos = Mouse.GetPosition(_ownerWindow);
            SetPopupWindowPosition(popupWindow);
            popupWindow.Visibility = Visibility.Visible;
        }

        public void SetPopupWindowPosition(Window popupWindow)
        {
            double width;
            double height;

            // Before layout, ActualWidth and ActualHeight are 0, so the declared Width and Height
            // are used instead. Width can then be NaN, which only the shift branch of
            // GetPreviewWindowPosition turns into 0.
            if(popupWindow.ActualWidth == 0 || popupWindow.ActualHeight == 0)
            {
                width = popupWindow.Width;
                height = popupWindow.Height;
            }
            else
            {
                width = popupWindow.ActualWidth;
                height = popupWindow.ActualHeight;
            }

            // Converts the owner-relative position to screen coordinates. For example, (40,20) in
            // an owner at (300,200) gives (340,220). The point returned below is the preview's
            // top-left corner, despite the variable name.
            Point mousePosition = _showMousePos + new Vector(_ownerWindow.Left, _ownerWindow.Top);

            //プレビューの位置を決める
            Point size = GetPreviewWindowPosition(
                        mousePosition,
                        ResizeBoard.GetWorkArea(),
                        width,
                        height);

            popupWindow.Left = size.X;
            popupWindow.Top = size.Y;
        }

        //上の妥当性をチェックする
        private Point GetPreviewWindowPosition(Point mousePosition, Rect workArea, double previewWidth, double previewHeight)
        {
            // Starts from the cursor's screen point and returns the top-left corner for the
            // preview.
            double x = mousePosition.X;
            double y = mousePosition.Y;

            if (_allowShift)
            {
                if (double.IsNaN(previewWidth))
                {
                    previewWidth = 0;
                }

                // Example: cursor (340,220), width 200 gives newX = 340 - 215 = 125 and newY =
                // 235. With the cursor at x 100, newX would be -115, so the preview goes to the
                // right at x 115. In this branch only the work area's bottom edge is checked.
                double newX = x - (previewWidth + MOUSE_SPACE);
                double newY = y + MOUSE_SPACE;

                //左に出ない場合は右に表示する
                if (newX < 0)
                {
                    newX = x + MOUSE_SPACE;
                }

                // Example: bottom 1040, newY 900, height 200. Since 1100 > 1040, newY becomes 840
                // and the preview's bottom edge sits on the work area's bottom.
                if (workArea.Bottom < newY + previewHeight)
                {
                    newY = workArea.Bottom - previewHeight;
                }

                x = newX;
                y = newY;

                MyDebug.WriteLine("allowShift PopUp position x:" + x + " y:" + y);
            }
            else
            {
                // The top-left sits at the cursor and is pulled left or up just enough to keep the
                // right and bottom edges inside. For example, right 1920, x 1800, width 200 gives
                // x = 1720.
                if (workArea.Right < x + previewWidth)
                {
                    x = workArea.Right - previewWidth;
                }

                if (workArea.Bottom < y + previewHeight)
                {
                    y = workArea.Bottom - previewHeight;
                }
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Because any hover resets the counter, the timeout measures continuous time away. With a
        /// timeout of 500, five consecutive away ticks hide the popup.
        /// </summary>
        private void closePreviewTimer_Tick(object sender, System.EventArgs e)
        {
            bool isMouseOnPopup = IsMouseOnPreview();
            bool isMouseOnPopupTarget = IsMouseOnPreviewTarget();

            //マウスカーソルがプレビュー上、またはボード上にいたら、阻止する
            if (isMouseOnPopup == true || isMouseOnPopupTarget == true)
            {
                _closePreviewTime = 0;
                return;
            }

            // Adds the nominal interval rather than measured time, so the real delay follows the
            // timer's actual tick rate.
            _closePreviewTime += CLOSE_PREVIEW_TIMER_INTERVAL;

            if (_timeout <= _closePreviewTime)
            {
                HidePopupWindow();
            }
        }

        /// <summary>
        /// プレビュー画像を隠す
        /// </summary>
        public void HidePopupWindow()
        {
            // Does nothing when no popup is shown, so it can be called repeatedly or before any
            // show.
            if (_popupWindow != null)
            {
                _closePreviewTimer.Stop();

                if(_closeAction != null)
                {
                    // When a callback is given, it decides how the window goes away. Otherwise the
                    // window is parked at (10000,10000). In both cases Visibility is set to Hidden
                    // next.
                    _closeAction();
                }
                else
                {
                    _popupWindow.Left = 10000;
                    _popupWindow.Top = 10000;
                }

                _popupWindow.Visibility = Visibility.Hidden;
                // Clearing these makes the next tick or show start from a clean state, and the
                // close action cannot run twice.
                _closeAction = null;
                _popupWindow = null;
                _gadgetElement = null;
            }
        }

        /// <summary>
        /// マウスがプレビュー上にあるかどうか返す
        /// </summary>
        private bool IsMouseOnPreview()
        {
            // Compares the Win32 cursor position with the window rectangle in the same screen
            // coordinates. The test is half-open, so the right and bottom edges count as outside.
            global::Interop.POINT cursorPos;
            global::Interop.GetCursorPos(out cursorPos);

            global::Interop.RECT rect = new global::Interop.RECT();
            global::Interop.GetWindowRect(new WindowInteropHelper(_popupWindow).Handle, ref rect);

            bool onPopup = rect.left <= cursorPos.x && cursorPos.x < rect.right && 
                           rect.top <= cursorPos.y && cursorPos.y < rect.bottom;

            // Also treats the cursor as on the popup when the window under it is a descendant of
            // the popup's handle, such as a child window hosted inside it.
            IntPtr activeWindow = global::Interop.WindowFromCursorPos();
            string text = global::Interop.GetWindowText(activeWindow);
            bool isDescendant = global::Interop.IsDescendantOf(activeWindow, 
                new WindowInteropHelper(_popupWindow).Handle);

            if (isDescendant == true)
            {
                onPopup = true;
            }

            return onPopup;
        }

        /// <summary>
        /// マウスがプレビュー表示対象のボード上にあるかどうか返す
        /// </summary>
        private bool IsMouseOnPreviewTarget()
        {
            // Tests the mouse in the target element's own coordinates. It counts as inside when 0
            // < X <= width and 0 < Y <= height, so the left and top edges count as outside. With
            // no target element, the result is false.
            if (_gadgetElement != null)
            {
                FrameworkElement lbl = _gadgetElement;
                Point p = Mouse.GetPosition(lbl);
                Size size = lbl.GetSafeSize();

                // ボード外にいるかどうか
                if (p.X > 0 && p.Y > 0 && size.Width >= p.X && size.Height >= p.Y)
                {
                    //プレビューを表示させる場所は
                    //ボードのサイズにした
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }
    }
}
