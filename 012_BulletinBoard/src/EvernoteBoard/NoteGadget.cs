/*
 * Wraps one Evernote note as a board gadget. It picks a type-specific INoteGadget from the note's
 * content and source, hosts that gadget's element in its own Grid, and passes most IGadget,
 * preview, menu, drag and edit calls through to it. A gadget is built in one of two ways: from a
 * note, where the type is detected by parsing its ENML, or from saved XML, where the stored type
 * is used and the note is found by cache GUID. OnPinned must run before OnAdded, NoteUpdated or
 * ThumbnailUpdated, because each of these notifies the stored board. NoteGadgetFactory only
 * restores saved gadgets, using a static cache set by the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Specialized;
using Evernote.EDAM.Type;
using EvernoteLib;
using BulletinBoard;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
    class NoteGadget : IGadget, IGadget2, IPreviewable, IGadgetContextMenu, IGadgetDragDrop, IGadgetInternal, IGadgetKeyboardEdittable
    {
        /// <summary>
        /// The kind of note display, chosen by GetNoteType. It is saved as its int value under
        /// NOTE_TYPE, so the order of these members matters for saved boards.
        /// </summary>
        public enum NoteType
        {
            Normal,
            SingleFile,
            RichText,
            ToDo,
        }

        public static PreviewSize PreviewSize = new PreviewSize(0, 0);

        /// <summary>
        /// Names of the XML elements that Serialize writes and Deserialize reads.
        /// </summary>
        public const string CACHE_GUID = "CacheGuid";
        public const string NOTE_TYPE = "NoteType";

        /// <summary>
        /// Returned by both the gadget and NoteGadgetFactory, so saved gadgets are matched back to
        /// the factory.
        /// </summary>
        public const string CLASS_NAME =
            "BulletinBoard.EvernoteBoard.NoteGadget";

        /// <summary>
        /// True for a gadget that is not yet backed by a note. OnAdded calls InitializeNew once and
        /// then clears it.
        /// </summary>
        bool _createNew;
        /// <summary>
        /// The type the current _noteGadget was built for. NoteUpdated compares it with a freshly
        /// detected type to decide whether to rebuild.
        /// </summary>
        NoteType _noteType = NoteType.Normal;


        IGadgetStorage _storage;

        IBulletinBoard _board;
        /// <summary>
        /// The outer element handed to the board. Its only child is the element of _noteGadget,
        /// which SetNoteGadget replaces.
        /// </summary>
        Grid _gadgetElement = new Grid();
        EvernoteLib.EvernoteCache _cache;
        /// <summary>
        /// The type-specific implementation that almost every member below delegates to.
        /// </summary>
        INoteGadget _noteGadget;

        EvernoteBoardGadget _evernoteBoardGadget;

        MenuItem _menuProperties;
        MenuItem _menuOpenSourceUrl;
        MenuItem _menuEdit;

        /// <summary>
        /// Remembered so that NoteUpdated can reapply it after rebuilding _noteGadget.
        /// </summary>
        bool _isEdittable = true;

        #region Create

        public NoteGadget(EvernoteLib.EvernoteCache cache, bool createNew)
        {
            _cache = cache;
            _createNew = createNew;
        }

        public NoteCache Note
        {
            get { return _noteGadget.Note; }
        }

        public INoteGadget INoteGadget
        {
            get
            {
                return _noteGadget;
            }
        }

        /// <summary>
        /// Parses the note's content to find its type, then builds and installs the matching inner
        /// gadget at the given size.
        /// </summary>
        public static void InitializeFromNote(NoteGadget gadget, 
            EvernoteLib.EvernoteCache cache, EvernoteLib.NoteCache note,
            IGadgetStorage storage, Size size)
        {
            var type = GetNoteType(note);
            MyDebug.WriteLine("InitializeNoteGadget: NoteType [{0}]", type);
            InitializeFromNoteType(gadget, cache, note, storage, size, type);
        }

        public static void InitializeFromNoteType(NoteGadget gadget, 
            EvernoteLib.EvernoteCache cache, EvernoteLib.NoteCache note,
            IGadgetStorage storage, Size size, NoteType type)
        {
            // Order matters here: the inner gadget is created and initialised before SetNoteGadget
            // swaps its element into the Grid.
            INoteGadget noteGadget = CreateNoteGadgetFromType(gadget, cache, note, type);
            noteGadget.InitializeFromNote(cache, note, storage, size.Width, size.Height);

            gadget.SetNoteGadget(noteGadget, storage, type);
        }

        public static INoteGadget CreateNoteGadgetFromType(NoteGadget gadget, EvernoteLib.EvernoteCache cache, EvernoteLib.NoteCache note, NoteType type)
        {
            INoteGadget noteGadget = null;

            if (type == NoteType.SingleFile)
            {
                noteGadget = new FileNoteGadget(gadget);
            }
            else if (type == NoteType.RichText && Utility.BeginsWith(note.Source, "app.SolvimexBulletinBoard.PinIt"))
            {
                noteGadget = new TextNoteGadgetWrapper();
            }
            else if (type == NoteType.ToDo && Utility.BeginsWith(note.Source, "app.SolvimexBulletinBoard.ToDoList"))
            {
                noteGadget = new ToDoGadgetWrapper();
            }
            else
            {
                noteGadget = new NormalNoteGadget();
            }
            return noteGadget;
        }

        /// <summary>
        /// Replaces whatever element the Grid held with the new inner gadget's element, and records
        /// the storage and type that Serialize and NoteUpdated use later.
        /// </summary>
        public void SetNoteGadget(INoteGadget noteGadget, IGadgetStorage storage, NoteType type)
        {
            _noteGadget = noteGadget;
            _storage = storage;

            _gadgetElement.Children.Clear();
            _gadgetElement.Children.Add(_noteGadget.GetFrameworkElement());

            _noteType = type;
        }

        #endregion

        #region Deserialize


        /// <summary>
        /// Restores a gadget from XML. It looks the note up by the saved GUID, and a missing GUID
        /// reads as an empty string. When NOTE_TYPE is present and non-negative, it rebuilds that
        /// type and lets the inner gadget read its own state. Otherwise it reads -1, detects the
        /// type from the note content and initialises afresh. The size is applied last in both
        /// cases.
        /// </summary>
        public static NoteGadget Deserialize(EvernoteLib.EvernoteCache cache,
            XElement xmlElement,
            IGadgetStorage storage,
            double width, double height)
        {
            string guid = XmlHelper.ReadElementText(xmlElement, CACHE_GUID, "");
            
            var note = cache.NoteFromGuid(guid);

            var gadget = new NoteGadget(cache, false);

            int intNoteType = XmlHelper.ReadElementInt(xmlElement, NOTE_TYPE, -1);
            if (0 <= intNoteType)
            {
                INoteGadget noteGadget = CreateNoteGadgetFromType(gadget, cache, note, (NoteType)intNoteType);
                noteGadget.Deserialize(cache, note, xmlElement, storage, width, height);
                gadget.SetNoteGadget(noteGadget, storage, (NoteType)intNoteType);
            }
            else
            {
                // for old file
                MyDebug.WriteLine("Failed to deserialize NoteType");
                InitializeFromNote(gadget,  cache, note, storage, new Size(width, height));
            }


            // Applied after the inner gadget exists, because SetSize first lets _noteGadget adjust
            // the size.
            gadget.SetSize(new Size(width, height), ResizeEdge.None);

            return gadget;
        }

        public static string GetNoteGuidFromXml(XElement xmlElement)
        {
            string guid = XmlHelper.ReadElementText(xmlElement, CACHE_GUID, "");
            
            return guid;
        }
        #endregion


        public string CacheGuid
        {
            get
            {
                return _noteGadget.Note.CacheGuid;
            }
        }


        /// <summary>
        /// Reacts to a note changing in the cache. Changes raised by this gadget or its inner
        /// gadget are ignored. If the freshly detected type is unchanged and the inner gadget
        /// allows it, the gadget updates in place. If the type differs and the content changed, a
        /// new inner gadget is built, pinned, given the editable flag and resized to the old size.
        /// Otherwise only the note is passed on. The board is notified in every case except the
        /// self-raised one.
        /// </summary>
        public void NoteUpdated(object sender, EvernoteCache.NoteChangedEventArg arg)
        {
            if (sender == this || sender == _noteGadget)
            {
                MyDebug.WriteLine("NoteUpdated: self");
                return;
            }

            NoteCache noteCache = arg.Note;

            // The type is re-detected from the note held by the inner gadget, which means the
            // content file is parsed again.
            var type = GetNoteType(_noteGadget.Note);
            MyDebug.WriteLine("NoteUpdated: Type [{0}] -> [{1}] content changed [{2}]", _noteType, type, arg.IsContentChanged);

            // Taken before any update, so the gadget keeps its on-board size through a rebuild.
            var oldSize = GetSize();

            if (_noteType == type && _noteGadget.CanUpdateContent())
            {
                _noteGadget.UpdateNote(noteCache, arg.IsContentChanged);

                var newElement = _noteGadget.GetFrameworkElement();
                // UpdateNote may replace the inner element. If it does, the new element is
                // re-hosted in the Grid.
                if (!_gadgetElement.Children.Contains(newElement))
                {
                    MyDebug.WriteLine("NoteUpdated: Gadget element changed after UpdateNote");
                    SetSize(oldSize);
                    _gadgetElement.Children.Clear();
                    _gadgetElement.Children.Add(_noteGadget.GetFrameworkElement());
                }
            }
            else if (arg.IsContentChanged)
            {
                InitializeFromNoteType(this, _cache, noteCache, _storage, oldSize, type);

                // A freshly built inner gadget has no board yet, so it is pinned to the current
                // one, and the editable state is restored.
                _noteGadget.OnPinned(_board);

                SetEditable(_isEdittable);

                SetSize(oldSize);
            }
            else
            {
                _noteGadget.UpdateNote(noteCache, arg.IsContentChanged);
            }

            _board.OnGadgetUpdated(this);
        }

        public void ThumbnailUpdated(string path)
        {
            _noteGadget.ThumbnailUpdated(path);
            _board.OnGadgetUpdated(this);
        }

        public override string ToString()
        {
            if (_noteGadget != null && _noteGadget.Note != null)
            {
                return "NoteGadget [" + _noteGadget.Note.Note.Title + "]";
            }
            return "NoteGadget";
        }

        /// <summary>
        /// Local names of ENML elements that still count as plain rich text. Any other element,
        /// including en-media, rules out RichText.
        /// </summary>
        static readonly string[] TEXT_NOTE_ELEMENTS = new string[]
        {
            "p",
            "font",
            "b",
            "u",
            "i",
            "br",
            "span",
            "strong",
            "em",
            "div",
        };

        static NoteType GetNoteType(NoteCache note)
		{
			if (note.IsInkNote)
			{
				MyDebug.WriteLine("Ink note");
				return NoteType.Normal;
			}

			// Loads the whole content file from disk.
			var document = XDocument.Load(note.ContentPath);

			var elementNote = XmlHelper.SelectSingleNode(document, "en-note");

			if (ToDoGadgetWrapper.IsToDoNote(elementNote))
			{
				MyDebug.WriteLine("GetNoteType: type [{0}]", NoteType.ToDo);
				return NoteType.ToDo;
			}

			bool onlyMedia = true;
			bool onlyText = true;

			int mediaCount = 0;
			NoteType ret = NoteType.Normal;
			// Trace of <div><en-media/></div>. After the div there is no media and only text tags,
			// giving RichText. After the en-media the count is 1 and there is still no text node,
			// giving SingleFile. In <en-media/>text, the text node clears onlyMedia, so the scan
			// returns Normal.
			foreach (var node in elementNote.DescendantNodes())
			{
				var element = node as XElement;
				if (element != null)
				{
					if (XmlHelper.IsNameEqual(element, "en-media"))
					{
						++mediaCount;
					}

					if (onlyText)
					{
						if (!Array.Exists(TEXT_NOTE_ELEMENTS, s => Utility.IsEqualIgnoreCase(s, element.Name.LocalName)))
						{
							onlyText = false;
						}
					}
				}
				else if (node is XText)
				{
					// A text node anywhere means the note is no longer a bare file. Text does not
					// clear onlyText.
					onlyMedia = false;
				}

				if (onlyMedia && mediaCount == 1)
				{
					ret = NoteType.SingleFile;
				}
				else if (onlyText && mediaCount == 0)
				{
					ret = NoteType.RichText;
				}
				else
				{
					ret = NoteType.Normal;
					MyDebug.WriteLine("GetNoteType: type [{0}] onlyMedia [{1}] mediaCount [{2}]", ret, onlyMedia, mediaCount);
					return ret;
				}
			}
			MyDebug.WriteLine("GetNoteType: type [{0}] onlyMedia [{1}] mediaCount [{2}]", ret, onlyMedia, mediaCount);
			return ret;
		}

        #region IGadget members

        public string GetDescription()
        {
            if (_noteGadget.Note != null)
            {
                return _noteGadget.Note.Title;
            }
            return string.Empty;
        }

        public FrameworkElement GetFrameworkElement()
        {
            return _gadgetElement;
        }

        public string GetGadgetClassName()
        {
            return CLASS_NAME;
        }

        // Size of element
        public Size GetSize()
        {
            Size ret = _gadgetElement.GetSafeSize();

            if (ret.Width == 0 || ret.Height == 0)
            {
                ret = _noteGadget.GetFrameworkElement().GetSafeSize();
            }

            if (_noteGadget is IGadget)
            {
                Size sizeGadget = ((IGadget)_noteGadget).GetSize();
                if (0 != sizeGadget.Width && 0 != sizeGadget.Height)
                {
                    ret = sizeGadget;
                }

            }
            return ret;
        }

        public string GetTooltipText()
        {
            return _noteGadget.GetTooltipText();
        }

        public bool HasTooltip()
        {
            if (_noteGadget is IGadget)
            {
                return ((IGadget)_noteGadget).HasTooltip();
            }
            // Inner gadgets that are not IGadget show a tooltip only when the Evernote note has a
            // non-empty title.
            return (!string.IsNullOrEmpty(_noteGadget.Note.Note.Title));
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            // Inner gadgets that do not implement IGadget are draggable anywhere.
            return (_noteGadget is IGadget) ? ((IGadget)_noteGadget).IsDraggable(pointOnGadget) : true;
        }

        public bool IsHeightResizable()
        {
            return _noteGadget.IsHeightResizable();
        }

        public ResizeType IsResizable()
        {
            return _noteGadget.IsResizable();
        }

        public bool IsRotatable()
        {
            return _noteGadget.IsRotatable();
        }

        public bool IsSerializable()
        {
            return true;
        }

        public bool IsWidthResizable()
        {
            return _noteGadget.IsWidthResizable();
        }

        public void OnDestroy()
        {
            if (_noteGadget is IGadget)
            {
                ((IGadget)_noteGadget).OnDestroy();
            }
        }

        public void OnDoubleClick(Point pointOnGadget)
        {
            _noteGadget.OnDoubleClick(pointOnGadget);
        }

        // Called when gadget is added to BulletinBoard
        public void OnPinned(IBulletinBoard board)
        {
            _board = board;

            _noteGadget.OnPinned(_board);
        }

        // Called when gadget is deleted from BulletinBoard
        public void OnUnpinned()
        {
            if (_noteGadget is IGadget)
            {
                ((IGadget)_noteGadget).OnUnpinned();
            }
        }

        // Save your gadget
        public void Serialize(XElement xmlElement, IGadgetStorage storage)
        {
            // Writes the note's SerializeGuid, which Deserialize later passes to NoteFromGuid. The
            // type follows, then the inner gadget adds its own elements to the same XML element.
            XmlHelper.WriteElement(xmlElement, CACHE_GUID, _noteGadget.Note.SerializeGuid);

            XmlHelper.WriteElement(xmlElement, NOTE_TYPE, (int)_noteType);

            _noteGadget.Serialize(xmlElement, storage);
        }


        // set size of element
        public void SetSize(Size size, ResizeEdge edge = ResizeEdge.None)
        {
            _noteGadget.OnSetSize(ref size, edge);

            if (_noteGadget is IGadget)
            {
                ((IGadget)_noteGadget).SetSize(size, edge);
            }

            // resize grid after element size is updated
            this._gadgetElement.Width = size.Width;
            this._gadgetElement.Height = size.Height;
        }

        /// <summary>
        /// Sizes only the outer Grid, without consulting the inner gadget.
        /// </summary>
        public void SetElementSize(Size size)
        {
            this._gadgetElement.Width = size.Width;
            this._gadgetElement.Height = size.Height;
        }

        public GetGadgetPropertyResult GetGadgetProperty(GadgetProperties property)
        {
            // Only the width, height and preview-content properties report Implemented. Every
            // other property, listed or not, reports NotImplemented.
            switch (property)
            {
                case GadgetProperties.IsWidthResizable:
                    return GetGadgetPropertyResult.Implemented;
                case GadgetProperties.IsHeightResizable:
                    return GetGadgetPropertyResult.Implemented;
                case GadgetProperties.PreviewableContent:
                    return GetGadgetPropertyResult.Implemented;
                case GadgetProperties.HasDragDropExtension:
                case GadgetProperties.Resizable:
                case GadgetProperties.Rotatable:
                case GadgetProperties.Draggable:
                case GadgetProperties.Replicatable:
                case GadgetProperties.UrlFollowable:
                case GadgetProperties.ContextMenu:
                case GadgetProperties.GenericMoniker:
                default:
                    return GetGadgetPropertyResult.NotImplemented;
            }
        }
        #endregion

        #region IGadget2 members

        public ToolTipType ToolTipOpening(ref object customContent)
        {
            var type = _noteGadget.ToolTipOpening(ref customContent);
            MyDebug.WriteLine("Notegadget: ToolTipOpening [{0}] [{1}]", type, Note);
            return type;
        }

        #endregion

        #region IPreviewable members

        /// <summary>
        /// Returns null unless the inner gadget is previewable. Otherwise the gadget and element in
        /// the result are replaced with this outer gadget and its Grid.
        /// </summary>
        public PreviewParam GetPreviewParam()
        {
            if (_noteGadget is IPreviewable)
            {
                var param = ((IPreviewable)_noteGadget).GetPreviewParam();

                param.Gadget = this;
                param.Element = GetFrameworkElement();
                return param;
            }

            return null;
        }

        public System.Windows.Media.ImageSource GetIconImageSource()
        {
            if (_noteGadget is IPreviewable)
            {
                return ((IPreviewable)_noteGadget).GetIconImageSource();
            }
            return null;
        }

        #endregion

        /// <summary>
        /// For a gadget made with createNew, this creates the note in the board's new-note
        /// notebook, then clears the flag so it happens only once. _board must already be set by
        /// OnPinned.
        /// </summary>
        public void OnAdded(EvernoteBoardGadget evernoteBoardGadget)
        {
            _evernoteBoardGadget = evernoteBoardGadget;

            if (_createNew)
            {
                this._noteGadget.InitializeNew(evernoteBoardGadget, _cache, _evernoteBoardGadget.NewNoteNotebookCacheGuid);

                _createNew = false;

                _board.OnGadgetUpdated(this);
            }
        }

        #region IGadgetContextMenu

        /// <summary>
        /// The inner gadget's own items come first, then Edit, Properties and Open source URL. The
        /// three menu items are created again on every call and kept in fields.
        /// OnGadgetContextMenuOpening toggles their visibility, so it must not run before this
        /// method.
        /// </summary>
        public object[] GetCustomMenuItems()
        {
            var list = new List<object>();

            if (_noteGadget is IGadgetContextMenu)
            {
                var gadget = (IGadgetContextMenu)_noteGadget;
                if (gadget.HasCustomMenuItems())
                {
                    object[] objects = gadget.GetCustomMenuItems();

                    list.AddRange(objects);
                }
            }

            _menuEdit = new MenuItem();
            _menuEdit.Header = App.GetResourceString("EVERNOTE_MENU_EDIT");
            _menuEdit.Click += new RoutedEventHandler(menuEdit_Click);

            _menuProperties = new MenuItem();
            _menuProperties.Header = App.GetResourceString("EVERNOTE_MENU_PROPERTIES");
            _menuProperties.Click += new RoutedEventHandler(menuProperties_Click);

            _menuOpenSourceUrl = new MenuItem();
            _menuOpenSourceUrl.Header = App.GetResourceString("EVERNOTE_MENU_URL");
            _menuOpenSourceUrl.Click += new RoutedEventHandler(menuOpenSourceUrl_Click);

            list.Add(_menuEdit);
            list.Add(_menuProperties);
            list.Add(_menuOpenSourceUrl);

            return list.ToArray();
        }

        void menuEdit_Click(object sender, RoutedEventArgs e)
        {
            EvernoteBoardCommon.EditNote(_cache, _noteGadget.Note);
        }

        void menuOpenSourceUrl_Click(object sender, RoutedEventArgs e)
        {
            EvernoteBoardCommon.OpenSourceURL(_noteGadget.Note);
        }

        void menuProperties_Click(object sender, RoutedEventArgs e)
        {
            // Lets a NoteGadgetWrapper run CheckAndUpdateContent before the property window opens
            // on the note.
            var gadget = _noteGadget as NoteGadgetWrapper;
            if (gadget != null)
            {
                gadget.CheckAndUpdateContent();
            }

            var propertyWindow = new NotePropertyWindow(_cache, _noteGadget.Note);

            propertyWindow.ShowWindow();
        }

        public bool HasCustomMenuItems()
        {
            return true;
        }

        public bool HasSettingsMenu()
        {
            return (_noteGadget is IGadgetContextMenu) ? ((IGadgetContextMenu)_noteGadget).HasSettingsMenu() : false;
        }

        /// <summary>
        /// Open source URL is shown only when the note has attributes whose SourceURL is non-empty
        /// and passes Utility.IsUrl. Edit is shown only for NormalNoteGadget. The inner gadget then
        /// gets its own chance to adjust the menu.
        /// </summary>
        public void OnGadgetContextMenuOpening(ContextMenuEventArgs e, ContextMenu contextMenu)
        {
            if (_noteGadget.Note.Note.Attributes != null
                && !string.IsNullOrEmpty(_noteGadget.Note.Note.Attributes.SourceURL)
                && Utility.IsUrl(_noteGadget.Note.Note.Attributes.SourceURL))
            {
                _menuOpenSourceUrl.Visibility = Visibility.Visible;
            }
            else
            {
                _menuOpenSourceUrl.Visibility = Visibility.Collapsed;
            }

            if (_noteGadget is NormalNoteGadget)
            {
                _menuEdit.Visibility = Visibility.Visible;
            }
            else
            {
                _menuEdit.Visibility = Visibility.Collapsed;
            }

            if (_noteGadget is IGadgetContextMenu)
            {
                ((IGadgetContextMenu)_noteGadget).OnGadgetContextMenuOpening(e, contextMenu);
            }
        }

        public void OnSettingMenuClicked()
        {
            if (_noteGadget is IGadgetContextMenu)
            {
                ((IGadgetContextMenu)_noteGadget).OnSettingMenuClicked();
            }
        }

        public bool SuppressDefaultContextMenu()
        {
            return (_noteGadget is IGadgetContextMenu) ? ((IGadgetContextMenu)_noteGadget).SuppressDefaultContextMenu() : false;
        
        }
        #endregion

        #region IGadgetDragDrop
        public bool CanDrag()
        {
            return true;
        }

        /// <summary>
        /// Collects the file-backed inner gadgets from this gadget and from any other selected
        /// NoteGadgets. Their files become a file drop list, and only copying is allowed. Selected
        /// gadgets of other classes are skipped.
        /// </summary>
        public void GetDragDropDataObject(List<IGadget> otherSelectedGadgets, ref object dataObject, ref int allowedEffects)
        {
            var data = new DataObject();

            var gadgets = new List<FileNoteGadget>();
            var noteGadgets = new List<NoteGadget>();

            if (_noteGadget is FileNoteGadget)
            {
                gadgets.Add((FileNoteGadget)_noteGadget);
            }

            noteGadgets.Add(this);

            foreach (var gadget in otherSelectedGadgets)
            {
                var g = gadget as NoteGadget;
                if (g != null)
                {
                    noteGadgets.Add(g);

                    if (g._noteGadget is FileNoteGadget)
                    {
                        gadgets.Add((FileNoteGadget)g._noteGadget);
                    }
                }
            }
            
            GetFileNoteGadgetsDragDropDataObject(gadgets, ref data);

            dataObject = data;
            allowedEffects = (int)DragDropEffects.Copy;
        }

        /// <summary>
        /// Each file gadget contributes the copy path of its note's first resource. The drop list
        /// is attached only when at least one path was collected.
        /// </summary>
        void GetFileNoteGadgetsDragDropDataObject(List<FileNoteGadget> fileGadgets, ref DataObject dataObject)
        {
            MyDebug.WriteLine("GetFileNoteGadgetsDragDropDataObject [{0}]", fileGadgets.Count);

            var fileDropList = new System.Collections.Specialized.StringCollection();
            foreach (var gadget in fileGadgets)
            {
                string path = gadget.Note.FirstResource.GetOrCreateCopyPath();
                fileDropList.Add(path);
                MyDebug.WriteLine("Path [{0}]", path);
            }
            
            if (0 < fileDropList.Count)
            {
                dataObject.SetFileDropList(fileDropList);
            }
        }

        #endregion

        public bool IsBottomMost()
        {
            return false;
        }

        #region IGadgetInternal members

        /// <summary>
        /// Stores the flag even when nothing else can receive it, so NoteUpdated can reapply it. It
        /// is forwarded only when the inner gadget is a NoteGadgetWrapper whose wrapped gadget
        /// implements IGadgetInternal.
        /// </summary>
        public void SetEditable(bool editable)
        {
            _isEdittable = editable;

            if (_noteGadget is NoteGadgetWrapper)
            {
                var gadget = ((NoteGadgetWrapper)_noteGadget).Gadget;
                if (gadget is IGadgetInternal)
                {
                    ((IGadgetInternal)gadget).SetEditable(editable);
                }
            }
        }

        #endregion

        /// <summary>
        /// Keyboard editing is available only when the inner gadget implements
        /// IGadgetKeyboardEdittable. The enter and leave calls below do nothing otherwise.
        /// </summary>
        public bool IsKeyboardEdittable(Point pointOnGadget)
        {
            var gadget = _noteGadget as IGadgetKeyboardEdittable;
            return gadget != null && gadget.IsKeyboardEdittable(pointOnGadget);
        }

        public void OnEnterEditMode(
            System.Windows.Window editWindow, 
            Grid editGrid, Canvas optionCanvas)
        {
            var gadget = _noteGadget as IGadgetKeyboardEdittable;
            if (gadget != null)
            {
                MyDebug.WriteLine("OnEnterEditMode");
                gadget.OnEnterEditMode(editWindow, editGrid, optionCanvas);
            }
        }

        public void OnLeaveEditMode(
            System.Windows.Window editWindow,
            Grid editGrid, Canvas optionCanvas)
        {
            var gadget = _noteGadget as IGadgetKeyboardEdittable;
            if (gadget != null)
            {
                MyDebug.WriteLine("OnLeaveEditMode");
                gadget.OnLeaveEditMode(editWindow, editGrid, optionCanvas);
            }
        }
    }

    /// <summary>
    /// Restores NoteGadgets from saved XML only. Creating a gadget, a display name or a toolbox
    /// image throws NotSupportedException.
    /// </summary>
    class NoteGadgetFactory : IGadgetFactory
    {
        /// <summary>
        /// The cache of the Evernote board being loaded or shown: each EvernoteBoardGadget sets it
        /// when it is made and when its board is selected. Deserialize asserts it.
        /// </summary>
        public static EvernoteLib.EvernoteCache CurrentEvernoteCache { get; set; }

        public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
        {
            System.Diagnostics.Debug.Fail("Not supported");
            throw new NotSupportedException();
        }

        public IGadget Deserialize(System.Xml.Linq.XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            MyDebug.Assert(null != CurrentEvernoteCache);
            return NoteGadget.Deserialize(CurrentEvernoteCache, xmlElement, storage, width, height);
        }

        public string GetDisplayName()
        {
            throw new NotSupportedException();
        }

        public string GetGadgetClassName()
        {
            return NoteGadget.CLASS_NAME;
        }

        public System.Windows.FrameworkElement GetGadgetImage()
        {
            throw new NotSupportedException();
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(IBulletinBoard board)
        {
        }

        public bool IsUnpinnable()
        {
            return true;
        }
    }
}
