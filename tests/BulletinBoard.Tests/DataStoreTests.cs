/*
 * Checks the user's data folder: DataStore.Profile points it at a temp folder, NormalModeDataStore
 * fills it from the shipped defaults on first run, and ClearUserData wipes it. It also checks
 * BoardsXmlFile's round trip and version rule, and SafeXmlFile's backup on save and fallback on
 * load. The collection keeps these tests from running alongside other classes that set
 * program-wide state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using BulletinBoard;
using Xunit;

/// <summary>
/// The user's data: the first run's copy of the shipped defaults, /clearuserdata, Boards.xml and
/// the safe save of the XML files.
/// </summary>
[Collection("ProgramState")]
public class DataStoreTests : IDisposable
{
    /// <summary>
    /// A new unique folder per test instance. It is not created here, so the first run of the store
    /// creates it.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbdata-" + Guid.NewGuid().ToString("N"));

    public DataStoreTests()
    {
        // A rooted /profile is the user folder itself.
        DataStore.Profile = _dir;
    }

    public void Dispose()
    {
        // Reset so that other classes in the collection see the default profile again.
        DataStore.Profile = null;
        if (Directory.Exists(_dir))
        {
            Directory.Delete(_dir, true);
        }
    }

    [Fact]
    public void FirstRunCopiesTheDefaultsAndClearUserDataStartsOver()
    {
        // Constructing the store on an empty profile copies the defaults, including board0's
        // Board.xml.
        var store = new NormalModeDataStore();
        Assert.Equal(Path.Combine(_dir, "Boards.xml"), store.BoardsFilePath);
        Assert.Equal(Path.Combine(_dir, "Boards"), store.UserBoardsStorage.RootDir);
        Assert.True(File.Exists(Path.Combine(_dir, "Boards", "board0", "Board.xml")));

        // The user's own list is kept at the next start.
        File.WriteAllText(store.BoardsFilePath, "<BoardSettings version=\"1.6\"><Boards /></BoardSettings>");
        // An existing Boards.xml with no boards is kept as the user wrote it, not replaced by the
        // defaults.
        new NormalModeDataStore();
        Assert.DoesNotContain("board0", File.ReadAllText(store.BoardsFilePath));

        // The whole profile folder is removed, so the next store copies the defaults again and
        // board0 is back.
        DataStore.ClearUserData();
        Assert.False(Directory.Exists(_dir));
        new NormalModeDataStore();
        Assert.Contains("board0", File.ReadAllText(store.BoardsFilePath));
    }

    [Fact]
    public void BoardsXmlKeepsTheBoardsAndTheRecycleBinThroughBoardInfo()
    {
        var board = new BoardInfo {
            BoardFileName = "board0/Board.xml", IsBoardEdittable = true, BoardBackground = "bg_color_3", BoardLabel = "Work",
            Guid = Guid.NewGuid(), IsHidden = true, BoardImageCacheFileName = "Board.png",
            EvernoteBoardSettings = new XElement("EvernoteBoardInfo", new XElement("NotebookGuid", "n1")) };
        var recycled = new BoardInfo { BoardFileName = "old/Board.xml", Guid = Guid.NewGuid() };

        // The document goes through its text form and is parsed again, so the round trip covers
        // the saved XML and not just objects in memory.
        var doc = BoardsXmlFile.Serialize(new[] { board }, new[] { recycled });
        var boards = new List<BoardInfo>();
        var recycleBin = new List<BoardInfo>();
        BoardsXmlFile.Deserialize(XDocument.Parse(doc.ToString()), boards, recycleBin);

        BoardInfo read = Assert.Single(boards);
        Assert.Equal(board.BoardFileName, read.BoardFileName);
        Assert.Equal(board.Guid, read.Guid);
        Assert.Equal("bg_color_3", read.BoardBackground);
        Assert.Equal("Work", read.BoardLabel);
        Assert.True(read.IsHidden);
        Assert.Equal("Board.png", read.BoardImageCacheFileName);
        Assert.Equal("n1", read.EvernoteBoardSettings.Element("NotebookGuid").Value);
        Assert.Equal(recycled.Guid, Assert.Single(recycleBin).Guid);
    }

    [Fact]
    public void AnOldListIsReadAndABrokenEntryOrANewerListIsNot()
    {
        var boards = new List<BoardInfo>();
        // A list in the older format has a root <Boards>. An entry with no FileName is skipped
        // instead of failing the read.
        var v1 = XDocument.Parse("<Boards><Board><FileName>board1.xml</FileName></Board><Board><Label>no file</Label></Board></Boards>");
        BoardsXmlFile.Deserialize(v1, boards, new List<BoardInfo>());
        Assert.Equal("board1.xml", Assert.Single(boards).BoardFileName);

        var newer = XDocument.Parse("<BoardSettings version=\"2.0\"><Boards /></BoardSettings>");
        // Version 2.0 is newer than the current list format, so the read throws
        // BulletinBoardException.
        Assert.Throws<BulletinBoardException>(() => BoardsXmlFile.Deserialize(newer, boards, new List<BoardInfo>()));
    }

    [Fact]
    public void ASaveKeepsThePreviousFileAndABrokenFileIsReadFromIt()
    {
        Directory.CreateDirectory(_dir);
        string path = Path.Combine(_dir, "Settings.xml");
        SafeXmlFile.Save(path, new XDocument(new XElement("Settings", "1")), true);
        // The second save leaves the previous content ("1") in the .bak file and leaves no .saving
        // file behind.
        SafeXmlFile.Save(path, new XDocument(new XElement("Settings", "2")), true);
        Assert.Equal("1", XDocument.Load(path + ".bak").Root.Value);
        Assert.False(File.Exists(path + ".saving"));

        File.WriteAllText(path, "<Settings>");
        // With true, a main file that no longer parses is read from .bak. With false, the parse
        // error reaches the caller.
        Assert.Equal("1", SafeXmlFile.Load(path, true).Root.Value);
        Assert.ThrowsAny<Exception>(() => SafeXmlFile.Load(path, false));
    }
}
