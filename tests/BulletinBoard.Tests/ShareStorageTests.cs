/*
 * Checks the local storage classes. BoardsStorage names board folders board0, board1 and so on,
 * reusing freed numbers. GadgetStorage keeps files by name, refuses to overwrite through
 * CreateNew, and gives copies free names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BulletinBoard.Share;
using Xunit;

public class ShareStorageTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbtest-" + Guid.NewGuid().ToString("N"));

    public ShareStorageTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void NewBoardTakesTheLowestFreeSlot()
    {
        var boards = new BoardsStorage(new LocalStorage(_dir));
        Assert.Equal("board0", boards.CreateBoard());
        Assert.Equal("board1", boards.CreateBoard());
        Directory.CreateDirectory(Path.Combine(_dir, "Board2"));   // taken whatever its case
        boards.DeleteBoard("board0");
        // board0 was freed, so it is taken first; Board2 holds number 2 regardless of its case, so
        // the next board is board3.
        Assert.Equal("board0", boards.CreateBoard());
        Assert.Equal("board3", boards.CreateBoard());
        Assert.True(boards.GetBoardStorage("board3").DirectoryExists(""));
    }

    [Fact]
    public void GadgetFilesAreListedByNameAndCopiesGetFreeNames()
    {
        var storage = new GadgetStorage(Path.Combine(_dir, "gadget"), Guid.NewGuid());
        Assert.True(storage.IsEmpty());
        storage.Create("a.txt", new MemoryStream(Encoding.UTF8.GetBytes("one")));
        Assert.False(storage.CreateNew("a.txt", new MemoryStream()));

        string local = Path.Combine(_dir, "a.txt");
        File.WriteAllText(local, "two");
        // a.txt is taken, so the copy becomes a0.txt. Passing true moves the file, so the source
        // is gone afterwards.
        Assert.Equal("a0.txt", storage.CopyFromLocal(local, true));
        Assert.False(File.Exists(local));

        Assert.Equal(new[] { "a.txt", "a0.txt" }, storage.GetFiles().OrderBy(f => f).ToArray());
        using (var reader = new StreamReader(storage.OpenRead("a0.txt")))
        {
            Assert.Equal("two", reader.ReadToEnd());
        }
    }
}
