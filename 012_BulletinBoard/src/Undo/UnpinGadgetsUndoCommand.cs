/*
 * Undo command for removing gadgets from a board. Undo pastes them back with their saved states
 * without pushing a new command. Redo removes them again. When the command drops off the undo
 * stack, DestroyClipboard deletes the storage of any of these gadgets not found on the board. The
 * methods are virtual, and AddGadgetsUndoCommand reuses them in reverse.
 */
using System.Collections.Generic;
using BulletinBoard.Gadget;

namespace BulletinBoard.Undo
{
    /// <summary>
    /// ガジェットをボードからunpinするためのクラス
    /// </summary>
    class UnpinGadgetsUndoCommand : IUndoCommand
    {
        /// <summary>
        /// Gadget and state pairs shared by every operation of this command.
        /// </summary>
        protected UnpinGadgetInfo _gadgets;
		protected Board _board;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="board">Unpinされるボード</param>
        /// <param name="gadgets">Unpinされるガジェットのリスト</param>
        public UnpinGadgetsUndoCommand(Board board, List<IGadget> gadgets, List<GadgetBase.State> states)
        {
            _board = board;
            _gadgets = new UnpinGadgetInfo(gadgets, states);
        }

        public UnpinGadgetsUndoCommand(Board board, IGadget gadget, GadgetBase.State state)
        {
            _board = board;
            _gadgets = new UnpinGadgetInfo(gadget, state);
        }

        /// <summary>
        /// 実際のUndoの動作です
        /// </summary>
        public virtual void Undo()
        {
            // Passing false stops Paste from pushing an AddGadgetsUndoCommand while an undo is
            // being replayed.
            _gadgets.Paste(_board, false);
        }

        /// <summary>
        /// 実際のRedoの動作です
        /// </summary>
        public virtual void Redo()
        {
            _gadgets.UndoPaste(_board);
        }

        public virtual void DeleteFromUndoStack()
        {
            // Gadgets still found on the board by guid keep their storage, and only the others are
            // destroyed.
            _gadgets.DestroyClipboard(_board);
        }

        public virtual void DeleteFromRedoStack()
        {
            //PastedGadgetされているガジェットたちは
            //すでにボードから除去済みなので
            //リソースの解放などは不要
        }
    }
}
