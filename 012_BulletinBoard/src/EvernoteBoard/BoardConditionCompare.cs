using System;
using System.Collections.Generic;
using System.Xml.Linq;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The condition of an Evernote board (notebook, tags, saved search) as a string that two
	/// boards with the same condition share.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	class BoardConditionCompare
	{
		public BoardConditionCompare(EvernoteCache cache, XElement xmlElement) { throw new NotImplementedException("scaffold"); }
		public BoardConditionCompare(EvernoteCache cache, NotebookCache notebook, List<TagCache> tags, SavedSearchCache search) { throw new NotImplementedException("scaffold"); }
		public string ComparableString() { throw new NotImplementedException("scaffold"); }
	}
}
