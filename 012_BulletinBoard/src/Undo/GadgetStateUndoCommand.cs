/*
 * Undo commands that switch a board between two saved gadget-state snapshots. Undo loads
 * _undoStates and Redo loads _redoStates, both through Board.LoadGadgetsState, and dropping the
 * command from either stack releases nothing. The wheel and keyboard subclasses let the redo
 * snapshot be replaced after construction. The wheel one can also report whether its redo snapshot
 * covers exactly one given gadget.
 */
using System.Collections.Generic;

namespace BulletinBoard.Undo
{
    /// <summary>
    /// ガジェットの状態の Undo を行うクラス
    /// </summary>
    class GadgetStateUndoCommand : IUndoCommand
    {
        private Board _board;
        /// <summary>
        /// Both snapshot lists are kept by reference, not copied.
        /// </summary>
        protected List<GadgetBase.State> _undoStates;
        protected List<GadgetBase.State> _redoStates;
        
        public GadgetStateUndoCommand(Board board,
            List<GadgetBase.State> undoStates, List<GadgetBase.State> redoStates)
        {
            _board = board;
            _undoStates = undoStates;
            _redoStates = redoStates;
        }
        
        /// <summary>
        /// 実際のUndoの動作です
        /// </summary>
        public void Undo()
        {
            _board.LoadGadgetsState(_undoStates);
        }

        /// <summary>
        /// 実際のRedoの動作です
        /// </summary>
        public void Redo()
        {
            _board.LoadGadgetsState(_redoStates);
        }

        /// <summary>
        /// Only state snapshots are held, so there is nothing to release.
        /// </summary>
        public void DeleteFromUndoStack()
        {
        }

        public void DeleteFromRedoStack()
        {
        }
    }

    class WheelGadgetStateUndoCommand : GadgetStateUndoCommand
    {
        public WheelGadgetStateUndoCommand(Board board,
            List<GadgetBase.State> undoStates, List<GadgetBase.State> redoStates)
            : base(board, undoStates, redoStates)
        {
        }

        /// <summary>
        /// Replaces the snapshot that Redo will load. The undo snapshot stays as it was at
        /// construction.
        /// </summary>
        public void SetRedoStates(List<GadgetBase.State> redoStates)
        {
            _redoStates = redoStates;
        }

        /// <summary>
        /// True only when the redo snapshot holds exactly one state and its gadget is the same
        /// reference as the argument. A snapshot with several gadgets always gives false.
        /// </summary>
        public bool IsSameGadget(BulletinBoard.Gadget.IGadget gadget)
        {
            if (_redoStates.Count == 1)
            {
                if (_redoStates[0].gadget == gadget)
                {
                    return true;
                }
            }

            return false;
        }
    }

    class KeybaordGadgetStateUndoCommand : GadgetStateUndoCommand
    {
        public KeybaordGadgetStateUndoCommand(Board board,
            List<GadgetBase.State> undoStates, List<GadgetBase.State> redoStates)
            : base(board, undoStates, redoStates)
        {
        }

        public void SetRedoStates(List<GadgetBase.State> redoStates)
        {
            _redoStates = redoStates;
        }
    }
}
