/*
 * Collects the failures of one sync in five lists, split by kind of item and by direction, and
 * pairs each item with the exception that stopped it. The sync adds entries through the Add
 * methods as it goes, and callers read the result afterwards through HasError and GetAnException.
 * The constructor creates the lists empty, and their setters are private, so they are never null
 * and can only be added to. QuotaReached is set separately and counts as an error even when every
 * list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evernote.EDAM.Type;

namespace EvernoteLib
{
    /// <summary>
    /// What failed during one Sync: each failed item with the exception that stopped it.
    /// </summary>
    public class SyncError
    {
        public class FailedItem<T>
        {
            public FailedItem(T item, Exception exception)
            {
                Item = item;
                Exception = exception;
            }

            public T Item { get; private set; }
            public Exception Exception { get; private set; }
        }

        /// <summary>
        /// Note returns the same NoteCache as Item, so upload failures can be read by that name.
        /// </summary>
        public class FailedNote : FailedItem<NoteCache>
        {
            public FailedNote(NoteCache note, Exception exception) : base(note, exception) { }

            public NoteCache Note { get { return Item; } }
        }

        public SyncError()
        {
            FailedNotebooks = new List<FailedItem<NotebookCache>>();
            FailedTags = new List<FailedItem<TagCache>>();
            UploadFailedNotes = new List<FailedNote>();
            DownloadFailedNotes = new List<FailedItem<Note>>();
            DownloadFailedResources = new List<FailedItem<Resource>>();
        }

        public List<FailedItem<NotebookCache>> FailedNotebooks { get; private set; }
        public List<FailedItem<TagCache>> FailedTags { get; private set; }
        public List<FailedNote> UploadFailedNotes { get; private set; }
        public List<FailedItem<Note>> DownloadFailedNotes { get; private set; }
        public List<FailedItem<Resource>> DownloadFailedResources { get; private set; }

        public bool QuotaReached { get; set; }

        public bool HasError
        {
            // Unlike GetAnException, this also reports the quota case: with QuotaReached true and
            // all five lists empty it is still true.
            get { return QuotaReached || GetAnException() != null; }
        }

        /// <summary>
        /// The first failure, looked up in the order notebooks, tags, uploads, downloads; null when
        /// nothing failed.
        /// </summary>
        public Exception GetAnException()
        {
            // Concat and Select are lazy and kept in a fixed order, so FirstOrDefault stops at the
            // first entry it meets. With one failed tag and two failed uploads, it returns the
            // tag's exception and never reads the later lists.
            var all = FailedNotebooks.Select(i => i.Exception)
                .Concat(FailedTags.Select(i => i.Exception))
                .Concat(UploadFailedNotes.Select(i => i.Exception))
                .Concat(DownloadFailedNotes.Select(i => i.Exception))
                .Concat(DownloadFailedResources.Select(i => i.Exception));
            return all.FirstOrDefault();
        }

        public void AddFailedNotebook(NotebookCache notebook, Exception e)
        {
            FailedNotebooks.Add(new FailedItem<NotebookCache>(notebook, e));
        }

        public void AddFailedTag(TagCache tag, Exception e)
        {
            FailedTags.Add(new FailedItem<TagCache>(tag, e));
        }

        public void AddFailedNote(NoteCache note, Exception e)
        {
            UploadFailedNotes.Add(new FailedNote(note, e));
        }

        public void AddDownloadFailedNote(Note note, Exception e)
        {
            DownloadFailedNotes.Add(new FailedItem<Note>(note, e));
        }

        public void AddDownloadFailedResource(Resource resource, Exception e)
        {
            DownloadFailedResources.Add(new FailedItem<Resource>(resource, e));
        }
    }
}
