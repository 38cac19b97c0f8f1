using System;
using System.Collections.Generic;
using System.Xml.Linq;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// What an Evernote board shows: a notebook, tags or a saved search of one cache, and the
	/// notes that pass that filter.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	public class EvernoteBoardInfo
	{
		public EvernoteBoardInfo(EvernoteCache cache, string notebookCacheGuid, List<string> tagsCacheGuid, string searchCacheGuid) { throw new NotImplementedException("scaffold"); }
		public EvernoteBoardInfo(EvernoteCache cache, XElement xmlElement) { throw new NotImplementedException("scaffold"); }

		public event EvernoteCache.NoteChangedEventHandler FilteredNoteChanged;

		public string ComparableString { get { throw new NotImplementedException("scaffold"); } }
		public EvernoteCache Cache { get { throw new NotImplementedException("scaffold"); } }
		public NotebookCache Notebook { get { throw new NotImplementedException("scaffold"); } }
		public string NotebookCacheGuid { get { throw new NotImplementedException("scaffold"); } }
		public List<TagCache> Tags { get { throw new NotImplementedException("scaffold"); } }
		public SavedSearchCache Search { get { throw new NotImplementedException("scaffold"); } }
		public IEnumerable<NoteCache> Notes { get { throw new NotImplementedException("scaffold"); } }
		public bool IsNotebookBoard { get { throw new NotImplementedException("scaffold"); } }
		public bool IsSearchBoard { get { throw new NotImplementedException("scaffold"); } }
		public string ShareCacheDirName { get { throw new NotImplementedException("scaffold"); } }
		public bool IsGridLayout { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsUpdated { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public NoteCache NotebookSettingsNote { get { throw new NotImplementedException("scaffold"); } }
		public EvernoteBoardGadget EvernoteBoardGadget { get { throw new NotImplementedException("scaffold"); } }

		public void SetEvernoteBoardGadget(EvernoteBoardGadget gadget) { throw new NotImplementedException("scaffold"); }
		public void SerializeBoardInfo(XElement xmlElement) { throw new NotImplementedException("scaffold"); }
		public bool IsEqual(EvernoteCache cache, string notebookCacheGuid, List<string> tagsCacheGuid, string searchCacheGuid) { throw new NotImplementedException("scaffold"); }
		public void Finalizer() { throw new NotImplementedException("scaffold"); }
	}
}
