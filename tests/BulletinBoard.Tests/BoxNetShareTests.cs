using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using BoxNet.StandIn;
using BulletinBoard;
using BulletinBoard.BoxNet;
using BulletinBoard.Share;
using Xunit;

// Sharing, opening and syncing a board through a Box.net folder (BoxNetStorage), against the
// stand-in server (stubs/BoxNet) that the BoxNetServer setting points the program at.
[Collection("ProgramState")]
public class BoxNetShareTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbboxshare-" + Guid.NewGuid().ToString("N"));
    readonly BoxNetServer _server;
    readonly Guid _gadget = Guid.NewGuid();
    readonly LocalStorage _local;
    readonly IBoardStorage _remote;

    public BoxNetShareTests()
    {
        Directory.CreateDirectory(_dir);
        _server = new BoxNetServer(Path.Combine(_dir, "server"), "alice");
        string config = Path.Combine(_dir, "Configuration.xml");
        new XElement("Configuration", new XElement("BoxNetServer", _server.Start(0))).Save(config);
        Configuration.Load(config);

        _local = new LocalStorage(Path.Combine(_dir, "boards", "board0"));
        ShareKit.FillBoard(_local, Guid.NewGuid(), _gadget);
        // The empty folder picked in BoxNetShareSetting.
        var root = new BoxNetStorage(Token("alice"), "0");
        root.CreateDirectory("Shared board");
        _remote = root.GetSubDirectory("Shared board");
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_dir, true);
    }

    // The ticket signed in on its page (the user's browser), as the logon dialog does.
    static string Token(string login)
    {
        var box = new BoxNetHelper();
        string ticket = box.GetTicket();
        new WebClient().DownloadString(box.GetTicketAuthenticateUrl(ticket) + "?login=" + login);
        box.GetToken(ticket);
        return box.AuthToken;
    }

    // The storage as a board reloads it from its ShareStorageSettings, with another user's token.
    static IBoardStorage Reload(IBoardStorage storage, string token)
    {
        var settings = new XElement("ShareStorageSettings");
        storage.Serialize(settings);
        settings.Element(BoxNetStorage.TOKEN_ELEMENT).Value = token;
        return StorageFactories.Deserialize(storage.GetStorageClassName(), settings);
    }

    IBoardStorage Gadget(IBoardStorage board) { return board.GetSubDirectory(_gadget.ToString()); }

    [Fact]
    public void BoardSharedToBoxNetOpensElsewhereUnderItsLock()
    {
        ShareKit.Share(_local, _remote);
        // The board takes its first snapshot of the share right after the copy.
        Assert.Equal(new[] { "note.txt" }, BoardStorageInfo.FromStorage(_remote).GetFileModifyInfosForGadget(_gadget).Select(f => f.FileName).ToArray());
        long changeLogTime = BoardSync.WriteChangeLog(_remote, "alice");

        var bobs = Reload(_remote, Token("bob"));
        Assert.Equal(new[] { "Board.xml", "Thumbnail.png", "changelog" }, bobs.GetFiles().OrderBy(f => f, StringComparer.Ordinal).ToArray());
        Assert.Equal(changeLogTime, bobs.GetFileLastWrittenTime("changelog"));

        // Opening locks the share and copies it into a local board folder.
        Assert.True(bobs.TryLock("bob"));
        Assert.False(_remote.TryLock("alice"));
        var opened = new LocalStorage(Path.Combine(_dir, "bob", "board"));
        ShareKit.Share(bobs, opened);
        bobs.Unlock();
        Assert.True(_remote.TryLock("alice"));
        _remote.Unlock();

        Assert.Equal(ShareKit.Read(_local, "Board.xml"), ShareKit.Read(opened, "Board.xml"));
        Assert.Equal("one", ShareKit.Read(Gadget(opened), "note.txt"));
    }

    [Fact]
    public void BoxNetShareSyncsBothWays()
    {
        ShareKit.Share(_local, _remote);
        long changeLogTime = BoardSync.WriteChangeLog(_remote, "alice");
        var localOld = BoardStorageInfo.FromStorage(_local);
        var remoteOld = BoardStorageInfo.FromStorage(_remote);

        // Box.net keeps times in seconds: the other user's change comes a second later.
        Thread.Sleep(1100);
        var bobs = Reload(_remote, Token("bob"));
        Gadget(bobs).Create("note.txt", ShareKit.Text("bob's"));
        BoardSync.WriteChangeLog(bobs, "bob");

        _remote.RefreshStorageInfo();
        Assert.NotEqual(changeLogTime, _remote.GetFileLastWrittenTime("changelog"));
        ShareKit.SyncFiles(ShareKit.NewSync(), _gadget, _local, _remote, localOld, remoteOld);
        Assert.Equal("bob's", ShareKit.Read(Gadget(_local), "note.txt"));

        localOld = BoardStorageInfo.FromStorage(_local);
        remoteOld = BoardStorageInfo.FromStorage(_remote);
        Gadget(_local).Create("added.txt", ShareKit.Text("alice's"));
        ShareKit.SyncFiles(ShareKit.NewSync(), _gadget, _local, _remote, localOld, remoteOld);
        Assert.Equal("alice's", ShareKit.Read(Gadget(Reload(_remote, Token("bob"))), "added.txt"));
    }
}
