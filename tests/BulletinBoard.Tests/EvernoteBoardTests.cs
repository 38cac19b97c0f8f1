/*
 * Runs the Evernote boards' logic on caches from EvernoteTestBase (SignedIn, AddTextNote,
 * NewCache, Root). Typically one cache writes and syncs, and a second cache or device reads the
 * result back. A board's layout travels inside a settings note, marked by SETTINGS_SOURCE, whose
 * content SettingsNoteContent builds from BoardSettingNoteData. The tests cover rebuilding a board
 * from that note, a board condition's round trip and comparison, tag-board change events, the
 * 3-way merge of settings, the grid's undo commands and opening a board through a share key file.
 */
extern alias EvernoteLib;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BulletinBoard.EvernoteBoard;
using EvernoteLib::EvernoteLib;
using Xunit;

/// <summary>
/// The Evernote boards' logic that runs without WPF: the board condition and its notes, the
/// settings note that keeps a board's layout, its 3-way merge, the grid's undo and the share key
/// file, against the stand-in service.
/// </summary>
public class EvernoteBoardTests : EvernoteTestBase
{
    /// <summary>
    /// Marks the hidden settings notes. Tests use it to tell them apart from the board's own notes.
    /// </summary>
    const string SETTINGS_SOURCE = "app.SolvimexBulletinBoard.Hidden.NotebookSettings";

    /// <summary>
    /// A layout element with only X and Y, enough for the merge test to tell the versions apart by
    /// Y.
    /// </summary>
    static XElement Layout(double x, double y)
    {
        return new XElement("Layout", new XElement("X", x), new XElement("Y", y));
    }

    /// <summary>
    /// A board condition that selects one notebook, by whichever guid form the caller passes.
    /// </summary>
    static XElement Condition(string notebookGuid)
    {
        return new XElement("Condition", new XElement("NotebookGuid", notebookGuid));
    }

    /// <summary>
    /// The content the settings note keeps: a readable line, then the boards' XML as the text of
    /// the white font.
    /// </summary>
    static string SettingsNoteContent(params BoardSettingNoteData[] boards)
    {
        // Each board's Serialize output becomes a child of BulletinBoardSettings.
        var settings = new XElement("BulletinBoardSettings", boards.Select(b => b.Serialize()));
        // Written without formatting, so the settings XML is a single text run inside the white
        // font, after the readable "settings" line.
        return new XElement("en-note",
            new XElement("font", "settings"),
            new XElement("font", settings.ToString(SaveOptions.DisableFormatting), new XAttribute("color", "#FFFFFF")))
            .ToString(SaveOptions.DisableFormatting);
    }

    [Fact]
    public void SettingsNoteRebuildsTheBoardOnAnotherDevice()
    {
        var a = SignedIn("a");
        var trip = a.AddNewNotebook("Trip", false);
        a.Sync();
        var ticket = AddTextNote(a, "Ticket", "seat 12", trip);
        a.Sync();
        var data = new BoardSettingNoteData { BackgroundColor = "bg_color_2", EvernoteBoardSettings = Condition(trip.SerializeGuid) };
        data.GadgetLayouts.Add(ticket.SerializeGuid, Layout(120, 80));
        // The settings note is added to the Trip notebook and synced, so another device can find
        // it there.
        a.AddNote(this, EvernoteUtility.NewNote("settings", SettingsNoteContent(data), true, SETTINGS_SOURCE), trip.CacheGuid);
        a.Sync();

        var b = SignedIn("b");
        var sync = new SyncEvernoteCache(b, null);
        // Device b looks up settings notes among its synced notes. The board is rebuilt only from
        // what that note holds.
        sync.FindSettingsNotes();
        var board = new BoardSettingNoteData();
        board.Deserialize(SettingsNote.BoardSettingsFromSettingsElement(SettingsNote.LoadSettingsNote(sync.SettingNotes.Single())).Single());
        var info = new EvernoteBoardInfo(b, board.EvernoteBoardSettings);

        Assert.Equal("Trip", info.Notebook.Notebook.Name);
        Assert.True(info.IsNotebookBoard);
        Assert.Same(sync.SettingNotes.Single(), info.NotebookSettingsNote);
        var ticketOnB = info.Notes.Single(n => n.Source != SETTINGS_SOURCE);
        Assert.Equal("Ticket", ticketOnB.Title);
        Assert.Equal("bg_color_2", board.BackgroundColor);
        // The layout saved on a under the note's SerializeGuid is found on b under ServiceGuid, so
        // both name the same note once synced.
        Assert.Equal("120", board.GadgetLayouts[ticketOnB.ServiceGuid].Element("X").Value);
    }

    [Fact]
    public void BoardSavedOnOneDeviceIsTheSameBoardOnAnother()
    {
        var a = SignedIn("a");
        var red = a.AddNewTag("red");
        var work = a.AddNewNotebook("Work", false);
        a.Sync();
        // Built from a's cache guids, with no notebook-board flag. SerializeBoardInfo writes a
        // form that another cache can resolve.
        var info = new EvernoteBoardInfo(a, work.CacheGuid, new List<string> { red.CacheGuid }, null) { IsGridLayout = true };
        var saved = new XElement("GadgetSettings");
        info.SerializeBoardInfo(saved);

        var b = SignedIn("b");
        var again = new EvernoteBoardInfo(b, saved);
        Assert.Equal("Work", again.Notebook.Notebook.Name);
        Assert.Equal("red", again.Tags.Single().Tag.Name);
        Assert.True(again.IsGridLayout);
        Assert.False(again.IsNotebookBoard);
        Assert.Null(again.ShareCacheDirName);
        // IsEqual takes b's own cache guids, which shows the saved condition was mapped onto b's
        // notebook and tag.
        Assert.True(again.IsEqual(b, b.NotebookFromGuid(work.ServiceGuid).CacheGuid, new List<string> { b.Tags.Single().CacheGuid }, null));
        Assert.Equal(again.ComparableString,
            new BoardConditionCompare(b, b.NotebookFromGuid(work.ServiceGuid), b.Tags.ToList(), null).ComparableString());
        // Leaving out the tag changes ComparableString, so the tags are part of the comparison.
        Assert.NotEqual(again.ComparableString,
            new BoardConditionCompare(b, b.NotebookFromGuid(work.ServiceGuid), null, null).ComparableString());
    }

    [Fact]
    public void TagBoardSeesNotesEnterAndLeaveItsCondition()
    {
        var a = SignedIn("a");
        var red = a.AddNewTag("red");
        // A board on the red tag alone, with no notebook in its condition.
        var info = new EvernoteBoardInfo(a, null, new List<string> { red.CacheGuid }, null);
        var changes = new List<EvernoteCache.ChangeType>();
        info.FilteredNoteChanged += (sender, e) => changes.Add(e.Type);

        var plain = AddTextNote(a, "Plain", "no tag");
        var tagged = AddTextNote(a, "Tagged", "gets the tag");
        tagged.AddTag(red.CacheGuid);
        // The tagged note enters the condition (Added), changes while inside it (Modified), then
        // is deleted (Deleted). Modifying the untagged note raises nothing.
        a.NoteModified(this, tagged, false, true);
        a.NoteModified(this, tagged, true, true);
        a.DeleteNote(this, tagged);
        a.NoteModified(this, plain, false, true);

        // Compared as numbers: Mono boxes the items of a constant enum array as Int32.
        Assert.Equal(new[] { (int)EvernoteCache.ChangeType.Added, (int)EvernoteCache.ChangeType.Modified, (int)EvernoteCache.ChangeType.Deleted },
            changes.Select(t => (int)t));
        Assert.Empty(info.Notes);
        // After Finalizer the board no longer reacts: a new tagged note leaves the count at three.
        info.Finalizer();
        AddTextNote(a, "Late", "after").AddTag(red.CacheGuid);
        Assert.Equal(3, changes.Count);
    }

    [Fact]
    public void SettingsNoteKeepsTheBoardSize()
    {
        var data = new BoardSettingNoteData { BoardWidth = 800, BoardHeight = 600 };
        var back = new BoardSettingNoteData();
        back.Deserialize(data.Serialize());
        Assert.Equal(800, back.BoardWidth);
        Assert.Equal(600, back.BoardHeight);
    }

    [Fact]
    public void MergeTakesRemoteChangesAndKeepsLocalOnes()
    {
        var a = SignedIn("a");
        var notebook = a.DefaultNotebook;
        BoardSettingNoteData org = Data(notebook.CacheGuid, "bg1", Layout(0, 0), Layout(1, 1), Layout(2, 2), null);
        BoardSettingNoteData local = Data(notebook.CacheGuid, "bg1", Layout(0, 5), Layout(1, 9), Layout(2, 2), null);
        BoardSettingNoteData remote = Data(notebook.SerializeGuid, "bg2", Layout(0, 7), Layout(1, 1), Layout(2, 8), Layout(3, 3));

        // Three-way merge. The background changed only remotely, so bg2 is taken. The label
        // changed on both sides, and the local Y=5 wins over 7. For n1 only the local side
        // changed, so 9 stays. For n2 only the remote side changed, so 8 is taken. n3 exists only
        // remotely and is added. The remote condition names the notebook by SerializeGuid, yet it
        // matches the local CacheGuid.
        Assert.True(SettingsNote.MergeSettingsNote(a, local, org, SettingsNoteContent(remote)));
        Assert.Equal("bg2", local.BackgroundColor);
        Assert.Equal("5", local.LabelLayout.Element("Y").Value);
        Assert.Equal("9", local.GadgetLayouts["n1"].Element("Y").Value);
        Assert.Equal("8", local.GadgetLayouts["n2"].Element("Y").Value);
        Assert.Equal("3", local.GadgetLayouts["n3"].Element("Y").Value);

        BoardSettingNoteData other = Data(a.AddNewNotebook("Other", false).CacheGuid, "bg1", null, null, null, null);
        // A board on another notebook does not match the remote settings, so nothing is merged and
        // the call returns false.
        Assert.False(SettingsNote.MergeSettingsNote(a, other, org, SettingsNoteContent(remote)));
    }

    static BoardSettingNoteData Data(string notebookGuid, string background, XElement label, XElement n1, XElement n2, XElement n3)
    {
        var data = new BoardSettingNoteData { BackgroundColor = background, LabelLayout = label, EvernoteBoardSettings = Condition(notebookGuid) };
        if (n1 != null) data.GadgetLayouts.Add("n1", n1);
        if (n2 != null) data.GadgetLayouts.Add("n2", n2);
        if (n3 != null) data.GadgetLayouts.Add("n3", n3);
        return data;
    }

    [Fact]
    public void GridUndoBringsDeletedNotesBackAndRedoDeletesThemAgain()
    {
        var a = SignedIn("a");
        var synced = AddTextNote(a, "Synced", "on the service");
        a.Sync();
        var local = AddTextNote(a, "Local", "only here");
        var notes = new List<NoteCache> { synced, local };
        foreach (var note in notes)
        {
            a.DeleteNote(this, note);
        }
        // The notes are deleted before the command is built. One was synced to the service and one
        // exists only locally.
        var undo = new GridDeleteNotesUndoCommand(a, notes);

        // Undo restores both kinds of note, and Redo deletes them all again.
        undo.Undo();
        Assert.Equal(new[] { "Local", "Synced" }, a.Notes.Where(n => n.IsActive).Select(n => n.Title).OrderBy(t => t));
        undo.Redo();
        Assert.DoesNotContain(a.Notes, n => n.IsActive);
        // The add command's Redo brings both notes back, the reverse of the delete command.
        new GridAddNotesUndoCommand(a, notes).Redo();
        Assert.Equal(2, a.Notes.Count(n => n.IsActive));
    }

    [Fact]
    public void ShareKeyFileOpensTheSharedBoard()
    {
        var owner = SignedIn("owner");
        var team = owner.AddNewNotebook("Team", false);
        owner.Sync();
        AddTextNote(owner, "Agenda", "for the team", team);
        var data = new BoardSettingNoteData { EvernoteBoardSettings = Condition(team.SerializeGuid) };
        owner.AddNote(this, EvernoteUtility.NewNote("settings", SettingsNoteContent(data), true, SETTINGS_SOURCE), team.CacheGuid);
        owner.Sync();
        // The key returned here goes into the share file, together with the owner's user name and
        // the notebook name.
        string key = owner.ShareNotebook(team, "bob@example.com", true, false);
        string path = Path.Combine(Root, "sharekey.tbs");
        new EvernoteBoardShareFile(key, owner.Username, "Team", true, false).CreateShareFile().Save(path);

        // Reading the file back gives the notebook name and the modifiable flag, which was the
        // fourth constructor argument.
        var file = EvernoteBoardShareFile.LoadEvernoteBoardShareFile(path);
        Assert.Equal("Team", file.NotebookName);
        Assert.True(file.Modifiable);
        var shared = NewCache("EvernoteShare0");
        // A new cache signs in with the share key alone, then syncs fully and downloads the note
        // contents. The settings note can then be read.
        shared.AuthenticateToSharedNotebook(file.ShareKey, null);
        shared.SyncFull();
        shared.DownloadNoteContents();
        var settings = SettingsNote.GetShareSettingsNote(shared, shared.Notebooks.Single());
        var board = new BoardSettingNoteData();
        board.Deserialize(SettingsNote.BoardSettingsFromSettingsElement(SettingsNote.LoadSettingsNote(settings)).Single());
        var info = new EvernoteBoardInfo(shared, board.EvernoteBoardSettings);
        // The board built from the shared cache reports that cache's folder name as its share
        // cache. Of its notes, only Agenda is not a settings note.
        Assert.Equal("EvernoteShare0", info.ShareCacheDirName);
        Assert.Equal("Agenda", info.Notes.Single(n => n.Source != SETTINGS_SOURCE).Title);
    }
}
