using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using BulletinBoard.Archive;
using Xunit;

// The archive (.tbb) of a board is a package: the board XML at /board.xml and the gadgets' files
// under /files/. ArchiveWriter and ArchiveReader hold the WPF progress window, which Mono cannot
// load, so the parts are written here as ArchiveWriter.WriteFileToPackage writes them and named
// again as ArchiveReader.RestoreInternal names them, both through PackageHelper.
public class ArchiveTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbtest-" + Guid.NewGuid().ToString("N"));

    public ArchiveTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void RestoreFindsTheBoardAndTheFilesUnderTheNamesTheyWereArchivedWith()
    {
        string archive = Path.Combine(_dir, "board.tbb");
        var written = new Dictionary<string, string>
        {
            { "/board.xml", "<Board />" },
            { "/files/50% #1 memo.txt", "memo" },
            { "/files/a%23b.txt", "escaped" },
        };
        using (var package = Package.Open(archive, FileMode.Create))
        {
            foreach (var item in written)
            {
                var uri = PackUriHelper.CreatePartUri(new Uri(PackageHelper.PathToUriPath(item.Key), UriKind.Relative));
                var part = package.CreatePart(uri, "application/octet-stream");
                using (var stream = part.GetStream())
                {
                    var bytes = Encoding.UTF8.GetBytes(item.Value);
                    stream.Write(bytes, 0, bytes.Length);
                }
                package.CreateRelationship(part.Uri, TargetMode.Internal, ArchiverBase.PackageRelationshipType);
            }
        }

        var restored = new Dictionary<string, string>();
        using (var package = Package.Open(archive, FileMode.Open, FileAccess.Read))
        {
            foreach (PackagePart part in package.GetParts())
            {
                string name = PackageHelper.UrlPathToPath(part.Uri.OriginalString);
                if (name == "/board.xml" || name.IndexOf("/files/") == 0)
                {
                    using (var reader = new StreamReader(part.GetStream()))
                    {
                        restored.Add(name, reader.ReadToEnd());
                    }
                }
            }
        }

        Assert.Equal(written.OrderBy(p => p.Key), restored.OrderBy(p => p.Key));
    }
}
