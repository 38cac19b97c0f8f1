/*
 * Holds the gadgets last copied or cut in one shared instance, and pastes them onto a board with
 * undo support. Copy and cut differ only in a flag which, together with the source board, decides
 * whether pasted gadgets are shifted. The stored list is kept after pasting, so the same content
 * can be pasted again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace BulletinBoard
{
    class GadgetClipboard
    {
        /// <summary>
        /// Shared instance used for every board.
        /// </summary>
        public static GadgetClipboard Clipboard = new GadgetClipboard();

        #region 定数
        private const double PASTE_OFFSET_X = 10;
        private const double PASTE_OFFSET_Y = 10;
        #endregion

        #region フィールド
        /// <summary>
        /// True after CopyGadgets, false after CutGadgets.
        /// </summary>
        private bool _isCopy = false;
        private Board _sourceBoard;
        #endregion
        
        internal void CopyGadgets(List<GadgetCopyInfo> copyInfos, Board board)
        {
            ClearClipboard();
            this.CopyInfos = copyInfos;
            _isCopy = true;
            _sourceBoard = board;
        }
        
        internal void CutGadgets(List<GadgetCopyInfo> copyInfos, Board board)
        {
            ClearClipboard();
            this.CopyInfos = copyInfos;
            _isCopy = false;
            _sourceBoard = board;
        }

        internal void ClearClipboard()
        {
            this.CopyInfos = null;
        }

        /// <summary>
        /// True while a list is stored, even an empty one.
        /// </summary>
        internal bool CanPaste
        {
            get { return !(null == this.CopyInfos); }
        }

        private List<GadgetCopyInfo> CopyInfos
        {
            get;
            set;
        }

        /// <summary>
        /// A single gadget is placed at ptOnBoard, moved to fit the window and recorded as one undo
        /// step. Zero or several gadgets go to the overload that keeps their positions. Exceptions
        /// are logged and end the paste.
        /// </summary>
        public void PasteTo(Board board, Point ptOnBoard)
        {
            try
            {
                if (CopyInfos != null && 1 == CopyInfos.Count) {
                    var copyInfo = CopyInfos[0];
                    GadgetBase gadget = copyInfo.PasteTo(
                        board, BulletinBoard.Gadget.GadgetAddSource.Clipboard);
                    // When the paste yields no gadget, nothing is recorded for undo.
                    if (null == gadget)
                    {
                        return;
                    }
                    gadget.Position = ptOnBoard;
                    gadget.UpdateLayout();
                    board.ChangePositionToFitInWindow(gadget);

                    board.PushUndoCommand(
                        new BulletinBoard.Undo.AddGadgetsUndoCommand(
                            board, gadget.Gadget, gadget.SaveState()));
                }
                else {
                    PasteTo(board);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Pastes every stored gadget at its saved position and records all of them in one undo
        /// command.
        /// </summary>
        public void PasteTo(Board board)
        {
            if (CopyInfos != null)
            {
                List<Gadget.IGadget> addGadgets = new List<Gadget.IGadget>();
                List<GadgetBase.State> addGadgetStates = new List<GadgetBase.State>();
                int count = 0;
                foreach (var copyInfo in CopyInfos)
                {
                    GadgetBase gadget = copyInfo.PasteTo(
                        board, BulletinBoard.Gadget.GadgetAddSource.Clipboard);
                    if (null != gadget)
                    {
                        // Only copies pasted into their source board are moved, by 10 in each
                        // direction, so they do not cover the originals; a copy from (100, 50)
                        // lands at (110, 60).
                        if (board == _sourceBoard && _isCopy)
                        {
                            gadget.Position = new Point(
                                gadget.Position.X + PASTE_OFFSET_X,
                                gadget.Position.Y + PASTE_OFFSET_Y);
                        }
                        addGadgets.Add(gadget.Gadget);
                        addGadgetStates.Add(gadget.SaveState());
                    }
                    else
                    {
                        // A failed paste ends the whole loop when the board cannot take more
                        // gadgets; otherwise the failed gadget is skipped.
                        if (!board.CanAddGadget)
                        {
                            return;
                        }
                        count++;
                    }
                }

                board.PushUndoCommand(
                    new BulletinBoard.Undo.AddGadgetsUndoCommand(
                        board, addGadgets, addGadgetStates));
            }
        }
    }
}
