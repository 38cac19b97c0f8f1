extern alias EvernoteLib;
using System.IO;
using System.Linq;
using WebClip;
using Xunit;

public class WebClipTests : EvernoteTestBase
{
    [Fact]
    public void ClipIsImportedAsANoteWithItsImages()
    {
        var cache = SignedIn("a");
        string dir = Path.Combine(Root, "clip");
        Directory.CreateDirectory(dir);
        string logo = Path.Combine(dir, "logo.png");
        File.WriteAllBytes(logo, Png);
        string photo = Path.Combine(dir, "photo.png");
        File.WriteAllBytes(photo, Png);
        string clip = Path.Combine(dir, "clip.html");
        // The HTML comment and class attribute are there to be dropped. The images are given by
        // absolute file paths.
        File.WriteAllText(clip, "<HTML><HEAD><!-- saved from the browser --><TITLE>Clipped page</TITLE></HEAD><BODY><DIV class=\"box\">Hello <B>web</B>" +
            "<IMG src=\"" + logo + "\" /></DIV><P>More</P><IMG src=\"" + photo + "\" /></BODY></HTML>");

        var note = new ImportWebClip().Import(clip, "http://example.com/page", this, cache, cache.DefaultNotebook.CacheGuid);

        Assert.Equal("Clipped page", note.Title);
        Assert.Equal("http://example.com/page", note.Note.Attributes.SourceURL);
        string content = note.NoteContent;
        Assert.Contains("<b>web</b>", content);
        // The nested image and the one directly under BODY (a clipped image) both become resources.
        Assert.Equal(2, content.Split(new[] { "<en-media" }, System.StringSplitOptions.None).Length - 1);
        Assert.DoesNotContain("class=", content);
        Assert.Equal("image/png", note.FirstResource.Resource.Mime);
        // The imported note then syncs without error.
        Assert.False(cache.Sync().HasError);
    }
}
