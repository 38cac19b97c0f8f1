/*
 * Holds gadgets together with their saved states in a parallel list, where index i of States
 * belongs to index i of Gadgets. Paste adds each gadget back to a board at its saved position and
 * guid, reloads its state, and optionally pushes an AddGadgetsUndoCommand. UndoPaste removes the
 * gadgets from the board. DestroyClipboard releases the storage of gadgets that are no longer
 * found on the board.
 */
using System.Collections.Generic;
using BulletinBoard.Gadget;

namespace BulletinBoard.Undo
{
    /// <summary>
    /// Unpinされたガジェットの情報を保持するクラス、
    /// </summary>
    class UnpinGadgetInfo
    {
        /// <summary>
        /// Both lists are kept by reference. States needs at least as many entries as Gadgets.
        /// </summary>
        public UnpinGadgetInfo(List<IGadget> gadgets, List<GadgetBase.State> states)
        {
            Gadgets = gadgets;
            States = states;
        }

        public UnpinGadgetInfo(IGadget gadget, GadgetBase.State state)
        {
            Gadgets = new List<IGadget>();
            Gadgets.Add(gadget);

            States = new List<GadgetBase.State>();
            States.Add(state);
        }

        /// <summary>
        /// ガジェットを貼付ける
        /// </summary>
        public void Paste(Board board, bool canUndo)
        {
            //貼付けるガジェットごとに
            for (int idx = 0; idx < Gadgets.Count; ++idx)
            {
                // The per-gadget try lets the remaining gadgets still be pasted when one fails,
                // including when States is shorter than Gadgets.
                try
                {
                    IGadget gadget = Gadgets[idx];
                    GadgetBase.State state = States[idx];

                    //ボードにガジェットを貼付ける
                    GadgetBase newGadget = board.AddGadget(gadget, state.position,
                                false, //centering
                                GadgetAddSource.Undoer,
                                state.guid);

                    // AddGadget can return null, and then no state is loaded for that gadget.
                    if (newGadget != null)
                    {
                        //ガジェットの状態をAttachした状態に戻す
                        newGadget.LoadState(state);
                    }
                }
                catch (System.Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            // UnpinGadgetsUndoCommand.Undo passes false, so replaying an undo does not push
            // another command onto the stack.
            if (canUndo == true)
            {
                // The new command shares these same lists rather than copies.
                board.PushUndoCommand(new AddGadgetsUndoCommand(board, Gadgets, States));
            }
        }

        /// <summary>
        /// ガジェットの除去
        /// </summary>
        public void UndoPaste(Board board)
        {
            // One try covers the whole loop, so an exception stops the removal of the gadgets that
            // follow.
            try
            {
                //Undo用のリストのガジェットリストを回って
                foreach (IGadget gadget in Gadgets)
                {
                    //ボードから除去する
                    board.RemoveGadget(gadget);
                }
            }
            catch (System.Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// Gadgets are looked up by their state's guid. Those not found on the board get OnDestroy
        /// and have their storage deleted, while those still pinned are kept. GetStorage is called
        /// outside the try, so its exceptions reach the caller.
        /// </summary>
        public void DestroyClipboard(Board board)
        {
            //ガジェットの状態を回る
            for (int idx = 0; idx < Gadgets.Count; ++idx)
            {
                //StorageからIMGファイルを削除します
                Share.GadgetStorage storage = board.GetStorage(States[idx].guid);

                //該当するガジェットを取得し、ボードにPinされているかどうか調べます
                GadgetBase gadget = board.GetGadgetFromGuid(States[idx].guid);

                if(gadget == null)
                {
                    try
                    {
                        //ボードにPinされていないなら、該当するIMGを削除する
                        Gadgets[idx].OnDestroy();
                        storage.DeleteStorage();
                    }
                    catch (System.Exception e)
                    {
                        MyDebug.WriteLine(e);
                    }
                }
                else
                {
                    //ボードに貼られているので、消さない
                    MyDebug.WriteLine("Gadget [{0}] exists on board", gadget);
                }
            }
        }
        /// <summary>
        /// Indexed in parallel with States.
        /// </summary>
        public List<IGadget> Gadgets { get; set; }
        public List<GadgetBase.State> States { get; set; }
    }
}
