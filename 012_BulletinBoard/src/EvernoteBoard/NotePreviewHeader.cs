using System;
using System.Windows.Controls;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The header of a note preview (title, notebook, tags, dates), and the same text as a tooltip.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	partial class NotePreviewHeader : UserControl
	{
		public NotePreviewHeader(EvernoteCache cache, NoteCache note, object param) { throw new NotImplementedException("scaffold"); }
		public static string GetNoteTooltipString(EvernoteCache cache, NoteCache note, object param) { throw new NotImplementedException("scaffold"); }
	}
}
