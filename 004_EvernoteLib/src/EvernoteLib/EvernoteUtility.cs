/*
 * Shared helpers for the note cache and its callers. They convert between local DateTime values
 * and the service's millisecond timestamps. They hash bytes and files with MD5 into the lower-case
 * hex used by en-media hash attributes, format debug strings, and build new notes and resources. A
 * new note passes through NewNote, which wraps plain text in an en-note element when asked.
 * CreateNoteContent then adds the ENML header, and SetContent stores the content, its hash and its
 * length together. Resources take their mime from the extension table, and
 * NoteFromContentAndResource links a resource into the body by an en-media element carrying its
 * body hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

using Evernote.EDAM.Type;

namespace EvernoteLib
{
    /// <summary>
    /// Times, hashes, ENML and mime helpers shared by the cache and its callers. Times are the
    /// service's: milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static class EvernoteUtility
    {
        /// <summary>
        /// Time zero of the service's timestamps, kept in UTC so that subtracting a UTC time gives
        /// the elapsed milliseconds directly.
        /// </summary>
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const string DEFAULT_MIME = "application/octet-stream";
        public const string INK_MIME = "application/vnd.evernote.ink";

        /// <summary>
        /// CreateNoteContent puts this before the en-note element, and its newlines count in the
        /// bytes that SetContent hashes and measures.
        /// </summary>
        private const string ENML_HEADER = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<!DOCTYPE en-note SYSTEM \"http://xml.evernote.com/pub/enml2.dtd\">\n";

        /// <summary>
        /// Extension (lower case, with the dot) to mime; the first extension of a mime is the one
        /// GetExtensionFromMime gives.
        /// </summary>
        private static readonly string[,] MIME_TABLE = {
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".tif", "image/tiff" }, { ".tiff", "image/tiff" },
            { ".pdf", "application/pdf" }, { ".wav", "audio/wav" }, { ".mp3", "audio/mpeg" }, { ".amr", "audio/amr" },
            { ".txt", "text/plain" }, { ".html", "text/html" }, { ".htm", "text/html" }, { ".xml", "text/xml" },
            { ".ink", INK_MIME }, { ".zip", "application/zip" },
            { ".doc", "application/msword" }, { ".xls", "application/vnd.ms-excel" }, { ".ppt", "application/vnd.ms-powerpoint" },
        };

        /// <summary>
        /// Types a free account may attach: images, audio, PDF and ink.
        /// </summary>
        private static readonly string[] FREE_MIMES = {
            "image/png", "image/jpeg", "image/gif", "audio/wav", "audio/mpeg", "audio/amr", "application/pdf", INK_MIME
        };

        #region Time

        public static long CurrentTime()
        {
            return TimeFromLocalTime(DateTime.Now);
        }

        public static long TimeFromLocalTime(DateTime time)
        {
            // ToUniversalTime treats a value of Unspecified kind as local and leaves a Utc value
            // unchanged. The cast drops the fraction toward zero, so 1500.7 ms since the epoch
            // gives 1500.
            return (long)(time.ToUniversalTime() - EPOCH).TotalMilliseconds;
        }

        public static string TimeToString(long time)
        {
            try
            {
                // AddMilliseconds throws when the result falls outside DateTime's range, for
                // example with long.MaxValue. Such a time is then shown as its raw number rather
                // than failing a debug text or an exception message.
                return EPOCH.AddMilliseconds(time).ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
            }
            catch (ArgumentOutOfRangeException)
            {
                return time.ToString();
            }
        }

        #endregion

        #region Hash

        public static byte[] GetHash(byte[] data)
        {
            // A new MD5 instance is created and disposed per call, so concurrent callers never
            // share one.
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }

        public static byte[] HashFromFile(string path)
        {
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(path))
            {
                // The stream is hashed as it is read, so the file is never held whole in memory. A
                // missing file throws from File.OpenRead.
                return md5.ComputeHash(fs);
            }
        }

        /// <summary>
        /// Lower-case hex, as in the hash attribute of en-media; null gives "".
        /// </summary>
        public static string HashToString(byte[] hash)
        {
            if (hash == null) return "";
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                // The x2 format pads each byte to two digits (0x0A gives "0a"), so a 16-byte MD5
                // always gives 32 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        #endregion

        #region Debug text

        public static string NoteToString(Note n)
        {
            if (n == null) return "Note(null)";
            // Updated goes through TimeToString, so an out-of-range time still prints.
            return string.Format("Note(Title [{0}] Guid [{1}] USN [{2}] Notebook [{3}] Active [{4}] Updated [{5}] Resources [{6}])",
                n.Title, n.Guid, n.UpdateSequenceNum, n.NotebookGuid, n.Active, TimeToString(n.Updated), Utility.SafeCount(n.Resources));
        }

        public static string NotebookToString(Notebook n)
        {
            if (n == null) return "Notebook(null)";
            return string.Format("Notebook(Name [{0}] Guid [{1}] USN [{2}] Default [{3}])", n.Name, n.Guid, n.UpdateSequenceNum, n.DefaultNotebook);
        }

        public static string TagToString(Tag t)
        {
            if (t == null) return "Tag(null)";
            return string.Format("Tag(Name [{0}] Guid [{1}] USN [{2}])", t.Name, t.Guid, t.UpdateSequenceNum);
        }

        public static string SearchToString(SavedSearch s)
        {
            if (s == null) return "SavedSearch(null)";
            return string.Format("SavedSearch(Name [{0}] Query [{1}] Guid [{2}] USN [{3}])", s.Name, s.Query, s.Guid, s.UpdateSequenceNum);
        }

        public static string ResoruceToString(Resource r)
        {
            if (r == null) return "Resource(null)";
            // Size and hash fall back to 0 and "" when the resource carries no Data.
            return string.Format("Resource(Name [{0}] Mime [{1}] Guid [{2}] Note [{3}] USN [{4}] Size [{5}] Hash [{6}])",
                ResourceName(r), r.Mime, r.Guid, r.NoteGuid, r.UpdateSequenceNum,
                r.Data != null ? r.Data.Size : 0, r.Data != null ? HashToString(r.Data.BodyHash) : "");
        }

        public static string ResourceName(Resource r)
        {
            // The attachment's file name is used when it has one; otherwise the Guid is returned.
            if (r.Attributes != null && !string.IsNullOrEmpty(r.Attributes.FileName))
            {
                return r.Attributes.FileName;
            }
            return r.Guid;
        }

        public static string ListToString<T>(IEnumerable<T> list)
        {
            return Utility.ListToString(list);
        }

        #endregion

        #region Note and resource building

        /// <summary>
        /// A new active note. With isEnNote the content is an en-note element; otherwise it is plain
        /// text put inside one.
        /// </summary>
        public static Note NewNote(string title, string content, bool isEnNote, string source)
        {
            // One timestamp serves both Created and Updated, so a new note's two times are equal.
            long now = CurrentTime();
            Note note = new Note();
            note.Title = title;
            note.Active = true;
            note.Created = now;
            note.Updated = now;
            note.Attributes = new NoteAttributes();
            note.Attributes.Source = source;

            // Plain text becomes the element's text node, so XElement escapes it ("a & b" becomes
            // "a &amp; b"), and null content gives an empty element. With isEnNote the caller's
            // markup is used unchanged and must already be an en-note element.
            string enml = isEnNote ? content : new XElement(EvernoteCache.EN_NOTE, content ?? "").ToString(SaveOptions.DisableFormatting);
            SetContent(note, CreateNoteContent(enml));
            return note;
        }

        /// <summary>
        /// Puts the XML declaration and the ENML document type before an en-note element.
        /// </summary>
        public static string CreateNoteContent(string enml)
        {
            return ENML_HEADER + enml;
        }

        internal static void SetContent(Note note, string content)
        {
            // Content, ContentHash and ContentLength are set together from the same UTF-8 bytes of
            // the whole document, header included.
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            note.Content = content;
            note.ContentHash = GetHash(bytes);
            note.ContentLength = bytes.Length;
        }

        public static Note NoteFromResource(string title, Resource resource, string source)
        {
            return NoteFromContentAndResource(title, "", resource, source);
        }

        /// <summary>
        /// A note whose en-note holds the given ENML fragment followed by the resource.
        /// </summary>
        public static Note NoteFromContentAndResource(string title, string content, Resource resource, string source)
        {
            // The content fragment is concatenated without escaping, so it must already be valid
            // ENML. The en-media element follows it inside the same en-note.
            string enml = "<" + EvernoteCache.EN_NOTE + ">" + content + EnMediaFromResoruce(resource) + "</" + EvernoteCache.EN_NOTE + ">";
            Note note = NewNote(title, enml, true, source);
            // The resource is attached after the body is built, and both use the same Data, so the
            // en-media hash matches the resource's BodyHash.
            note.Resources = new List<Resource>();
            note.Resources.Add(resource);
            return note;
        }

        public static Note NoteFromFile(EvernoteCache cache, string path, string source)
        {
            // The note's title is the file name with its extension.
            return NoteFromResource(Path.GetFileName(path), ResourceFromFile(path), source);
        }

        public static Resource ResourceFromData(byte[] data, string fileName)
        {
            Resource res = new Resource();
            // GetExtension keeps the dot, matching the table keys. "photo.JPG" gives ".JPG", which
            // matches image/jpeg case-insensitively, and a name without an extension gives
            // DEFAULT_MIME.
            res.Mime = GetMimeFromExtension(Path.GetExtension(fileName));
            res.Data = new Data();
            res.Data.Body = data;
            res.Data.Size = data.Length;
            // Body, Size and BodyHash come from the one array, so they agree as long as the array
            // is not changed afterwards.
            res.Data.BodyHash = GetHash(data);
            res.Attributes = new ResourceAttributes();
            res.Attributes.FileName = fileName;
            return res;
        }

        public static Resource ResourceFromFile(string path)
        {
            Resource res = ResourceFromData(File.ReadAllBytes(path), Path.GetFileName(path));
            // The timestamp is the file's last write time, converted from local time to service
            // milliseconds.
            res.Attributes.Timestamp = TimeFromLocalTime(File.GetLastWriteTime(path));
            return res;
        }

        public static string EnMediaFromResoruce(Resource resource)
        {
            // Only type and hash are written; the hash ties the element to the resource whose
            // BodyHash matches. resource.Data must be set.
            var media = new XElement(EvernoteCache.EN_MEDIA,
                new XAttribute("type", resource.Mime),
                new XAttribute(EvernoteCache.EN_MEDIA_HASH, HashToString(resource.Data.BodyHash)));
            return media.ToString(SaveOptions.DisableFormatting);
        }

        public static byte[] ReadFully(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end.
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static void WriteFully(string path, byte[] data, int size)
        {
            // FileMode.Create truncates an existing file, and only the first size bytes of data
            // are written, so a larger buffer can be passed.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                fs.Write(data, 0, size);
            }
        }

        #endregion

        #region Size and type

        /// <summary>
        /// Content bytes plus the size of every resource.
        /// </summary>
        public static int NoteSize(Note note)
        {
            // Loaded content is measured by its UTF-8 byte count; otherwise the stored
            // ContentLength is used, so notes held as metadata only still get a size. For example,
            // 1000 content bytes plus resources of 2000 and 3000 gives 6000.
            int size = note.Content != null ? Encoding.UTF8.GetByteCount(note.Content) : note.ContentLength;
            if (note.Resources != null)
            {
                foreach (var r in note.Resources)
                {
                    if (r.Data != null) size += r.Data.Size;
                }
            }
            return size;
        }

        public static string GetExtensionFromMime(string mime)
        {
            for (int i = 0; i < MIME_TABLE.GetLength(0); i++)
            {
                // The first row with a matching mime wins, so image/jpeg gives ".jpg" rather than
                // ".jpeg". An unknown mime gives "".
                if (string.Compare(MIME_TABLE[i, 1], mime, true) == 0) return MIME_TABLE[i, 0];
            }
            return "";
        }

        /// <summary>
        /// An unknown or empty extension gives DEFAULT_MIME.
        /// </summary>
        public static string GetMimeFromExtension(string extension)
        {
            for (int i = 0; i < MIME_TABLE.GetLength(0); i++)
            {
                // The comparison ignores case. A null extension matches no row and gives
                // DEFAULT_MIME.
                if (string.Compare(MIME_TABLE[i, 0], extension, true) == 0) return MIME_TABLE[i, 1];
            }
            return DEFAULT_MIME;
        }

        public static bool IsImage(string mime)
        {
            return mime != null && mime.StartsWith("image/", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSupportedFileType(string path)
        {
            // The decision goes by extension, not content. "report.pdf" gives application/pdf and
            // passes, while "notes.txt" gives text/plain and does not. An unknown extension gives
            // DEFAULT_MIME, which is not in FREE_MIMES.
            return FREE_MIMES.Contains(GetMimeFromExtension(Path.GetExtension(path)));
        }

        #endregion
    }
}
