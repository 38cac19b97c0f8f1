using System;
using System.Collections.Generic;

namespace BulletinBoard.Undo
{
	/// <summary>
	/// The undo and redo stacks of a board. A command leaving a stack for good is told so
	/// (DeleteFromUndoStack, DeleteFromRedoStack) and frees what it holds.
	/// </summary>
	class UndoStack
	{
		/// <summary>
		/// Newest command last.
		/// </summary>
		List<IUndoCommand> _undoStack = new List<IUndoCommand>();
		List<IUndoCommand> _redoStack = new List<IUndoCommand>();
		int _size;

		/// <summary>
		/// At most size commands are kept for undo: the oldest one is dropped to make room.
		/// </summary>
		public UndoStack(int size)
		{
			_size = size;
		}

		/// <summary>
		/// Records a command that was just carried out; whatever could be redone is dropped.
		/// </summary>
		public void Push(IUndoCommand command)
		{
			ClearRedo();
			_undoStack.Add(command);
			while (_size < _undoStack.Count)
			{
				IUndoCommand oldest = _undoStack[0];
				_undoStack.RemoveAt(0);
				DeleteFromUndoStack(oldest);
			}
		}

		/// <summary>
		/// The newest command, or null.
		/// </summary>
		public IUndoCommand Peek()
		{
			return 0 < _undoStack.Count ? _undoStack[_undoStack.Count - 1] : null;
		}

		public bool CanUndo
		{
			get { return 0 < _undoStack.Count; }
		}

		public bool CanRedo
		{
			get { return 0 < _redoStack.Count; }
		}

		/// <summary>
		/// Undoes the newest command, which can then be redone. False when there is none.
		/// </summary>
		public bool Undo()
		{
			if (!CanUndo)
			{
				return false;
			}
			IUndoCommand command = _undoStack[_undoStack.Count - 1];
			_undoStack.RemoveAt(_undoStack.Count - 1);
			try
			{
				command.Undo();
			}
			catch (Exception e)
			{
				MyDebug.WriteLine(e);
			}
			_redoStack.Add(command);
			return true;
		}

		/// <summary>
		/// Redoes the command undone last, which can then be undone again. False when there is
		/// none.
		/// </summary>
		public bool Redo()
		{
			if (!CanRedo)
			{
				return false;
			}
			IUndoCommand command = _redoStack[_redoStack.Count - 1];
			_redoStack.RemoveAt(_redoStack.Count - 1);
			try
			{
				command.Redo();
			}
			catch (Exception e)
			{
				MyDebug.WriteLine(e);
			}
			_undoStack.Add(command);
			return true;
		}

		/// <summary>
		/// Forgets every command.
		/// </summary>
		public void Clear()
		{
			foreach (IUndoCommand command in _undoStack)
			{
				DeleteFromUndoStack(command);
			}
			_undoStack.Clear();
			ClearRedo();
		}

		void ClearRedo()
		{
			foreach (IUndoCommand command in _redoStack)
			{
				try
				{
					command.DeleteFromRedoStack();
				}
				catch (Exception e)
				{
					MyDebug.WriteLine(e);
				}
			}
			_redoStack.Clear();
		}

		static void DeleteFromUndoStack(IUndoCommand command)
		{
			try
			{
				command.DeleteFromUndoStack();
			}
			catch (Exception e)
			{
				MyDebug.WriteLine(e);
			}
		}
	}
}
