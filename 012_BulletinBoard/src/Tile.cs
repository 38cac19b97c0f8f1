/*
 * Lays gadgets out on a board without overlap. TileGadgets resets rotation, orders the gadgets by
 * their current left edge and runs a trial placement pass. If every gadget fits at its current
 * size, the pass is repeated for real; otherwise TileGadgetsResizing picks a grid, shrinks every
 * gadget to a cell and places them again. Both passes rely on _margin, _sortLeft and _board, so
 * TileGadgets has to run before either public pass is called on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using BulletinBoard.Gadget;

namespace BulletinBoard
{
    public class Tile
    {
        public Size DefaultSize { get; set; }

        private const double MARGIN_BOARD_RATIO = 0.02;              // Ratio of margin size to board size
        private const double MARGIN_WIDTH_RATIO = 0.05;              // Ratio of margin size to grid width

        private double _margin;                                     // Margin width
        private List<GadgetBase> _sortLeft;
        private Board _board;

        public void TileGadgets(Board board, Size boardSize, List<GadgetBase> gadgets)
        {
            _board = board;
            // The margin is 2% of the shorter board side; a 1000 x 600 board gives 12.
            _margin = Math.Min(boardSize.Width * MARGIN_BOARD_RATIO, boardSize.Height * MARGIN_BOARD_RATIO);

            foreach(GadgetBase gadget in gadgets)
            {
                gadget.Angle = 0.0; 
            }

            _sortLeft = new List<GadgetBase>();
            foreach (GadgetBase gadget in gadgets)
            {
                _sortLeft.Add(gadget);
            }
            // List.Sort is not stable, so gadgets with the same left edge may come out in any
            // order.
            _sortLeft.Sort(new LeftComparer());

            // The test call returns false at the first gadget that would not fit. Gadgets before
            // it have already been moved, but either branch below places them all again.
            if (TileGadgetsWithoutResize(boardSize, true))
            {
                // TileGadgetsWithoutResize okay
                // Really tile by second call.
                TileGadgetsWithoutResize(boardSize, false);   // Really tile

                MyDebug.WriteLine("TileGadgetsWithoutResize");
            }
            else
            {
                TileGadgetsResizing(boardSize, gadgets);
                MyDebug.WriteLine("TileGadgetsResizing");
            }

        }

        /// <summary>
        /// Shelf packing: gadgets go left to right in a row, separated by _margin. When the next
        /// gadget would reach the right edge, a new row starts below the lowest edge so far. The
        /// variable bottom is the top of the current row, growing downward.
        /// </summary>
        public bool TileGadgetsWithoutResize(Size boardSize, bool test)
        {
            double left = _margin;

            double bottom = _margin;

            double bottomMax = bottom;
              
            MyDebug.WriteLine("TileGadgetsWithoutResize {0}", boardSize);
            foreach(GadgetBase gadget in _sortLeft)
            {
                Size size = gadget.GetBoundingSize();

                // A zero or NaN size falls back to DefaultSize, so an unmeasured gadget still
                // takes up room.
                if (size.Width == 0 || size.Height == 0 || Double.IsNaN(size.Width) || Double.IsNaN(size.Height))
                {
                    MyDebug.WriteLine("Size invlid [{0}] use default [{1}]", size, DefaultSize);
                    size = DefaultSize;
                }

                double right = left + size.Width;

                MyDebug.WriteLine("TopLeft ({0}, {1}), Size ({2}), right {3}", left, bottom, size, right);
                // For example, with width 1000, margin 12, left 700 and a 300-wide gadget, right
                // is 1000, and 1000 + 12 >= 1000, so the gadget starts a new row at left 12.
                if (boardSize.Width <= right + _margin)
                {
                    // New line
                    left = _margin;
                    right = left + size.Width;
                    bottom = bottomMax;
                    MyDebug.WriteLine(" - new line ({0},{1})", left, bottom);
                }

                double bottomNew = bottom + size.Height;

                // The comparisons are strict: the gadget plus one margin must stay inside both
                // board edges. When not testing, a gadget that fails this check is placed anyway.
                if (right + _margin < boardSize.Width && bottomNew + _margin < boardSize.Height)
                {
                    // Setable
                }
                else
                {
                    MyDebug.WriteLine(" - can not tile : right {0}, bottom {1}", right, bottomNew);
                    if (test)
                    {
                        return false;
                    }
                }

                // Position is measured at the gadget's pin, so the pin offset for this size is
                // added to the top-left corner.
                Point pin = GadgetBase.GetPinPosition(size);
                gadget.Position = new Point(left + pin.X, bottom + pin.Y);
                // bottomMax becomes the top of the next row: the lowest gadget edge so far plus
                // one margin.
                bottomMax = Math.Max(bottomMax, bottomNew + _margin);
                left = right + _margin;

                if (SkipCheckPosition == false)
                {
                    // Unless the static SkipCheckPosition switch is set, the board may still
                    // adjust the position to keep the gadget inside its window.
                    _board.ChangePositionToFitInWindow(gadget);
                }
            }

            return true;
        }

        class LeftComparer : IComparer<GadgetBase>
        {
            public int Compare(GadgetBase x, GadgetBase y)
            {
                if (x.TopLeft.X < y.TopLeft.X)
                {
                    return -1;
                }
                else if (y.TopLeft.X < x.TopLeft.X)
                {
                    return 1;
                }

                return 0;
            }
        }

        public static bool SkipCheckPosition { get; set; }

        public void TileGadgetsResizing(Size boardSize, List<GadgetBase> gadgets)
        {
            MyDebug.WriteLine("TileGadgetsResizing {0}", boardSize);

            int gadgetCount = gadgets.Count();

            int rowCount = 0;
            // The column count starts at the width-to-height ratio rounded up, and is at least 1.
            // Rows are counted as if cells were square with side gridWidth, and cells are then
            // stretched to fill the height.
            int colCount = (int) Math.Ceiling(boardSize.Width / boardSize.Height);
            colCount = Math.Max(colCount, 1);
            // Recalculate grid width
            // (board width - margin width * (col+1)) / col = grid width
            while (true)
            {
                #region
                _margin = boardSize.Width / colCount * MARGIN_WIDTH_RATIO;
                double gridWidth = (boardSize.Width - (colCount + 1) * _margin) / colCount;
                rowCount = (int)((boardSize.Height - _margin) / gridWidth);
                MyDebug.WriteLine("Row {0}, Column {1}, width {2}", rowCount, colCount, gridWidth);

                // Example: a 1000 x 600 board with 7 gadgets. 2 columns give margin 25, width
                // 462.5 and 1 row; 3 columns give width 311.1 and 1 row. 4 columns give margin
                // 12.5, width 234.375 and 2 rows, so 8 cells hold the 7 gadgets and each cell is
                // 234.375 x 281.25.
                if (0 < rowCount && gadgetCount <= rowCount * colCount)
                {
                    double gridHeight = (boardSize.Height - (rowCount + 1) * _margin) / rowCount;
                    MyDebug.WriteLine(" - Grid size ({0}, {1})", gridWidth, gridHeight);

                    foreach(GadgetBase gadget in _sortLeft)
                    {
                        // Each gadget is shrunk to the cell and laid out again, so that the
                        // following pass measures the new sizes.
                        gadget.Shrink(gridWidth, gridHeight);
                        gadget.UpdateLayout();
                    }

                    _board.UpdateLayout();
                    // Non-test pass using the _margin from the chosen column count, so every
                    // gadget is placed even if a shrunk size still does not fit.
                    TileGadgetsWithoutResize(boardSize, false);

                    return;
                }

                colCount++;
                #endregion
            }
        }
    }
}
