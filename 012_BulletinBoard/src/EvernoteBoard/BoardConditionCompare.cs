using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The condition of an Evernote board (notebook, tags, saved search) as a string that two
	/// boards with the same condition share. Guids are looked up in the cache and compared by
	/// their cache guid, so a condition saved with service guids matches the same notebook, tags
	/// and search given by cache guid; a guid the cache does not know is compared as written.
	/// Tags are compared as a set, and no tags equals an empty tag list.
	/// </summary>
	class BoardConditionCompare
	{
		string _comparableString = "";

		/// <summary>
		/// A null element (no condition) gives an empty string.
		/// </summary>
		public BoardConditionCompare(EvernoteCache cache, XElement xmlElement)
		{
			if (xmlElement != null)
			{
				string notebookGuid;
				List<string> tagsGuid;
				string searchGuid;
				BoardSettingNoteData.Deserialize(xmlElement, out notebookGuid, out tagsGuid, out searchGuid);
				Initialize(cache, notebookGuid, tagsGuid, searchGuid);
			}
		}

		public BoardConditionCompare(EvernoteCache cache, NotebookCache notebook, List<TagCache> tags, SavedSearchCache search)
		{
			Initialize(cache,
				notebook != null ? notebook.CacheGuid : null,
				tags != null ? tags.Select(t => t.CacheGuid).ToList() : null,
				search != null ? search.CacheGuid : null);
		}

		public BoardConditionCompare(EvernoteCache cache, string notebookGuid, List<string> tagsGuid, string searchGuid)
		{
			Initialize(cache, notebookGuid, tagsGuid, searchGuid);
		}

		void Initialize(EvernoteCache cache, string notebookGuid, List<string> tagsGuid, string searchGuid)
		{
			string notebook = notebookGuid;
			NotebookCache nb;
			if (cache != null && !string.IsNullOrEmpty(notebookGuid) && cache.TryGetNotebookFromGuid(notebookGuid, out nb))
			{
				notebook = nb.CacheGuid;
			}

			var tags = new List<string>();
			if (tagsGuid != null)
			{
				foreach (string guid in tagsGuid)
				{
					TagCache tag;
					tags.Add(cache != null && cache.TryGetTagFromGuid(guid, out tag) ? tag.CacheGuid : guid);
				}
			}
			tags.Sort(StringComparer.Ordinal);

			string search = searchGuid;
			SavedSearchCache s;
			if (cache != null && !string.IsNullOrEmpty(searchGuid) && cache.TryGetSearchFromGuid(searchGuid, out s))
			{
				search = s.CacheGuid;
			}

			_comparableString = string.Format("Notebook:{0};Tags:{1};Search:{2}",
				notebook, string.Join(",", tags.Distinct().ToArray()), search);
		}

		public string ComparableString()
		{
			return _comparableString;
		}
	}
}
