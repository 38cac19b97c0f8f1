/*
 * Shows the notes of a note cache, filtered by notebook, tags or saved search through an
 * EvernoteBoardInfo, as cards on a Board, and turns most content added to that board into new
 * notes in the cache. It works in two layouts. In free layout each matching note becomes a pinned
 * NoteGadget, tracked in a dictionary keyed by the note's cache guid. In grid layout a
 * NoteGridViewer inside this gadget's Grid lists the notes and that dictionary stays empty. The
 * constructor subscribes to filtered-note changes, and OnPinned then stores the board, hooks its
 * add, drop, unpin and select events and runs any deferred layout restore. Most other members use
 * the board field, so OnPinned must run first. Serialize writes the filter, ink, background and
 * card layouts to a settings note and keeps a copy in the local layout XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BulletinBoard.Clipping;
using BulletinBoard.Gadget;
using BulletinBoard.ApiAccessor;
using System.IO;

using EvernoteLib;
using Evernote.EDAM.Type;
using System.Windows.Input;

using UrlClip;
using System.Threading;

namespace BulletinBoard.EvernoteBoard
{
    using Path = System.IO.Path;
    using Evernote.EDAM.Type;
    using BulletinBoard.Clipping;
    using System.Windows.Threading;

    /// <summary>
    /// Serves as the board's label bar (search box, title, share button) and as the host of the
    /// grid viewer. A board with this gadget pinned becomes a note board.
    /// </summary>
    public class EvernoteBoardGadget : BulletinBoard.Gadget.IGadget, BulletinBoard.Gadget.IGadgetLabel, BulletinBoard.Gadget.IGadget2
    {
        /// <summary>
        /// Filled only by board_GadgetAdded, and only in free layout. Entries are removed when a
        /// note is deleted, when a card is unpinned, or when a search refresh drops the note. Code
        /// that creates cards checks ContainsKey first so each note has at most one card.
        /// </summary>
        Dictionary<string, NoteGadget> _noteGadgets
            = new Dictionary<string, NoteGadget>();

        /// <summary>
        /// Stays an empty Grid until UpdateGridViewerNotes sizes it to the board and adds the grid
        /// viewer to it.
        /// </summary>
        FrameworkElement _gadgetElement = new Grid();

        /// <summary>
        /// Added to the board canvas in OnPinned as a 40-pixel bar across the top of the board.
        /// </summary>
        EvernoteBoardLabel _label = new EvernoteBoardLabel();

        /// <summary>
        /// Set only by the XML constructor and kept until OnPinned, because restoring the cards
        /// needs the board. It is cleared after one use so a later pin does not restore the layout
        /// again.
        /// </summary>
        private XElement _deserializeElement;

        public EvernoteBoardGadget(EvernoteBoardInfo info)
        {
            Initialize(info);
        }

        /// <summary>
        /// Shares one EvernoteBoardInfo per filter condition: FindOrAddEvernoteBoardInfo reuses a
        /// matching info for the cache or creates one from the saved XML.
        /// </summary>
        public EvernoteBoardGadget(EvernoteCache cache, XElement xmlElement)
        {
            var info = EvernoteBoardMain.FindOrAddEvernoteBoardInfo(cache, xmlElement);
            Initialize(info);
            _deserializeElement = xmlElement;
        }

        /// <summary>
        /// The steps run in order. The info is linked back to this gadget, the saved search result
        /// is refreshed before the label is built, and filtered-note events are subscribed. After
        /// that the label's input handlers are wired and the share button is set.
        /// </summary>
        private void Initialize(EvernoteBoardInfo info)
        {
            _cache = info.Cache;
            // Note gadgets read from this board's saved layout belong to its cache.
            NoteGadgetFactory.CurrentEvernoteCache = _cache;

            _info = info;
            _info.SetEvernoteBoardGadget(this);
            MyDebug.WriteLine("EvernoteBoardGadget: Notebook [{0}] Tags {1}",
                    _info.Notebook, Utility.ListToString(_info.Tags));

            // A search board refreshes its result here so the match count logged below, and the
            // notes it later shows, reflect the cache as it is now.
            if (Search != null)
            {
                Search.UpdateSearchResult();
                MyDebug.WriteLine(" Search [{0}] Match [{1}]", 
                    Search.SavedSearch.Name, Utility.SafeCount(Search.SearchResult));
            }

            // From here on, note additions, edits and deletions that pass this board's filter
            // arrive in filterdNotes_FilteredNoteChanged.
            _info.FilteredNoteChanged += this.filterdNotes_FilteredNoteChanged;

            UpdateLabel();
            // Return in the search text box and clicks on the search border both open the search
            // window. The border handler acts only on clicks to the left of the text box.
            _label.boarderSearch.MouseLeftButtonDown += search_MouseLeftButtonDown;
            _label.textSearch.KeyDown += textSearch_KeyDown;
            _label.Initialize(this);

            UpdateShareButton();
        }

        public void UpdateShareButton()
        {
            _label.UpdateShareButton();
        }

        void textSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            MyDebug.WriteLine("textSearch_KeyDown " + e.Key);
            if (e.Key == Key.Return)
            {
                ShowSearchWindow();
            }
        }

        /// <summary>
        /// The click position is taken relative to the text box, so only clicks on the part of the
        /// border left of the box open search. For example, with the box starting 24 pixels into
        /// the border, a click 10 pixels in gives X = -14 and opens the search.
        /// </summary>
        void search_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(_label.textSearch);
            if (0 > pos.X)
            {
                ShowSearchWindow();
            }
        }

        /// <summary>
        /// Limits the search to this board's notebook by passing its cache guid, or passes null to
        /// search across notebooks. Failures are only logged.
        /// </summary>
        private void ShowSearchWindow()
        {
            try
            {
                Main.Search(_cache, _label.textSearch.Text,
                    (null != Notebook ? Notebook.CacheGuid : null));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// Reacts only to Modified events for this board's own notebook, such as a rename or a
        /// change of sharing, by rebuilding the label and the share button. Boards without a
        /// notebook ignore every event.
        /// </summary>
        public void NotebookChanged(object sender, EvernoteCache.NotebookChangedEventArg e)
        {
            try
            {
                if (null != Notebook)
                {
                    if (e.Type == EvernoteCache.ChangeType.Modified
                        && Notebook.CacheGuid == e.Notebook.CacheGuid)
                    {
                        MyDebug.WriteLine("Notebook changed. Update label");
                        UpdateLabel();
                        UpdateShareButton();
                    }
                }
            }
            catch (Exception exception)
            {
                MyDebug.WriteLine(exception);
            }
        }

        /// <summary>
        /// Mirrors cache changes onto the board. Added creates a card, Modified refreshes the card
        /// or grid item, and Deleted removes the card or rebuilds the grid. Exceptions are logged
        /// and never propagate to the raiser.
        /// </summary>
        void filterdNotes_FilteredNoteChanged(object sender, EvernoteCache.NoteChangedEventArg arg)
        {
            var note = arg.Note;

            MyDebug.WriteLine("EvernoteBoardGadget.FilteredNoteChanged: Note [{0}] Type [{1}] IsContentChanged [{2}] Board [{3}]",
                note.Note.Title, arg.Type, arg.IsContentChanged,
                this.GetLabel());

            // This gadget passes itself as sender to AddNote, DeleteNote, NoteModified and
            // ActivateNote. Those echoes are dropped because the board already shows the change.
            if (this == (object)sender)
            {
                MyDebug.WriteLine(" sender == this. skip");
                return;
            }

            // Notes whose attribute source starts with the hidden prefix, such as the settings
            // note, never get a card.
            if (arg.Note.Note.Attributes.Source.BeginsWith("app.SolvimexBulletinBoard.Hidden"))
            {
                MyDebug.WriteLine("Hidden note " + arg.Note);
                return;
            }
            try
            {
                switch (arg.Type)
                {
                    case EvernoteCache.ChangeType.Added:
                        {
                            // A card may already exist, for example when the note was added by a
                            // drop on this board, so the event is ignored and no second card is
                            // made.
                            if (_noteGadgets.ContainsKey(note.CacheGuid))
                            {
                                MyDebug.WriteLine(" the note is already contained");
                                break;
                            }
                            AddNewNote(note);
                            MyDebug.WriteLine(" add");
                            break;
                        }
                    case EvernoteCache.ChangeType.Modified:
                        {
                            // In grid layout the dictionary is empty, so the change goes to the
                            // viewer. In free layout only a note that has a card can be updated.
                            if (IsGridLayout)
                            {
                                _gridViewer.NoteUpdated(sender, arg);
                            }
                            else
                            {
                                NoteGadget gadget;
                                if (_noteGadgets.TryGetValue(note.CacheGuid, out gadget))
                                {
                                    MyDebug.WriteLine(" modified");
                                    gadget.NoteUpdated(sender, arg);
                                }
                                else
                                {
                                    MyDebug.WriteLine(" modified: not contained");
                                }
                            }
                            break;
                        }
                    case EvernoteCache.ChangeType.Deleted:
                        {
                            // In grid layout the viewer is rebuilt from the board info's current
                            // notes. In free layout the card leaves the board and the dictionary,
                            // and AddNotAddedNotes may fill the freed place with a matching note
                            // that had no card yet, for example one skipped because the board was
                            // full.
                            if (IsGridLayout)
                            {
                                UpdateGridViewerNotes();
                            }
                            else
                            {
                                NoteGadget gadget;
                                if (_noteGadgets.TryGetValue(note.CacheGuid, out gadget))
                                {
                                    MyDebug.WriteLine(" unpin");
                                    _board.UnpinGadgetWithoutGadgetUnpinned(gadget);
                                    _noteGadgets.Remove(note.CacheGuid);

                                    AddNotAddedNotes();
                                }
                                else
                                {
                                    MyDebug.WriteLine(" not pinned");
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// Element names of the saved layout XML, read by DeserializeBoardInfo and
        /// IsEqualCondition.
        /// </summary>
        public const string CLASS_NAME = "EvernoteBoardGadget";

        public const string NOTEBOOK_GUID = "NotebookGuid";
        public const string TAGS_GUID = "Tags";
        public const string TAG_GUID = "TagGuid";
        public const string SEARCH_GUID = "SearchGuid";
        
        public const string SHARE_CACHE_DIR = "ShareCacheDir";

        public const string GRID_LAYOUT = "GridLayout";

        public const string NOTEBOOL_UPDATED = "Updated";

        /// <summary>
        /// These pass through to the shared board info, so every gadget on the same info reports
        /// the same values.
        /// </summary>
        public bool IsNotebookBoard
        {
            get { return _info.IsNotebookBoard; }
        }

        public bool IsSearchBoard
        {
            get { return _info.IsSearchBoard; }
        }

        public string ShareCacheDirName
        {
            get { return _info.ShareCacheDirName; }
        }

        /// <summary>
        /// Setting this also rebuilds the label, which shows the search caption while the flag is
        /// true.
        /// </summary>
        private bool _isSearching = false;
        public bool IsSearching
        {
            get
            {
                return _isSearching;
            }
            set
            {
                _isSearching = value;
                UpdateLabel();
            }
        }

        /// <summary>
        /// A missing Tags element gives null tags, while a Tags element with no TagGuid children
        /// gives an empty list. For example,
        /// &lt;Tags&gt;&lt;TagGuid&gt;a&lt;/TagGuid&gt;&lt;TagGuid&gt;b&lt;/TagGuid&gt;&lt;/Tags&gt;
        /// yields ["a", "b"]. The other values come from ReadElementText for their element names.
        /// </summary>
        public static void DeserializeBoardInfo(
            XElement xmlElement, 
            out string notebookCacheGuid, 
            out List<string> tagsCacheGuid, 
            out string searchCacheGuid,
            out string shareCacheDirName)
        {
            notebookCacheGuid = xmlElement.ReadElementText(NOTEBOOK_GUID);
            searchCacheGuid = xmlElement.ReadElementText(SEARCH_GUID);
            tagsCacheGuid = null;
            var tagsElement = xmlElement.SelectSingleNode(TAGS_GUID);
            if (null != tagsElement)
            {
                tagsCacheGuid = new List<string>();
                foreach (var tagElement in tagsElement.Elements(TAG_GUID))
                {
                    tagsCacheGuid.Add(tagElement.Value);
                }
            }

            shareCacheDirName = xmlElement.ReadElementText(SHARE_CACHE_DIR);
        }

        /// <summary>
        /// The caption is chosen in this order: the search caption while searching, then the saved
        /// search name, then the notebook name (with the owner's user name on a shared cache) or
        /// the all-notebooks text. Board tags go on a second line. For example, notebook "Work"
        /// with tags A and B gives "Work", a newline, then the tags prefix followed by "A, B".
        /// Nothing changes while the cache is null.
        /// </summary>
        private void UpdateLabel()
        {
            if (IsSearching)
            {
                _label.Label = App.GetResourceString("SEARCH_LABEL");
            }
            else if (null != _cache)
            {
                string text = "";
                if (null != Search)
                {
                    text = Search.SavedSearch.Name;
                }
                else
                {
                    if (null == Notebook)
                    {
                        text = App.GetResourceString("EVERNOTE_ALL_NOTEBOOKS");
                    }
                    else
                    {
                        if(_cache.IsShared)
                        {
                            text = String.Format(
                                App.GetResourceString("EVERNOTE_SHARED_BOARD_NAME"),
                                Notebook.Notebook.Name, _cache.Username);
                        }
                        else
                        {
                            text = Notebook.Notebook.Name;
                        }
                    }

                    if (null != Tags)
                    {
                        var tagtext = App.GetResourceString("EVERNOTE_TAGS");
                        bool firstTag = true;
                        foreach (var t in Tags)
                        {
                            if (!firstTag)
                            {
                                tagtext += ", ";
                            }
                            else
                            {
                                firstTag = false;
                            }
                            tagtext += t.Tag.Name;
                        }
                        text += "\n" + tagtext;
                    }
                }
                _label.Label = text;
            }
        }

        /// <summary>
        /// Every note this gadget creates goes to the board's notebook. Tag and search boards
        /// without a notebook use the cache's default notebook.
        /// </summary>
        public string NewNoteNotebookCacheGuid
        {
            get
            {
                string guid = _cache.DefaultNotebook.CacheGuid;
                if (null != Notebook)
                {
                    guid = Notebook.CacheGuid;
                }

                return guid;
            }
        }

        public NotebookCache Notebook
        {
            get { return _info.Notebook; }
        }

        public SavedSearchCache Search
        {
            get { return _info.Search; }
        }

        public List<TagCache> Tags
        {
            get { return _info.Tags; }
        }

        /// <summary>
        /// Notebook is dereferenced directly, so callers check HasNotebook first.
        /// </summary>
        public string NotebookCacheGuid
        {
            get
            {
                return Notebook.CacheGuid;
            }
        }
        
        public bool HasNotebook
        {
            get { return !(null == Notebook); }
        }

        public bool HasTags
        {
            get { return !Utility.IsNullOrEmpty(Tags); }
        }

        public bool HasSearch
        {
            get { return !(null == Search); }
        }

        public EvernoteCache EvernoteCache
        {
            get { return _cache; }
        }

        /// <summary>
        /// Each of these three helpers returns an empty string when the board has no such filter
        /// part, and names only otherwise.
        /// </summary>
        public string NotebookToString()
        {
            if (null != Notebook)
            {
                return Notebook.Notebook.Name;
            }
            return "";
        }

        public string TagsToString()
        {
            if (null != Tags)
            {
                return Utility.ListToString(Tags, t => t.Tag.Name);
            }
            return "";
        }

        public string SearchToString()
        {
            if (null != Search)
            {
                return Search.SavedSearch.Name;
            }
            return "";
        }

        #region Add Note

        /// <summary>
        /// Adds one card for a note that just joined the filter. Grid layout only refreshes the
        /// viewer. Free layout checks capacity, which may show a message, and skips hidden notes.
        /// It then places a default-size card at a random point, with no undo entry.
        /// </summary>
        private void AddNewNote(NoteCache note)
        {
            if (IsGridLayout)
            {
                // GridView does not handle INoteGadget.
                UpdateGridViewerNotes();
                return;
            }

            if (!CheckAddNote())
            {
                return;
            }

            if (note.Source.BeginsWith("app.SolvimexBulletinBoard.Hidden"))
            {
                MyDebug.WriteLine("AddNewNote: Hidden note " + note);
                return;
            }

            Point pt = _board.GetRandomAddPoint();
            AddNoteGadget(note, _board.GetDefaultGadgetSize(), pt, GadgetAddSource.Initialize, false);
        }

        /// <summary>
        /// Returns the new card's GadgetBase, or null in grid layout, where only the viewer is
        /// refreshed. The undo command then covers a single note. In free layout the board storage
        /// is keyed by the note's cache guid parsed as a Guid, so a card comes back with the same
        /// storage for the same note. The dictionary entry is made in board_GadgetAdded, not here,
        /// and the card is moved to fit inside the window.
        /// </summary>
        public GadgetBase AddNoteGadget(NoteCache note, Size size, Point pt, GadgetAddSource source, bool canUndo)
        {
            if (IsGridLayout)
            {
                if (canUndo)
                {
                    var notes = new List<NoteCache>();
                    notes.Add(note);
                    _board.PushUndoCommand(new GridAddNotesUndoCommand(_cache, notes));
                }

                UpdateGridViewerNotes();
                return null;
            }

            MyDebug.WriteLine("AddNoteGadget canUndo [{0}], note [{1}] pt({2}), size ({3}) ", 
                canUndo, note, pt, size);

            Guid guid = new Guid(note.CacheGuid);
            var storage = _board.GetStorage(guid);
            var gadget = new NoteGadget(_cache, false);
            NoteGadget.InitializeFromNote(gadget, _cache, note, storage, size);
            var added = _board.AddGadget(gadget, pt, canUndo, source, guid, null);
            _board.ChangePositionToFitInWindow(added);
            MyDebug.WriteLine(" Added gadget [{0}]", added.GetSize());
            return added;
        }

        /// <summary>
        /// Passes a freshly written thumbnail path to the grid viewer or to the note's card. A note
        /// without a card is only logged.
        /// </summary>
        public void NoteImageWritten(NoteCache note, string cacheImagePath)
        {
            if (IsGridLayout)
            {
                MyDebug.WriteLine("NoteImageWritten: [{0}]", note);
                _gridViewer.NoteImageWritten(note, cacheImagePath);
                return;
            }

            MyDebug.WriteLine("NoteImageWritten: [{0}]", note);
            NoteGadget gadget;
            if (_noteGadgets.TryGetValue(note.CacheGuid, out gadget))
            {
                gadget.ThumbnailUpdated(cacheImagePath);
            }
            else
            {
                MyDebug.WriteLine("NoteImageWritten: NoteGadget not found [{0}]", note.CacheGuid);
            }
        }

        /// <summary>
        /// Brings the cards in line with a search result. With no cards at all, the input list
        /// itself is returned and nothing is removed. Otherwise notes lacking a card are returned
        /// and cards whose note left the result are removed. For example, cards {A, B} and notes
        /// [B, C] return [C] and remove A. Removals are gathered first because changing a
        /// dictionary while enumerating it throws.
        /// </summary>
        private List<NoteCache> GetNewNotesAndRemoveGadgets(List<NoteCache> notes)
        {
            var newNotes = new List<NoteCache>();

            if (null != _noteGadgets
                && 0 < _noteGadgets.Count)
            {
                foreach (var note in notes)
                {
                    if (!_noteGadgets.ContainsKey(note.CacheGuid))
                    {
                        MyDebug.WriteLine("New note " + note);
                        newNotes.Add(note);
                    }
                }

                {
                    var removedGuids = new List<string>();
                    foreach (var keyvalue in _noteGadgets)
                    {
                        var i = notes.FirstOrDefault(n => n.CacheGuid == keyvalue.Key);
                        if (null == i)
                        {
                            MyDebug.WriteLine("Remove gadget " + keyvalue.Value.Note);
                            removedGuids.Add(keyvalue.Key);
                        }
                    }

                    foreach (var guid in removedGuids)
                    {
                        var gadget = _noteGadgets[guid];
                        _noteGadgets.Remove(guid);
                        _board.RemoveGadget(gadget);
                    }
                }
            }
            else
            {
                // All
                newNotes = notes;
            }

            return newNotes;
        }

        // Create NoteGadgets in EvernoteBoard
        public void CreateNoteGadgets(Board board, IEnumerable<NoteCache> notes)
        {
            MyDebug.WriteLine("CreateNoteGadgets");
            Size size = board.DefaultGadgetSize;
            try
            {
                List<GadgetBase> addedGadgets = new List<GadgetBase>();

                Point point = new Point(size.Width, 0);
                foreach (var note in notes)
                {
                    if (!_noteGadgets.ContainsKey(note.CacheGuid))
                    {
                        try
                        {
                            if (!CheckAddNote())
                            {
                                break;
                            }

                            GadgetBase gadget = AddNoteGadget(note, size, point, GadgetAddSource.Initialize, false);
                            point.X += (int)size.Width;

                            addedGadgets.Add(gadget);
                        }
                        catch (Exception e)
                        {
                            MyDebug.WriteLine(e);
                        }
                    }
                }

                MyDebug.WriteLine("CreateNoteGadgets [{0}]", _noteGadgets.Count);

                _board.LayoutUpdated += this.board_LayoutUpdated;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// Only free layout has a card limit. When the board is full the user is told, and false
        /// makes the caller stop adding.
        /// </summary>
        public bool CheckAddNote()
        {
            if (!IsGridLayout && !_board.CanAddGadget)
            {
                // Maximum number of gadgets on a board is reached.
                AppMessage.AppMessageBox(
                    "EVERNOTE_MAXIMUM_NOTES_REACHED",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs once after the first layout pass following CreateNoteGadgets. It tiles the cards,
        /// disables untiling and clears the undo stack so the initial arrangement cannot be undone,
        /// then unsubscribes. SkipCheckPosition is reset after the try block, so it is cleared even
        /// when tiling throws.
        /// </summary>
        void board_LayoutUpdated(object sender, EventArgs e)
        {
            Tile.SkipCheckPosition = true;
            try
            {
                MyDebug.WriteLine("board_LayoutUpdated " + this);
                _board.TileGadgets();
                _board.CanUntile = false;
                _board.ClearUndoStack();
                _board.LayoutUpdated -= this.board_LayoutUpdated;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }

            Tile.SkipCheckPosition = false;
        }

        #endregion

        #region IGadget members

        internal Dictionary<string, NoteGadget> NoteGadgets
        {
            get
            {
                return _noteGadgets;
            }
        }

        public EvernoteBoardInfo BoardInfo
        {
            get
            {
                return _info;
            }
        }

        public string GetDescription()
        {
            return App.GetResourceString("EVERNOTE_BOARD");
        }

        public FrameworkElement GetFrameworkElement()
        {
            return _gadgetElement;
        }

        public string GetGadgetClassName()
        {
            return CLASS_NAME;
        }

        public Size GetSize()
        {
            return _gadgetElement.GetSafeSize();
        }

        public string GetTooltipText()
        {
            return string.Empty;
        }

        public bool HasTooltip()
        {
            return false;
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            return false;
        }

        public bool IsHeightResizable()
        {
            return true;
        }

        public ResizeType IsResizable()
        {
            return ResizeType.NonProportional;
        }

        public bool IsRotatable()
        {
            return true;
        }

        public bool IsSerializable()
        {
            return true;
        }

        public bool IsWidthResizable()
        {
            return true;
        }

        public void OnDestroy()
        {
        }

        public void OnDoubleClick(Point pointOnGadget)
        {
        }

        /// <summary>
        /// Runs when the gadget is pinned and fixes the order for everything else. The board is
        /// stored, the label bar is placed, and board events are hooked. Then the board becomes
        /// read-only for a shared cache that cannot be modified, and deferred content is restored.
        /// The restore needs the board and the hooked GadgetAdded handler, because the cards it
        /// creates register in the dictionary there.
        /// </summary>
        public void OnPinned(BulletinBoard.Gadget.IBulletinBoard board)
        {
            _board = board as Board;
            // Makes the board an Evernote board and pins this label bar to its top.
            _board.Main.EvernoteBoardMain.EvernoteBoardGadgetAdded(_board, this);

            // The bar is added only once, even if the gadget is pinned again. Its 40-pixel height
            // matches the top margin set below, so cards start under it. ZIndex -1 keeps it behind
            // the canvas's other children.
            if (!_board.GetBoardCanvas().Children.Contains(_label))
            {
                _board.GetBoardCanvas().Children.Add(_label);

                _label.Width = board.GetBoardSize().Width;
                _label.Height = 40;
                _label.SetValue(Canvas.LeftProperty, 0.0);
                _label.SetValue(Canvas.TopProperty, 0.0);
                _label.SetValue(Panel.ZIndexProperty, -1);
            }

            _board.SetTopMargin(40);

            board.GadgetAdding += this.board_GadgetAdding;
            board.GadgetAdded += this.board_GadgetAdded;
            board.BoardDragEntering += this.board_BoardDragEntering;
            board.BoardDropping += this.board_BoardDropping;
            board.GadgetsUnpinning += this.board_GadgetsUnpinning;
            board.GadgetsUnpinned += this.board_GadgetsUnpinned;
            board.BoardSelected += this.board_BoardSelected;

            // A shared notebook without write access gets a non-editable board.
            if (_cache.IsShared
                && !_cache.IsModifiable)
            {
                MyDebug.WriteLine("Not modifiable");
                _board.IsEditableBoard = false;
            }

            if (null != _deserializeElement)
            {
                DeserializeEvernoteBoardContents(_deserializeElement);
                _deserializeElement = null;
            }

            // Shared caches hide the search border, so neither search entry point is available.
            if (_cache.IsShared)
            {
                _label.boarderSearch.Visibility = System.Windows.Visibility.Collapsed;
            }

            try
            {
                // A one-shot 1-second Windows Forms timer refreshes the board preview once the
                // restored cards are in place. The timer ticks on the thread that created it and
                // stops itself after the first tick.
                if (_board.Main.IsBoardPreviewUpdatedRegistered())
                {
                    var timer = new System.Windows.Forms.Timer();
                    timer.Interval = 1000;
                    timer.Tick += (s, e) =>
                    {
                        try
                        {
                            MyDebug.WriteLine("Update preview [{0}]", _board);
                            _board.OnBoardUpdated();
                        }
                        catch (Exception exception)
                        {
                            MyDebug.WriteLine(exception);
                        }
                        timer.Stop();
                    };
                    timer.Start();
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        void board_BoardSelected(IBulletinBoard board, object param)
        {
            MyDebug.WriteLine("board_BoardSelected: " + GetLabel());
            // Note gadgets restored on this board (undo of an unpin) belong to its cache.
            NoteGadgetFactory.CurrentEvernoteCache = _cache;
            UpdateShareButton();
        }

        /// <summary>
        /// Removing a card from this board deletes its note from the cache when the note belongs to
        /// this board's notebook; a board without a notebook (tags, search) deletes nothing.
        /// </summary>
        void board_GadgetsUnpinned(object sender, GadgetsUnpinnedEventArgs e)
        {
            // Cards not in the dictionary are only logged. After removal, free layout refills the
            // board with matching notes that had no card.
            foreach (var gadget in e.Gadgets)
            {
                if (gadget is NoteGadget)
                {
                    var noteGadget = gadget as NoteGadget;
                    if (_noteGadgets.ContainsKey(noteGadget.Note.CacheGuid))
                    {
                        _noteGadgets.Remove(noteGadget.Note.CacheGuid);

                        MyDebug.WriteLine("Note unpinned [{0}]", noteGadget.Note);
                        
                        if (null != Notebook && noteGadget.Note.NotebookCacheGuid == Notebook.CacheGuid)
                        {
                            MyDebug.WriteLine(" deleteNote");
                            // Delete the notes in this notebook.
                            _cache.DeleteNote(this, noteGadget.Note);
                        }
                    }
                    else
                    {
                        MyDebug.WriteLine("Note unpinned: not contained [{0}]", noteGadget.Note);
                    }
                }
            }

            if (!IsGridLayout)
            {
                AddNotAddedNotes();
            }
        }

        /// <summary>
        /// Unpinning cards deletes notes, so the user confirms first. Any answer other than Yes
        /// cancels the unpin.
        /// </summary>
        void board_GadgetsUnpinning(object sender, GadgetsUnpinningEventArgs e)
        {
            if (!AskDeleteNote())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shows a Yes/No question with a do-not-show-again option, with Yes as the default result,
        /// over the application's main window. It returns true only when the result is Yes.
        /// </summary>
        public static bool AskDeleteNote()
        {
            var result = MessageBoxWithDoNotShowAgainWindow.ShowMessageBox(
                "ASK_DELETE_NOTES", "ASK_DELETE_NOTES",
                MessageBoxButton.YesNo, MessageBoxResult.Yes,
                System.Windows.Application.Current.MainWindow, true);

            if (result != MessageBoxResult.Yes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces any other gadget being added to this board with a card for a note made from it.
        /// Conversion failure cancels the add with a message. A zero width or height falls back to
        /// the default card size. This card gets a fresh random guid that is reserved on the board,
        /// unlike AddNoteGadget, which keys storage by the note's guid.
        /// </summary>
        void board_GadgetAdding(object sender, GadgetAddingEventArgs arg)
        {
            if (this == (object)arg.Gadget)
            {
                return;
            }

            if (arg.Gadget is NoteGadget)
            {
                return;
            }

            NoteCache note = ConvertToNoteGadget(arg.Gadget);
            if (null == note)
            {
                AppMessage.AppMessageBox("CANNOT_CONVERT_TO_NOTE", MessageBoxButton.OK);
                arg.Cancel = true;
                return;
            }

            Size size = arg.Gadget.GetSize();
            if (0 == size.Width
                || 0 == size.Height)
            {
                size = _board.GetDefaultGadgetSize();
            }

            MyDebug.WriteLine("Replace to NoteGadget: [{0}]", note);
            Guid guid = Guid.NewGuid();
            var storage = _board.GetStorage(guid);
            var gadget = new NoteGadget(_cache, false);
            NoteGadget.InitializeFromNote(gadget, _cache, note, storage, size);
            _board.AddReservedGuid(gadget, guid);
            arg.Gadget = gadget;
        }

        // Returns the added note or null
        public NoteCache ConvertToNoteGadget(BulletinBoard.Gadget.IGadget gadget)
        {
            try
            {
                var convert = gadget as IGadgetConvertToNote;

                if (null == convert)
                {
                    string className = gadget.GetGadgetClassName();

                    IGadgetFactory gadgetFactory;
                    if (_board.Main.TryGetEvernoteGadgetFactoryWrapper(className, out gadgetFactory))
                    {
                        var noteGadgetFactory = (INoteGadgetFactory)gadgetFactory;
                        MyDebug.WriteLine("NoteGadgetFactoryWrapper exists. convert to note");
                        var size = gadget.GetSize();
                        var storage = _board.GetStorage(gadget);
                        NoteGadgetWrapper noteGadget = noteGadgetFactory.CreateNoteGadgetWrapper(size.Width, size.Height, storage, null);
                        
                        var settings = NoteGadgetWrapper.GetGadgetSettings(gadget, storage);
                        XElement contentElement = noteGadget.GadgetSettingsToNoteContent(settings);
                        string wrappedGadget = contentElement.WriteToString();
                        var note = _cache.AddNote(this, EvernoteUtility.NewNote(noteGadget.GetDefaultNoteTitle(), wrappedGadget, true, noteGadget.GetNoteSource()), NewNoteNotebookCacheGuid);
                        return note;
                    }
                    else
                    {
                        MyDebug.WriteLine("IGadgetConvertToNote is not implemented");
                    }

                    return null;
                }

                // A gadget may implement the interface yet refuse conversion, in which case no
                // note is created.
                if (!convert.CanConvertToNote())
                {
                    MyDebug.WriteLine("CanConvertToNote false");
                    return null;
                }

                string noteTitle = convert.NoteTitle();
                string sourceUrl = convert.NoteSourceUrl();

                // A gadget with a source URL but no title gets the URL as its note title.
                if (!string.IsNullOrEmpty(sourceUrl)
                    && string.IsNullOrEmpty(noteTitle))
                {
                    noteTitle = sourceUrl;
                }

                NoteCache cache = null;
                // A resource, such as an image or file, takes precedence over text content. A
                // gadget with neither gives null and creates no note.
                if (convert.HasResource())
                {
                    var resource = EvernoteUtility.ResourceFromData(convert.ResourceData(), convert.ResourceFileName());
                    var note = EvernoteUtility.NoteFromResource(noteTitle, resource, "app.SolvimexBulletinBoard");

                    cache = _cache.AddNote(this, note, NewNoteNotebookCacheGuid);
                }
                else if (convert.HasContent())
                {
                    var note = EvernoteUtility.NewNote(noteTitle, convert.ContentEnnote(), true, "app.SolvimexBulletinBoard");

                    cache = _cache.AddNote(this, note, NewNoteNotebookCacheGuid);
                }
                else
                {
                    MyDebug.WriteLine("Invalid content");
                    return null;
                }

                // Change created time
                DateTime? createdTime = convert.NoteCreatedTime();
                if (createdTime.HasValue)
                {
                    cache.Note.Created = EvernoteUtility.TimeFromLocalTime(createdTime.Value);
                    MyDebug.WriteLine(" Created [{0}]", EvernoteUtility.TimeToString(cache.Note.Created));
                }
                
                // Set sourceUrl
                if (!string.IsNullOrEmpty(sourceUrl))
                {
                    cache.Note.Attributes.SourceURL = sourceUrl;
                    MyDebug.WriteLine(" SourceURL [{0}]", cache.Note.Attributes.SourceURL);
                }

                return cache;
            }
            catch (Exception e)
            {
                EvernoteBoardCommon.AddNoteErrorMessage(_cache, e);
                return null;
            }
        }

        /// <summary>
        /// Handles drops of files, URLs and clips by creating notes directly. Returning at the
        /// capacity check leaves Cancel unset. Every other path sets Cancel before any note is
        /// made, and errors show the add-note message.
        /// </summary>
        void board_BoardDropping(IBulletinBoard board, DragDropEventArg arg)
        {
            try
            {
                if (!_board.CheckAddGadgetAsync())
                {
                    return;
                }

                arg.Cancel = true;

                if (arg.DropType == DropType.File
                    || arg.DropType == DropType.SuperFile)
                {
                    var droppedFilePaths = (string[])arg.Param;
                    var paths = new List<string>();

                    // The first .url file that yields a URL adds that URL and ends the whole drop.
                    // For example, dropping [a.url, b.pdf] adds only the link.
                    foreach (var droppedFilePath in droppedFilePaths)
                    {
                        if (Utility.IsUrlFile(droppedFilePath))
                        {
                            string url = ApiHelper.GetUrlFromUrlFile(droppedFilePath);
                            if (!string.IsNullOrEmpty(url))
                            {
                                MyDebug.WriteLine("Drop URL ({0})", url);
                                _board.AddUrl(url, arg.Point);
                                return;
                            }
                        }

                        // Shortcuts resolve to their targets, while executables and folders come
                        // back empty and are skipped.
                        string path = GetDropTargetPath(droppedFilePath);
                        if (!string.IsNullOrEmpty(path))
                        {
                            // On a non-premium cache, a single unsupported file type abandons the
                            // whole drop, including files already collected. A message queued on
                            // the UI thread offers the upgrade.
                            if (!_cache.IsPremium
                                && !EvernoteUtility.IsSupportedFileType(path))
                            {
                                App.BeginInvokeUiThread(new Action(() =>
                                {
                                    try
                                    {
                                        // Not supported file type
                                        if (MessageBoxResult.Yes == AppMessage.AppMessageBox(
                                            "EVERNOTE_NOT_SUPPORTED_FILETYPE", MessageBoxButton.YesNo,
                                            MessageBoxImage.Asterisk))
                                        {
                                            EvernoteBoardMain.Upgrade(_cache);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        MyDebug.WriteLine(exception);
                                    }
                                }));
                                return;
                            }

                            paths.Add(path);
                        }
                    }

                    MyDebug.WriteLine("board_BoardDropping: drop file [{0}]", Utility.ListToString(paths));
                    if (0 < paths.Count)
                    {
                        DropFiles(paths, arg.Point, arg.Size);
                    }
                }
                else if (arg.DropType == DropType.Url)
                {
                    // Only the first URL string is used. The drop point, size, board and this
                    // gadget are saved in Main.URLDropInfo while the clip runs, and the field is
                    // cleared if the clip fails to start. board_BoardDragEntering refuses new URL
                    // drops while this field is set.
                    var urlInfo = ((string[])arg.Param)[0];
                    MyDebug.WriteLine("board_BoardDropping: drop url [{0}]", urlInfo);

                    // Backup the drop context
                    Main.URLDropInfo = new URLDropInfo
                    {
                        droppedPoint = arg.Point,
                        droppedSize = arg.Size,
                        droppedUrl = urlInfo,
                        droppedBoard = Main.BulletinBoardMain.CurrentBoard,
                        EvernoteBoardGadgetInstance = this,
                    };
                    
                    try
                    {
                        UrlClip.UrlClip clipBoardClip = new UrlClip.UrlClip();
                        clipBoardClip.Start(urlInfo);
                    }
                    catch (Exception exp)
                    {
                        EvernoteBoardCommon.AddNoteErrorMessage(_cache, exp);
                        Main.URLDropInfo = null;
                    }
                }
                else if (arg.DropType == DropType.Clip)
                {
                    // Clip drops carry a ClippingGadgetCreateParam. Any other payload is ignored.
                    var clipParam = arg.Param as ClippingGadgetCreateParam;
                    if (null != clipParam)
                    {
                        AddClip(clipParam, arg.Point, arg.Size, GadgetAddSource.Clipping);
                    }
                }
                else
                {
                    MyDebug.WriteLine("board_BoardDropping: cancel [{0}]",
                        arg.DropType);
                }
            }
            catch (Exception e)
            {
                EvernoteBoardCommon.AddNoteErrorMessage(_cache, e);
            }
        }

        /// <summary>
        /// Encodes the clip image as PNG in memory. The stream is rewound before it is read, or
        /// ReadFully would start at the end and read nothing. The result becomes a "clip.png"
        /// resource stamped with the clip's time, in a note titled with the clip title or
        /// "clip.png" and carrying the clip URL. The card is added with undo enabled.
        /// </summary>
        void AddClip(ClippingGadgetCreateParam param, Point pt, Size size, GadgetAddSource source)
        {
            try
            {
                var pngEncoder = new PngBitmapEncoder();
                BitmapSource src = param.Image;

                pngEncoder.Frames.Add(BitmapFrame.Create(src));

                MemoryStream ms = new MemoryStream();
                pngEncoder.Save(ms);

                ms.Seek(0, SeekOrigin.Begin);
                var resource = EvernoteUtility.ResourceFromData(EvernoteUtility.ReadFully(ms), "clip.png");
                resource.Attributes.Timestamp = EvernoteUtility.TimeFromLocalTime(param.DateTime);

                string title = param.Title;
                if (String.IsNullOrEmpty(title))
                {
                    title = "clip.png";
                }
                var note = EvernoteUtility.NoteFromResource(title, resource, "app.SolvimexBulletinBoard");
                if (!string.IsNullOrEmpty(param.Url))
                {
                    note.Attributes.SourceURL = param.Url;
                }

                var cache = _cache.AddNote(this, note, NewNoteNotebookCacheGuid);
                AddNoteGadget(cache, size, pt, source, true);
            }
            catch (Exception e)
            {
                EvernoteBoardCommon.AddNoteErrorMessage(_cache, e);
            }
        }

        /// <summary>
        /// Returns .url files unchanged and resolves shell links to their target. The executable
        /// and directory checks apply to the resolved target, so a shortcut to a folder gives null
        /// just like the folder itself.
        /// </summary>
        string GetDropTargetPath(string path)
        {
            var result = path;
            if (Utility.IsUrlFile(path))
            {
                return result;
            }

            using (ShellItem item = ShellItem.FromPath(path))
            {
                if (item.IsLink())
                {
                    using (var link = ShellLink.FromPath(path))
                    {
                        result = link.GetLinkTarget();
                        MyDebug.WriteLine(" link target [{0}]", result);
                    }
                }
            }

            if (Utility.IsExecutable(result))
            {
                MyDebug.WriteLine(" IsExecutable. Skip");
                return null;
            }

            if (Directory.Exists(result))
            {
                MyDebug.WriteLine(" Directory. Skip");
                return null;
            }

            return result;
        }

        /// <summary>
        /// Adds one note and card per file, offsetting each by (20, 20). For example, (100, 100),
        /// then (120, 120), then (140, 140). A full board stops the loop silently. The first
        /// failure shows its error asynchronously on the UI thread and abandons the remaining
        /// files.
        /// </summary>
        private void DropFiles(List<string> files, Point pt, Size size)
        {
            var d = new Vector(20, 20);

            foreach (var path in files)
            {
                MyDebug.WriteLine("DropFiles [{0}]", path);

                try
                {
                    if (!_board.CheckAddGadgetAsync())
                    {
                        return;
                    }

                    Note note = EvernoteUtility.NoteFromFile(_cache, path, "app.SolvimexBulletinBoard");
                    var cache = _cache.AddNote(this, note, NewNoteNotebookCacheGuid);

                    MyDebug.WriteLine("Note [{0}] point [{1}]", cache.Note, pt);
                    AddNoteGadget(cache, size, pt, GadgetAddSource.Clipping, true);
                    pt += d;
                }
                catch (Exception exception)
                {
                    App.BeginInvokeUiThread(new Action(() =>
                    {
                        EvernoteBoardCommon.AddNoteErrorMessage(_cache, exception);
                    }));
                    break;
                }
            }
        }

        /// <summary>
        /// Decides whether the board accepts a drag. File drags need at least one path that
        /// resolves to a droppable target. URL, clip and super-file drags are accepted without
        /// inspection, and any other type is refused.
        /// </summary>
        void board_BoardDragEntering(IBulletinBoard board, DragDropEventArg arg)
        {
            bool fileContainsUrlFile = false;

            if (arg.DropType == DropType.File)
            {
                MyDebug.WriteLine("board_BoardDragEntering: file [{0}]", arg.DropType);

                string[] droppedFilePaths = (string[])arg.Param;
                int dropablePaths = 0;
                foreach (var itemPath in droppedFilePaths)
                {
                    if (Utility.IsUrlFile(itemPath))
                    {
                        fileContainsUrlFile = true;
                    }

                    string path = GetDropTargetPath(itemPath);
                    if (String.IsNullOrEmpty(path))
                    {
                        MyDebug.WriteLine("Cannot drop [{0}]", itemPath);
                    }
                    else
                    {
                        dropablePaths++;
                        MyDebug.WriteLine("Can drop [{0}]", path);
                    }
                }

                if (dropablePaths == 0)
                {
                    MyDebug.WriteLine(" cannot drop");
                    arg.Cancel = true;
                }
            }
            else if (arg.DropType == DropType.Url
                || arg.DropType == DropType.Clip
                || arg.DropType == DropType.SuperFile)
            {
                MyDebug.WriteLine("board_BoardDragEntering: can drop [{0}]", arg.DropType);
            }
            else
            {
                MyDebug.WriteLine("board_BoardDragEntering: cancel [{0}]", arg.DropType);
                arg.Cancel = true;
            }

            // && binds tighter than ||, so this applies to URL drags and to file drags that
            // contain a .url file. Either kind is refused while an earlier URL drop is still being
            // clipped.
            if (arg.DropType == DropType.Url
                || arg.DropType == DropType.File && fileContainsUrlFile == true)
            {
                // Cannot create multi URL drop item for now.
                if (Main.URLDropInfo != null)
                {
                    MyDebug.WriteLine("board_BoardDragEntering: cancel [{0}] because creating previous URLdrop item now.",
                        arg.DropType);
                    arg.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Registers each card the board adds. A gadget that is not a NoteGadget is removed again
        /// with an error message. In grid layout the card is taken back off the board and routed
        /// through AddNoteGadget, which refreshes the viewer; only Clipping sources get an undo
        /// entry.
        /// </summary>
        void board_GadgetAdded(object sender, GadgetAddedEventArgs e)
        {
            if (this == (object)e.Gadget)
            {
                // Added this instance.
                return;
            }

            var gadget = e.Gadget as NoteGadget;

            try
            {
                if (null == gadget)
                {
                    MyDebug.WriteLine("board_GadgetAdded: not NoteGadget");
                    throw new BulletinBoardException(ErrorCode.EvernoteBoardGadgetAdded, null, "board_GadgetAdded: not NoteGadget");
                }

                gadget.OnAdded(this);

                if (IsGridLayout)
                {
                    _board.RemoveGadget(e.Gadget, false, false);
                    bool canUndo = e.GadgetAddSource == GadgetAddSource.Clipping;

                    MyDebug.WriteLine("board_GadgetAdded: grid layout: source [{0}]", e.GadgetAddSource);
                    AddNoteGadget(gadget.Note, _board.DefaultGadgetSize, new Point(0, 0),
                        e.GadgetAddSource, canUndo);
                    return;
                }
            }
            catch (Exception exception)
            {
                _board.RemoveGadget(e.Gadget);
                EvernoteBoardCommon.AddNoteErrorMessage(_cache, exception);
                return;
            }

            // This runs outside the try block. Callers that create cards check ContainsKey first,
            // so each note is added at most once.
            _noteGadgets.Add(gadget.CacheGuid, gadget);

            MyDebug.WriteLine("board_GadgetAdded [{0}] Deserializing [{1}] Active [{2}]", 
                gadget, e.GadgetAddSource, gadget.Note.Note.Active);

            // Undoing an unpin restores the card of a note marked inactive by the earlier delete.
            // Reactivating it is the whole job, so no tags are added.
            if (!gadget.Note.Note.Active
                && e.GadgetAddSource == GadgetAddSource.Undo)
            {
                MyDebug.WriteLine(" not active. undo unpin");
                this._cache.ActivateNote(this, gadget.Note);
                return;
            }

            // Cards added from the API or by clipping get every board tag the note lacks, so a
            // note added to a tag board carries that board's tags.
            if (e.GadgetAddSource == GadgetAddSource.API || e.GadgetAddSource == GadgetAddSource.Clipping)
            {
                MyDebug.WriteLine(" manually added");
                if (!Utility.IsNullOrEmpty(Tags))
                {
                    foreach (var tag in Tags)
                    {
                        bool entityContains = null != gadget.Note.TagsCacheGuid
                            && gadget.Note.TagsCacheGuid.Contains(tag.CacheGuid);

                        if (!entityContains)
                        {
                            MyDebug.WriteLine(" add tag [{0}]", tag);
                            gadget.Note.AddTag(tag.CacheGuid);
                        }
                    }
                }
            }
        }

        public void OnUnpinned()
        {
        }

        /// <summary>
        /// The board info is written first with the current layout mode. Wrapped gadgets and grid
        /// items then push pending edits into their notes. In free layout the settings note is
        /// created if missing and rewritten, and a copy of the same data is stored under
        /// SettingNote in the layout XML.
        /// </summary>
        public void Serialize(XElement xmlElement, IGadgetStorage storage)
        {
            _info.IsGridLayout = IsGridLayout;
            _info.SerializeBoardInfo(xmlElement);

            try
            {
                foreach (var note in _noteGadgets.Values)
                {
                    var noteGadget = note.INoteGadget as NoteGadgetWrapper;
                    if (null != noteGadget)
                    {
                        // Note gadget may be modified after loading.
                        // Find the modified note and update content.
                        noteGadget.CheckAndUpdateContent();
                    }
                }

                if (null != _gridViewer)
                {
                    _gridViewer.CheckAndUpdateNoteGadgetWrapper(false);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            // Update SettingsNote
            // Update content of the setting note
            {
                if (!IsGridLayout)
                {
                    NoteCache settingsNote = _info.NotebookSettingsNote;
                    if (null == settingsNote)
                    {
                        settingsNote = SettingsNote.CreateNotebookSettingsNote(this, _cache, this.Notebook);
                        MyDebug.WriteLine("Create setting note " + settingsNote);
                    }
                    // OritinalContentHash is only logged here, before and after saving, so the log
                    // shows whether the note already had content and whether the save set a hash.
                    if (!string.IsNullOrEmpty(settingsNote.OritinalContentHash))
                    {
                        MyDebug.WriteLine("Setting note was updated");
                    }

                    BoardSettingNoteData data = CreateSettingNoteData();
                    string content = SettingsNote.CreateSettingsNoteEnnote(new[] { data });

                    SettingsNote.SaveEvernoteBoardsSettingsToNote(this, settingsNote, content);
                    if (!string.IsNullOrEmpty(settingsNote.OritinalContentHash))
                    {
                        MyDebug.WriteLine("Setting note is updated");
                    }

                    // Save in the layout settings just in case the setting note is changed
                    // by other PC after this instance is initialized and untill this gadget saves the note.
                    //
                    // e.g.
                    // 1. The gadget is loaded on PC1. Updated. Existing active.
                    // 2. The gadget is loaded on PC2. Not updated. Exiting now.
                    // 3. The gadget is loaded on PC1 again because PC2 updated setting note.
                    //
                    // When the gadget is loaded at 3, board settings and gadget layout may be lost.
                    try
                    {
                        var element = data.Serialize();
                        xmlElement.Add(new XElement(SETTING_NOTE_ELEMENT, element));
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteLine(e);
                    }
                }
            }
        }

        const string SETTING_NOTE_ELEMENT = "SettingNote";

        /// <summary>
        /// Restores a free layout. The board settings come from the settings note, or from the
        /// SettingNote copy in the layout XML if reading the note throws. After the settings are
        /// applied, notes still lacking a card get one at a random point until the board is full.
        /// If the whole restore fails, CreateNoteGadgets lays all notes out in a row and tiles
        /// them.
        /// </summary>
        public void DeserializeEvernoteBoardContentsFreeLayoutMode(XElement xmlElement)
        {
            try
            {
                XDocument board = null;

                try
                {
                    NoteCache settingsNote = this.BoardInfo.NotebookSettingsNote;
                    XElement note = SettingsNote.LoadSettingsNote(settingsNote);
                    board = SettingsNote.BoardSettingsFromSettingsElement(note).First();
                }
                catch (Exception e)
                {
                    ErrorMessage.WriteErrorLog("Failed to read setting note.", null, e);

                    // Try to get settings from the local cache.
                    var element = xmlElement.SelectSingleNode(SETTING_NOTE_ELEMENT);
                    board = new XDocument(
                        element.SelectSingleNode("EvernoteBoardInfo"));
                }

                var b = _board;
                var defaultNoteSize = b.DefaultGadgetSize;

                SettingsNote.UpdateEvernoteBoardFromSetting(_cache, b, this, board, GadgetAddSource.Deserialize);

                // Hidden notes and notes that already got a card from the settings are skipped.
                // Reaching capacity ends the loop.
                foreach (NoteCache note in this.BoardInfo.Notes)
                {
                    try
                    {
                        if (note.Source.BeginsWith("app.SolvimexBulletinBoard.Hidden"))
                        {
                            MyDebug.WriteLine("Hidden note " + note);
                            continue;
                        }

                        if (!_noteGadgets.ContainsKey(note.CacheGuid))
                        {
                            if (!_board.CanAddGadget)
                            {
                                MyDebug.WriteLine("Cannot add gadget");
                                break;
                            }

                            var point = _board.GetRandomAddPoint();
                            AddNoteGadget(note, defaultNoteSize, point, GadgetAddSource.Initialize, false);
                            MyDebug.WriteLine("DeserializeEvernoteBoardContents: Add note " + note);
                        }
                    }
                    catch (Exception exception)
                    {
                        MyDebug.WriteLine(exception);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage.WriteErrorLog("Failed to load settings. initialize", null, e);
                CreateNoteGadgets(_board, this.BoardInfo.Notes);
            }
        }

        /// <summary>
        /// The saved layout mode decides the path. Grid boards rebuild the viewer from the board's
        /// notes and ignore the XML.
        /// </summary>
        public void DeserializeEvernoteBoardContents(XElement xmlElement)
        {
            bool isGridLayout = _info.IsGridLayout;
            if (isGridLayout)
            {
                UpdateGridViewerNotes();
                return;
            }

            DeserializeEvernoteBoardContentsFreeLayoutMode(xmlElement);
        }

        public void SetSize(System.Windows.Size size, ResizeEdge edge)
        {
        }

        /// <summary>
        /// Shared with any other gadget built on the same filter condition, because
        /// FindOrAddEvernoteBoardInfo reuses infos.
        /// </summary>
        private EvernoteBoardInfo _info;

        private EvernoteCache _cache;

        /// <summary>
        /// Null until OnPinned, so members that use it need the gadget to be pinned.
        /// </summary>
        private Board _board = null;

        public Board Board {get {return _board;}}

        #endregion

        #region IGadgetLabel members

        /// <summary>
        /// Falls back to the generic board name while the label has no text.
        /// </summary>
        public string GetLabel()
        {
            if (!string.IsNullOrEmpty(_label.Label))
            {
                return _label.Label;
            }

            return App.GetResourceString("EVERNOTE_BOARD");
        }

        public bool HasLabel()
        {
            return true;
        }

        #endregion

        #region IGadget2 members

        /// <summary>
        /// Reports tooltip and label as handled by this gadget and leaves every other property to
        /// the board.
        /// </summary>
        public GetGadgetPropertyResult GetGadgetProperty(GadgetProperties property)
        {
            if (property == GadgetProperties.HasToolTip)
            {
                return GetGadgetPropertyResult.Handled;
            }
            else if (property == GadgetProperties.HasLabel)
            {
                return GetGadgetPropertyResult.Handled;
            }
            else
            {
                return GetGadgetPropertyResult.NotHandled;
            }
        }

        public ToolTipType ToolTipOpening(ref object customContent)
        {
            return ToolTipType.None;
        }

        #endregion

        #region Load

        /// <summary>
        /// Parses the notebook, search and tag guids the same way as DeserializeBoardInfo and
        /// leaves the comparison to the board info, so two layouts for the same filter map to one
        /// board.
        /// </summary>
        public bool IsEqualCondition(XElement xmlElement)
        {
            string notebookCacheGuid;
            List<string> tagsCacheGuid;
            string searchCacheGuid;

            notebookCacheGuid = xmlElement.ReadElementText(EvernoteBoardGadget.NOTEBOOK_GUID);
            searchCacheGuid = xmlElement.ReadElementText(EvernoteBoardGadget.SEARCH_GUID);

            tagsCacheGuid = null;
            var tagsElement = xmlElement.SelectSingleNode(TAGS_GUID);
            if (null != tagsElement)
            {
                tagsCacheGuid = new List<string>();
                foreach (var tagElement in tagsElement.Elements(TAG_GUID))
                {
                    tagsCacheGuid.Add(tagElement.Value);
                }
            }

            return BoardInfo.IsEqual(_cache, notebookCacheGuid, tagsCacheGuid, searchCacheGuid);
        }

        /// <summary>
        /// Two saved elements match when the strings built from their conditions are equal.
        /// </summary>
        public static bool IsEqualCondition(EvernoteCache cache, XElement xmlElement1, XElement xmlElement2)
        {
            var condition1 = new BoardConditionCompare(cache, xmlElement1);
            var condition2 = new BoardConditionCompare(cache, xmlElement2);

            return condition1.ComparableString() == condition2.ComparableString();
        }

        /// <summary>
        /// Acts only when the saved search reports that its result changed. Result guids are mapped
        /// to cached notes, cards whose notes left the result are removed, and each new note goes
        /// through AddNewNote. Each added note is checked for capacity and the hidden prefix, and
        /// in grid layout the viewer is refreshed.
        /// </summary>
        public void UpdateSearchResult()
        {
            if (null != Search)
            {
                if (Search.UpdateSearchResult())
                {
                    MyDebug.WriteLine("Search updated");

                    List<NoteCache> notes = new List<NoteCache>();
                    foreach (var guid in Search.SearchResult)
                    {
                        notes.Add(_cache.NoteFromGuid(guid));
                    }

                    // Top n notes will be read when the board is pinned.
                    // If initialization is not finished, the notes cannot be detected as already pinned.
                    // The newly added gadgets must be added after now, because the search result may contain the gadgets.

                    // Get new notes and remove unpinned note gadgets.
                    var newNotes = GetNewNotesAndRemoveGadgets(notes);

                    // Add new notes.
                    foreach (var note in newNotes)
                    {
                        AddNewNote(note);
                    }
                }
            }
        }

        #endregion

        #region Serialize settings

        /// <summary>
        /// Board size is truncated to whole pixels, so 1280.6 becomes 1280. Ink is stored only when
        /// the board has strokes. Card layouts are keyed by each note's SerializeGuid, while this
        /// gadget's own layout becomes the label layout. Other gadgets are skipped and per-gadget
        /// failures are only logged.
        /// </summary>
        public BoardSettingNoteData CreateSettingNoteData()
        {
            Board b = _board;

            var data = new BoardSettingNoteData();

            Size boardSize = b.GetBoardSize();
            data.BoardWidth = (int)boardSize.Width;
            data.BoardHeight = (int)boardSize.Height;
            data.BackgroundColor = b.BorderBackgroundResourceName;

            string ink;

            try
            {
                ink = ink = b.InkBoard.EncodeIsf();
                if (!string.IsNullOrEmpty(ink))
                {
                    data.Ink = ink;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            // EvernoteBoardInfo

            var filterCondition = new XElement("Condition");
            BoardSettingNoteData.SeriazlieFilterCondition(filterCondition, this);
            data.EvernoteBoardSettings = filterCondition;

            // Gadgets
            foreach (var gadgetBase in b.GadgetBases.Values)
            {
                try
                {
                    XElement layout = new XElement("Layout");
                    b.SerializeGadgetLayout(layout, gadgetBase);

                    var noteGadget = gadgetBase.Gadget as NoteGadget;
                    if (null != noteGadget)
                    {
                        data.GadgetLayouts.Add(noteGadget.Note.SerializeGuid, layout);
                    }
                    else if (gadgetBase.Gadget is EvernoteBoardGadget)
                    {
                        data.LabelLayout = layout;
                    }
                    else
                    {
                        MyDebug.WriteLine("not NoteGadget nor EvernoteBoardGadget");
                        continue;
                    }
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            return data;
        }

        // Can be called from SettingsNote
        public void UpdateFromSettingNoteData(BoardSettingNoteData data)
        {
            MyDebug.WriteLine("UpdateFromSettingNoteData");
            Board b = _board;

            bool changed = false;

            if (_board.BorderBackgroundResourceName != data.BackgroundColor)
            {
                _board.BorderBackgroundResourceName = data.BackgroundColor;

                // Update brush name variable.
                _board.BrushNameBeforeDeserializeDelayed = null;

                MyDebug.WriteLine("UpdateFromSettingNoteData : BackgroundColor " + _board.BorderBackgroundResourceName);
                changed = true;
            }

            string ink;

            try
            {
                ink = ink = b.InkBoard.EncodeIsf();
                if (!Utility.IsEqual(ink, data.Ink))
                {
                    b.SetInkIsf(data.Ink);
                    MyDebug.WriteLine("UpdateFromSettingNoteData : Ink " + b.InkBoard.Strokes.Count);
                    changed = true;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            // EvernoteBoardInfo

            if(b.DeserializeGadgetLayout(data.LabelLayout, this, Guid.Empty, GadgetAddSource.Initialize))
            {
                MyDebug.WriteLine("UpdateFromSettingNoteData : Label updated");
                changed = true;
            }

            // Gadgets
            foreach (var keyvalue in data.GadgetLayouts)
            {
                string guid = keyvalue.Key;
                XElement layout = keyvalue.Value;

                NoteCache cache;
                if (_cache.TryGetNoteFromeGuid(guid, out cache))
                {
                    NoteGadget gadget;
                    if (_noteGadgets.TryGetValue(cache.CacheGuid, out gadget))
                    {
                        if (b.DeserializeGadgetLayout(
                            layout, gadget, Guid.Empty, GadgetAddSource.Initialize))
                        {
                            MyDebug.WriteLine("UpdateFromSettingNoteData : Gadget updated " + cache);
                            changed = true;
                        }
                    }
                    else
                    {
                        MyDebug.WriteLine("NoteGadget not found");
                    }
                }
                else
                {
                    MyDebug.WriteLine("Note not found");
                }
            }

            if (changed)
            {
                b.OnBoardUpdated();
            }
        }

        #region Grid layout

        /// <summary>
        /// The first call creates the viewer, sizes the host Grid to the board and sets its
        /// margins. Home mode shrinks the bottom margin by the frame's bottom margin: with 5 it
        /// becomes 15. The info is then marked as grid layout. Because IsGridLayout depends on the
        /// viewer existing, this call switches the instance to grid layout for good. Each call then
        /// hands a snapshot of the board's notes to the viewer and marks the preview and capture as
        /// changed.
        /// </summary>
        public void UpdateGridViewerNotes()
        {
            var notes = _info.Notes.ToList();
            if (null == _gridViewer)
            {
                _gridViewer = new NoteGridViewer();
                _gridViewer.Initialize(_board.Main, _cache, _board, GadgetBase.LayoutMode.GridLayout);

                var size = _board.GetBoardSize();
                (_gadgetElement as Grid).Width = size.Width;
                (_gadgetElement as Grid).Height = size.Height;
                
                _gridViewer.Margin = new Thickness(15, 10, 0, 10);

                if (Vega.VegaSettings.IsHome)
                {
                    _gridViewer.Margin = new Thickness(15, 10, 0, 20 - _board.Main.MainFrameMargin.Bottom);
                    MyDebug.WriteLine("Grid layout: VegaHome: Scale [{0}] Margin [{1}]",
                        _board.Main.BoardScale, _gridViewer.Margin);
                }

                (_gadgetElement as Grid).Children.Add(_gridViewer);
                _info.IsGridLayout = true;

                // Scrolling the grid changes what a capture of the board would show, so it marks
                // the capture as stale.
                _gridViewer.scrollNotes.ScrollChanged += (s, e) =>
                {
                    _board.IsCaptureChanged = true;
                };

                MyDebug.WriteLine("UpdateGridViewerNotes: create grid viewer: parent [{0}]",
                    _gridViewer.Parent);
            }

            _board.IsPreviewChanged = true;
            _board.IsCaptureChanged = true;

            _gridViewer.UpdateNotes(notes);
        }

        /// <summary>
        /// There is no setter. The layout becomes grid only when UpdateGridViewerNotes first
        /// creates the viewer, and it never reverts for this instance.
        /// </summary>
        public bool IsGridLayout
        {
            get
            {
                return null != _gridViewer;
            }
        }

        NoteGridViewer _gridViewer = null;
        internal NoteGridViewer NoteGridViewer { get { return _gridViewer; } }

        #endregion

        /// <summary>
        /// Set by the owning main object. It is used to open the search window and to hold the
        /// pending URL drop.
        /// </summary>
        internal EvernoteBoardMain Main
        {
            get;
            set;
        }

        /// <summary>
        /// Accepts note drags only from the same cache. Drags from another board move that board's
        /// selected cards, and drags from a search window carry a list of note guids.
        /// </summary>
        public void DropNotes(System.Windows.DragEventArgs e, Point pt)
        {
            try
            {
                if (_cache == DragNotes.CacheFrom)
                {
                    if (null != DragNotes.BoardFrom)
                    {
                        DropNotesFromBoard(DragNotes.BoardFrom, pt);
                    }
                    else
                    {
                        DropNotesFromSearch(e, pt);
                    }
                }
            }
            catch (Exception exception)
            {
                MyDebug.WriteLine(exception);
            }
        }

        /// <summary>
        /// A single card lands at the drop point. Several cards from a grid board cascade by (20,
        /// 20), and several from a free board keep their saved positions. A note that already has a
        /// card here is only moved. Otherwise pending edits are flushed and the card leaves the
        /// source board. It is added here with its saved state, and the note is reassigned to this
        /// board's notebook and reported as modified.
        /// </summary>
        private void DropNotesFromBoard(Board boardFrom, Point pt)
        {
            var selected = boardFrom.GetSelectedGadgets();
            MyDebug.WriteLine("DropNotesFromBoard Notes [{0}] Point ({1})", 
                selected.Count, pt);

            var copied = new List<NoteCache>();

            foreach (var gadget in selected)
            {
                if (gadget.Gadget is NoteGadget)
                {
                    try
                    {
                        GadgetBase.State state = gadget.SaveState();
                        if (selected.Count == 1)
                        {
                            // Always change position.
                            state.position = pt;
                        }
                        else if (boardFrom.EvernoteBoardGadget.IsGridLayout)
                        {
                            state.position = pt;
                            var d = new Vector(20, 20);
                            pt += d;
                        }

                        var note = ((NoteGadget)gadget.Gadget).Note;
                        MyDebug.WriteLine("Note [{0}] point [{1}]", note.Title, state.position);

                        NoteGadget existingGadget;
                        if (_noteGadgets.TryGetValue(note.CacheGuid, out existingGadget))
                        {
                            // Just change position.
                            var existingGadgetBase = _board.GetGadgetBase(existingGadget.GetFrameworkElement());
                            existingGadgetBase.Position = state.position;
                            MyDebug.WriteLine(" change position " + state.position);
                        }
                        else
                        {
                            var noteGadgetWrapper = ((NoteGadget)gadget.Gadget).INoteGadget as NoteGadgetWrapper;
                            if (null != noteGadgetWrapper)
                            {
                                noteGadgetWrapper.CheckAndUpdateContent();
                            }

                            boardFrom.RemoveGadget(gadget.Gadget, false, false);
                            var added = AddNoteGadget(note, state.size, state.position, GadgetAddSource.Clipping, false);
                            if (null != added)
                            {
                                added.LoadState(state);
                            }

                            note.NotebookCacheGuid = Notebook.CacheGuid;
                            _cache.NoteModified(this, note, false, false);
                        }
                    }
                    catch (Exception exception)
                    {
                        MyDebug.WriteLine(exception);
                    }
                }
            }
            
            if (IsGridLayout)
            {
                UpdateGridViewerNotes();
            }
        }

        /// <summary>
        /// The drag data format "BulletinBoardNoteGadgets" carries note cache guids. Existing cards
        /// move to the drop point. New cards cascade by (20, 20), and their notes move into this
        /// board's notebook.
        /// </summary>
        private void DropNotesFromSearch(System.Windows.DragEventArgs e, Point pt)
        {
            // Convert to note guid
            var notes = (List<string>)e.Data.GetData("BulletinBoardNoteGadgets");
            MyDebug.WriteLine("DropNotesFromSearch Notes [{0}] Point ({1})",
                notes.Count, pt);

            var copied = new List<NoteCache>();
            foreach (var guid in notes)
            { 
                try
                {
                    var note = _cache.NoteFromGuid(guid);
                    MyDebug.WriteLine("Note [{0}] point [{1}]", note.Title, pt);

                    NoteGadget existingGadget;
                    if (_noteGadgets.TryGetValue(note.CacheGuid, out existingGadget))
                    {
                        // Just change position.
                        var existingGadgetBase = _board.GetGadgetBase(existingGadget.GetFrameworkElement());
                        existingGadgetBase.Position = pt;
                        MyDebug.WriteLine(" change position " + pt);
                    }
                    else
                    {
                        AddNoteGadget(note, _board.DefaultGadgetSize, pt, GadgetAddSource.Clipping, false);

                        note.NotebookCacheGuid = Notebook.CacheGuid;
                        _cache.NoteModified(this, note, false, false);

                        var d = new Vector(20, 20);
                        pt += d;
                    }
                }
                catch (Exception exception)
                {
                    MyDebug.WriteLine(exception);
                }
            }

            if (IsGridLayout)
            {
                UpdateGridViewerNotes();
            }
        }

        /// <summary>
        /// Returns null in free layout, where selection is read from the board instead.
        /// </summary>
        public List<GadgetBase> GetGridSelectedGadgets()
        {
            if (null != _gridViewer)
            {
                return _gridViewer.GetSelectedGadgets();
            }
            return null;
        }

        /// <summary>
        /// Every selected gadget is read as a NoteGadget, so this is meant for boards whose
        /// selection holds only note cards.
        /// </summary>
        public List<string> GetSelectedNoteGuids()
        {
            List<GadgetBase> gadgets = _board.GetSelectedGadgets();
            List<string> notes = new List<string>();
            foreach (var gadget in gadgets)
            {
                var noteGadget = gadget.Gadget as NoteGadget;
                notes.Add(noteGadget.Note.CacheGuid);
            }

            return notes;
        }

        /// <summary>
        /// Deleting a notebook board deletes its notebook through the cache. Tag and search boards
        /// delete nothing.
        /// </summary>
        public void OnDeleteBoard()
        {
            MyDebug.WriteLine("OnDeleteBoard " + Notebook);
            if (null != Notebook)
            {
                _cache.DeleteNotebook(this, Notebook);
            }
        }

        /// <summary>
        /// Gives every visible matching note without a card a default-size card at a random point.
        /// Once the board is full, each remaining note is only logged; the loop does not stop
        /// early. Failures for one note do not stop the rest.
        /// </summary>
        public void AddNotAddedNotes()
        {
            MyDebug.WriteLine("AddNotAddedNotes: notes [{0}] gadgets [{1}]",
                BoardInfo.Notes.Count(), this._board.GadgetBases.Count);

            var defaultNoteSize = _board.DefaultGadgetSize;
            foreach (NoteCache note in this.BoardInfo.Notes)
            {
                if (!note.Source.BeginsWith("app.SolvimexBulletinBoard.Hidden")
                    && !this.NoteGadgets.ContainsKey(note.CacheGuid))
                {
                    try
                    {
                        if (_board.CanAddGadget)
                        {
                            MyDebug.WriteLine("AddNotAddedNotes: add new gadget " + note.Title);
                            AddNoteGadget(note, defaultNoteSize, _board.GetRandomAddPoint(), GadgetAddSource.Initialize, false);
                        }
                        else
                        {
                            MyDebug.WriteLine("Cannot add gadget");
                        }
                    }
                    catch (Exception exception)
                    {
                        MyDebug.WriteLine(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Only the grid viewer keeps its own selection, so free layout has nothing to clear here.
        /// </summary>
        public void DeselectItem()
        {
            if (null != _gridViewer)
            {
                _gridViewer.DeselectItem();
            }
        }
        #endregion
    }
}
