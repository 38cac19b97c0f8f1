/*
 * Flick direction enum and the interface a board touch handler implements: down, move and up
 * callbacks with a board-relative point and stylus id, plus the selected gadget.
 */
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.Input
{
	public enum FlickDirection
	{
		None,
		Left,
		Up,
		Right,
		Down
	}

	interface IBoardTouch
	{
		void OnMouseDown(object sender, InputEventArgs e, Point pointOnBoard, int stylusId);
		void OnMouseMove(object sender, InputEventArgs e, Point pointOnBoard, int stylusId);
		void OnMouseUp(object sender, InputEventArgs e, Point pointOnBoard, int stylusId, bool canceled);

		GadgetBase SelectedGadget
		{
			get;
		}
	}
}
