using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Interop;
using BulletinBoard.Gadget;
using EvernoteLib;
using System.Windows.Documents;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// Subclasses supply the note/settings conversion, the factory, the class name and the note
    /// source; nearly everything else is forwarded to _gadget, so _gadget must be set before any
    /// forwarding member is called.
    /// </summary>
    internal abstract class NoteGadgetWrapper : IGadget, IGadgetContextMenu, IGadgetKeyboardEdittable, INoteGadget
    {
        protected IGadget _gadget;
        protected EvernoteCache _cache;
        protected IBulletinBoard _board;
        protected IGadgetStorage _storage;
        protected NoteCache _note;
        /// <summary>
        /// Text form of the GadgetSettings element at the last sync with the note;
        /// CheckAndUpdateContent compares against it to decide whether the note needs rewriting.
        /// </summary>
        protected string _originalSettings;

        public string GetDescription()
        {
            return _gadget.GetDescription();
        }
        
        public FrameworkElement GetFrameworkElement()
        {
            return _gadget.GetFrameworkElement();
        }

        /// <summary>
        /// Returns the wrapper's class name rather than the inner gadget's, so the gadget is
        /// recorded as the note-bound kind (for example EvernoteToDoGadget).
        /// </summary>
        public string GetGadgetClassName()
        {
            return GetNoteGadgetWrapperClassName();
        }

        protected abstract string GetNoteGadgetWrapperClassName();

        public Size GetSize()
        {
            return _gadget.GetSize();
        }

        public string GetTooltipText()
        {
            // Built from the cache and note, not from the inner gadget, so it needs _cache and
            // _note to be set by one of the initialize calls.
            return NotePreviewHeader.GetNoteTooltipString(_cache, _note, null);
        }

        public abstract string GetDefaultNoteTitle();
        public abstract XElement NoteContentToGadgetSettings(XElement ennote);
        public abstract XElement GadgetSettingsToNoteContent(XElement xmlElement);
        protected abstract IGadgetFactory GetFactory();
        public abstract string GetNoteSource();

        public bool HasTooltip()
        {
            return true;
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            return _gadget.IsDraggable(pointOnGadget);
        }

        public bool IsHeightResizable()
        {
            return _gadget.IsHeightResizable();
        }

        public ResizeType IsResizable()
        {
            return _gadget.IsResizable();
        }

        public bool IsRotatable()
        {
            return _gadget.IsRotatable();
        }

        public bool IsSerializable()
        {
            return _gadget.IsSerializable();
        }

        public bool IsWidthResizable()
        {
            return _gadget.IsWidthResizable();
        }

        public void OnDestroy()
        {
            _gadget.OnDestroy();
        }

        public void OnDoubleClick(Point pointOnGadget)
        {
            _gadget.OnDoubleClick(pointOnGadget);
        }

        public void OnPinned(IBulletinBoard board)
        {
            // The board is stored before the call is forwarded.
            _board = board;
            _gadget.OnPinned(board);
        }

        public void OnUnpinned()
        {
            _gadget.OnUnpinned();
        }

        /// <summary>
        /// Writes the inner gadget's own settings, which is the same format Deserialize later hands
        /// to the factory.
        /// </summary>
        public void Serialize(XElement xmlElement, IGadgetStorage storage)
        {
            _gadget.Serialize(xmlElement, storage);
        }

        /// <summary>
        /// Serializes without storage, compares the text with the baseline, and on a difference
        /// converts the settings to en-note content and pushes it into the note. The baseline is
        /// then moved forward so that repeated calls with no edits do nothing.
        /// </summary>
        public void CheckAndUpdateContent()
        {

            var xmlElement = GetGadgetSettings(_gadget, null);
            string newSettings = xmlElement.WriteToString();
            MyDebug.WriteLine("Serialize: change [{0}]\n--From\n{1}\n--To\n{2}\n---", newSettings != _originalSettings, _originalSettings, newSettings);
            if (newSettings != _originalSettings)
            {
                var newContent = GadgetSettingsToNoteContent(xmlElement);
                var newContentStr = newContent.WriteToString();
                MyDebug.WriteLine("Serialie: Setting changed: content [{0}]", newContentStr);
                _note.UpdateContent(this, newContentStr, false, true);
                // Updated only after UpdateContent returns, so if that call throws, the old
                // baseline stays and the next check tries again.
                _originalSettings = newSettings;
            }
        }

        public void SetSize(Size size, ResizeEdge edge)
        {
            _gadget.SetSize(size, edge);
        }

        /// <summary>
        /// Reads the note's content file from disk, takes its en-note element, converts it to
        /// settings through the subclass, and lets the factory build the gadget at the given width
        /// and height. The baseline is taken from the built gadget, not from the note, so values
        /// the gadget normalizes on load do not count as a change.
        /// </summary>
        public void InitializeFromNote(EvernoteCache cache, NoteCache note, IGadgetStorage storage, double width, double height)
        {
            _cache = cache;
            _note = note;
            _storage = storage;
            XDocument xdoc = XDocument.Load(note.ContentPath);
            var ennote = xdoc.SelectSingleNode("en-note");
            var xmlElement = NoteContentToGadgetSettings(ennote);
            var gadget = GetFactory().Deserialize(xmlElement, storage, width, height);
            _gadget = gadget;

            var newSetting = NoteGadgetWrapper.GetGadgetSettings(_gadget, storage);
            _originalSettings = newSetting.WriteToString();

            MyDebug.WriteLine("InitializeFromNote content [{0}] setting [{1}]", ennote.WriteToString(), _originalSettings);
        }


        /// <summary>
        /// Like InitializeFromNote but the settings come from the caller in gadget format, so no
        /// note-to-settings conversion or file read happens.
        /// </summary>
        public void Deserialize(EvernoteCache cache, NoteCache note, XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            _cache = cache;
            _note = note;
            _storage = storage;
            var gadget = GetFactory().Deserialize(xmlElement, storage, width, height);
            _gadget = gadget;
            var newSetting = GetGadgetSettings(_gadget, storage);
            _originalSettings = newSetting.WriteToString();

            MyDebug.WriteLine("Deserialize: setting [{0}]", _originalSettings);
        }

        public void ThumbnailUpdated(string path)
        {
        }

        public ToolTipType ToolTipOpening(ref object customContent)
        {
            return ToolTipType.Default;
        }

        public void InitializeNew(object sender, EvernoteCache cache, string notebookGuid)
        {
            var xmlElement = GetGadgetSettings(_gadget, null);
            var content = GadgetSettingsToNoteContent(xmlElement);
            var contentStr = content.WriteToString();
            // The note is added before _cache and _note are assigned, so if AddNote throws, the
            // wrapper keeps no note.
            var note = cache.AddNote(sender, EvernoteLib.EvernoteUtility.NewNote(GetDefaultNoteTitle(), contentStr, true, GetNoteSource()), notebookGuid);
            _cache = cache;
            _note = note;
            _originalSettings = xmlElement.WriteToString();
            MyDebug.WriteLine("InitializeNew content [{0}] settings [{1}]", contentStr, _originalSettings);
        }

        /// <summary>
        /// Applies the requested size with ResizeEdge.None, forces a layout pass, and reports back
        /// the size the gadget really took. If GetSize gives a non-positive width or height,
        /// GetSafeSize of the element is tried; if that is also non-positive, the requested size is
        /// left unchanged. For example, asking for 200x0 on a list that lays out at 200x120 returns
        /// 200x120.
        /// </summary>
        public void OnSetSize(ref Size size, ResizeEdge edge)
        {
            _gadget.SetSize(size, ResizeEdge.None);
            _gadget.GetFrameworkElement().UpdateLayout();
            var realSize = _gadget.GetSize();
            if (!Utility.IsPositive(realSize.Width) || !Utility.IsPositive(realSize.Height))
            {
                realSize = _gadget.GetFrameworkElement().GetSafeSize();
            }
            if (!Utility.IsPositive(realSize.Width) || !Utility.IsPositive(realSize.Height))
            {
                MyDebug.WriteLine("OnSetSize: gaget size invalide [{0}] [{1}]", size, realSize);
            }
            else
                size = realSize;
        }


        /// <summary>
        /// Only the note reference is replaced; the gadget and the _originalSettings baseline stay
        /// as they are.
        /// </summary>
        public void UpdateNote(NoteCache note, bool contentChanged)
        {
            _note = note;
        }

        protected NoteGadgetWrapper()
        {
        }

        public NoteCache Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
        }

        #region INoteContent Members

        public bool CanUpdateContent()
        {
            return false;
        }

        #endregion
        #region Static Members

        /// <summary>
        /// Wraps whatever the gadget serializes in a fresh GadgetSettings root, so the result can
        /// be compared as text and passed to GadgetSettingsToNoteContent.
        /// </summary>
        public static XElement GetGadgetSettings(IGadget gadget, IGadgetStorage storage)
        {
            var xmlElement = CreateGadgetSettingsElement();
            gadget.Serialize(xmlElement, storage);
            return xmlElement;
        }

        protected static XElement CreateGadgetSettingsElement()
        {
            return new XElement("GadgetSettings");
        }
        static private NotePreview _notePreview = new NotePreview(false);

        public IGadget Gadget
        {
            get { return _gadget; }
        }
        #endregion


        #region IGadgetContextMenu Members

        /// <summary>
        /// Throws NotSupportedException when the inner gadget has no context menu;
        /// HasCustomMenuItems returns false in that case, so callers that check it first never
        /// reach the throw.
        /// </summary>
        public object[] GetCustomMenuItems()
        {
            if (_gadget is IGadgetContextMenu)
                return ((IGadgetContextMenu)_gadget).GetCustomMenuItems();

            throw new NotSupportedException();
        }

        public bool HasCustomMenuItems()
        {
            return this._gadget is IGadgetContextMenu && ((IGadgetContextMenu)_gadget).HasCustomMenuItems();
        }

        public bool HasSettingsMenu()
        {
            return this._gadget is IGadgetContextMenu && ((IGadgetContextMenu)_gadget).HasSettingsMenu();
        }

        public void OnGadgetContextMenuOpening(ContextMenuEventArgs e, ContextMenu contextMenu)
        {
            if (_gadget is IGadgetContextMenu)
                ((IGadgetContextMenu)_gadget).OnGadgetContextMenuOpening(e, contextMenu);

        }

        public void OnSettingMenuClicked()
        {
            if (_gadget is IGadgetContextMenu)
                ((IGadgetContextMenu)_gadget).OnSettingMenuClicked();
        }

        public bool SuppressDefaultContextMenu()
        {
            return this._gadget is IGadgetContextMenu && ((IGadgetContextMenu)_gadget).SuppressDefaultContextMenu();
        }


        #endregion

        #region IGadgetKeyboardEdittable Members

        public bool IsKeyboardEdittable(Point pointOnGadget)
        {
            return _gadget is IGadgetKeyboardEdittable && ((IGadgetKeyboardEdittable)_gadget).IsKeyboardEdittable(pointOnGadget);
        }

        public void OnEnterEditMode(Window editWindow, Grid editGrid, Canvas optionCanvas)
        {
            if (_gadget is IGadgetKeyboardEdittable)
            {
                ((IGadgetKeyboardEdittable)_gadget).OnEnterEditMode(editWindow, editGrid, optionCanvas);
            }
        }

        public void OnLeaveEditMode(Window editWindow, Grid editGrid, Canvas optionCanvas)
        {
            if (_gadget is IGadgetKeyboardEdittable)
            {
                ((IGadgetKeyboardEdittable)_gadget).OnLeaveEditMode(editWindow, editGrid, optionCanvas);
            }
        }

        #endregion
    }

    internal class ToDoGadgetWrapper: NoteGadgetWrapper
    {
        /// <summary>
        /// Class name recorded for this wrapper; the element and attribute names below define the
        /// settings format exchanged with the to-do gadget factory.
        /// </summary>
        public const string CLASS_NAME = "EvernoteToDoGadget";
        public const string ITEMS_ELEMENT = "ToDoItems";
        public const string ITEM_ELEMENT = "ToDoItem";
        public const string ITEM_CHECKED_ATTRIBUTE = "Checked";
        public const string SCROLL_ELEMENT = "Scroll";
        private const string CHECKED_TRUE = "true";

        /// <summary>
        /// Used for new notes, where InitializeNew needs the gadget up front.
        /// </summary>
        public ToDoGadgetWrapper(IGadget gadget)
        {
            _gadget = gadget;
        }

        /// <summary>
        /// Used when the gadget is built later by InitializeFromNote or Deserialize.
        /// </summary>
        public ToDoGadgetWrapper()
        {
        }
        protected override string GetNoteGadgetWrapperClassName()
        {
            return CLASS_NAME;
        }
        /// <summary>
        /// The factory's display name becomes the title of notes created by InitializeNew.
        /// </summary>
        public override string GetDefaultNoteTitle()
        {
            return ToDoGadgetFactoryWrapper.Factory.GetDisplayName();
        }

        public override XElement NoteContentToGadgetSettings(XElement ennote)
        {
            var items = NoteContentToToDoItems(ennote);
            var root = NoteGadgetWrapper.CreateGadgetSettingsElement();
            var todoItems = new XElement(ITEMS_ELEMENT);
            root.Add(todoItems);
            foreach (var item in items)
            {
                var e = new XElement(ITEM_ELEMENT, item.Text);
                e.Add(new XAttribute(ITEM_CHECKED_ATTRIBUTE, item.IsChecked.ToString()));
                todoItems.Add(e);

            }
            return root;
        }

        /// <summary>
        /// A note counts as a to-do note only when NoteContentToToDoItems accepts its whole content
        /// and finds at least one item.
        /// </summary>
        public static bool IsToDoNote(XElement ennote)
        {
            var items = ToDoGadgetWrapper.NoteContentToToDoItems(ennote);
            return !Utility.IsNullOrEmpty(items);
        }

        public override XElement GadgetSettingsToNoteContent(XElement xmlElement)
        {
            var ennote = new XElement("en-note");
            var itemsE = xmlElement.SelectSingleNode(ITEMS_ELEMENT);
            if (itemsE != null)
            {
                //item => <en-todo checked="true"></en-todo> text
                foreach (var itemE in itemsE.Elements())
                {
                    bool isChecked = false;
                    string isCheckedStr = itemE.GetAttribute(ITEM_CHECKED_ATTRIBUTE);
                    if (isCheckedStr != null)
                    {
                        isChecked = bool.Parse(isCheckedStr);
                    }
                    var enTodo = new XElement("en-todo");
                    if (isChecked)
                        enTodo.Add(new XAttribute("checked", CHECKED_TRUE));
                    ennote.Add(new XElement("p", enTodo, itemE.Value));
                }
            }
            return ennote;
        }
        internal static List<ToDoItemInfo> NoteContentToToDoItems(XElement ennote)
        {
            var items = new List<ToDoItemInfo>();
            foreach (XNode node in ennote.Nodes())
            {
                XElement element = node as XElement;
                if (element != null)
                {
                    if (element.IsNameEqual("p"))
                    {
                        bool hasChild = false;
                        bool isChecked = false;
                        // Only the last text node in the paragraph is kept, so text split around
                        // other elements loses its earlier parts.
                        string text = "";
                        foreach (XNode child in element.Nodes())
                        {
                            if (child is XElement)
                            {
                                XElement childE = (XElement)child;
                                if (childE.IsNameEqual("en-todo"))
                                {
                                    hasChild = true;

                                    string checkValue = childE.GetAttribute("checked");
                                    if (!string.IsNullOrEmpty(checkValue))
                                    {
                                        bool check = false;
                                        if (bool.TryParse(checkValue, out check))
                                        {
                                            isChecked = check;
                                        }
                                        MyDebug.WriteLine("Check [{0}] [{1}]", checkValue, isChecked);
                                    }
                                }

                            }
                            else if (child is XText)
                            {
                                text = ((XText)child).Value;
                            }
                        }

                        if (hasChild)
                        {
                            items.Add(new ToDoItemInfo(isChecked, text));
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return items;
        }

        protected override IGadgetFactory GetFactory()
        {
            return ToDoGadgetFactoryWrapper.Factory;
        }

        public override string GetNoteSource()
        {
            // Passed as the source of notes created by InitializeNew.
            return "app.SolvimexBulletinBoard.ToDoList";
        }
        /// <summary>
        /// Plain pair of check state and text, passed from note parsing to settings building.
        /// </summary>
        internal class ToDoItemInfo
        {
            public bool IsChecked;
            public string Text;
            public ToDoItemInfo(bool isChecked, string text)
            {
                IsChecked = isChecked;
                Text = text;
            }
        }

    }
}
