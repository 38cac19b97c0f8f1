using System;
using System.Collections.Generic;
using EvernoteLib;
using BulletinBoard.Undo;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Undoes and redoes notes deleted from an Evernote board in grid layout.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	class GridDeleteNotesUndoCommand : IUndoCommand
	{
		public GridDeleteNotesUndoCommand(EvernoteCache cache, List<NoteCache> notes) { throw new NotImplementedException("scaffold"); }
		public void Undo() { throw new NotImplementedException("scaffold"); }
		public void Redo() { throw new NotImplementedException("scaffold"); }
		public void DeleteFromUndoStack() { throw new NotImplementedException("scaffold"); }
		public void DeleteFromRedoStack() { throw new NotImplementedException("scaffold"); }
	}
}
