/*
 * Undo command for adding gadgets, built as the inverse of an UnpinGadgetsUndoCommand. Each method
 * calls the opposite method of the wrapped unpin command. So Undo removes the gadgets, Redo pastes
 * them back without pushing a new command, and the two stack-cleanup calls are swapped in the same
 * way.
 */
using System.Collections.Generic;
using BulletinBoard.Gadget;

namespace BulletinBoard.Undo
{
    /// <summary>
    /// ガジェットを貼付けるコマンド
    /// </summary>
    class AddGadgetsUndoCommand : IUndoCommand
    {
        private UnpinGadgetsUndoCommand _unpinCommand;
        public AddGadgetsUndoCommand(Board board, IGadget gadget, GadgetBase.State state)
        {
            _unpinCommand = new UnpinGadgetsUndoCommand(board, gadget, state);
        }

        public AddGadgetsUndoCommand(Board board, List<IGadget> gadgets, List<GadgetBase.State> states)
        {
            _unpinCommand = new UnpinGadgetsUndoCommand(board, gadgets, states);
        }

        /// <summary>
        /// ガジェットを除去する
        /// </summary>
        public void Undo()
        {
		    _unpinCommand.Redo();
        }

        /// <summary>
        /// ガジェットを貼付ける
        /// </summary>
        public void Redo()
        {
            _unpinCommand.Undo();
        }

        public void DeleteFromUndoStack()
        {
            // For an add, dropping off the undo stack corresponds to the unpin command dropping
            // off the redo stack, which releases nothing.
            _unpinCommand.DeleteFromRedoStack();
        }

        public void DeleteFromRedoStack()
        {
		    // Dropping off the redo stack, where the gadgets have been removed, maps to the unpin
		    // command's undo-stack cleanup, which deletes storage of gadgets not on the board.
		    _unpinCommand.DeleteFromUndoStack();
        }
    }
}
