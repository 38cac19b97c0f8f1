/*
 * Declares optional gadget capabilities: keyboard editing, with enter and leave callbacks that
 * receive the edit window, grid and option canvas, plus label, TNC and share flags and the share
 * conflict modes.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Gadget
{
	public interface IGadgetKeyboardEdittable
	{
		bool IsKeyboardEdittable( Point pointOnGadget );

		void OnEnterEditMode( Window editWindow, Grid editGrid, Canvas optionCanvas );
		void OnLeaveEditMode( Window editWindow, Grid editGrid, Canvas optionCanvas );
	}

	public interface IGadgetLabel
	{
		bool HasLabel();
		string GetLabel();
	}

	public interface IGadgetTNC
	{
		bool IsTNC();
		bool IsVolatile();
	}

	public interface IGadgetShare
	{
		bool IsSharable();
		void PrepareShare();
	}

	public enum ShareType
	{
		BranchIfConflict,
		OverwriteIfConflict,
		DoNotShare
	}
}
