/*
 * Runs BoxNetHelper against a BoxNetServer that each test instance starts in its own temp folder.
 * The server is reached through a Configuration.xml written there and loaded into the program-wide
 * Configuration. That shared setting is why the class sits in the "ProgramState" collection. The
 * static helpers sign in (ticket, authenticate page, token) and wrap REST calls, each asserting
 * the status it expects, so a failed call stops the test at that step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using BoxNet.StandIn;
using BulletinBoard;
using BulletinBoard.BoxNet;
using Xunit;

// BoxNetHelper's calls against the Box.net stand-in (stubs/BoxNet), which the BoxNetServer setting
// of Configuration.xml points the helper at.
// Configuration (the BoxNetServer setting) is the program's: one class at a time.
[Collection("ProgramState")]
public class BoxNetHelperTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh folder and server data.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbboxnet-" + Guid.NewGuid().ToString("N"));
    readonly BoxNetServer _server;

    public BoxNetHelperTests()
    {
        Directory.CreateDirectory(_dir);
        // The server keeps its files under _dir/server and signs tickets in as the given login.
        _server = new BoxNetServer(Path.Combine(_dir, "server"), "alice");
        string config = Path.Combine(_dir, "Configuration.xml");
        // The value Start returns becomes the BoxNetServer setting. It is loaded next, before any
        // helper makes a call.
        new XElement("Configuration", new XElement("BoxNetServer", _server.Start(0))).Save(config);
        Configuration.Load(config);
    }

    public void Dispose()
    {
        // Stops the server first, then removes everything it stored along with the configuration
        // file.
        _server.Dispose();
        Directory.Delete(_dir, true);
    }

    // The user's browser opens the sign-in page of the ticket.
    static BoxNetHelper LogOn(BoxNetHelper box)
    {
        // The order matters: the token is asked for only after the ticket's page was fetched.
        // Before that the server answers not_logged_in, as the first test shows.
        string ticket = box.GetTicket();
        new WebClient().DownloadString(box.GetTicketAuthenticateUrl(ticket));
        box.GetToken(ticket);
        return box;
    }

    static XElement Tree(BoxNetHelper box, string folderId)
    {
        // Lists the given folder ("0" is the root in these tests) and returns the <folder> element
        // under <tree>, after asserting listing_ok.
        var response = box.RestRequest("get_account_tree", true,
            new BoxNetHelper.RestParam("folder_id", folderId), new BoxNetHelper.RestParam("params[]", "nozip"));
        Assert.Equal("listing_ok", BoxNetHelper.GetResponseStatus(response));
        return response.Element("tree").Element("folder");
    }

    static XElement CreateFolder(BoxNetHelper box, string parentId, string name, string status)
    {
        // Returns the <folder> element whatever the status. On s_folder_exists it describes the
        // folder already there, which the folder test relies on.
        var response = box.RestRequest("create_folder", true, new BoxNetHelper.RestParam("parent_id", parentId),
            new BoxNetHelper.RestParam("name", name), new BoxNetHelper.RestParam("share", "0"));
        Assert.Equal(status, BoxNetHelper.GetResponseStatus(response));
        return response.Element("folder");
    }

    static string Upload(BoxNetHelper box, string folderId, string name, byte[] content)
    {
        var files = new List<KeyValuePair<string, Stream>> { new KeyValuePair<string, Stream>(name, new MemoryStream(content)) };
        var response = box.UploadFiles(folderId, files, null, null);
        Assert.Equal("upload_ok", BoxNetHelper.GetResponseStatus(response));
        return (string)response.Element("files").Element("file").Attribute("id");
    }

    static byte[] Download(BoxNetHelper box, string fileId)
    {
        // The whole response stream is copied into memory, and both streams are disposed.
        using (var stream = box.DownloadFile(fileId))
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    [Fact]
    public void TicketSignedInOnItsPageGivesTokenAndUserName()
    {
        var box = new BoxNetHelper();
        string ticket = box.GetTicket();
        // Before the ticket is signed in, GetToken reports not_logged_in and leaves AuthToken
        // null.
        Assert.Equal("not_logged_in", BoxNetHelper.GetResponseStatus(box.GetToken(ticket)));
        Assert.Null(box.AuthToken);

        // Fetching the authenticate URL stands for the user signing in through the browser.
        new WebClient().DownloadString(box.GetTicketAuthenticateUrl(ticket));
        var response = box.GetToken(ticket);
        Assert.Equal("get_auth_token_ok", BoxNetHelper.GetResponseStatus(response));
        Assert.Equal("alice", response.Element("user").Element("login").Value);
        Assert.Equal("alice", box.GetUserName());

        // A stored token still works for a new helper; a wrong one gives no user.
        Assert.Equal("alice", new BoxNetHelper { AuthToken = box.AuthToken }.GetUserName());
        // A token changed by one leading character yields a null user name rather than an
        // exception.
        Assert.Null(new BoxNetHelper { AuthToken = "x" + box.AuthToken }.GetUserName());
    }

    [Fact]
    public void FoldersAreCreatedOnceListedInTheTreeAndDeletedWithTheirFiles()
    {
        var box = LogOn(new BoxNetHelper());
        string boards = (string)CreateFolder(box, "0", "Boards", "create_ok").Element("folder_id");
        // The name holds &, #, + and %20, so it must survive request escaping and come back
        // unchanged in the listing.
        string board = (string)CreateFolder(box, boards, "Tom & Jerry #1+%20", "create_ok").Element("folder_id");
        // A second create with the same name gives s_folder_exists and the existing folder's id,
        // plus the signed-in user's user_id.
        var again = CreateFolder(box, boards, "Tom & Jerry #1+%20", "s_folder_exists");
        Assert.Equal(board, (string)again.Element("folder_id"));
        Assert.Equal(box.RestRequest("get_account_info", true).Element("user").Element("user_id").Value, (string)again.Element("user_id"));
        Upload(box, board, "Board.xml", new byte[] { 1 });

        var root = Tree(box, "0");
        // Single() fails if the repeated create had made a second folder.
        var listed = root.Element("folders").Elements("folder").Single(f => (string)f.Attribute("name") == "Boards")
            .Element("folders").Elements("folder").Single();
        Assert.Equal(board, (string)listed.Attribute("id"));
        Assert.Equal("Tom & Jerry #1+%20", (string)listed.Attribute("name"));
        Assert.Equal("Board.xml", (string)listed.Element("files").Element("file").Attribute("file_name"));

        // Deleting a folder with target "folder" also removes the Board.xml uploaded into it.
        var deleted = box.RestRequest("delete", true, new BoxNetHelper.RestParam("target", "folder"), new BoxNetHelper.RestParam("target_id", board));
        Assert.Equal("s_delete_node", BoxNetHelper.GetResponseStatus(deleted));
        Assert.Null(Tree(box, boards).Element("folders"));   // an empty folder lists no <folders>
    }

    [Fact]
    public void UploadedFilesDownloadByteForByteAndAreReplacedInPlace()
    {
        var box = LogOn(new BoxNetHelper());
        string folder = (string)CreateFolder(box, "0", "Board", "create_ok").Element("folder_id");
        // 10000 bytes cycle through every byte value (7 is odd), followed by a CRLF "--" CRLF tail
        // that resembles a multipart boundary line. The upload body must therefore carry bytes
        // that look like framing.
        byte[] content = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).Concat(System.Text.Encoding.ASCII.GetBytes("\r\n--\r\n")).ToArray();

        string id = Upload(box, folder, "Thumbnail.png", content);
        Assert.Equal(content, Download(box, id));
        // Uploading the same name into the same folder keeps the file id and replaces the content,
        // so the listing's size becomes "1".
        Assert.Equal(id, Upload(box, folder, "Thumbnail.png", new byte[] { 42 }));
        Assert.Equal(new byte[] { 42 }, Download(box, id));
        var file = Tree(box, folder).Element("files").Elements("file").Single();
        Assert.Equal("1", (string)file.Attribute("size"));

        var deleted = box.RestRequest("delete", true, new BoxNetHelper.RestParam("target", "file"), new BoxNetHelper.RestParam("target_id", id));
        Assert.Equal("s_delete_node", BoxNetHelper.GetResponseStatus(deleted));
        Assert.Null(Tree(box, folder).Element("files"));
        // Once deleted, the file can no longer be downloaded: DownloadFile throws WebException.
        Assert.Throws<WebException>(() => box.DownloadFile(id));
    }
}
