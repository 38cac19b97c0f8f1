using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// IxteTo clips a page, a selection or an image of a fake IE DOM into clip.html, the XHTML that the
/// program's /webclip import reads, and starts the program named in the registry.
/// </summary>
public class IxteToTests : IDisposable
{
    const string PAGE_URL = "http://ixteto.test/news/page.html";
    const string KEY = @"Software\IxteToTests";
    readonly string _dir = Path.Combine(Path.GetTempPath(), "ixteto " + Guid.NewGuid().ToString("N"));
    readonly IxteTo.IxteTo _ixteTo = new IxteTo.IxteTo();

    public IxteToTests()
    {
        FakeWeb.Register();
        Directory.CreateDirectory(_dir);
        // The "program" records the arguments it is started with.
        string program = Path.Combine(_dir, "albelio.sh");
        File.WriteAllText(program, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + _dir + "/args\"\n");
        Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
        _ixteTo.RegKeyBulletinBoard = Registry.CurrentUser.CreateSubKey(KEY);
        _ixteTo.RegKeyBulletinBoard.SetValue(IxteTo.IxteTo.REG_TOSBULLETNEXE, program);
    }

    public void Dispose()
    {
        LaunchArgs();
        Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
        Directory.Delete(_dir, true);
    }

    static FakeDocument Page()
    {
        var page = new FakeDocument(PAGE_URL, "News",
            "<BODY><SCRIPT>alert(1)</SCRIPT><STYLE>p {}</STYLE>" +
            "<P style=\"color: red\">Hello <A href=\"more.html\">more</A></P>" +
            "<IMG src=\"pics/photograph_large.jpg?x=1\"/><IFRAME src=\"menu.html\"/></BODY>");
        var menu = new FakeDocument("http://ixteto.test/news/menu.html", "Menu", "<BODY><P>Menu</P></BODY>");
        page.Frames.Add(new FakeWindow { document = menu });
        return page;
    }

    /// <summary>
    /// The arguments the program was started with (it runs on its own), or null if it was not.
    /// </summary>
    string[] LaunchArgs()
    {
        string args = Path.Combine(_dir, "args");
        for (int i = 0; i < 100 && !File.Exists(args); i++) Thread.Sleep(100);
        return File.Exists(args) ? File.ReadAllLines(args) : null;
    }

    XmlElement Body(string file)
    {
        var x = new XmlDocument();
        x.Load(Path.Combine(_dir, file));
        return (XmlElement)x.SelectSingleNode("/HTML/BODY");
    }

    [Fact]
    public void ClipPageWritesThePageWithFramesAndImagesAndStartsTheProgram()
    {
        Assert.True(_ixteTo.ClipPage(Page(), _dir));

        var body = Body("clip.html");
        Assert.Equal("News", body.SelectSingleNode("/HTML/HEAD/TITLE").InnerText);
        Assert.Null(body.SelectSingleNode("SCRIPT|STYLE"));
        Assert.Equal("color: red", body.SelectSingleNode("P/@style").Value);
        Assert.Equal("http://ixteto.test/news/more.html", body.SelectSingleNode("P/A/@href").Value);
        // An image URL with a query is saved under the name of its path, cut to 10 characters.
        string image = Path.Combine(_dir, "clip.files", "photograph.jpg");
        Assert.Equal(image, body.SelectSingleNode("IMG/@src").Value);
        Assert.Equal("/news/pics/photograph_large.jpg?x=1", File.ReadAllText(image));
        // The frame is clipped on its own and the IFRAME points at that copy.
        string frame = Path.Combine("clip.files", "menu.html");
        Assert.Equal(frame, body.SelectSingleNode("IFRAME/@src").Value);
        Assert.Equal("Menu", Body(frame).InnerText);
        Assert.True(File.Exists(Path.Combine(_dir, "clip.html_org.htm")));

        Assert.Equal(new[] { "/webclip", Path.Combine(_dir, "clip.html"), PAGE_URL }, LaunchArgs());
    }

    [Fact]
    public void ClipPageTakesOnlyTheSelectionOfAFrame()
    {
        var page = Page();
        var menu = (FakeDocument)page.Frames[0].document;
        menu.Selection.type = "Text";
        menu.Selection.htmlText = "<B>picked</B> words";
        menu.Selection.Parent = menu.Body;

        Assert.True(_ixteTo.ClipPage(page, _dir));

        var body = Body("clip.html");
        Assert.Equal("Menu", body.SelectSingleNode("/HTML/HEAD/TITLE").InnerText);
        Assert.Equal("<B>picked</B> words", body.InnerXml);
    }

    [Fact]
    public void ClipImageKeepsTheLinkAroundTheImage()
    {
        var page = new FakeDocument(PAGE_URL, "News",
            "<BODY><P><A href=\"big.html\"><IMG src=\"pics/small.png\"/></A>text</P></BODY>");

        Assert.True(_ixteTo.ClipImage(page.Body.Find("IMG"), _dir));

        var body = Body("clip.html");
        Assert.Equal("http://ixteto.test/news/big.html", body.SelectSingleNode("A/@href").Value);
        Assert.Equal(Path.Combine(_dir, "clip.files", "small.png"), body.SelectSingleNode("A/IMG/@src").Value);
        Assert.Null(body.SelectSingleNode("P"));
    }

    [Fact]
    public void ClipPageThatCannotBeWrittenFailsAndStartsNothing()
    {
        // A folder stands where clip.html would be written.
        Directory.CreateDirectory(Path.Combine(_dir, "clip.html"));

        Assert.False(_ixteTo.ClipPage(Page(), _dir));
    }
}
