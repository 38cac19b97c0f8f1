/*
 * Copies an existing board into a new Evernote notebook board. Import first checks that another
 * Evernote board may be added, then asks for a name and rejects names already in use. It creates
 * the notebook and board, copies background and ink, and converts each gadget to a note gadget
 * that keeps its saved size, position and state. A label gadget that cannot be converted instead
 * lends its state to the new board's own gadget base. After switching to the new board, a one-shot
 * BoardSelected handler moves every gadget back inside the window.
 */
using System;
using System.Windows;
using BulletinBoard.Gadget;
using EvernoteLib;
using Evernote.EDAM.Type;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.Error;

namespace BulletinBoard.EvernoteBoard
{
    internal class ImportBoard
    {
        private Board _board;
        EvernoteBoardMain _main;
        EvernoteCache _cache;

        public ImportBoard(EvernoteBoardMain main, EvernoteCache cache)
        {
            _main = main;
            _cache = cache;
        }

        public Board Import(Board board)
        {
            try
            {
                // Every refusal, cancel or duplicate name returns null, as does any exception
                // caught below.
                if (!_main.CheckCanAddEvernoteBoard())
                {
                    return null;
                }

                string name = "";
                // The name dialog is pre-filled with the source board's label, or left empty when
                // it has none.
                if (board.HasLabel())
                {
                    name = board.GetLabel();
                }

                // NameDialog returns false on cancel, which skips to the final return null.
                if (NotebookNameWindow.NameDialog(
                    "EVERNOTE_IMPORT_BOARD_TITLE",
                    "EVERNOTE_IMPORT_BOARD_TEXT",
                    "EVERNOTE_IMPORT_BOARD_SESCRIPTION",
                    ref name))
                {
                    if (_main.NotebookNameExists(name))
                    {
                        AppMessage.AppMessageBox("EVERNOTE_NOTEBOOK_NAME_EXISTS", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return null;
                    }
                    // save current size
                    board.Serialize();

                    // create new notebook
                    var notebook = _cache.AddNewNotebook(name, false);
                    MyDebug.WriteLine("ImportBoard: create notebook " + notebook);

                    // The new board's gadget is fetched once and reused as the target for every
                    // converted note.
                    var importedBoard = _main.AddEvernoteBoard(_cache, notebook.CacheGuid, null, null, false, false, null, false);

                    EvernoteBoardGadget importedBoardGadget = importedBoard.EvernoteBoardGadget;
                    importedBoard.BorderBackgroundResourceName = board.BorderBackgroundResourceName;
                    importedBoard.SetInk(board.GetInk());

                    // Each gadget has its own try, so one failed conversion is logged and the rest
                    // are still imported.
                    foreach (GadgetBase gadgetBase in board.GadgetBases.Values)
                    {
                        try
                        {
                            // A null result means the gadget has no note form; only labels are
                            // handled in that case, and other gadgets are left out of the new
                            // board.
                            var note = importedBoardGadget.ConvertToNoteGadget(gadgetBase.Gadget);
                            if (note != null)
                            {
                                MyDebug.WriteLine("Import: converted [{0}] note [{1}]", gadgetBase, note);

                                var state = gadgetBase.SaveState();
                                // Size and position from the saved state are passed at creation,
                                // then LoadState applies the rest of that state to the new gadget.
                                var newGadget = importedBoardGadget.AddNoteGadget(note, state.size, state.position, GadgetAddSource.USER, false);
                                newGadget.LoadState(state);
                                NoteGadget noteGadget = (NoteGadget)newGadget.Gadget;
                                MyDebug.WriteLine(" added " + noteGadget.Note);
                            }
                            else
                            {
                                MyDebug.WriteLine("Import: cannot convert [{0}]", gadgetBase);
                                if (gadgetBase.IsLabel)
                                {
                                    var state = gadgetBase.SaveState();
                                    // The target is the gadget base that holds the new board's
                                    // Evernote board gadget, not a new gadget.
                                    GadgetBase newBase = importedBoard.GetGadgetBase(importedBoardGadget.GetFrameworkElement());
                                    // Each dimension keeps the larger value: a 200x40 label over a
                                    // 300x200 base gives 300x200, so the base never shrinks.
                                    state.size.Width = Math.Max(state.size.Width, newBase.GetSize().Width);
                                    state.size.Height = Math.Max(state.size.Height, newBase.GetSize().Height);
                                    newBase.LoadState(state);
                                    MyDebug.WriteLine("Label. LoadState " + state);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine(ex);
                        }
                    }
                    _board = importedBoard;
                    // The handler is attached before switching boards so the selection that
                    // follows can trigger the refit.
                    _board.BoardSelected += new BulletinBoard.Gadget.BoardEventHandler(board_BoardSelected);
                    board.Main.SetCurrentBoard(importedBoard);
                    return importedBoard;
                }
            }
            catch (Exception ex)
            {
                EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR_IMPORT", ErrorCode.EvernoetAddNotebook, ex);
            }
            return null;
        }

        void board_BoardSelected(BulletinBoard.Gadget.IBulletinBoard board, object param)
        {
            try
            {
                // The handler removes itself first so the refit runs only once. A new delegate
                // instance still unsubscribes because delegates compare by target and method.
                _board.BoardSelected -= new BulletinBoard.Gadget.BoardEventHandler(board_BoardSelected);
                foreach (GadgetBase gadgetBase in _board.GadgetBases.Values)
                {
                    // Gadget positions copied from the old board may fall outside the window, so
                    // each one is moved to fit.
                    _board.ChangePositionToFitInWindow(gadgetBase);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }
    }
}
