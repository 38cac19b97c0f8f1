/*
 * Represents one note of the local cache: the service's Note as its service instance, the cache
 * guids of its notebook, tags and resources, and files under a folder of its own. Local edits go
 * through the NotebookCacheGuid setter, AddTag and UpdateContent. For a note that is not Added,
 * each of these saves the pre-edit value in an Original or Oritinal field the first time.
 * ContentUpdated and OnUpdatedToService clear those fields once the cache and the service agree
 * again. UpdateServiceToCache and UpdateCacheToService translate between service guids and cache
 * guids through the EvernoteCache lookups.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using Evernote.EDAM.Type;

namespace EvernoteLib
{
    /// <summary>
    /// A cached note: its metadata from the service, its content file Notes/&lt;CacheGuid&gt;/content.xml,
    /// and what was changed locally since the last upload (the Original* values), which the sync
    /// uses to resolve conflicts.
    /// </summary>
    public class NoteCache : CacheType<Note>
    {
        /// <summary>
        /// UpdateServiceToCache writes this field directly, so adopting the service's notebook is
        /// not recorded as a local move.
        /// </summary>
        private string _notebookCacheGuid;

        [XmlIgnore]
        public Note Note { get { return this.ServiceInstance; } set { this.ServiceInstance = value; } }

        public override string ServiceGuid
        {
            get { return Note.Guid; }
        }

        public override string Name
        {
            get { return Note.Title; }
        }

        [XmlIgnore]
        public string Title
        {
            get { return Note.Title; }
        }

        [XmlIgnore]
        public string Source
        {
            get { return Note.Attributes != null ? Note.Attributes.Source : null; }
        }

        [XmlIgnore]
        public bool IsActive
        {
            get { return Note.Active; }
        }

        [XmlIgnore]
        public bool IsInkNote
        {
            // The mime comparison is exact and case-sensitive; one ink resource is enough.
            get { return Note.Resources != null && Note.Resources.Any(r => r.Mime == EvernoteUtility.INK_MIME); }
        }

        public bool IsDownloaded { get; set; }
        public bool IsThumbnailDirty { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Moving a note that is on the service keeps the notebook it came from in
        /// OriginalNotebookCacheGuid until the next upload.
        /// </summary>
        public string NotebookCacheGuid
        {
            get { return _notebookCacheGuid; }
            set
            {
                // Only a real change from an existing notebook is recorded, and only once, so a
                // move from A to B to C keeps A. A first assignment from null, the same value
                // again, and a locally Added note are all skipped.
                if (_notebookCacheGuid != null && value != _notebookCacheGuid && OriginalNotebookCacheGuid == null && !Added)
                {
                    OriginalNotebookCacheGuid = _notebookCacheGuid;
                }
                _notebookCacheGuid = value;
            }
        }

        public List<string> TagsCacheGuid { get; set; }
        public List<string> ResourcesCacheGuid { get; set; }
        public List<string> DownloadFailedResourceGuids { get; set; }

        public string OriginalTitle { get; set; }
        public string OriginalNotebookCacheGuid { get; set; }
        public bool OriginalTagSet { get; set; }
        public List<string> OriginalTagsCacheGuid { get; set; }
        public string OritinalContent { get; set; }
        public string OritinalContentHash { get; set; }

        private string NoteDir
        {
            // Each note's files sit in a folder named by its cache guid under NotesDir.
            get { return Path.Combine(EvernoteCache.NotesDir, CacheGuid); }
        }

        [XmlIgnore]
        public string ContentPath
        {
            get { return Path.Combine(NoteDir, EvernoteCache.NOTE_CONTENT_FILENAME); }
        }

        [XmlIgnore]
        public string HtmlPath
        {
            get { return Path.Combine(NoteDir, EvernoteCache.NOTE_HTML_FILENAME); }
        }

        [XmlIgnore]
        public string ThumbnailPath
        {
            get { return Path.Combine(NoteDir, EvernoteCache.NOTE_THUMBNAIL_FILENAME); }
        }

        /// <summary>
        /// The text of content.xml, or null before the content is downloaded.
        /// </summary>
        [XmlIgnore]
        public string NoteContent
        {
            // The file is read on every access; the text is not kept in memory.
            get { return File.Exists(ContentPath) ? File.ReadAllText(ContentPath) : null; }
        }

        [XmlIgnore]
        public ResourceCache FirstResource
        {
            get
            {
                // The first service resource is looked up among the cached resources by its body
                // hash. The result is null when the note has no resources or no cached resource
                // matches.
                if (Utility.SafeCount(Note.Resources) == 0) return null;
                return GetResourceFromHash(EvernoteUtility.HashToString(Note.Resources[0].Data.BodyHash));
            }
        }

        public ResourceCache GetResourceFromHash(string hash)
        {
            // This is a linear search over every cached resource. It is limited to this note's
            // CacheGuid, so the same file attached to another note is not matched, and the hex is
            // compared ignoring case.
            return EvernoteCache.Resources.FirstOrDefault(r => r.NoteCacheGuid == CacheGuid &&
                Utility.IsEqualIgnoreCase(EvernoteUtility.HashToString(r.Resource.Data.BodyHash), hash));
        }

        public void AddTag(string tagCacheGuid)
        {
            if (!OriginalTagSet && !Added)
            {
                // A null tag list is saved as an empty one. OriginalTagSet, not null, marks that a
                // snapshot exists.
                OriginalTagsCacheGuid = TagsCacheGuid != null ? new List<string>(TagsCacheGuid) : new List<string>();
                OriginalTagSet = true;
            }
            if (TagsCacheGuid == null) TagsCacheGuid = new List<string>();
            // A tag already present leaves the list unchanged, but the note is still marked
            // modified and the notes dirty.
            if (!TagsCacheGuid.Contains(tagCacheGuid))
            {
                TagsCacheGuid.Add(tagCacheGuid);
            }
            Modified = true;
            EvernoteCache.IsNotesDirty = true;
        }

        public void AddDownloadFailedResource(Resource r)
        {
            if (DownloadFailedResourceGuids == null) DownloadFailedResourceGuids = new List<string>();
            if (!DownloadFailedResourceGuids.Contains(r.Guid))
            {
                DownloadFailedResourceGuids.Add(r.Guid);
            }
        }

        /// <summary>
        /// Replaces the content with enml (an en-note element, or a whole note document), rebuilds
        /// note.html and marks the note modified. The first local change keeps the service's content
        /// and hash in OritinalContent/OritinalContentHash. isContentChanged is passed on to the
        /// NoteChanged event.
        /// </summary>
        public void UpdateContent(object sender, string enml, bool isContentChanged, bool updateUpdatedTime)
        {
            // An empty hash means no snapshot yet, so only the first local edit since the last
            // upload keeps the service's content. An Added note has none to keep.
            if (string.IsNullOrEmpty(OritinalContentHash) && !Added)
            {
                OritinalContent = NoteContent;
                OritinalContentHash = EvernoteUtility.HashToString(Note.ContentHash);
            }

            string trimmed = enml.TrimStart();
            // A bare en-note element gets the header prepended; text already starting with the XML
            // declaration or the document type is kept as given.
            string content = (trimmed.StartsWith("<?xml") || trimmed.StartsWith("<!DOCTYPE")) ? enml : EvernoteUtility.CreateNoteContent(enml);
            // Malformed ENML throws here, before the folder, the file or the hash is touched.
            var doc = System.Xml.Linq.XDocument.Parse(CharacterEntityReference.ResolveCharacterEntityReferences(content));
            Directory.CreateDirectory(NoteDir);
            // The file holds the parsed document, so its bytes can differ from content.
            // ContentHash and ContentLength below are taken from the unparsed text.
            doc.Save(ContentPath, System.Xml.Linq.SaveOptions.None);

            byte[] bytes = Encoding.UTF8.GetBytes(content);
            Note.ContentHash = EvernoteUtility.GetHash(bytes);
            Note.ContentLength = bytes.Length;

            // The HTML is rebuilt and the thumbnail marked stale before NoteModified runs.
            EvernoteCache.ConvertNoteToHtml(this);
            IsThumbnailDirty = true;
            EvernoteCache.NoteModified(sender, this, isContentChanged, updateUpdatedTime);
        }

        /// <summary>
        /// The content file was just written from the service: it is no longer a local change.
        /// </summary>
        public void ContentUpdated()
        {
            // With the snapshot cleared, the next UpdateContent takes a new one from the freshly
            // written content.
            OritinalContent = null;
            OritinalContentHash = null;
            IsThumbnailDirty = true;
        }

        /// <summary>
        /// The note was uploaded: the service now holds every local change.
        /// </summary>
        public void OnUpdatedToService()
        {
            // After this, the next local edit of each kind starts a new snapshot.
            OriginalTitle = null;
            OriginalNotebookCacheGuid = null;
            OriginalTagSet = false;
            OriginalTagsCacheGuid = null;
            OritinalContent = null;
            OritinalContentHash = null;
        }

        public override void UpdateServiceToCache(EvernoteCache cache)
        {
            NotebookCache nb;
            if (!string.IsNullOrEmpty(Note.NotebookGuid) && cache.NotebooksDic.TryGetValueFromServiceGuid(Note.NotebookGuid, out nb))
            {
                // A service notebook missing from the cache leaves the current notebook unchanged.
                _notebookCacheGuid = nb.CacheGuid;
            }

            // The list is rebuilt from scratch, and service tag guids that are not cached are
            // dropped.
            TagsCacheGuid = new List<string>();
            if (Note.TagGuids != null)
            {
                foreach (string guid in Note.TagGuids)
                {
                    TagCache tc;
                    if (cache.TagsDic.TryGetValueFromServiceGuid(guid, out tc))
                    {
                        TagsCacheGuid.Add(tc.CacheGuid);
                    }
                }
            }
        }

        public override void UpdateCacheToService(EvernoteCache cache)
        {
            NotebookCache nb;
            // A notebook or tag that is Added has no service guid yet, so it is left out. In that
            // case the note keeps its previous NotebookGuid.
            if (!string.IsNullOrEmpty(NotebookCacheGuid) && cache.TryGetNotebookFromGuid(NotebookCacheGuid, out nb) && !nb.Added)
            {
                Note.NotebookGuid = nb.ServiceGuid;
            }

            // A null TagsCacheGuid leaves Note.TagGuids untouched, while a list replaces it
            // completely.
            if (TagsCacheGuid != null)
            {
                Note.TagGuids = new List<string>();
                foreach (string guid in TagsCacheGuid)
                {
                    TagCache tc;
                    if (cache.TryGetTagFromGuid(guid, out tc) && !tc.Added)
                    {
                        Note.TagGuids.Add(tc.ServiceGuid);
                    }
                }
            }
        }

        public string SingleNoteEditorUrl()
        {
            return EvernoteCache.SingleNoteEditorUrl(this);
        }

        public override string ToString()
        {
            return "NoteCache(CacheGuid [" + CacheGuid + "] " + EvernoteUtility.NoteToString(Note) + ")";
        }
    }
}
