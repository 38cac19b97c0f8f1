/*
 * Runs the pencil (ink drawing) tool on the current board. The constructor switches the board's
 * InkBoard into editing mode, relays every ink change to the board, and in home mode moves the
 * window border's background onto the board and adds a black mask below it. Each pen button loads
 * a color and a cursor element from resources; the cursor is kept on the board canvas and follows
 * the mouse. The eraser drops that cursor and erases whole strokes. CloseTool undoes the editing
 * mode, the background swap, the mask and the cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using BulletinBoard.Vega;

namespace BulletinBoard
{
    /// <summary>
    /// PencilTool.xaml の相互作用ロジック
    /// </summary>
    public partial class PencilTool : UserControl
    {
        /// <summary>
        /// Gap in device-independent pixels between the bottom of the custom cursor element and the
        /// mouse pointer, so the drawn line stays visible just below the cursor.
        /// </summary>
        const double CURSOR_Y_OFFSET = 3;

        /// <summary>
        /// Set only in the home-mode branch of the constructor; CloseTool uses a non-null value to
        /// know it must give the background back to the window border.
        /// </summary>
        private Brush _originalBrush;
        /// <summary>
        /// Black rectangle added to the board canvas in home mode, covering the strip from the
        /// board's bottom edge down to the bottom of the main window.
        /// </summary>
        private System.Windows.Shapes.Rectangle _maskRect;
        /// <summary>
        /// Cursor element currently on the board canvas, or null when the eraser is active or the
        /// tool is closed; the mouse handlers do nothing while it is null.
        /// </summary>
        private FrameworkElement _cursor;

        private BulletinBoardMain _main;
        private Board _board;
        private InkBoard _inkBoard;

        public PencilTool(BulletinBoardMain main)
        {
            _main = main;
            _board = _main.CurrentBoard;
            _inkBoard = _board.InkBoard;
            // Stays true while the tool is open; CloseTool sets it back to false.
            _inkBoard.IsEdittingMode = true;

            _inkBoard.PreviewMouseMove += new MouseEventHandler(inkBoard_PreviewMouseMove);
            _inkBoard.MouseEnter += new MouseEventHandler(inkBoard_MouseEnter);
            _inkBoard.MouseLeave += new MouseEventHandler(inkBoard_MouseLeave);

            // Drawing, erasing and wholesale replacement of strokes all call the board's
            // OnInkChanged, so the board hears about each kind of change.
            _inkBoard.StrokeCollected += (sender, e) => _board.OnInkChanged();
            _inkBoard.StrokeErased += (sender, e) => _board.OnInkChanged();
            _inkBoard.StrokesReplaced += (sender, e) => _board.OnInkChanged();
            

            // In home mode the board takes over the border's background, and the border's own
            // background is cleared.
            if (VegaSettings.IsHome)
            {
                _board.Background = _main.boardBorder.Background;
                _originalBrush = _main.boardBorder.Background;
                _main.boardBorder.Background = null;
                // Bottom-right corner of the main window, expressed in the board's coordinates.
                var pos = _main.TranslatePoint(new Point(_main.ActualWidth, _main.ActualHeight), _board);

                _maskRect = new System.Windows.Shapes.Rectangle();
                _maskRect.Width = _board.ActualWidth;
                // Mask height is the distance from the board's bottom to the window's bottom. For
                // example, with pos.Y 800 and a board 600 high, the mask is 200 high and its top
                // is at 600.
                _maskRect.Height = pos.Y - _board.ActualHeight;
                _maskRect.Fill = Brushes.Black;
                Canvas.SetLeft(_maskRect, 0);
                Canvas.SetTop(_maskRect, _board.ActualHeight);
                _board.Children.Add(_maskRect);
            }

            // Has to run before SetPenColor and the pen button setup, because the named buttons
            // pen_1 to pen_8 and eraser are assigned here.
            InitializeComponent();

            // Pen 1 is the starting color. If a resource lookup throws, the error is only logged
            // and the tool opens with no custom cursor.
            try
            {
                this.SetPenColor("pen_color_1", "pen_cursor_1");
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }


            VegaSettings.SetupToolColorButton(pen_1);
            VegaSettings.SetupToolColorButton(pen_2);
            VegaSettings.SetupToolColorButton(pen_3);
            VegaSettings.SetupToolColorButton(pen_4);
            VegaSettings.SetupToolColorButton(pen_5);
            VegaSettings.SetupToolColorButton(pen_6);
            VegaSettings.SetupToolColorButton(pen_7);
            VegaSettings.SetupToolColorButton(pen_8);

            VegaSettings.SetupToolColorButton(eraser);
        }

        private void inkBoard_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_cursor != null)
            {
                _cursor.Visibility = Visibility.Collapsed;
            }
        }

        private void inkBoard_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_cursor != null)
            {
                _cursor.Visibility = Visibility.Visible;
            }
        }

        private void inkBoard_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_cursor != null)
            {
                // Position is taken relative to the board, because the cursor is a child of the
                // board canvas.
                var pos = e.GetPosition(_board);
                Canvas.SetLeft(_cursor, pos.X);
                // The cursor's left edge sits on the pointer and its bottom sits CURSOR_Y_OFFSET
                // above it. For example, with the pointer at (100, 200) and a cursor 20 high, Top
                // = 200 - 20 - 3 = 177.
                Canvas.SetTop(_cursor, pos.Y - _cursor.ActualHeight - CURSOR_Y_OFFSET);
                // SetCursor leaves a new cursor collapsed, so the first move over the board is
                // what makes it visible.
                if (!_cursor.IsVisible)
                {
                    _cursor.Visibility = Visibility.Visible;
                }
            }
        }

        private void SetPenColor(string colorName, string cursorName)
        {
            // Takes the shared penAttribute resource, sets its color from the named
            // SolidColorBrush resource, and makes it the InkBoard's default for new strokes. A
            // missing or wrongly typed resource throws, and the callers catch it.
            DrawingAttributes attr = (DrawingAttributes)this.FindResource("penAttribute");
            attr.Color = GetBrushResoruceColor(colorName);
            _inkBoard.DefaultDrawingAttributes = attr;

            FrameworkElement cursor = (FrameworkElement)this.FindResource(cursorName);
            SetCursor(cursor);
        }
        private void eraserButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes the pen cursor so that no colored cursor is shown while erasing.
            // EraseByStroke deletes a whole stroke on contact.
            SetCursor(null);
            _inkBoard.EditingMode = InkCanvasEditingMode.EraseByStroke;
        }

        private Color GetBrushResoruceColor(string name)
        {
            SolidColorBrush brush = (SolidColorBrush)this.FindResource(name);
            return brush.Color;
        }


        private void penButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button elm = (System.Windows.Controls.Button)sender;
                MyDebug.WriteLine("penButton_Click {0}", elm.Tag);
                // Ink mode is set before the color, so coming back from the eraser works. A sender
                // that matches none of the eight pens still switches back to Ink and keeps the
                // previous color.
                _inkBoard.EditingMode = InkCanvasEditingMode.Ink;

                if (sender == pen_1)
                {
                    this.SetPenColor("pen_color_1", "pen_cursor_1");
                }
                else if (sender == pen_2)
                {
                    this.SetPenColor("pen_color_2", "pen_cursor_2");
                }
                else if (sender == pen_3)
                {
                    this.SetPenColor("pen_color_3", "pen_cursor_3");
                }
                else if (sender == pen_4)
                {
                    this.SetPenColor("pen_color_4", "pen_cursor_4");
                }
                else if (sender == pen_5)
                {
                    this.SetPenColor("pen_color_5", "pen_cursor_5");
                }
                else if (sender == pen_6)
                {
                    this.SetPenColor("pen_color_6", "pen_cursor_6");
                }
                else if (sender == pen_7)
                {
                    this.SetPenColor("pen_color_7", "pen_cursor_7");
                }
                else if (sender == pen_8)
                {
                    this.SetPenColor("pen_color_8", "pen_cursor_8");
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }
        public void CloseTool()
        {
            // Removes the cursor element from the board before the editing mode is turned off.
            SetCursor(null);
            _inkBoard.IsEdittingMode = false;
            _main.HideToolOnToolbar(this);
            // The background is handed back to the border only if the home-mode branch stored one.
            if (_originalBrush != null)
            {
                _main.boardBorder.Background = _originalBrush;
                _board.Background = null;
            }
            if (_maskRect != null)
            {
                _board.Children.Remove(_maskRect);
                // Cleared after removal, so a later call does not try to remove the mask again.
                _maskRect = null;
            }
        }

        private void buttonDone_Click(object sender, RoutedEventArgs e)
        {
            CloseTool();
        }


        private void SetCursor(FrameworkElement cursor)
        {
            // The old cursor is always taken off the canvas first. Passing null therefore just
            // removes it.
            if (_cursor != null)
            {
                _board.Children.Remove(_cursor);
            }
            _cursor = cursor;
            if (_cursor != null)
            {

                _board.Children.Add(_cursor);
                Canvas.SetLeft(_cursor, 0);
                Canvas.SetTop(_cursor, 0);
                // Placed one layer above the InkBoard so it draws over the ink. It starts
                // collapsed until the mouse enters or moves over the board.
                Canvas.SetZIndex(_cursor, Canvas.GetZIndex(_inkBoard) + 1);
                _cursor.Visibility = Visibility.Collapsed;
            }
        }
    }
}
