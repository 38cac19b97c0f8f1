/*
 * Shows a window kept out of the taskbar whose left-button mouse input is shared between a
 * WindowResizeGrip bound to the resizeArea element and dragging the whole window. A mouse down
 * goes to the grip first, and the window is dragged only when the grip does not take it. Move and
 * up events are always forwarded to the grip.
 */
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// Noteのプレビュー画像を表示するウィンドウ。
    /// </summary>
    public partial class NotePreviewWindow : Window
    {
        WindowResizeGrip _resizeGrip = null;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public NotePreviewWindow()
        {
            InitializeComponent();
            // The grip is created before the mouse handlers are attached, so every handler can use
            // _resizeGrip without a null check.
            _resizeGrip = new WindowResizeGrip(this, resizeArea);
            _resizeGrip.Resized += () => { UpdateSize(); };
            ShowInTaskbar = false;
            MouseLeftButtonDown += NotePreviewWindow_MouseLeftButtonDown;
            MouseLeftButtonUp += NotePreviewWindow_MouseLeftButtonUp;
            MouseMove += NotePreviewWindow_MouseMove;
        }

        /// <summary>
        /// マウス移動のハンドル。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NotePreviewWindow_MouseMove(object sender, MouseEventArgs e)
        {
            _resizeGrip.MouseMove(sender, e);
        }

        /// <summary>
        /// マウス左ボタンアップのハンドル。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NotePreviewWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _resizeGrip.MouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// マウス左ボタンダウンのハンドル。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NotePreviewWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only when the grip returned false and the left button is still
            // down, because WPF's DragMove throws if the left button is not pressed.
            if (!_resizeGrip.MouseLeftButtonDown(sender, e) && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// サイズを更新する。
        /// </summary>
        void UpdateSize()
        {
        }
    }
}
