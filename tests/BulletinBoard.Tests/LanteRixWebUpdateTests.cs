/*
 * Runs the board web update end to end against local files. Offer writes a zipped board data
 * folder plus two summaries: a "server" summary naming the revision and data URL, and a user
 * summary at revision 1 pointing to it. Update then hands the user summary to BoardWebUpdate. The
 * tests check that a newer revision is unpacked under the user folder and reported to the board.
 * They also check that an equal revision, a signature that does not match and a revision escaping
 * the board folder are refused, and that UpdateInfo schedules the next request.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using LanteRix;
using LanteRix.Others;
using Xunit;

/// <summary>
/// The web update of the LanteRix board layout, against Summary.xml and board data made here;
/// file: URLs stand for the update server.
/// </summary>
public class LanteRixWebUpdateTests : IDisposable
{
    readonly string _root = Path.Combine(Path.GetTempPath(), "lanterix update " + Guid.NewGuid().ToString("N"));
    readonly string _user;
    readonly Board _board = new Board();

    public LanteRixWebUpdateTests()
    {
        _user = Path.Combine(_root, "user");
        Directory.CreateDirectory(_user);
    }

    public void Dispose()
    {
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// The board the update reports to; the boards share one dispatcher on a thread of its own
    /// (Mono runs one dispatcher at a time).
    /// </summary>
    class Board : IWebUpdateTarget
    {
        /// <summary>
        /// The dispatcher is static, so every Board shares one dispatcher thread, started once when
        /// the type is first used. WebUpdated sets a ManualResetEvent, so a test can wait for it
        /// from any thread.
        /// </summary>
        static readonly Dispatcher _dispatcher = StartDispatcher();
        public readonly ManualResetEvent Updated = new ManualResetEvent(false);
        public Dispatcher Dispatcher { get { return _dispatcher; } }

        static Dispatcher StartDispatcher()
        {
            Dispatcher dispatcher = null;
            var ready = new ManualResetEvent(false);
            // The lambda stores the new thread's dispatcher before Dispatcher.Run blocks in its
            // message loop. ready makes StartDispatcher return only after that variable is set.
            var thread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); });
            // Background, so the endless Run loop does not keep the test process alive.
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return dispatcher;
        }

        public void WriteErrorLog(string text, Exception ex) { }
        public void WebUpdated() { Updated.Set(); }
    }

    /// <summary>
    /// more is inserted inside SUM_INFO after DATA_URL, letting a test add extra elements such as a
    /// signature URL.
    /// </summary>
    static string Summary(string rev, string sumUrl, string dataUrl, string more)
    {
        return "<SUM_INFO><REV>" + rev + "</REV><SUM_URL>" + sumUrl + "</SUM_URL><DATA_URL>" + dataUrl + "</DATA_URL>" + more + "</SUM_INFO>";
    }

    /// <summary>
    /// Puts on the "server" the board data of revision rev and the Summary.xml offering it, and
    /// returns the user's Summary.xml of revision 1 that points at it.
    /// </summary>
    string Offer(string rev, string more = "")
    {
        string data = Path.Combine(_root, "data");
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "SOLVIMEXGadgetInfo.xml"), "<GarlaLin />");
        string zip = Path.Combine(_root, "board data.zip");
        ZIPBoardData.startZip(data, zip);
        // AbsoluteUri turns the local path into a file: URL, escaping the spaces in the folder
        // name.
        string server = new Uri(Path.Combine(_root, "server.xml")).AbsoluteUri;
        File.WriteAllText(Path.Combine(_root, "server.xml"), Summary(rev, server, new Uri(zip).AbsoluteUri, ""));
        // The user summary has an empty DATA_URL. The update follows its SUM_URL to the server
        // summary, which supplies the new revision and the data URL.
        File.WriteAllText(Path.Combine(_root, "Summary.xml"), Summary("1", server, "", more));
        return Path.Combine(_root, "Summary.xml");
    }

    BoardWebUpdate.UpdateResult Update(string summary)
    {
        string newSummary = "";
        // newSummary is passed by ref; the tests check only the result and the files written.
        return new BoardWebUpdate(_board, _user, Path.Combine(_root, "SOLVIMEXGadgetInfo.xml")).startUpdate(summary, ref newSummary);
    }

    [Fact]
    public void ANewRevisionIsUnpackedAndTheBoardRebuilt()
    {
        Assert.Equal(BoardWebUpdate.UpdateResult.SuccessUpdated, Update(Offer("2")));
        // The data is unpacked into GarlaLin/<rev> under the user folder, and the user's
        // GarlaLin/Summary.xml now records revision 2.
        Assert.True(File.Exists(Path.Combine(_user, "GarlaLin", "2", "SOLVIMEXGadgetInfo.xml")));
        Assert.Contains("<REV>2</REV>", File.ReadAllText(Path.Combine(_user, "GarlaLin", "Summary.xml")));
        // The board's notification may arrive after startUpdate returns, so the test waits up to
        // five seconds for it.
        Assert.True(_board.Updated.WaitOne(5000));
    }

    [Fact]
    public void TheSameRevisionIsNotDownloadedAgain()
    {
        // Revision 1 equals the user summary's own, so nothing is downloaded and no revision
        // folder is made.
        Assert.Equal(BoardWebUpdate.UpdateResult.SuccessNoUpdate, Update(Offer("1")));
        Assert.False(Directory.Exists(Path.Combine(_user, "GarlaLin", "1")));
    }

    [Fact]
    public void ASummaryWhoseSignatureDoesNotMatchIsRefused()
    {
        // The summary gets a SUM_URL_SIGN pointing at a signature file that does not match. The
        // whole update then fails before anything is unpacked.
        File.WriteAllText(Path.Combine(_root, "summary.sign"), Convert.ToBase64String(new byte[128]));
        string sign = "<SUM_URL_SIGN>" + new Uri(Path.Combine(_root, "summary.sign")).AbsoluteUri + "</SUM_URL_SIGN>";
        Assert.Equal(BoardWebUpdate.UpdateResult.Fail, Update(Offer("2", sign)));
        Assert.False(Directory.Exists(Path.Combine(_user, "GarlaLin", "2")));
    }

    [Fact]
    public void ARevisionThatLeadsOutOfTheBoardFolderIsRefused()
    {
        // Combined with the board folder, "../outside" would resolve to user/outside; the revision
        // is refused and nothing appears there.
        Assert.Equal(BoardWebUpdate.UpdateResult.Fail, Update(Offer("../outside")));
        Assert.False(Directory.Exists(Path.Combine(_user, "outside")));
    }

    [Fact]
    public void TheServerIsAskedADayLaterForTheSummaryTheScheduleWasSetFor()
    {
        string upInfo = Path.Combine(_root, "UpInfo.xml");
        // A fresh UpdateInfo with no saved file is due at once. Once a successful update for
        // new.xml is saved, the next request for new.xml moves about a day ahead. old.xml no
        // longer matches the saved summary, so it is still due at once.
        var info = new UpdateInfo("old.xml", upInfo);
        Assert.True(info.nextRequestDay <= DateTime.Now);
        info.setSuccessUpdate("new.xml");
        info.save();
        Assert.True(new UpdateInfo("new.xml", upInfo).nextRequestDay > DateTime.Now.AddHours(23));
        Assert.True(new UpdateInfo("old.xml", upInfo).nextRequestDay <= DateTime.Now);
    }
}
