/*
 * Translates between sticky-note gadget settings and Evernote en-note content.
 * NoteContentToGadgetSettings turns an en-note into a FlowDocument, then stores it as XAML text
 * plus a brush name. GadgetSettingsToNoteContent reads those settings back into a FlowDocument and
 * converts it into an en-note with a hex background colour. Both directions reuse one static
 * RichTextBox document, taken from a gadget built once by the factory and cleared before each use.
 * Four brush names map to four fixed colours, and the last colour read from settings is remembered
 * for notes that carry none.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using BulletinBoard;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    class TextNoteGadgetWrapper : NoteGadgetWrapper
    {
        public const string CLASS_NAME = "EvernoteStickyNoteGadget";

        public const string BRUSH_NAME1 = "noteBrush1"; // "#9CDDF7";
        public const string BRUSH_NAME2 = "noteBrush2"; // "#B1E880";
        public const string BRUSH_NAME3 = "noteBrush3"; // "#EFE870";
        public const string BRUSH_NAME4 = "noteBrush4"; // "#E3B3F4";
        public const string BRUSH_NAME_LABEL1 = "label_color_0";

        public const string DEFAULT_BRUSH_NAME = BRUSH_NAME1;

        public const string TEXT_ELEMENT = "text";
        public const string RICH_TEXT_ELEMENT = "richText";
        public const string SCROLL_ELEMENT = "scroll";
        public const string COLOR_ELEMENT = "color";
        public const string RESOURCE_ELEMENT = "resourceKey";

        public const string RESOURCE_PREFIC = "Resource:";
        const string BGCOLOR = "bgcolor";

        /// <summary>
        /// Set by Deserialize and used by NoteContentToGadgetSettings when an incoming note has no
        /// recognisable colour.
        /// </summary>
        string _lastBackgroundBrushName;

        public TextNoteGadgetWrapper(IGadget gadget)
        {
            _gadget = gadget;
        }

        public TextNoteGadgetWrapper()
        {
        }

        protected override string GetNoteGadgetWrapperClassName()
        {
            return CLASS_NAME;
        }

        public override string GetDefaultNoteTitle()
        {
            return TextNoteGadgetFactoryWrapper.Factory.GetDisplayName();
        }

        public override XElement NoteContentToGadgetSettings(XElement ennote)
        {
            var doc = GetFlowDocumentForSerialize();
            string backgroundBrushName;
            FlowDocumentFromNote(ennote, doc, out backgroundBrushName);
            // Fallback order: the note's own colour, then the last brush name read by Deserialize
            // on this instance, then BRUSH_NAME1.
            if (string.IsNullOrEmpty(backgroundBrushName))
            {
                if (!string.IsNullOrEmpty(_lastBackgroundBrushName))
                {
                    MyDebug.WriteLine("Use last brush name [{0}]", _lastBackgroundBrushName);
                    backgroundBrushName = _lastBackgroundBrushName;
                }
                else
                {
                    backgroundBrushName = BRUSH_NAME1;
                }
            }

            var xmlElement = NoteGadgetWrapper.CreateGadgetSettingsElement();
            StickyNoteSerialize(doc, backgroundBrushName, xmlElement);
            return xmlElement;
        }

        void StickyNoteSerialize(FlowDocument document, string backgroundBrushName, XElement xmlElement)
        {
            try
            {
                MemoryStream s = new MemoryStream();
                TextRange tr = new TextRange(document.ContentStart, document.ContentEnd);
                // The whole document, from ContentStart to ContentEnd, is written as XAML and
                // stored as text in the richText element.
                tr.Save(s, DataFormats.Xaml);
                // Save leaves the stream position at the end, so without rewinding ReadToEnd would
                // return an empty string.
                s.Seek(0, SeekOrigin.Begin); // Don't forget this code!
                StreamReader reader = new StreamReader(s);
                var text = reader.ReadToEnd();
                XmlHelper.AppendElement(xmlElement, RICH_TEXT_ELEMENT, text);
                XmlHelper.AppendElement(xmlElement, COLOR_ELEMENT, backgroundBrushName);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        public override XElement GadgetSettingsToNoteContent(XElement xmlElement)
        {
            var doc = GetFlowDocumentForSerialize();

            // Deserialize always assigns the out parameter, so this initial value is overwritten.
            string brushName = DEFAULT_BRUSH_NAME;
            Deserialize(doc, out brushName, xmlElement);
            // A brush name outside the four known ones maps to an empty colour string here.
            var content = FlowDocumentToNote(doc, BrushNameToColor(brushName));
            return content;
        }

        public void Deserialize(FlowDocument document, out string backgroundBrushName, XElement xmlElement)
        {
            // Rich XAML text takes priority; the plain text element is used only when richText is
            // absent, and with neither the cleared document stays empty.
            string s = XmlHelper.ReadElementText(xmlElement, RICH_TEXT_ELEMENT, null);
            if (s != null)
            {
                try
                {
                    MemoryStream m = new MemoryStream();
                    StreamWriter w = new StreamWriter(m);
                    w.Write(s);
                    // Flush pushes the writer's buffer into the stream, and the seek rewinds it so
                    // Load reads from the start.
                    w.Flush();
                    m.Seek(0, SeekOrigin.Begin);
                    TextRange tr = new TextRange(document.ContentStart, document.ContentEnd);
                    tr.Load(m, DataFormats.Xaml);
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                    // A XAML load failure is logged and then passed on, so the caller does not
                    // receive a half-filled document.
                    throw ex;
                }
            }
            else
            {
                string text = XmlHelper.ReadElementText(xmlElement, TEXT_ELEMENT, null);
                if (text != null)
                {
                    new TextRange(document.ContentStart, document.ContentEnd).Text = text;
                }
            }
            // The color element overrides the default and also becomes this instance's fallback
            // brush name.
            backgroundBrushName = DEFAULT_BRUSH_NAME;
            string color = XmlHelper.ReadElementText(xmlElement, COLOR_ELEMENT, null);
            if (color != null)
            {
                backgroundBrushName = color;
                _lastBackgroundBrushName = color;
            }
        }

        protected override IGadgetFactory GetFactory()
        {
            return TextNoteGadgetFactoryWrapper.Factory;
        }

        public override string GetNoteSource()
        {
            return "app.SolvimexBulletinBoard.PinIt";
        }

        /// <summary>
        /// Shared by all instances, and each call clears and refills the same document, so a
        /// returned document is valid only until the next call.
        /// </summary>
        static RichTextBox richTextBox;

        FlowDocument GetFlowDocumentForSerialize()
        {
            // Built lazily by walking UserControl, Grid, the first ScrollViewer child, then its
            // RichTextBox content. If any step fails, a fresh FlowDocument is returned and
            // richTextBox stays null, so the next call tries again.
            if (richTextBox == null)
            {
                try
                {
                    // gadget is not used. only for getting flowdocument
                    var gadget = GetFactory().CreateGadget(100, 100, null, null);
                    UserControl userControl = (UserControl)gadget.GetFrameworkElement();
                    Grid grid = (Grid)userControl.Content;
                    ScrollViewer scrollViewer = null;
                    foreach (UIElement e in grid.Children)
                    {
                        if (e is ScrollViewer)
                        {
                            scrollViewer = (ScrollViewer)e;
                            break;
                        }
                    }
                    richTextBox = (RichTextBox)scrollViewer.Content;
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                    return new FlowDocument();
                }
            }
            // Clearing the blocks keeps content from the previous conversion out of this one.
            richTextBox.Document.Blocks.Clear();
            return richTextBox.Document;
        }

        string BrushNameToColor(string brushName)
        {
            // Unknown names, including BRUSH_NAME_LABEL1, fall through and give an empty string.
            string color = "";
            switch (brushName)
            {
                case BRUSH_NAME1: color = "#9CDDF7"; break;
                case BRUSH_NAME2: color = "#B1E880"; break;
                case BRUSH_NAME3: color = "#EFE870"; break;
                case BRUSH_NAME4: color = "#E3B3F4"; break;
            }
            return color;
        }

        string BrushNameFromColor(string color)
        {
            // Upper-casing and stripping spaces and semicolons makes " #b1e880 ; " into "#B1E880",
            // which maps to BRUSH_NAME2. Any unmatched colour gives DEFAULT_BRUSH_NAME, never an
            // empty name.
            string c = color.ToUpper().Replace(" ", "").Replace(";", "");
            string brushName = DEFAULT_BRUSH_NAME;
            switch (c)
            {
                case "#9CDDF7": brushName = BRUSH_NAME1; break;
                case "#B1E880": brushName = BRUSH_NAME2; break;
                case "#EFE870": brushName = BRUSH_NAME3; break;
                case "#E3B3F4": brushName = BRUSH_NAME4; break;
            }
            return brushName;
        }

        XElement FlowDocumentToNote(FlowDocument doc, string color)
        {
            XElement ennote = new XElement("en-note");
            var c = new FlowDocumentNoteConverter();
            c.BackgroundColor = color;
            c.ConvertFlowDocumentToNote(doc, ennote);
            var noteContent = XmlHelper.WriteToString(ennote);
            if (MyDebug.IsDebug)
            {
                var documentContent = FlowDocumentToString(doc);
                MyDebug.WriteLine("FlowDocumentToNote --\n{0}\n-- to -- \n{1}\n--", documentContent, noteContent);
            }
            return ennote;
        }

        void FlowDocumentFromNote(XElement ennote, FlowDocument doc, out string backgroundBrushName)
        {
            backgroundBrushName = "";

            // The bgcolor attribute on en-note wins, and the colour found by the converter is only
            // consulted when that attribute is missing or empty.
            string bgcolor = XmlHelper.GetAttribute(ennote, BGCOLOR);
            if (!string.IsNullOrEmpty(bgcolor))
            {
                string brushName = BrushNameFromColor(bgcolor);
                backgroundBrushName = brushName;
            }

            var converter = new FlowDocumentNoteConverter();
            converter.ConvertFlowDocumentFromNote(doc, ennote);
            // Because BrushNameFromColor never returns empty, the brush name stays empty only when
            // the note has no colour from either source.
            if (string.IsNullOrEmpty(backgroundBrushName) && !string.IsNullOrEmpty(converter.BackgroundColor))
            {
                string brushName = BrushNameFromColor(converter.BackgroundColor);
                backgroundBrushName = brushName;
                MyDebug.WriteLine("Brush from style [{0}] [{1}]", brushName, converter.BackgroundColor);
            }

            if (MyDebug.IsDebug)
            {
                var documentContent = FlowDocumentToString(doc);
                MyDebug.WriteLine("FlowDocumentFromNote --\n{0}\n-- to -- \n{1}\n--", XmlHelper.WriteToString(ennote), documentContent);
            }
        }

        /// <summary>
        /// Uses the same XAML serialisation as StickyNoteSerialize, but only for debug logging.
        /// </summary>
        static string FlowDocumentToString(FlowDocument doc)
        {
            TextRange tr = new TextRange(doc.ContentStart, doc.ContentEnd);
            MemoryStream s = new MemoryStream();
            tr.Save(s, DataFormats.Xaml);
            s.Seek(0, SeekOrigin.Begin); // Don't forget this code!
            StreamReader reader = new StreamReader(s);
            var documentContent = reader.ReadToEnd();
            return documentContent;
        }
    }
}
