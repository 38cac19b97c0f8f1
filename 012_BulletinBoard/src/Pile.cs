/*
 * Stacks gadgets in the board's lower-left corner as a diagonal pile. Each gadget is set to angle
 * 0 and placed in ascending order of its smaller side, each next one shifted right and up by one
 * margin. The gadgets are then fitted into the window, and SetTop is called from the largest to
 * the smallest.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BulletinBoard
{
    class Pile
    {
        public void PileGadgets(Board board, Size boardSize, List<GadgetBase> gadgets)
        {
            // The margin is 2% of the board's shorter side; for example, 1000 by 800 gives 16.
            double marginX = Math.Min(boardSize.Width * 0.02, boardSize.Height * 0.02);
            if (gadgets.Count == 0)
            {
                return;
            }
            foreach (GadgetBase item in gadgets)
            {
                item.Angle = 0;
            }

            // Sorting a copy leaves the caller's list order unchanged.
            List<GadgetBase> sorted = new List<GadgetBase>();
            foreach (var g in gadgets)
            {
                sorted.Add(g);
            }
            sorted.Sort(new SizeComparer());

            // The zero-size start rect sits at the board's bottom edge, so the first gadget gets
            // left at 2 margins and bottom one margin above the edge. With margin 16 and height
            // 800, a gadget 100 high lands at (32, 684), and a next one 200 high at (48, 568).
            Rect layout = new Rect(marginX, boardSize.Height, 0, 0);
            for (int i = 0; i < sorted.Count; i++)
            {
                var g = sorted[i];
                Size gSize = g.GetSize();
                Rect gRect = new Rect(layout.Left + marginX,
                                      layout.Bottom - marginX - gSize.Height,
                                      gSize.Width,
                                      gSize.Height);
                g.TopLeft = gRect.TopLeft;
                layout = gRect;
            }

            // Layout is updated before fitting, so ChangePositionToFitInWindow works from the new
            // positions.
            board.UpdateLayout();
            foreach (var g in sorted)
            {
                // 画面内におさめる
                board.ChangePositionToFitInWindow(g);
            }
            // Going backwards calls SetTop on the smallest gadget last.
            for (int i = sorted.Count - 1; 0 <= i; i--)
            {
                board.SetTop(sorted[i]);
            }

        }

        class SizeComparer : IComparer<GadgetBase>
        {
            public int Compare(GadgetBase x, GadgetBase y)
            {
                Size xSize = x.GetSize();
                Size ySize = y.GetSize();
                double xMin = Math.Min(xSize.Width, xSize.Height);
                double yMin = Math.Min(ySize.Width, ySize.Height);
                if (xMin < yMin)
                {
                    // Ties keep no guaranteed order, as List.Sort is not stable.
                    return -1;
                }
                else if (yMin < xMin)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
