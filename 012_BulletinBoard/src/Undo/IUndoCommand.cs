/*
 * Delegate and interface for undoable commands that can also be removed from either stack.
 */
using System;

namespace BulletinBoard.Undo
{
	public delegate void UndoHandler(Object target, Object param);

	public interface IUndoCommand
	{
		void Undo();
		void Redo();

		void DeleteFromUndoStack();

		void DeleteFromRedoStack();
	}
}
