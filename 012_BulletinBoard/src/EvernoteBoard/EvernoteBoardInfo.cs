using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// What an Evernote board shows: a notebook, tags or a saved search of one cache, and the
	/// notes that pass that filter. It stands between the cache and the board gadget: changes of
	/// the cache's notes are passed on as changes of the filtered notes (a note that enters the
	/// filter is Added, one that leaves it or is deleted is Deleted), and notebook changes and
	/// written thumbnails go to the gadget, all on the thread that made this info (the UI thread).
	/// </summary>
	public class EvernoteBoardInfo
	{
		EvernoteCache _cache;
		string _notebookGuid;
		List<string> _tagsGuid;
		string _searchGuid;
		string _comparableString;
		bool _isGridLayout;
		bool _isUpdated;
		EvernoteBoardGadget _gadget;
		HashSet<string> _filteredNotes = new HashSet<string>();
		int _threadId = Thread.CurrentThread.ManagedThreadId;

		public EvernoteBoardInfo(EvernoteCache cache, string notebookCacheGuid, List<string> tagsCacheGuid, string searchCacheGuid)
		{
			Initialize(cache, notebookCacheGuid, tagsCacheGuid, searchCacheGuid);
		}

		/// <summary>
		/// Reads what SerializeBoardInfo writes; the condition of a settings note (NotebookGuid,
		/// Tags, SearchGuid) reads as well.
		/// </summary>
		public EvernoteBoardInfo(EvernoteCache cache, XElement xmlElement)
		{
			string notebookGuid;
			List<string> tagsGuid;
			string searchGuid;
			BoardSettingNoteData.Deserialize(xmlElement, out notebookGuid, out tagsGuid, out searchGuid);
			_isGridLayout = XmlHelper.ReadElementBool(xmlElement, EvernoteBoardGadget.GRID_LAYOUT, false);
			_isUpdated = XmlHelper.ReadElementBool(xmlElement, EvernoteBoardGadget.NOTEBOOL_UPDATED, false);
			Initialize(cache, notebookGuid, tagsGuid, searchGuid);
		}

		void Initialize(EvernoteCache cache, string notebookGuid, List<string> tagsGuid, string searchGuid)
		{
			_cache = cache;
			_notebookGuid = string.IsNullOrEmpty(notebookGuid) ? null : notebookGuid;
			_tagsGuid = tagsGuid;
			_searchGuid = string.IsNullOrEmpty(searchGuid) ? null : searchGuid;
			_comparableString = new BoardConditionCompare(cache, _notebookGuid, _tagsGuid, _searchGuid).ComparableString();

			foreach (NoteCache note in Notes)
			{
				_filteredNotes.Add(note.CacheGuid);
			}
			_cache.NoteChanged += cache_NoteChanged;
		}

		public event EvernoteCache.NoteChangedEventHandler FilteredNoteChanged;

		public string ComparableString { get { return _comparableString; } }
		public EvernoteCache Cache { get { return _cache; } }

		/// <summary>
		/// Null for a board of all notebooks, or while the cache does not know the notebook (a
		/// shared cache that could not be loaded).
		/// </summary>
		public NotebookCache Notebook
		{
			get
			{
				NotebookCache notebook;
				if (_notebookGuid != null && _cache.TryGetNotebookFromGuid(_notebookGuid, out notebook))
				{
					return notebook;
				}
				return null;
			}
		}

		public string NotebookCacheGuid
		{
			get
			{
				NotebookCache notebook = Notebook;
				return notebook != null ? notebook.CacheGuid : null;
			}
		}

		/// <summary>
		/// Null when the board has no tag condition; tags the cache does not know are left out.
		/// </summary>
		public List<TagCache> Tags
		{
			get
			{
				if (_tagsGuid == null)
				{
					return null;
				}
				var tags = new List<TagCache>();
				foreach (string guid in _tagsGuid)
				{
					TagCache tag;
					if (_cache.TryGetTagFromGuid(guid, out tag))
					{
						tags.Add(tag);
					}
				}
				return tags;
			}
		}

		public SavedSearchCache Search
		{
			get
			{
				SavedSearchCache search;
				if (_searchGuid != null && _cache.TryGetSearchFromGuid(_searchGuid, out search))
				{
					return search;
				}
				return null;
			}
		}

		/// <summary>
		/// The active notes that pass the condition, hidden notes (settings notes) included.
		/// </summary>
		public IEnumerable<NoteCache> Notes
		{
			get { return _cache.Notes.Where(IsFiltered).ToList(); }
		}

		bool IsFiltered(NoteCache note)
		{
			if (!note.IsActive)
			{
				return false;
			}
			if (_notebookGuid != null)
			{
				NotebookCache notebook = Notebook;
				if (notebook == null || note.NotebookCacheGuid != notebook.CacheGuid)
				{
					return false;
				}
			}
			List<TagCache> tags = Tags;
			if (tags != null)
			{
				foreach (TagCache tag in tags)
				{
					if (note.TagsCacheGuid == null || !note.TagsCacheGuid.Contains(tag.CacheGuid))
					{
						return false;
					}
				}
			}
			if (_searchGuid != null)
			{
				SavedSearchCache search = Search;
				if (search == null || search.SearchResult == null || !search.SearchResult.Contains(note.CacheGuid))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsNotebookBoard
		{
			get { return _notebookGuid != null && Utility.IsNullOrEmpty(_tagsGuid) && _searchGuid == null; }
		}

		public bool IsSearchBoard
		{
			get { return _searchGuid != null; }
		}

		/// <summary>
		/// The folder name of a shared board's own cache (EvernoteShare...), null for the personal
		/// cache.
		/// </summary>
		public string ShareCacheDirName
		{
			get { return _cache.IsShared ? Path.GetFileName(_cache.CacheDir) : null; }
		}

		public bool IsGridLayout
		{
			get { return _isGridLayout; }
			set { _isGridLayout = value; }
		}

		/// <summary>
		/// Set on a board that a sync has just made.
		/// </summary>
		public bool IsUpdated
		{
			get { return _isUpdated; }
			set { _isUpdated = value; }
		}

		/// <summary>
		/// The hidden note of the notebook that keeps the board's layout; null for boards without
		/// a notebook.
		/// </summary>
		public NoteCache NotebookSettingsNote
		{
			get
			{
				string notebookCacheGuid = NotebookCacheGuid;
				return notebookCacheGuid != null ? SettingsNote.FindNotebookSettingsNote(_cache, notebookCacheGuid) : null;
			}
		}

		public EvernoteBoardGadget EvernoteBoardGadget { get { return _gadget; } }

		public void SetEvernoteBoardGadget(EvernoteBoardGadget gadget)
		{
			if (_gadget == null)
			{
				_cache.NotebookChanged += cache_NotebookChanged;
				_cache.NoteThumbnailWritten += cache_NoteThumbnailWritten;
			}
			_gadget = gadget;
		}

		/// <summary>
		/// Writes the condition with the guids the service knows once synced, and the board's
		/// state.
		/// </summary>
		public void SerializeBoardInfo(XElement xmlElement)
		{
			NotebookCache notebook = Notebook;
			if (_notebookGuid != null)
			{
				XmlHelper.WriteElement(xmlElement, EvernoteBoardGadget.NOTEBOOK_GUID, notebook != null ? notebook.SerializeGuid : _notebookGuid);
			}
			if (_tagsGuid != null)
			{
				var tagsElement = new XElement(EvernoteBoardGadget.TAGS_GUID);
				foreach (string guid in _tagsGuid)
				{
					TagCache tag;
					tagsElement.Add(new XElement(EvernoteBoardGadget.TAG_GUID, _cache.TryGetTagFromGuid(guid, out tag) ? tag.SerializeGuid : guid));
				}
				xmlElement.Add(tagsElement);
			}
			if (_searchGuid != null)
			{
				SavedSearchCache search = Search;
				XmlHelper.WriteElement(xmlElement, EvernoteBoardGadget.SEARCH_GUID, search != null ? search.SerializeGuid : _searchGuid);
			}
			string shareCacheDirName = ShareCacheDirName;
			if (shareCacheDirName != null)
			{
				XmlHelper.WriteElement(xmlElement, EvernoteBoardGadget.SHARE_CACHE_DIR, shareCacheDirName);
			}
			XmlHelper.WriteElement(xmlElement, EvernoteBoardGadget.GRID_LAYOUT, _isGridLayout);
			XmlHelper.WriteElement(xmlElement, EvernoteBoardGadget.NOTEBOOL_UPDATED, _isUpdated);
		}

		public bool IsEqual(EvernoteCache cache, string notebookCacheGuid, List<string> tagsCacheGuid, string searchCacheGuid)
		{
			return cache == _cache
				&& new BoardConditionCompare(cache, notebookCacheGuid, tagsCacheGuid, searchCacheGuid).ComparableString() == _comparableString;
		}

		/// <summary>
		/// Called when the info is no longer used by any board: stops following the cache.
		/// </summary>
		public void Finalizer()
		{
			_cache.NoteChanged -= cache_NoteChanged;
			if (_gadget != null)
			{
				_cache.NotebookChanged -= cache_NotebookChanged;
				_cache.NoteThumbnailWritten -= cache_NoteThumbnailWritten;
			}
			_gadget = null;
		}

		public override string ToString()
		{
			return "EvernoteBoardInfo(" + _comparableString + ")";
		}

		void cache_NoteChanged(object sender, EvernoteCache.NoteChangedEventArg arg)
		{
			bool filtered = arg.Type != EvernoteCache.ChangeType.Expunged && IsFiltered(arg.Note);
			bool wasFiltered;
			lock (_filteredNotes)
			{
				wasFiltered = _filteredNotes.Contains(arg.Note.CacheGuid);
				if (filtered)
				{
					_filteredNotes.Add(arg.Note.CacheGuid);
				}
				else
				{
					_filteredNotes.Remove(arg.Note.CacheGuid);
				}
			}

			EvernoteCache.ChangeType type;
			if (filtered)
			{
				type = wasFiltered ? EvernoteCache.ChangeType.Modified : EvernoteCache.ChangeType.Added;
			}
			else if (wasFiltered)
			{
				type = EvernoteCache.ChangeType.Deleted;
			}
			else
			{
				return;
			}

			var filteredArg = new EvernoteCache.NoteChangedEventArg(arg.Note, type, arg.IsContentChanged);
			Send(() =>
			{
				var handler = FilteredNoteChanged;
				if (handler != null)
				{
					handler(sender, filteredArg);
				}
			});
		}

		void cache_NotebookChanged(object sender, EvernoteCache.NotebookChangedEventArg e)
		{
			Send(() =>
			{
				if (_gadget != null)
				{
					_gadget.NotebookChanged(sender, e);
				}
			});
		}

		/// <summary>
		/// Thumbnails are written on their own thread; the gadget of a board that shows the note
		/// is told without waiting.
		/// </summary>
		void cache_NoteThumbnailWritten(object sender, EvernoteCache.ThumbnailWrittenEverntArgs e)
		{
			if (!IsFiltered(e.Note))
			{
				return;
			}
			Action action = () =>
			{
				try
				{
					if (_gadget != null)
					{
						_gadget.NoteImageWritten(e.Note, e.CacheImagePath);
					}
				}
				catch (Exception ex)
				{
					MyDebug.WriteLine(ex);
				}
			};
			if (Thread.CurrentThread.ManagedThreadId == _threadId)
			{
				action();
			}
			else
			{
				BeginInvokeUiThread(action);
			}
		}

		/// <summary>
		/// Runs the action on the thread that made this info, the UI thread, and waits for it.
		/// </summary>
		void Send(Action action)
		{
			if (Thread.CurrentThread.ManagedThreadId == _threadId)
			{
				action();
			}
			else
			{
				InvokeUiThread(action);
			}
		}

		// Kept apart so that App, a WPF type, is loaded only when a change comes from another
		// thread (the sync, the thumbnail writer).
		static void InvokeUiThread(Action action)
		{
			App.InvokeUiThread(action);
		}

		static void BeginInvokeUiThread(Action action)
		{
			App.BeginInvokeUiThread(action);
		}
	}
}
