/*
 * Exercises board sharing and BoardSync's gadget-file merge without a WPF board. ShareKit builds a
 * local board folder, copies it to a network-folder share, and reaches BoardSync's private methods
 * through reflection on an object made without its constructor. Each sync test first shares and
 * takes BoardStorageInfo snapshots of both sides as the baseline. It then changes files on one or
 * both sides, calls SyncGadgetFiles with the old and new snapshots, and checks which side's
 * content won.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using BulletinBoard.Share;
using Xunit;

// The parts of sharing and syncing that run without WPF: a shared board is a folder holding
// Board.xml, Thumbnail.png, one folder per gadget and a changelog; BoardSync compares snapshots of
// both sides (BoardStorageInfo) and copies gadget files. Board (a WPF Canvas) is not created: the
// storages are those the board would hand over (LocalStorage, RemoteStorage, GetStorage).
static class ShareKit
{
    /// <summary>
    /// Encoding.UTF8.GetBytes writes no preamble, so Read returns exactly the text given.
    /// </summary>
    public static Stream Text(string text) { return new MemoryStream(Encoding.UTF8.GetBytes(text)); }

    public static string Read(IBoardStorage storage, string file)
    {
        using (var reader = new StreamReader(storage.OpenRead(file))) return reader.ReadToEnd();
    }

    /// <summary>A board folder as the program keeps it: Board.xml, Thumbnail.png, gadget folders, LocalCopy.</summary>
    public static void FillBoard(IBoardStorage board, Guid boardGuid, Guid gadget)
    {
        // The Board root carries the board GUID, and the single Gadget element names the gadget
        // whose folder is created below, so Board.xml and the folders agree.
        var doc = new XDocument(new XElement("Board", new XAttribute("BoardGuid", boardGuid),
            new XElement("BoardSettings", new XElement("Background", "white")),
            new XElement("Gadgets", new XElement("Gadget", new XElement("GadgetGuid", gadget),
                new XElement("Layout", new XElement("X", 10)), new XElement("GadgetSettings", "one")))));
        StorageHelper.SaveDocument(board, "Board.xml", doc);
        // The thumbnail holds a few fixed bytes; only its presence matters to the tests.
        board.Create("Thumbnail.png", new MemoryStream(new byte[] { 137, 80, 78, 71 }));
        board.CreateDirectory(gadget.ToString());
        board.GetSubDirectory(gadget.ToString()).Create("note.txt", Text("one"));
        // LocalCopy is a folder that is not a gadget, which lets the snapshot test show that such
        // folders are skipped.
        board.CreateDirectory("LocalCopy");
    }

    /// <summary>What the share copies (CopyBoardStorage): the two board files, then every folder.</summary>
    public static void Share(IBoardStorage local, IBoardStorage remote)
    {
        // Copies the two named files, then each top-level folder, LocalCopy included.
        StorageHelper.CopyFile(local, "Board.xml", remote, "Board.xml");
        StorageHelper.CopyFile(local, "Thumbnail.png", remote, "Thumbnail.png");
        foreach (var dir in local.GetDirectories()) StorageHelper.CopyDirectory(local, dir, remote, dir);
    }

    /// <summary>BoardSync's file logic, without a board (which the tests cannot create).</summary>
    public static BoardSync NewSync()
    {
        // GetUninitializedObject runs no constructor, so no board is needed. The two log fields
        // are then set to empty strings instead of the null they would otherwise hold.
        var sync = (BoardSync)FormatterServices.GetUninitializedObject(typeof(BoardSync));
        Set(sync, "_log", "");
        Set(sync, "_logIndent", "");
        return sync;
    }

    public static void Set(object target, string field, object value)
    {
        // Looks up a private instance field on the runtime type; a misspelled name makes GetField
        // return null and the SetValue call throw.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static object Call(object target, string name, params object[] args)
    {
        // Chooses among overloads by the arguments' runtime types, as with IsGadgetFilesModified,
        // which is called with both two and three arguments. A null argument would throw in
        // GetType.
        var method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null,
            args.Select(a => a.GetType()).ToArray(), null);
        try { return method.Invoke(target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    /// <summary>BoardSync.SyncGadgetFiles with both snapshots of each side, as MergeGadget calls it.</summary>
    public static void SyncFiles(BoardSync sync, Guid gadget, IBoardStorage local, IBoardStorage remote,
        BoardStorageInfo localOld, BoardStorageInfo remoteOld)
    {
        // The new snapshots are taken at call time, so they reflect every change made since the
        // old ones.
        Call(sync, "SyncGadgetFiles", gadget, local, remote, localOld, BoardStorageInfo.FromStorage(local),
            remoteOld, BoardStorageInfo.FromStorage(remote));
    }
}

public class ShareSyncTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbshare-" + Guid.NewGuid().ToString("N"));
    readonly Guid _gadget = Guid.NewGuid();
    readonly LocalStorage _local;
    readonly NetworkFolderStorage _remote;

    public ShareSyncTests()
    {
        // The local board sits in boards/board0 as the program keeps it. The share is a separate
        // folder whose root is created here, since NetworkFolderStorage is given only a path.
        _local = new LocalStorage(Path.Combine(_dir, "boards", "board0"));
        _remote = new NetworkFolderStorage(Path.Combine(_dir, "share"));
        Directory.CreateDirectory(_remote.RootDir);
        ShareKit.FillBoard(_local, Guid.NewGuid(), _gadget);
    }

    public void Dispose() { Directory.Delete(_dir, true); }

    IBoardStorage Gadget(IBoardStorage board) { return board.GetSubDirectory(_gadget.ToString()); }

    [Fact]
    public void SharedFolderHoldsTheBoardAndSnapshotsItsGadgetFiles()
    {
        ShareKit.Share(_local, _remote);
        // WriteChangeLog writes the changelog file and returns a time that equals the file's
        // stored last-write time.
        long changeLogTime = BoardSync.WriteChangeLog(_remote, "user-a");

        // Ordinal order puts the uppercase names before changelog.
        Assert.Equal(new[] { "Board.xml", "Thumbnail.png", "changelog" }, _remote.GetFiles().OrderBy(f => f, StringComparer.Ordinal).ToArray());
        Assert.Equal(changeLogTime, _remote.GetFileLastWrittenTime("changelog"));
        Assert.Equal("one", ShareKit.Read(Gadget(_remote), "note.txt"));

        // Only gadget folders count, not LocalCopy; the board keeps the snapshot in a file.
        var info = BoardStorageInfo.FromStorage(_remote);
        Assert.Equal(new[] { _gadget }, info.FileModifyInfos.Keys.ToArray());
        string saved = Path.Combine(_dir, "RemoteStorageInfo.dat");
        // The snapshot is round-tripped through a file stream, and the note.txt time read back
        // equals the share's file time.
        using (var stream = File.Create(saved)) info.Serialize(stream);
        using (var stream = File.OpenRead(saved)) info = BoardStorageInfo.Deserialize(stream);
        Assert.Equal(Gadget(_remote).GetFileLastWrittenTime("note.txt"), info.GetGadgetFileModifyInfo(_gadget, "note.txt").LastWrittenTime);
        // An unknown file gives null, and an unknown gadget gives a null list rather than an empty
        // one.
        Assert.Null(info.GetGadgetFileModifyInfo(_gadget, "other.txt"));
        Assert.Null(info.GetFileModifyInfosForGadget(Guid.NewGuid()));
    }

    [Fact]
    public void SharedStorageIsLockedByOneUserAtATime()
    {
        var other = new NetworkFolderStorage(_remote.RootDir);
        // The lock is held per user name. A second storage on the same root cannot take it for
        // another user but can for the same one. After Unlock, the other user holds it and the
        // first user is refused.
        Assert.True(_remote.TryLock("user-a"));
        Assert.False(other.TryLock("user-b"));
        Assert.True(other.TryLock("user-a"));   // the same user again (another of its programs)
        _remote.Unlock();
        Assert.True(other.TryLock("user-b"));
        Assert.False(_remote.TryLock("user-a"));
    }

    [Fact]
    public void SyncAfterARemoteChangeBringsItsFilesHome()
    {
        ShareKit.Share(_local, _remote);
        long changeLogTime = BoardSync.WriteChangeLog(_remote, "user-a");
        var localOld = BoardStorageInfo.FromStorage(_local);
        var remoteOld = BoardStorageInfo.FromStorage(_remote);

        // Another user edits a file, adds one, and marks the change.
        Gadget(_remote).Create("note.txt", ShareKit.Text("two"));
        Gadget(_remote).Create("added.txt", ShareKit.Text("new"));
        // The second changelog write returns a time different from the first, marking the share as
        // changed.
        Assert.NotEqual(changeLogTime, BoardSync.WriteChangeLog(_remote, "user-b"));

        var sync = ShareKit.NewSync();
        // The two-argument overload compares whole local snapshots, where nothing changed. The
        // three-argument overload looks at one gadget on the remote side, where a file was edited
        // and one added.
        Assert.False((bool)ShareKit.Call(sync, "IsGadgetFilesModified", localOld, BoardStorageInfo.FromStorage(_local)));
        Assert.True((bool)ShareKit.Call(sync, "IsGadgetFilesModified", _gadget, remoteOld, BoardStorageInfo.FromStorage(_remote)));
        // Only the remote side changed, so the edited file and the new file are both copied down.
        ShareKit.SyncFiles(sync, _gadget, _local, _remote, localOld, remoteOld);

        Assert.Equal("two", ShareKit.Read(Gadget(_local), "note.txt"));
        Assert.Equal("new", ShareKit.Read(Gadget(_local), "added.txt"));
    }

    [Fact]
    public void SyncAfterALocalChangePushesItAndAConflictKeepsTheLocalFile()
    {
        // gone.txt exists when the board is shared, so its later local deletion shows against the
        // baseline.
        Gadget(_local).Create("gone.txt", ShareKit.Text("x"));
        ShareKit.Share(_local, _remote);
        var localOld = BoardStorageInfo.FromStorage(_local);
        var remoteOld = BoardStorageInfo.FromStorage(_remote);

        Gadget(_local).Create("note.txt", ShareKit.Text("local"));
        Gadget(_remote).Create("note.txt", ShareKit.Text("remote"));
        Gadget(_local).DeleteFile("gone.txt");
        var sync = ShareKit.NewSync();
        var localNew = BoardStorageInfo.FromStorage(_local);
        Assert.True((bool)ShareKit.Call(sync, "IsGadgetFilesModified", localOld, localNew));
        // Changed on both sides: a file with a local working copy makes MergeGadget branch the
        // gadget; any other file is taken from the local side.
        Assert.Equal("Changed", ShareKit.Call(sync, "GetGadgetFileModifyType", _gadget, "note.txt", localOld, localNew).ToString());
        Assert.Equal("Changed", ShareKit.Call(sync, "GetGadgetFileModifyType", _gadget, "note.txt", remoteOld, BoardStorageInfo.FromStorage(_remote)).ToString());
        // note.txt changed on both sides and the local side wins, while the local deletion of
        // gone.txt is carried to the share.
        ShareKit.SyncFiles(sync, _gadget, _local, _remote, localOld, remoteOld);

        Assert.Equal("local", ShareKit.Read(Gadget(_remote), "note.txt"));
        Assert.False(Gadget(_remote).FileExists("gone.txt"));
    }

    [Fact]
    public void BranchCopiesTheLocalGadgetUnderANewGuidAndTakesTheRemoteOne()
    {
        ShareKit.Share(_local, _remote);
        Gadget(_local).Create("note.txt", ShareKit.Text("local"));
        Gadget(_remote).Create("note.txt", ShareKit.Text("remote"));

        // MergeGadget's branch: the local files under a new GUID go up, the remote ones come home.
        var branch = Guid.NewGuid();
        // Copies within the local board, from the gadget folder to a folder named by the new GUID.
        StorageHelper.CopyDirectory(_local, _gadget.ToString(), _local, branch.ToString());
        var sync = ShareKit.NewSync();
        // The branch folder goes up first, then the original gadget comes down over the local
        // edit, so both versions survive under different GUIDs.
        ShareKit.Call(sync, "CopyGadgetFiles", branch, _local, _remote);
        ShareKit.Call(sync, "CopyGadgetFiles", _gadget, _remote, _local);

        Assert.Equal("local", ShareKit.Read(_remote.GetSubDirectory(branch.ToString()), "note.txt"));
        Assert.Equal("remote", ShareKit.Read(Gadget(_local), "note.txt"));
    }

    [Fact]
    public void EditedLocalCopyIsCopiedBackAndSyncedUp()
    {
        ShareKit.Share(_local, _remote);
        var localOld = BoardStorageInfo.FromStorage(_local);
        var remoteOld = BoardStorageInfo.FromStorage(_remote);
        // LocalCopy is made without its constructor. The test supplies its entry list and the
        // callback mapping a gadget GUID to a GadgetStorage inside the local board.
        var copies = (LocalCopy)FormatterServices.GetUninitializedObject(typeof(LocalCopy));
        ShareKit.Set(copies, "_fileLocalCopies", new List<FileLocalCopy>());
        ShareKit.Set(copies, "_getStorage", (Func<Guid, GadgetStorage>)(g => new GadgetStorage(_local.GetPath(g.ToString()), g)));

        string path = copies.CreateLocalCopy(_gadget, "note.txt", _local);
        // Asking again for the same gadget file returns the existing copy's path instead of making
        // a second copy.
        Assert.Equal(path, copies.CreateLocalCopy(_gadget, "note.txt", _local));
        // An untouched copy reports nothing to copy back.
        Assert.Empty(copies.CopyModifiedLocalCopy());
        File.WriteAllText(path, "edited");
        // The write time is set a minute ahead so the copy is plainly newer than when it was made.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));

        // The entries outlive a restart (LocalShareSettings.xml).
        var saved = copies.Serialize();
        // Serialize and Deserialize restore the entries into the same object, and the edit is
        // still detected afterwards.
        copies.Deserialize(saved);
        // The first call copies the edit into the gadget folder and returns that entry. The second
        // call finds nothing, so the entry's record was brought up to date.
        Assert.Single(copies.CopyModifiedLocalCopy());
        Assert.Empty(copies.CopyModifiedLocalCopy());
        Assert.Equal("edited", ShareKit.Read(Gadget(_local), "note.txt"));

        // The copied-back file counts as a local change, so the sync pushes it to the share.
        ShareKit.SyncFiles(ShareKit.NewSync(), _gadget, _local, _remote, localOld, remoteOld);
        Assert.Equal("edited", ShareKit.Read(Gadget(_remote), "note.txt"));
    }
}
