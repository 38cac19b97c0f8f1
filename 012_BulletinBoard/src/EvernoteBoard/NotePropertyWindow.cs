using System;
using System.Windows;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Shows and edits the properties of a note (title, notebook, tags, source URL).
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	partial class NotePropertyWindow : Window
	{
		public NotePropertyWindow(EvernoteCache cache, NoteCache note) { throw new NotImplementedException("scaffold"); }
		public bool ShowWindow() { throw new NotImplementedException("scaffold"); }
	}
}
