/*
 * Holds one board's layout: gadget layouts keyed by note guid, one label layout, background, ink,
 * a Condition element and board size. Deserialize reads these from an EvernoteBoardInfo element
 * and Serialize writes the same shape back, with the label Note always first. Static helpers
 * compare elements by their serialized text and write or read a gadget's notebook, tag and search
 * guids.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BulletinBoard.EvernoteBoard {
    public class BoardSettingNoteData {
        /// <summary>
        /// Keys are NoteGuid texts. A duplicate guid makes Add throw inside the per-note try in
        /// Deserialize, so the first layout is kept and the later one is only logged.
        /// </summary>
        public Dictionary<string, XElement> GadgetLayouts = new Dictionary<string, XElement>();
        public string BackgroundColor;
        public string Ink;
        public XElement LabelLayout;
        public XElement EvernoteBoardSettings;

        public int BoardWidth;
        public int BoardHeight;

        public void Deserialize(XDocument doc) {
            XElement rootElm = XmlHelper.SelectSingleNode(doc, "EvernoteBoardInfo");
            Deserialize(rootElm);
        }

        /// <summary>
        /// Does not clear GadgetLayouts, and Background and Ink are only replaced when non-empty,
        /// so calling it twice on one instance merges both documents. The int? casts throw
        /// FormatException on a Width or Height that is not an integer.
        /// </summary>
        public void Deserialize(XElement rootElm) {

            // Serialize writes the size as attributes; 1162 x 473 is used when they are absent.
            BoardWidth = (int?)rootElm.Attribute("Width") ?? 1162;
            BoardHeight = (int?)rootElm.Attribute("Height") ?? 473;

            var boardSettingElm = XmlHelper.SelectSingleNode(rootElm, "BoardSettings");
            if(boardSettingElm != null) {
                var background = XmlHelper.ReadElementText(boardSettingElm, "Background", null);
                if(!string.IsNullOrEmpty(background)) {
                    BackgroundColor = background;
                }
                var ink = XmlHelper.ReadElementText(boardSettingElm, "InkIsf", null);
                if(!string.IsNullOrEmpty(ink)) {
                    Ink = ink;
                }
            }

            var notesElm = XmlHelper.SelectSingleNode(rootElm, "Notes");
            // Each note is handled in its own try, so one bad note does not stop the rest.
            foreach(var noteElm in XmlHelper.SelectNodes(notesElm, "Note")) {
                try {
                    var layoutElm = XmlHelper.SelectSingleNode(noteElm, "Layout");

                    var guid = XmlHelper.ReadElementText(noteElm, "NoteGuid", null);
                    // A note with a guid is a gadget. A note without one becomes the label layout
                    // only when Label is true; if several qualify, the last wins.
                    if(!string.IsNullOrEmpty(guid)) {
                        GadgetLayouts.Add(guid, layoutElm);
                    }
                    else {
                        var label = XmlHelper.ReadElementBool(noteElm, "Label", false);
                        if(label) {
                            LabelLayout = layoutElm;
                        }
                    }
                }
                catch(Exception exp) {
                    MyDebug.WriteLine(exp);
                }
            }
            // Kept as the raw element; it is null when absent.
            EvernoteBoardSettings = XmlHelper.SelectSingleNode(rootElm, "Condition");
        }

        /// <summary>
        /// Width and Height are written as attributes of the root element.
        /// </summary>
        public XElement Serialize() {
            // The version attribute is written but never read by Deserialize.
            var rootElm = new XElement("EvernoteBoardInfo");

            XmlHelper.SetAttribute(rootElm, "version", "1.6");
            XmlHelper.SetAttribute(rootElm, "Width", BoardWidth.ToString());
            XmlHelper.SetAttribute(rootElm, "Height", BoardHeight.ToString());

            // XContainer.Add ignores null, so a null Condition or LabelLayout is simply left out.
            rootElm.Add(EvernoteBoardSettings);
            var boardSettingElm = new XElement("BoardSettings");
            rootElm.Add(boardSettingElm);
            XmlHelper.WriteElement(boardSettingElm, "Background", BackgroundColor);
            if(!string.IsNullOrEmpty(Ink)) {
                XmlHelper.WriteElement(boardSettingElm, "InkIsf", Ink);
            }
            
            var notesElm = new XElement("Notes");
            rootElm.Add(notesElm);


            // Written even when LabelLayout is null, giving a Label note with no Layout; reading
            // it back then sets LabelLayout to null.
            var noteElm = new XElement("Note");
            noteElm.Add(LabelLayout);
            XmlHelper.WriteElement(noteElm, "Label", true);
            notesElm.Add(noteElm);
            
            // Note order follows the dictionary's enumeration order.
            foreach(var layout in GadgetLayouts) {
                noteElm = new XElement("Note");
                noteElm.Add(layout.Value);
                XmlHelper.WriteElement(noteElm, "NoteGuid", layout.Key);
                notesElm.Add(noteElm);
            }

            return rootElm;
        }

        /// <summary>
        /// Two nulls are equal and one null is not. Otherwise the elements are equal only when
        /// their WriteToString results match exactly.
        /// </summary>
        public static bool IsElementEqual(XElement lhs, XElement rhs) {
            if(lhs == null && rhs == null) {
                return true;
            }
            else if(lhs == null && rhs != null) {
                return false;
            }
            else if(lhs != null && rhs == null) {
                return false;
            }
            else {
                return XmlHelper.WriteToString(lhs) == XmlHelper.WriteToString(rhs);
            }
        }

        public string DebugString(EvernoteLib.EvernoteCache cache) {
            string result = "";
            result += string.Format("SettingNoteData : {0}\n", XmlHelper.WriteToString(EvernoteBoardSettings));
            result += string.Format("BackgroundColor : {0}\n", BackgroundColor);
            if(Ink != null) {
                result += string.Format("Ink : {0} {1}\n", Ink.Length, Ink);
            }
            else {
                result += string.Format("Ink : null\n");
            }
            result += string.Format("Label : {0}\n", XmlHelper.WriteToString(LabelLayout));
            foreach(var p in GadgetLayouts) {
                result += string.Format(" {0} Layout :{1}\n", EvernoteBoardCommon.NoteDebugString(cache, p.Key), XmlHelper.WriteToString(p.Value));
            }
            return result;
        }

        /// <summary>
        /// Writes only the parts that are non-null. An empty tag list still writes an empty Tags
        /// element, which the static Deserialize reads back as an empty list rather than null.
        /// </summary>
        public static void SeriazlieFilterCondition(XElement xmlElement, EvernoteBoardGadget gadget) {
            if(gadget.Notebook != null) {
                XmlHelper.WriteElement(xmlElement, "NotebookGuid", gadget.Notebook.SerializeGuid);
            }
            if(gadget.Tags != null) {
                var tagsElm = new XElement("Tags");
                foreach(var t in gadget.Tags) {
                    var tagElm = new XElement("TagGuid", t.SerializeGuid);
                    tagsElm.Add(tagElm);
                }
                xmlElement.Add(tagsElm);
            }
            if(gadget.Search != null) {
                XmlHelper.WriteElement(xmlElement, "SearchGuid", gadget.Search.SerializeGuid);
            }

        }

        /// <summary>
        /// Counterpart of SeriazlieFilterCondition. Missing NotebookGuid or SearchGuid gives null,
        /// and no Tags element gives a null list.
        /// </summary>
        public static void Deserialize(XElement xmlElement, out string notebookCacheGuid, out List<string> tagsCacheGuid, out string searchCacheGuid) {
            notebookCacheGuid = XmlHelper.ReadElementText(xmlElement, "NotebookGuid", null);
            searchCacheGuid = XmlHelper.ReadElementText(xmlElement, "SearchGuid", null);
            tagsCacheGuid = null;
            var tagsElm = XmlHelper.SelectSingleNode(xmlElement, "Tags");
            if(tagsElm != null) {
                tagsCacheGuid = new List<string>();
                foreach(var tagElm in tagsElm.Elements("TagGuid")) {
                    tagsCacheGuid.Add(tagElm.Value);
                }
            }
        }

    }
}
