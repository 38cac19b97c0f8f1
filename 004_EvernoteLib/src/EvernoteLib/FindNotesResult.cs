using System.Collections.Generic;

namespace EvernoteLib
{
    /// <summary>
    /// The cached notes a search found, and how many the service counted.
    /// </summary>
    public class FindNotesResult
    {
        public List<NoteCache> Notes { get; set; }
        public int TotalNotes { get; set; }
    }
}
