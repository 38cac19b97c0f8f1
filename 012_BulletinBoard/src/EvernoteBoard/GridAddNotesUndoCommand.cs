using System;
using System.Collections.Generic;
using EvernoteLib;
using BulletinBoard.Undo;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Undoes and redoes notes added to an Evernote board in grid layout. The grid shows the notes
	/// of the board's condition, so undo deletes the notes and redo brings them back; the cache's
	/// change events update the grid.
	/// </summary>
	class GridAddNotesUndoCommand : IUndoCommand
	{
		EvernoteCache _cache;
		List<NoteCache> _notes;

		public GridAddNotesUndoCommand(EvernoteCache cache, List<NoteCache> notes)
		{
			_cache = cache;
			_notes = notes;
		}

		public void Undo()
		{
			foreach (NoteCache note in _notes)
			{
				MyDebug.WriteLine("GridAddNotesUndoCommand.Undo: delete [{0}]", note);
				_cache.DeleteNote(this, note);
			}
		}

		public void Redo()
		{
			foreach (NoteCache note in _notes)
			{
				MyDebug.WriteLine("GridAddNotesUndoCommand.Redo: activate [{0}]", note);
				_cache.ActivateNote(this, note);
			}
		}

		/// <summary>
		/// The notes stay in the cache; nothing is held but references.
		/// </summary>
		public void DeleteFromUndoStack()
		{
		}

		public void DeleteFromRedoStack()
		{
		}
	}
}
