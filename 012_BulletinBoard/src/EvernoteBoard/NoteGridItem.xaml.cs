/*
 * Grid cell that shows a note's title and, on request, builds a NoteGadget for that note, wraps it
 * in a GadgetBase bound to the board and places it in gridNote. The gadget is created at most
 * once. Its storage is looked up by the note's CacheGuid, and its size is taken from the grid and
 * then corrected on the first layout pass. Selection is forwarded to the wrapped gadget, and while
 * no gadget exists the item reports itself unselected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;

using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// Interaction logic for NoteGridItem.xaml
    /// </summary>
    public partial class NoteGridItem : UserControl
    {
        public NoteGridItem(EvernoteLib.EvernoteCache cache, EvernoteLib.NoteCache note, Board board)
        {
            InitializeComponent();

            _note = note;
            _cache = cache;
            _board = board;

            textTitle.Text = _note.Title;
        }

        /// <summary>
        /// True only between gadget creation and the first LayoutUpdated callback.
        /// </summary>
        bool _isFirstLayoutUpdated = false;

        /// <summary>
        /// Returns null when a gadget already exists or when any step throws. The exception is
        /// logged and _gadgetBase stays null, so a later call can try again.
        /// </summary>
        public GadgetBase CreateNoteGadget(GadgetBase.LayoutMode layoutMode)
        {
            if (null == _gadgetBase)
            {
                try
                {
                    // Throws FormatException if CacheGuid is not GUID text, which lands in the
                    // catch below.
                    Guid guid = new Guid(_note.CacheGuid);
                    IGadgetStorage storage = _board.GetStorage(guid);

                    // Both values are zero if gridNote has not been laid out yet; the
                    // LayoutUpdated handler re-reads the size.
                    Size size = new Size(gridNote.ActualWidth, gridNote.ActualHeight);

                    NoteGadget noteGadget = new NoteGadget(_cache, false);
                    NoteGadget.InitializeFromNote(noteGadget, _cache, _note, storage, size);

                    GadgetBase gadgetBase = AddGadget(noteGadget, guid, layoutMode);
                    _isFirstLayoutUpdated = true;
                    gadgetBase.LayoutUpdated += new EventHandler(gadgetBase_LayoutUpdated);
                    gadgetBase.Width = size.Width;
                    gadgetBase.Height = size.Height;
                    gadgetBase.VerticalAlignment = VerticalAlignment.Bottom;
                    gadgetBase.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    NoteGadget = noteGadget;
                    _gadgetBase = gadgetBase;

                    gridNote.Children.Add(gadgetBase);

                    return gadgetBase;
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }

            return null;
        }
        void gadgetBase_LayoutUpdated(object sender, EventArgs e)
        {
            if (_isFirstLayoutUpdated)
            {
                MyDebug.WriteLine("gadgetBase_LayoutUpdated");
                Size size = new Size(gridNote.ActualWidth, gridNote.ActualHeight);
                _gadgetBase.SetSize(size);

                _isFirstLayoutUpdated = false;
            }

            // Unsubscribes on the first call, so the resize happens once for each created gadget.
            _gadgetBase.LayoutUpdated -= gadgetBase_LayoutUpdated;
        }
        public GadgetBase AddGadget(IGadget gadget, Guid guid, GadgetBase.LayoutMode layoutMode)
        {
            // OnPinned is called after wrapping, which tells the gadget that it now belongs to
            // _board.
            GadgetBase gadgetBase = new GadgetBase(gadget, _board, layoutMode);
            gadgetBase.Guid = guid;
            gadgetBase.IsEditable = true;

            gadget.OnPinned(_board);

            return gadgetBase;
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        // プロパティ

        public bool IsGadgetCreated
        {
            get { return (null != _gadgetBase); }
        }

        public override string ToString()
        {
            if (_note == null)
                return "NoteGridItem";

            return "NoteGridItem(" + _note.Title + ")";
        }


        ///////////////////////////////////////////////////////////////////////////////////////

        public GadgetBase GadgetBase
        {
            get { return _gadgetBase; }
        }

        internal NoteGadget NoteGadget { get; private set; }

        /// <summary>
        /// The setter writes only when a gadget exists and the value differs; with no gadget it has
        /// no effect.
        /// </summary>
        public bool IsSelected
        {
            get { return _gadgetBase != null && _gadgetBase.IsSelected; }
            set
            {
                if (_gadgetBase != null && _gadgetBase.IsSelected != value)
                {
                    _gadgetBase.IsSelected = value;
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        NoteCache _note;
        GadgetBase _gadgetBase;
        EvernoteLib.EvernoteCache _cache;
        Board _board;
    }
}
