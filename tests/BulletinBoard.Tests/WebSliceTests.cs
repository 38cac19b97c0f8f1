/*
 * Checks two static helpers of Browser: choosing the feed text to show and appending a zoom
 * declaration to an inline style.
 */
using System.Xml;
using Xunit;

/// <summary>
/// The web-slice helper program (TosWebSlice32.exe): what it shows of a feed and how it zooms.
/// </summary>
public class WebSliceTests
{
    [Fact]
    public void AFeedShowsTheDescriptionOfItsFirstItem()
    {
        var feed = new XmlDocument();
        feed.LoadXml("<rss><channel><title>News</title><item><description>first</description></item><item><description>second</description></item></channel></rss>");
        // Only the first item's description is taken; a document with no rss item path gives null.
        Assert.Equal("first", Browser.SelectRssDescription(feed).InnerText);

        var page = new XmlDocument();
        page.LoadXml("<html><body><p>text</p></body></html>");
        Assert.Null(Browser.SelectRssDescription(page));
    }

    [Fact]
    public void TheZoomIsAddedAsADeclarationOfItsOwn()
    {
        Assert.Equal("zoom:125%", Browser.AppendStyle(null, "zoom:125%"));
        // A missing separator semicolon is added and an existing trailing one is not doubled; a
        // null style yields just the zoom.
        Assert.Equal("color:red;zoom:125%", Browser.AppendStyle("color:red", "zoom:125%"));
        Assert.Equal("color:red;zoom:125%", Browser.AppendStyle("color:red;", "zoom:125%"));
    }
}
