/*
 * Caches a saved search together with the cache GUIDs of the notes its query last matched.
 * UpdateSearchResult runs the query again through EvernoteCache.FindNotes and compares the new
 * GUIDs with the stored ones as an unordered set. Only on a difference does it replace the list
 * and mark EvernoteCache's searches as dirty.
 */
using System.Collections.Generic;
using Evernote.EDAM.Type;
using System.Xml.Serialization;

namespace EvernoteLib
{
    /// <summary>
    /// キャッシュしておける検索条件
    /// </summary>
    public class SavedSearchCache : CacheType<SavedSearch>
    {
        [XmlIgnore]
        public SavedSearch SavedSearch { get { return this.ServiceInstance; } set { this.ServiceInstance = value; } }

        public override string ServiceGuid
        {
            get { return SavedSearch.Guid; }
        }

        public override string ToString()
        {
            return "SavedSearchCache(CacheGuid [" + CacheGuid + "] " + EvernoteUtility.SearchToString(SavedSearch) + ")";
        }

        public override string Name
        {
            get
            {
                return SavedSearch.Name;
            }
        }

        /// <summary>
        /// 検索結果のノート全てのキャッシュGUIDを列挙
        /// </summary>
        public List<string> SearchResult { get; set; }

        /// <summary>
        /// 検索結果を更新
        /// </summary>
        /// <returns>結果が異なればtrue</returns>
        public bool UpdateSearchResult()
        {
            List<string> searchResult = new System.Collections.Generic.List<string>();
            // The query runs from offset 0, and each returned NoteCache adds its cache GUID.
            FindNotesResult findNotesResult = EvernoteCache.FindNotes(SavedSearch.Query, 0);
            foreach (NoteCache noteCache in findNotesResult.Notes)
            {
                searchResult.Add(noteCache.CacheGuid);
            }

            bool changed = false;
            int oldLength = SearchResult != null ? SearchResult.Count : 0;
            int newLength = searchResult != null ? searchResult.Count : 0;
            // Lists of equal length are compared after sorting both, so order does not matter. For
            // example [b,a] against [a,b] counts as unchanged, while [a,b] against [a,c] differs
            // at index 1 and reports a change.
            if (oldLength == newLength)
            {
                List<string> org = SearchResult;
                // SearchResult is null before the first update. If the new result is also empty,
                // both lengths are 0, the loop does not run, no change is reported, and
                // SearchResult stays null.
                if (org != null)
                {
                    // The sort works on the stored list in place, so SearchResult is left sorted
                    // even when nothing changed.
                    org.Sort();
                }
                List<string> tar = searchResult;
                tar.Sort();
                for (int i = 0; i < oldLength; i++)
                {
                    if (tar[i] != org[i])
                    {
                        changed = true;
                        break;
                    }
                }
            }
            else
            {
                changed = true;
            }

            // On a change the new list replaces the old one, and EvernoteCache.IsSearchesDirty is
            // set so the cache sees that its searches differ.
            if (changed)
            {
                SearchResult = searchResult;
                EvernoteCache.IsSearchesDirty = true;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
