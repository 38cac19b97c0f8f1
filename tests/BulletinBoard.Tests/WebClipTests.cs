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
        File.WriteAllText(clip, "<HTML><HEAD><!-- saved from the browser --><TITLE>Clipped page</TITLE></HEAD><BODY><DIV class=\"box\">Hello <B>web</B>" +
            "<IMG src=\"" + logo + "\" /></DIV><FORM>Search <B>here</B></FORM><P>More</P><IMG src=\"" + photo + "\" /></BODY></HTML>");

        var note = new ImportWebClip().Import(clip, "http://example.com/page", this, cache, cache.DefaultNotebook.CacheGuid);

        Assert.Equal("Clipped page", note.Title);
        Assert.Equal("http://example.com/page", note.Note.Attributes.SourceURL);
        string content = note.NoteContent;
        Assert.Contains("<b>web</b>", content);
        // An element the note may not hold goes, and its text and elements stay in its place.
        Assert.Contains("Search <b>here</b><p>More</p>", content);
        // The nested image and the one directly under BODY (a clipped image) both become resources.
        Assert.Equal(2, content.Split(new[] { "<en-media" }, System.StringSplitOptions.None).Length - 1);
        Assert.DoesNotContain("class=", content);
        Assert.Equal("image/png", note.FirstResource.Resource.Mime);
        Assert.False(cache.Sync().HasError);
    }

    [Fact]
    public void FramesInsideTheClipAreImportedAsATable()
    {
        var cache = SignedIn("a");
        string dir = Path.Combine(Root, "frames");
        Directory.CreateDirectory(Path.Combine(dir, "clip.files"));
        File.WriteAllText(Path.Combine(dir, "clip.files", "menu.html"), "<html><body><P>Menu</P></body></html>");
        File.WriteAllText(Path.Combine(Root, "secret.html"), "<HTML><BODY><P>Secret</P></BODY></HTML>");
        string clip = Path.Combine(dir, "clip.html");
        File.WriteAllText(clip, "<HTML><HEAD><TITLE>Frames</TITLE></HEAD><FRAMESET cols=\"30%,70%\">" +
            "<FRAME src=\"clip.files/menu.html\" /><FRAME src=\"../secret.html\" /></FRAMESET></HTML>");

        var note = new ImportWebClip().Import(clip, "http://example.com/frames", this, cache, cache.DefaultNotebook.CacheGuid);

        // The frame saved with the clip is read, whatever the case of its BODY, into a row after the
        // columns; a frame outside the clip's folder is not read.
        Assert.Contains("<table border=\"2\"><col span=\"2\" width=\"30%,70%\" /><tr><td><p>Menu</p></td></tr></table>",
            System.Text.RegularExpressions.Regex.Replace(note.NoteContent, ">\\s+<", "><"));
        Assert.DoesNotContain("Secret", note.NoteContent);

        // Text that no element can be removed to make room for is refused, not looped over.
        File.WriteAllText(clip, "<HTML><BODY><P>Line</P><BR>text</BR></BODY></HTML>");
        Assert.Throws<System.Exception>(() => new ImportWebClip().Import(clip, "http://example.com/br", this, cache, cache.DefaultNotebook.CacheGuid));
    }
}
