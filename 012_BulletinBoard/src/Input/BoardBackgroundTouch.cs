using System;
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.Input
{
	/// <summary>
	/// A gesture that starts on the board background (no gadget under it).
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	class BoardBackgroundTouch : IBoardTouch
	{
		public BoardBackgroundTouch(Board board, bool isTouch, int stylusId) { throw new NotImplementedException("scaffold"); }
		public void OnMouseDown(object sender, InputEventArgs e, Point pointOnBoard, int stylusId) { throw new NotImplementedException("scaffold"); }
		public void OnMouseMove(object sender, InputEventArgs e, Point pointOnBoard, int stylusId) { throw new NotImplementedException("scaffold"); }
		public void OnMouseUp(object sender, InputEventArgs e, Point pointOnBoard, int stylusId, bool canceled) { throw new NotImplementedException("scaffold"); }
		public GadgetBase SelectedGadget { get { throw new NotImplementedException("scaffold"); } }
	}
}
