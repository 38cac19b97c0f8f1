/*
 * Stores and restores bulletin-board layouts inside an Evernote note that is hidden by its source
 * tag. Saving serializes each board's setting data under one settings element. That XML is escaped
 * as the text of a marker-colored font element and wrapped in an en-note beside a localized
 * explanatory line. Loading reverses this: it finds the marker font, parses its text back to XML,
 * splits it into one XDocument per EvernoteBoardInfo element, and builds or updates boards and
 * note gadgets from each. MergeSettingsNote combines a remote copy with local edits by comparing
 * both against a common original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Collections;
using BulletinBoard.Gadget;
using EvernoteLib;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.Type;
using Evernote.EDAM.Error;

namespace BulletinBoard.EvernoteBoard
{
    class SettingsNote
    {
        /// <summary>
        /// Value of the color attribute that marks the font element holding the serialized
        /// settings; CreateSettingsNoteEnnote writes it and both loaders match on it, so changing
        /// it stops previously saved notes from being found.
        /// </summary>
        const string SETTINGS_FONT_COLOR = "#FFFFFF";


        /// <summary>
        /// Parses the note content, takes the text of the root child whose color attribute matches
        /// the marker (if several match, the last one wins), and parses that text as the settings
        /// element. Returns null when no marker element exists, its text is empty, or any parse
        /// throws, so callers must handle null.
        /// </summary>
        public static XElement LoadSettingsNote(NoteCache note)
        {
            try
            {
                var settingsDoc = XDocument.Parse(note.NoteContent);
                var settingsElm = settingsDoc.Root;
                string xmlString = "";
                foreach (var elm in settingsElm.Elements())
                {
                    if (XmlHelper.CompareAttribute(elm, "color", SETTINGS_FONT_COLOR, true))
                    {
                        // Value yields the unescaped text, turning the escaped settings XML
                        // written by CreateSettingsNoteEnnote back into markup for XElement.Parse.
                        xmlString = elm.Value;
                    }
                }

                if (Utility.IsNullOrEmpty(xmlString))
                {
                    MyDebug.WriteLine("Setting not is empty");
                    return null;
                }
                var ret = XElement.Parse(xmlString);
                return ret;

            }
            catch (Exception ee)
            {
                MyDebug.WriteLine(ee);
                return null;
            }
        }




        /// <summary>
        /// Same lookup as LoadSettingsNote but on raw content text; MergeSettingsNote uses it for
        /// the remote content, which arrives as a string.
        /// </summary>
        public static XElement LoadSettingElementFromNoteContent(string content)
        {
            try
            {
                var settingsDoc = XDocument.Parse(content);
                var settingsElm = settingsDoc.Root;
                string xmlString = "";
                foreach (var elm in settingsElm.Elements())
                {
                    if (XmlHelper.CompareAttribute(elm, "color", SETTINGS_FONT_COLOR, true))
                    {
                        xmlString = elm.Value;
                    }
                }

                if (Utility.IsNullOrEmpty(xmlString))
                {
                    MyDebug.WriteLine("Setting not is empty");
                    return null;
                }
                var ret = XElement.Parse(xmlString);
                return ret;

            }
            catch (Exception ee)
            {
                MyDebug.WriteLine(ee);
                return null;
            }
        }

        /// <summary>
        /// Lazily yields one XDocument per EvernoteBoardInfo element, so each board's settings can
        /// be deserialized on its own; nothing runs until the result is enumerated.
        /// </summary>
        public static IEnumerable<XDocument> BoardSettingsFromSettingsElement(XElement settingsElm)
        {
            foreach (var boardElm in XmlHelper.SelectNodes(settingsElm, "EvernoteBoardInfo"))
            {
                var doc = new XDocument( new object[]{ boardElm});
                yield return doc;
            }
        }


        /// <summary>
        /// Returns the first active note in the whole cache that has the hidden notebook-settings
        /// source tag and the given notebook cache GUID, or null; CreateNotebookSettingsNote sets
        /// that tag.
        /// </summary>
        public static NoteCache FindNotebookSettingsNote(EvernoteLib.EvernoteCache cache, string notebookCacheGuid)
        {
            foreach (var note in cache.Notes)
            {
                if (note.Source == "app.SolvimexBulletinBoard.Hidden.NotebookSettings" && note.NotebookCacheGuid == notebookCacheGuid && note.IsActive == true)
                {
                    return note;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates one board per EvernoteBoardInfo in the settings note, registers each with main,
        /// and picks the current board; if no board qualifies, the current board is left unchanged.
        /// </summary>
        public static List<Board> CreateEvernoteBoardsFromSettingsNote(EvernoteLib.EvernoteCache cache, BulletinBoardMain main, NoteCache settingsNote, bool selectDefault, bool selectFirst)
        {
            XElement settingsElm = LoadSettingsNote(settingsNote);

            Board currentBoard = null;
            List<Board> boards = new List<Board>();
            foreach (XDocument doc in BoardSettingsFromSettingsElement(settingsElm))
            {
                Board board = main.CreateNewBoard();
                DeserializeEvernoteBoard(cache, board, doc);
                board.OnBoardUpdated();
                main.AddBoard(board);
                // This check does not test currentBoard, so the default-notebook board beats the
                // first one. For boards [X, Y] with only Y on the default notebook and both flags
                // set, X is picked on the first pass because currentBoard is null, then Y
                // overwrites it. Among several default boards, the last is kept.
                if (selectDefault == true && board.EvernoteBoardGadget != null && board.EvernoteBoardGadget.IsNotebookBoard == true && board.EvernoteBoardGadget.Notebook.Notebook.DefaultNotebook == true)
                {
                    currentBoard = board;
                }
                if (selectFirst == true && currentBoard == null)
                {
                    currentBoard = board;
                }

                boards.Add(board);
            }
            if (currentBoard != null)
            {
                main.SetCurrentBoard(currentBoard);
            }
            return boards;
        }

        /// <summary>
        /// Builds the settings note body: a localized explanatory font element, then a font element
        /// whose text is the whole BulletinBoardSettings XML. Because the XML is added as a string,
        /// LINQ to XML escapes it as text, so the note holds it as plain characters inside the
        /// marker-colored element, not as nested markup.
        /// </summary>
        public static string CreateSettingsNoteEnnote(IEnumerable<BoardSettingNoteData> datas)
        {
            XElement bulletinBoardSettings = new XElement("BulletinBoardSettings");
            foreach (var data in datas)
            {
                var serialized = data.Serialize();
                bulletinBoardSettings.Add(serialized);
            }
            var content = XmlHelper.WriteToString(bulletinBoardSettings);
            var enNote =
                new XElement("en-note", new object[]{
                    new XElement("font", App.GetResourceString("EVERNOTE_SETTINGS_CONTENT")),
                new XElement("font", new object[]{content, new XAttribute("color", SETTINGS_FONT_COLOR)})
                });
            return XmlHelper.WriteToString(enNote);
        }

        public static NoteCache SaveEvernoteBoardsSettingsToNote(object sender, NoteCache settingsNote, string ennote)
        {
            settingsNote.UpdateContent(sender, ennote, false, true);
            // reset update time to create time
            settingsNote.Note.Updated = settingsNote.Note.Created;
            MyDebug.WriteLine("SaveSettingsToSettingsNote: SharedNote--\n" + ennote);
            return settingsNote;
        }

        /// <summary>
        /// Creates an empty note titled with the app name and tagged with the hidden
        /// notebook-settings source, then adds it to the cache in the given notebook. The tag lets
        /// FindNotebookSettingsNote and GetShareSettingsNote find it, and
        /// UpdateEvernoteBoardFromSetting skips it as a hidden note.
        /// </summary>
        public static NoteCache CreateNotebookSettingsNote(object sender, EvernoteCache cache, NotebookCache notebook)
        {
            var note = EvernoteUtility.NewNote(App.GetResourceString("APP_NAME"), "", false, "app.SolvimexBulletinBoard.Hidden.NotebookSettings");
            return cache.AddNote(sender, note, notebook.CacheGuid);
        }


        /// <summary>
        /// Produces the same kind of element that CreateSettingsNoteEnnote adds for each board,
        /// built from the gadget's current setting data.
        /// </summary>
        public static XElement SerializeEvernoteBoard(EvernoteBoardGadget gadget)
        {
            var setting = gadget.CreateSettingNoteData();
            return setting.Serialize();
        }


        /// <summary>
        /// Applies one board's saved settings to a newly created board. The background is set only
        /// when a non-empty name is stored, so an empty value keeps the board's own. Ink is set
        /// with whatever value is stored. Finally a new EvernoteBoardGadget is built from the
        /// stored board settings and placed at board point (100, 100).
        /// </summary>
        private static void DeserializeEvernoteBoard(EvernoteCache cache, Board board, XDocument doc)
        {
            MyDebug.WriteLine("DeserializeEvernoteBoard--\n{0}\n--", doc.SaveToStringFormat());
            BoardSettingNoteData setting = new BoardSettingNoteData();
            setting.Deserialize(doc);

            if (!String.IsNullOrEmpty(setting.BackgroundColor))
            {
                board.BorderBackgroundResourceName = setting.BackgroundColor;
            }
            board.SetInkIsf(setting.Ink);

            EvernoteBoardGadget gadget = new EvernoteBoardGadget(cache, setting.EvernoteBoardSettings);
            board.AddGadget(gadget, new Point(100, 100));
        }



        /// <summary>
        /// Re-applies one board's settings to an existing board and its EvernoteBoardGadget:
        /// background and ink as in DeserializeEvernoteBoard, then a stored layout for each visible
        /// note. A note with a layout reuses the NoteGadget keyed by its cache GUID, or gets a new
        /// one at the board's default size. AddNotAddedNotes runs only after all notes are visited.
        /// </summary>
        public static void UpdateEvernoteBoardFromSetting(EvernoteCache cache, Board board, EvernoteBoardGadget evernoteBoardgadget, XDocument doc, GadgetAddSource gadgetAddSource)
        {
            MyDebug.WriteLine("UpdateEvernoteBoardFromSetting--\n{0}\n--", doc.SaveToStringFormat());
            BoardSettingNoteData setting = new BoardSettingNoteData();
            setting.Deserialize(doc);

            if (!String.IsNullOrEmpty(setting.BackgroundColor))
            {
                board.BorderBackgroundResourceName = setting.BackgroundColor;
            }
            board.SetInkIsf(setting.Ink);

            Size size = board.DefaultGadgetSize;

            foreach (var note in evernoteBoardgadget.BoardInfo.Notes)
            {
                // Any source starting with the hidden prefix, including the notebook settings note
                // itself, is never laid out as a gadget.
                if (Utility.BeginsWith(note.Source, "app.SolvimexBulletinBoard.Hidden"))
                {
                    MyDebug.WriteLine("Hidden note " + note);
                    continue;
                }
                XElement layoutElm;
                // The service GUID is tried first when it is non-empty; the cache GUID is the
                // fallback. A note whose service GUID is empty, or not among the keys, is
                // therefore looked up by its cache GUID.
                if ((!String.IsNullOrEmpty(note.ServiceGuid) && setting.GadgetLayouts.TryGetValue(note.ServiceGuid, out layoutElm)) ||
                    setting.GadgetLayouts.TryGetValue(note.CacheGuid, out layoutElm))
                {
                    try
                    {
                        // The Guid constructor throws if the cache GUID is not in GUID format; the
                        // catch below then logs it, and only this note is skipped.
                        var id = new Guid(note.CacheGuid);
                        NoteGadget noteGadget;
                        if (evernoteBoardgadget.NoteGadgets.TryGetValue(note.CacheGuid, out noteGadget))
                        {
                            MyDebug.WriteLine("DeserializeEvernoteBoardContents: gadget exist " + note.Title);
                            board.DeserializeGadgetLayout(layoutElm, noteGadget, id, gadgetAddSource);
                        }
                        else
                        {
                            MyDebug.WriteLine("DeserializeEvernoteBoardContents: deserialize layout " + note.Title);
                            var gadgetStorage = board.GetStorage(id);
                            var gadget = new NoteGadget(cache, false);
                            NoteGadget.InitializeFromNote(gadget, cache, note, gadgetStorage, size);
                            board.DeserializeGadgetLayout(layoutElm, gadget, id, gadgetAddSource);
                        }
                    }
                    catch (Exception ee)
                    {
                        MyDebug.WriteLine(ee);
                    }
                }

            }
            evernoteBoardgadget.AddNotAddedNotes();
        }



        /// <summary>
        /// Like FindNotebookSettingsNote, but scans only the notebook's notes and checks Active on
        /// the underlying note instead of NoteCache.IsActive; returns the first match or null.
        /// </summary>
        public static NoteCache GetShareSettingsNote(EvernoteCache cache, NotebookCache notebook)
        {
            foreach (var note in cache.GetNotesByNotebook(notebook))
            {
                if (note.Source == "app.SolvimexBulletinBoard.Hidden.NotebookSettings" && note.Note.Active)
                {
                    return note;
                }

            }
            return null;
        }

        /// <summary>
        /// Three-way merge of one board: orgData is the common base, currentData holds local edits
        /// and is updated in place, and remoteContent is the other side. Returns true only when
        /// currentData changed. It returns false at once when the remote content has no settings
        /// element, or when the current and original compare keys are empty or differ.
        /// </summary>
        public static bool MergeSettingsNote(EvernoteCache cache, BoardSettingNoteData currentData, BoardSettingNoteData orgData, string remoteContent)
        {
            var settingElm = SettingsNote.LoadSettingElementFromNoteContent(remoteContent);
            if (settingElm == null)
            {
                MyDebug.WriteLine("Setting elm not found from settings note");
                return false;
            }

            var currentCompareKey = new BoardConditionCompare(cache, currentData.EvernoteBoardSettings).ComparableString();
            var orgCompareKey = new BoardConditionCompare(cache, orgData.EvernoteBoardSettings).ComparableString();
            if (String.IsNullOrEmpty(currentCompareKey) ||
                String.IsNullOrEmpty(orgCompareKey) ||
                currentCompareKey != orgCompareKey)
            {
                return false;
            }

            bool ret = false;
            // Only the first remote board whose compare key equals the current one is merged,
            // because of the break below. An exception while reading one remote board is logged,
            // and the search goes on with the next.
            foreach (var boardInfoXDoc in SettingsNote.BoardSettingsFromSettingsElement(settingElm))
            {
                try
                {
                    var remoteData = new BoardSettingNoteData();
                    remoteData.Deserialize(boardInfoXDoc);
                    string remoteCompareKey = new BoardConditionCompare(cache, remoteData.EvernoteBoardSettings).ComparableString();
                    if (currentCompareKey == remoteCompareKey)
                    {
                        MyDebug.WriteLine("Settings note for this board found [{0}]", currentData.EvernoteBoardSettings);
                        if (MyDebug.IsDebug)
                        {
                            MyDebug.WriteLine("Current : ---\n{0}\n---", currentData.DebugString(cache));
                            MyDebug.WriteLine("Remote : ---\n{0}\n--", remoteData.DebugString(cache));
                            MyDebug.WriteLine("Original : ---\n{0}\n--", orgData.DebugString(cache));
                        }

                        // Background
                        if (orgData.BackgroundColor != remoteData.BackgroundColor)
                        {
                            if (orgData.BackgroundColor == currentData.BackgroundColor)
                            {
                                MyDebug.WriteLine("* BackgroundColor remote changed [{0}] -> [{1}]", orgData.BackgroundColor, remoteData.BackgroundColor);
                                currentData.BackgroundColor = remoteData.BackgroundColor;
                                ret = true;
                            }
                            else
                            {
                                MyDebug.WriteLine("* BackgroundColor local changed [{0}] -> [{1}]. use local", orgData.BackgroundColor, currentData.BackgroundColor);
                            }
                        }
                        else
                        {
                            MyDebug.WriteLine("* BackgroundColor: not changed");
                        }

                        // ink
                        if (orgData.Ink != remoteData.Ink)
                        {
                            if (orgData.Ink == currentData.Ink)
                            {
                                MyDebug.WriteLine("* Ink remote changed");
                                currentData.Ink = remoteData.Ink;
                                ret = true;
                            }
                            else
                            {
                                MyDebug.WriteLine("* Ink local changed. merge");
                                var mergedInk = MergeInk(remoteData.Ink, currentData.Ink);
                                currentData.Ink = mergedInk;
                                ret = true;
                            }
                        }
                        else
                        {
                            MyDebug.WriteLine("* Ink not changed");
                        }

                        // label
                        
                        if (!BoardSettingNoteData.IsElementEqual(orgData.LabelLayout, remoteData.LabelLayout))
                        {
                            if (BoardSettingNoteData.IsElementEqual(orgData.LabelLayout, currentData.LabelLayout))
                            {
                                MyDebug.WriteLine("* Label layout remote changed");
                                currentData.LabelLayout = remoteData.LabelLayout;
                                ret = true;
                            }
                            else
                            {
                                MyDebug.WriteLine("* Label layout local changed. use local");
                            }
                        }
                        else
                        {
                            MyDebug.WriteLine("* Label layout not changed");
                        }


                        // notes
                        Dictionary<string, XElement> remoteLayouts = new Dictionary<string, XElement>();
                        foreach (var pair in remoteData.GadgetLayouts)
                        {
                            remoteLayouts.Add(pair.Key, pair.Value);
                        }

                        foreach (var orgPair in orgData.GadgetLayouts)
                        {

                            string noteId = orgPair.Key;
                            XElement orgLayout = orgPair.Value;

                            if (remoteLayouts.ContainsKey(noteId))
                            {
                                remoteLayouts.Remove(noteId);
                            }

                            XElement curLayout = null;
                            // A note present in the original but gone locally stays removed,
                            // whatever the remote side holds.
                            if (currentData.GadgetLayouts.TryGetValue(noteId, out curLayout) == false)
                            {
                                MyDebug.WriteLine("* Note local removed: guid [{0}]", EvernoteBoardCommon.NoteDebugString(cache, noteId));
                                continue;
                            }
                            XElement remoteLayout = null;
                            remoteData.GadgetLayouts.TryGetValue(noteId, out remoteLayout);
                            XElement currentLayout = null;
                            currentData.GadgetLayouts.TryGetValue(noteId, out currentLayout);

                            // A missing remote layout counts as no change, so a remote removal
                            // keeps the local layout. A remote edit is taken only when the local
                            // layout still equals the original; otherwise the local one stays.
                            if (BoardSettingNoteData.IsElementEqual(orgLayout, remoteLayout) == false && remoteLayout != null)
                            {
                                if (BoardSettingNoteData.IsElementEqual(orgLayout, currentLayout))
                                {
                                    MyDebug.WriteLine("* Note layout remote changed: guid [{0}]", EvernoteBoardCommon.NoteDebugString(cache, noteId));
                                    // remote change && no local change
                                    currentData.GadgetLayouts[noteId] = remoteLayout;
                                    ret = true;
                                }
                                else
                                {
                                    MyDebug.WriteLine("* Note layout local changed: guid [{0}]", EvernoteBoardCommon.NoteDebugString(cache, noteId));
                                    // remote change && local change
                                }
                            }
                            else
                            {
                                MyDebug.WriteLine("* Note layout not changed: guid [{0}]", EvernoteBoardCommon.NoteDebugString(cache, noteId));
                            }
                        }

                        // Remote-only notes are written into currentData without comparison,
                        // replacing any local layout under the same key, and each one sets the
                        // result to true.
                        foreach (var pair in remoteLayouts)
                        {
                            string key = pair.Key;
                            XElement remoteLayout = pair.Value;
                            if (currentData.GadgetLayouts.ContainsKey(key))
                            {
                                MyDebug.WriteLine("* Note layout remote added: guid [{0}]", EvernoteBoardCommon.NoteDebugString(cache, key));
                                // don't merge
                                currentData.GadgetLayouts[key] = remoteLayout;
                                ret = true;
                            }
                            else
                            {
                                MyDebug.WriteLine("* Note layout remote added: guid [{0}]", EvernoteBoardCommon.NoteDebugString(cache, key));
                                currentData.GadgetLayouts.Add(key, remoteLayout);
                                ret = true;
                            }
                        }

                        break;
                    }
                }
                catch (Exception ee)
                {
                    MyDebug.WriteLine(ee);
                }
            }

            return ret;
        }

        /// <summary>
        /// Kept apart from MergeSettingsNote so that the ink board, a WPF type, is loaded only when
        /// ink changed on both sides.
        /// </summary>
        static string MergeInk(string remoteInk, string localInk)
        {
            return InkBoard.MergeIfs(remoteInk, localInk);
        }
    }
}
