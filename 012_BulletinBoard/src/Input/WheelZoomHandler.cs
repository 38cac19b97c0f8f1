/*
 * Turns mouse wheel input into zoom steps: the gadget under the cursor is resized when one is hit,
 * and otherwise the board window is zoomed. Raw wheel deltas are collected into whole 120-unit
 * notches, and each notch applies one 1.1 or 0.9 factor. Window zooming is bracketed by
 * ResizeBoard.StartResizing on the first notch and EndResizing from a timer that fires 500 ms
 * after the last notch, because every notch restarts the timer.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace BulletinBoard.Input
{
    /// <summary>
    /// マウスホイールのズーム。
    /// </summary>
    class WheelZoomHandler
    {
        /// <summary>ガジェットの拡大率。</summary>
        const double GADGET_ZOOM_IN = 1.1;
        /// <summary>ガジェットの縮小率。</summary>
        const double GADGET_ZOOM_OUT = 0.9;
        /// <summary>
        /// ウィンドウのズームの時間間隔。ミリ秒単位。
        /// ウィンドウのズーム中はウィンドウの再描画が発生しない。
        /// </summary>
        const int WINDOW_ZOOM_INTERVAL = 500;

        /// <summary>
        /// Leftover wheel delta smaller than one notch, kept between calls so that partial deltas
        /// add up; it stays between -119 and 119.
        /// </summary>
        private int _delta = 0;
        /// <summary>Timerクラスを使っているのは、終了するときに対応するspecified threadがないという例外を避けるため。_timerがnullのままメッセージループ終了だと例外が発生していた。system.threading.timerも同様。 COMException: Interfaceはサポートされていません。 System.Runtime.InteropServices.ExternalException: 指定したスレッドは存在しません。</summary>
        private Timer _timer = new Timer();

        /// <summary>
        /// BulletinBoardMainを渡す。
        /// </summary>
        /// <param name="main"></param>
        public WheelZoomHandler(
            BulletinBoardMain main)
        {
            Main = main;
            _timer.Tick += timer_Tick;
            _timer.Interval = WINDOW_ZOOM_INTERVAL;
        }

        /// <summary>
        /// マウスホイールのハンドル。
        /// ガジェットの上でマウスホイールしたときは、ガジェットを拡大縮小する。
        /// ガジェットでなければウィンドウを拡大縮小する。
        /// </summary>
        /// <param name="delta"></param>
        /// <param name="currentBoard"></param>
        public void OnMouseWheel(int delta, Board currentBoard)
        {
            _delta += delta;
            // Integer division truncates toward zero. Deltas of 60 then 60 give count 0 with 60
            // kept, then count 1 with 0 kept, and a single -150 gives count -1 and keeps -30.
            int count = _delta / 120;
            _delta -= count * 120;

            MyDebug.WriteLine("Wheel delta {0} count [{1}]", delta, count);

            if (count != 0)
            {
                Point point = Interop.GetCursorPos();
                Point pointInViewport = currentBoard.PointFromScreen(point);
                Point hitTestPoint = pointInViewport;
                GadgetBase hitGadget = null;
                // Gadgets are hit-tested only when the board is running editable; otherwise
                // hitGadget stays null and every notch goes to the window.
                if (currentBoard.IsRunningEdittable())
                {
                    hitGadget = currentBoard.HitTest(hitTestPoint);
                }
                MyDebug.WriteLine(" Point [{0}] [{1}] Hit [{2}]", hitTestPoint,
                    System.Windows.Input.Mouse.GetPosition(currentBoard), hitGadget);
                // The hit test runs once per call, so all notches of one event resize the same
                // gadget and compound: 200x100 becomes 220x110, then 242x121.
                while (0 < count)
                {
                    if (hitGadget != null)
                    {
                        // ガジェットの拡大縮小。
                        Size currentSize = hitGadget.GetSize();
                        currentBoard.ChangeGadgetSizeWheel(hitGadget, currentSize.Width * GADGET_ZOOM_IN,
                            currentSize.Height * GADGET_ZOOM_IN, BulletinBoard.Gadget.ResizeEdge.RIGHTBOTTOM);
                    }
                    else if (!currentBoard.Main.ResizeBoard.IsMaximized)
                    {
                        // ウィンドウの拡大縮小。
                        ZoomWindow(1);
                    }
                    // A notch is used up even when nothing is resized, which happens when no
                    // gadget was hit and the board is maximized.
                    count--;
                }
                // Zooming out mirrors the loop above with factor 0.9, so one notch in and one
                // notch out leave 0.99 of the original size.
                while (count < 0)
                {
                    if (hitGadget != null)
                    {
                        // ガジェットの拡大縮小。
                        Size currentSize = hitGadget.GetSize();
                        currentBoard.ChangeGadgetSizeWheel(hitGadget, currentSize.Width * GADGET_ZOOM_OUT,
                            currentSize.Height * GADGET_ZOOM_OUT, BulletinBoard.Gadget.ResizeEdge.RIGHTBOTTOM);
                    }
                    else if (!currentBoard.Main.ResizeBoard.IsMaximized)
                    {
                        // ウィンドウの拡大縮小。
                        ZoomWindow(-1);
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// ウィンドウの拡大縮小。
        /// ウィンドウのズーム中はウィンドウの再描画が発生しないので、ズーム完了した後でウィンドウの位置を補正する。
        /// </summary>
        /// <param name="zoom"></param>
        public void ZoomWindow(int zoom)
        {
            // Only the first notch of a burst starts the timer and captures gadgets through
            // StartResizing; later notches arrive while the timer is still enabled.
            if (!_timer.Enabled)
            {
                _timer.Start();
                // ズーム開始したときガジェットをキャプチャする。
                Main.ResizeBoard.StartResizing();
            }

            MyDebug.WriteLine("ZoomWindow [{0}]", zoom);
            if (0 < zoom)
            {
                Main.ResizeBoard.Zoom(GADGET_ZOOM_IN);
                // タイマーをリスタートする。
                _timer.Stop();
                // Stop followed by Start resets the interval, so EndResizing waits 500 ms after
                // the most recent notch rather than the first. A zoom of 0 scales nothing and does
                // not restart a running timer.
                _timer.Start();
            }
            if (zoom < 0)
            {
                Main.ResizeBoard.Zoom(GADGET_ZOOM_OUT);
                // タイマーをリスタートする。
                _timer.Stop();
                _timer.Start();
            }
        }

        /// <summary>
        /// ウィンドウズーム用タイマーハンドラー。
        /// ズーム完了した後でウィンドウの位置を補正する。
        /// ガジェット再表示する。再配置するとちらついて見える。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer_Tick(object sender, EventArgs e)
        {
            // EndResizing runs once per burst, and stopping the timer here keeps it from ticking
            // again until the next notch starts a new burst.
            Main.ResizeBoard.EndResizing();
            _timer.Stop();
        }

        /// <summary>
        /// BulletinBoardMainを返す。
        /// </summary>
        BulletinBoardMain Main { get; set; }
    }
}
