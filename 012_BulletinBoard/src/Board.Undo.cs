using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BulletinBoard.Gadget;
using BulletinBoard.Undo;

namespace BulletinBoard
{
	/// <summary>
	/// The undo and redo stacks, the gadget clipboard and the board's keys.
	/// </summary>
	public partial class Board
	{
		UndoStack _undoStack = new UndoStack(Globals.UNDO_STACK_SIZE);

		/// <summary>
		/// The last keyboard step and the gadgets it moved: further steps on the same gadgets
		/// extend it while it is still the newest command.
		/// </summary>
		KeybaordGadgetStateUndoCommand _keyboardCommand;
		List<GadgetBase> _keyboardGadgets;

		#region Undo

		/// <summary>
		/// Records a command that was just carried out; whatever could be redone is dropped. At
		/// most Globals.UNDO_STACK_SIZE commands are kept.
		/// </summary>
		public void PushUndoCommand(IUndoCommand command)
		{
			_undoStack.Push(command);
		}

		IUndoCommand PeekUndoCommand()
		{
			return _undoStack.Peek();
		}

		public void Undo()
		{
			if (_undoStack.Undo())
			{
				MarkChanged();
			}
		}

		public void Redo()
		{
			if (_undoStack.Redo())
			{
				MarkChanged();
			}
		}

		/// <summary>
		/// Forgets every command, letting each release what it holds.
		/// </summary>
		public void ClearUndoStack()
		{
			_undoStack.Clear();
		}

		#endregion

		#region Clipboard

		internal void CopySelectedGadgets(GadgetClipboard cb)
		{
			cb.CopyGadgets(CreateCopyInfos(GetCopyableSelectedGadgets()), this);
		}

		/// <summary>
		/// Copies the selected gadgets and unpins them, as one undo step.
		/// </summary>
		internal void CutSelectedGadgets(GadgetClipboard cb)
		{
			List<GadgetBase> gadgets = GetCopyableSelectedGadgets()
				.Where(g => !HasGadgetProperty(g.Gadget, GadgetProperties.CanNotUnpin)).ToList();
			cb.CutGadgets(CreateCopyInfos(gadgets), this);
			if (0 < gadgets.Count)
			{
				UnpinGadgets(gadgets, true);
			}
		}

		List<GadgetBase> GetCopyableSelectedGadgets()
		{
			return GetSelectedGadgets()
				.Where(g => g.Gadget.IsSerializable() && !HasGadgetProperty(g.Gadget, GadgetProperties.CanNotCopy)).ToList();
		}

		List<GadgetCopyInfo> CreateCopyInfos(List<GadgetBase> gadgets)
		{
			List<GadgetCopyInfo> infos = new List<GadgetCopyInfo>();
			foreach (GadgetBase gadgetBase in gadgets)
			{
				try
				{
					infos.Add(new GadgetCopyInfo(this, gadgetBase));
				}
				catch (Exception e)
				{
					MyDebug.WriteLine(e);
				}
			}
			return infos;
		}

		#endregion

		#region Keys

		/// <summary>
		/// The board's keys, while the board or a gadget frame has the focus (not while a gadget
		/// edits its own content): Ctrl+Z/Y undo and redo, Ctrl+C/X/V the gadget clipboard,
		/// Delete unpins, the arrows move the selection by Globals.SHIFT_MOVE_UNIT, Ctrl+Left/Right
		/// turn it by Globals.SHIFT_ANGLE_UNIT and Ctrl+Up/Down scale it by SHIFT_SCALE_MAX/MIN.
		/// </summary>
		void Board_KeyDown(object sender, KeyEventArgs e)
		{
			if (!(e.OriginalSource == this || e.OriginalSource == GadgetsCanvas || e.OriginalSource is GadgetBase))
			{
				return;
			}
			if (!IsRunningEdittable() || IsGridLayout())
			{
				return;
			}
			bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
			e.Handled = true;
			switch (e.Key)
			{
				case Key.Z:
					if (ctrl) Undo(); else e.Handled = false;
					break;
				case Key.Y:
					if (ctrl) Redo(); else e.Handled = false;
					break;
				case Key.C:
					if (ctrl) CopySelectedGadgets(GadgetClipboard.Clipboard); else e.Handled = false;
					break;
				case Key.X:
					if (ctrl) CutSelectedGadgets(GadgetClipboard.Clipboard); else e.Handled = false;
					break;
				case Key.V:
					if (ctrl && GadgetClipboard.Clipboard.CanPaste) GadgetClipboard.Clipboard.PasteTo(this); else e.Handled = false;
					break;
				case Key.Delete:
					UnpinSelectedGadgets(null);
					break;
				case Key.Left:
					if (ctrl) KeyboardStep(0, 0, -Globals.SHIFT_ANGLE_UNIT, 1); else KeyboardStep(-Globals.SHIFT_MOVE_UNIT, 0, 0, 1);
					break;
				case Key.Right:
					if (ctrl) KeyboardStep(0, 0, Globals.SHIFT_ANGLE_UNIT, 1); else KeyboardStep(Globals.SHIFT_MOVE_UNIT, 0, 0, 1);
					break;
				case Key.Up:
					if (ctrl) KeyboardStep(0, 0, 0, Globals.SHIFT_SCALE_MAX); else KeyboardStep(0, -Globals.SHIFT_MOVE_UNIT, 0, 1);
					break;
				case Key.Down:
					if (ctrl) KeyboardStep(0, 0, 0, Globals.SHIFT_SCALE_MIN); else KeyboardStep(0, Globals.SHIFT_MOVE_UNIT, 0, 1);
					break;
				default:
					e.Handled = false;
					break;
			}
		}

		/// <summary>
		/// Moves, turns or scales the selected gadgets by one step. Steps that follow each other on
		/// the same gadgets make one undo command.
		/// </summary>
		void KeyboardStep(double dx, double dy, double angle, double scale)
		{
			List<GadgetBase> gadgets = GetSelectedGadgets();
			if (gadgets.Count == 0)
			{
				return;
			}
			List<GadgetBase.State> before = SaveStates(gadgets);
			foreach (GadgetBase gadgetBase in gadgets)
			{
				if (dx != 0 || dy != 0)
				{
					gadgetBase.Position = gadgetBase.Position + new Vector(dx, dy);
				}
				if (angle != 0 && gadgetBase.Gadget.IsRotatable())
				{
					double oldAngle = gadgetBase.Angle;
					gadgetBase.Angle = oldAngle + angle;
					gadgetBase.UpdateLayout();
					if (!IsGadgetPositionValid(gadgetBase))
					{
						gadgetBase.Angle = oldAngle;
					}
				}
				if (scale != 1 && gadgetBase.Gadget.IsResizable() != ResizeType.None)
				{
					Size size = gadgetBase.GetSize();
					ChangeGadgetSize(gadgetBase, size.Width * scale, size.Height * scale, ResizeEdge.SCALE);
				}
				ChangePositionToFitInWindow(gadgetBase);
				gadgetBase.UpdateResizeEdge();
			}
			List<GadgetBase.State> after = SaveStates(gadgets);

			if (_keyboardCommand != null && PeekUndoCommand() == _keyboardCommand
				&& _keyboardGadgets.SequenceEqual(gadgets))
			{
				_keyboardCommand.SetRedoStates(after);
			}
			else
			{
				_keyboardCommand = new KeybaordGadgetStateUndoCommand(this, before, after);
				_keyboardGadgets = gadgets;
				PushUndoCommand(_keyboardCommand);
			}
			MarkChanged();
		}

		#endregion
	}
}
