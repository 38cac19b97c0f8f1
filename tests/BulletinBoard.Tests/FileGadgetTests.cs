using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Linq;
using BulletinBoard;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using Xunit;

// FileGadget itself is a WPF control; these are the rules under it that run without WPF: the
// thumbnail of an image file (rebuilt from the file as the gadget is resized, cached in the
// gadget storage) and a shortcut kept as a copy in the gadget storage.
public class FileGadgetTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbtest-" + Guid.NewGuid().ToString("N"));

    public FileGadgetTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void ImageThumbnailIsRebuiltOnlyWhenTheSizeMovesFarFromItsOwn()
    {
        string path = Path.Combine(_dir, "photo.png");
        using (var bitmap = new Bitmap(800, 600))
        {
            bitmap.Save(path, ImageFormat.Png);
        }

        var builder = new ImageThumbnailBuilder(path, true);
        Assert.Equal(new Size(200, 150), builder.GetThumbnail(200, 200).Size);
        Assert.False(builder.NeedsUpdate(240, 180));
        Assert.True(builder.NeedsUpdate(260, 195));
        Assert.True(builder.NeedsUpdate(90, 67));

        // The cache read back gives the size, but the original must be measured again.
        var cached = new ImageThumbnailBuilder(path, true);
        cached.LoadThumbnailCache(builder.CurrentImageToStream());
        Assert.Equal(200, cached.CurrentWidth);
        Assert.True(cached.NeedsUpdate(200, 150));
    }

    [Fact]
    public void ShortcutCopyIsSavedRelativeAndFoundAgainInTheGadgetStorage()
    {
        var storage = new GadgetStorage(Path.Combine(_dir, "gadget"), Guid.NewGuid());
        var saved = new XElement("GadgetSettings",
            new XElement("file", "memo.lnk"),
            new XElement("description", "Memo"),
            new XElement("linkTargetPath", @"C:\docs\memo.txt"));

        ShellFileLink link = ShellFileLink.Deserialize(saved, storage);
        Assert.Equal(storage.GetPath("memo.lnk"), link.FilePath);
        Assert.Equal(@"C:\docs\memo.txt", link.PreviewPath);

        var written = new XElement("GadgetSettings");
        link.Serialize(written, false);
        Assert.Equal("memo.lnk", written.Element("file").Value);
        Assert.Equal("True", written.Element("relative").Value);

        saved.Element("linkTargetPath").Remove();
        Assert.Null(ShellFileLink.Deserialize(saved, storage));
    }
}
