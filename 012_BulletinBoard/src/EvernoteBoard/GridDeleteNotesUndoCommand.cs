using System;
using System.Collections.Generic;
using EvernoteLib;
using BulletinBoard.Undo;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Undoes and redoes notes deleted from an Evernote board in grid layout: undo brings the
	/// deleted notes back (a note that was only in the cache is put back too), redo deletes them
	/// again. The cache's change events update the grid.
	/// </summary>
	class GridDeleteNotesUndoCommand : IUndoCommand
	{
		EvernoteCache _cache;
		List<NoteCache> _notes;

		public GridDeleteNotesUndoCommand(EvernoteCache cache, List<NoteCache> notes)
		{
			_cache = cache;
			_notes = notes;
		}

		public void Undo()
		{
			foreach (NoteCache note in _notes)
			{
				MyDebug.WriteLine("GridDeleteNotesUndoCommand.Undo: activate [{0}]", note);
				_cache.ActivateNote(this, note);
			}
		}

		public void Redo()
		{
			foreach (NoteCache note in _notes)
			{
				MyDebug.WriteLine("GridDeleteNotesUndoCommand.Redo: delete [{0}]", note);
				_cache.DeleteNote(this, note);
			}
		}

		/// <summary>
		/// The deleted notes are removed from the service by the next sync; nothing is held but
		/// references.
		/// </summary>
		public void DeleteFromUndoStack()
		{
		}

		public void DeleteFromRedoStack()
		{
		}
	}
}
