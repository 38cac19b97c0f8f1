/*
 * Exercises the Windows-facing helpers against hand-built inputs. The helpers read a URL from a
 * .url shortcut file, split a shell ID-list array into absolute per-item lists, read names and
 * sizes from a file group descriptor, and parse Vega display options from command-line arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BulletinBoard.ApiAccessor;
using BulletinBoard.FileContentDrop;
using BulletinBoard.Vega;
using Xunit;

public class WindowsLayerTests
{
    [Fact]
    public void UrlFileGivesTheUrlOfItsInternetShortcutSection()
    {
        // A unique temp name keeps concurrent runs from sharing the file, and the finally block
        // deletes it even when an assertion fails.
        string path = Path.Combine(Path.GetTempPath(), "bbtest-" + Guid.NewGuid().ToString("N") + ".url");
        try
        {
            File.WriteAllText(path, "[DEFAULT]\r\nBASEURL=http://other.example/\r\n[InternetShortcut]\r\nIDList=\r\nurl = http://example.com/a?b=c\r\n");
            // Only the url key of the InternetShortcut section counts, matched despite its lower
            // case and the spaces around the equals sign; the DEFAULT section's BASEURL is
            // ignored.
            Assert.Equal("http://example.com/a?b=c", ApiHelper.GetUrlFromUrlFile(path));
            File.WriteAllText(path, "[DEFAULT]\r\nURL=http://other.example/\r\n");
            // With no InternetShortcut section the result is null, even though DEFAULT has a URL
            // key.
            Assert.Null(ApiHelper.GetUrlFromUrlFile(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ShellIdListArrayGivesOneAbsoluteIdListPerItem()
    {
        byte[] parent = { 4, 0, 0xA1, 0xA2, 6, 0, 0xB1, 0xB2, 0xB3, 0xB4, 0, 0 };
        byte[] child1 = { 3, 0, 0xC1, 0, 0 };
        byte[] child2 = { 5, 0, 0xD1, 0xD2, 0xD3, 0, 0 };
        var cida = new List<byte>();
        // The header is a 4-byte count plus three 4-byte offsets (parent and two children), so the
        // parent starts at byte 16, child1 at 28 and child2 at 33.
        int offset = 4 + 3 * 4;
        cida.AddRange(BitConverter.GetBytes(2));
        foreach (var list in new[] { parent, child1 })
        {
            cida.AddRange(BitConverter.GetBytes(offset));
            offset += list.Length;
        }
        cida.AddRange(BitConverter.GetBytes(offset));
        cida.AddRange(parent.Concat(child1).Concat(child2));

        List<List<byte>> lists = ShellItem.ParseIDListArray(cida);

        Assert.Equal(2, lists.Count);
        // Each result is the parent without its two-byte terminator, followed by the whole child
        // including its terminator.
        Assert.Equal(parent.Take(10).Concat(child1), lists[0]);
        Assert.Equal(parent.Take(10).Concat(child2), lists[1]);
    }

    [Fact]
    public void FileGroupDescriptorGivesNamesAndKnownSizes()
    {
        // A 4-byte item count is followed by two 592-byte records; within a record the flags sit
        // at 0, the size halves at 64 and 68, and the name at 72.
        var bytes = new byte[4 + 2 * 592];
        BitConverter.GetBytes(2).CopyTo(bytes, 0);
        BitConverter.GetBytes(0x40).CopyTo(bytes, 4);               // FD_FILESIZE
        BitConverter.GetBytes(1).CopyTo(bytes, 4 + 64);             // size high
        BitConverter.GetBytes(5).CopyTo(bytes, 4 + 68);             // size low
        Encoding.Unicode.GetBytes("report.pdf").CopyTo(bytes, 4 + 72);
        Encoding.Unicode.GetBytes("memo.txt").CopyTo(bytes, 4 + 592 + 72);

        var files = FileContentsDropTarget.ParseFileGroupDescriptor(bytes, true);

        Assert.Equal(new[] { "report.pdf", "memo.txt" }, files.Select(f => f.FileName));
        // Only the first record sets the size flag, giving 4294967301 from high 1 and low 5; the
        // second record reports -1 for an unknown size.
        Assert.Equal(new[] { (1L << 32) + 5, -1L }, files.Select(f => f.Size));
    }

    [Fact]
    public void VegaDisplaysComeFromTheCommandLine()
    {
        try
        {
            VegaSettings.Initialize(new[] { "/HOME", "/rect", "0,0,1024,600", "/rect2", "0,600,1024,1200" });
            Assert.True(VegaSettings.IsVega);
            Assert.True(VegaSettings.IsHome);
            // The fourth rect2 number is read as a bottom edge, so 0,600,1024,1200 becomes a
            // height of 600.
            Assert.Equal(new System.Windows.Int32Rect(0, 600, 1024, 600), VegaSettings.SecondaryDisplayRectScreen);
            Assert.Equal(new System.Windows.Vector(0, -600), VegaSettings.SecondaryToPrimaryDirection());

            VegaSettings.Initialize(new[] { "/rect", "0,0,1024" });
            Assert.True(VegaSettings.IsVega);
            Assert.False(VegaSettings.IsHome);
            // A rect with too few numbers leaves the primary rectangle empty while Vega mode still
            // turns on, and the direction falls back to the unit vector (0,-1).
            Assert.True(VegaSettings.PrimaryDisplayRectScreen.IsEmpty);
            Assert.Equal(new System.Windows.Vector(0, -1), VegaSettings.SecondaryToPrimaryDirection());
        }
        finally
        {
            // The settings are static, so empty arguments reset them for other tests.
            VegaSettings.Initialize(new string[0]);
        }
    }
}
