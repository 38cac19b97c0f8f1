/*
 * Exercises LanteRix pieces that run without a board window: a settings object saved to and read
 * back from a folder, a notification packet decoded from unmanaged memory, launch-path checks, and
 * rewriting file names in a layout XML. Each test instance gets its own temp folder. The
 * constructor creates it and Dispose deletes it recursively, so the tests write real files without
 * touching each other's.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using LanteRix;
using MessageCenterGadget;
using Xunit;

public class LanteRixTests : IDisposable
{
    /// <summary>
    /// The folder name contains a space, which the quoted path passed to checkLocalPath then
    /// carries. The GUID in "N" form (32 hex digits) gives each instance a distinct folder.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "lanterix " + Guid.NewGuid().ToString("N"));

    public LanteRixTests()
    {
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void TheUpdatedMarkOfTheBoardIsKeptInItsSettingsFile()
    {
        var settings = new RenlaNia.RenlaNiaSettings();
        // Reading a fresh folder leaves the flag false. Serialize takes no folder, so it writes
        // back to the one given to Deserialize, which must therefore be called first; the second
        // instance reading _dir and seeing true shows this.
        settings.Deserialize(_dir);
        Assert.False(settings.IsGarlaLinUpdated);
        settings.IsGarlaLinUpdated = true;
        settings.Serialize();

        var read = new RenlaNia.RenlaNiaSettings();
        read.Deserialize(_dir);
        Assert.True(read.IsGarlaLinUpdated);
    }

    [Fact]
    public void ANotificationPacketIsReadWithItsStringsAndFlags()
    {
        string[] strings = { "owner", "WM_OWNER", "Component", "Message text" };
        // The packet is laid out as the fixed header followed by the four strings, each in UTF-16
        // with a two-byte terminator, and each offset counts from the buffer start. For example,
        // "owner" (5 chars) pushes the next offset to header size + 12.
        int size = Marshal.SizeOf(typeof(TNC_NOTIFY_PACKET));
        uint[] offsets = new uint[strings.Length];
        for (int i = 0; i < strings.Length; i++)
        {
            offsets[i] = (uint)size;
            size += (strings[i].Length + 1) * 2;
        }
        // Each cb value is the string's byte count including its terminator: "owner" is (5+1)*2 =
        // 12 and "Message text" is (12+1)*2 = 26.
        var packet = new TNC_NOTIFY_PACKET
        {
            dwCategory = (uint)TNC_CATEGORY_ENUM.TNC_CAT_SERVICE,
            dwFlag = (uint)(TNC_FLAG_ENUM.TNC_FLAG_CRITICAL | TNC_FLAG_ENUM.TNC_FLAG_TRANSIENT),
            dwMessageId = 7,
            cbMessageOwner = 12, dwMessageOwnerOffset = offsets[0],
            cbWndMessage = 18, dwWndMessageOffset = offsets[1],
            cbCompoName = 20, dwCompoNameOffset = offsets[2],
            cbMessage = 26, dwMessageOffset = offsets[3],
        };
        IntPtr buffer = Marshal.AllocHGlobal(size);
        try
        {
            // fDeleteOld is false because the memory from AllocHGlobal holds no earlier structure
            // to free.
            Marshal.StructureToPtr(packet, buffer, false);
            for (int i = 0; i < strings.Length; i++)
            {
                byte[] text = Encoding.Unicode.GetBytes(strings[i] + "\0");
                // The offset is added to the raw address through ToInt64 so each string lands
                // after the header at the place its offset names.
                Marshal.Copy(text, 0, new IntPtr(buffer.ToInt64() + offsets[i]), text.Length);
            }

            var p = new TNCNotifyPacket(buffer, (uint)size);
            Assert.Equal("owner", p.GetMessageOwner());
            Assert.Equal("WM_OWNER", p.GetWndMessage());
            Assert.Equal("Component", p.GetCompoName());
            Assert.Equal("Message text", p.GetMessage());
            // No extra XML was written into the packet, so strExtraXml comes back null.
            Assert.Null(p.GetTncNotifyData().strExtraXml);
            Assert.Equal(7, p.GetMessageId());
            // CRITICAL and TRANSIENT were set, and they read back as isCritical and isNotQueued;
            // no immediate flag was set, so isImmediate is false.
            Assert.True(p.isCritical());
            Assert.True(p.isNotQueued());
            Assert.False(p.isImmediate());
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    [Fact]
    public void OnlyALaunchItemWithARootMustExist()
    {
        string file = Path.Combine(_dir, "program.exe");
        File.WriteAllText(file, "");
        // A quoted, rooted path to an existing file passes, and a rooted path to a missing file
        // fails. A bare name with no root passes, since only rooted items must exist. An empty
        // string fails.
        Assert.True(Functions.checkLocalPath("\"" + file + "\""));
        Assert.False(Functions.checkLocalPath(file + ".missing"));
        Assert.True(Functions.checkLocalPath("control.exe"));
        Assert.False(Functions.checkLocalPath(""));
    }

    [Fact]
    public void AFileNamedInTheLayoutIsTakenFromBesideItOnlyWhenItIsThere()
    {
        File.WriteAllText(Path.Combine(_dir, "icon.png"), "");
        var doc = new XmlDocument();
        doc.LoadXml("<GadgetSettings><IconData><ImageFile>icon.png</ImageFile></IconData><IconData><ImageFile>help</ImageFile></IconData></GadgetSettings>");

        // The third argument is the XPath of the nodes to rewrite. The layout path only supplies
        // the folder that names are resolved against; that XML file itself is never created.
        Functions.setFileMUIPath(doc.DocumentElement, Path.Combine(_dir, "SOLVIMEXGadgetInfo.xml"), "IconData/ImageFile");

        XmlNodeList images = doc.SelectNodes("//ImageFile");
        // icon.png exists beside the layout, so its node becomes the full path; "help" has no such
        // file and is left as written.
        Assert.Equal(Path.Combine(_dir, "icon.png"), images[0].InnerText);
        Assert.Equal("help", images[1].InnerText);
    }
}
