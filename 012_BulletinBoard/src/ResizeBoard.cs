using System;
using System.Windows;

namespace BulletinBoard
{
	/// <summary>
	/// Resizes and zooms the main window and the board within the work area.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public class ResizeBoard
	{
		public static Rect GetWorkArea() { throw new NotImplementedException("scaffold"); }
		public bool IsMaximized { get { throw new NotImplementedException("scaffold"); } }
		public bool IsResizing { get { throw new NotImplementedException("scaffold"); } }
		public Window ResizeWindow { get { throw new NotImplementedException("scaffold"); } }
		public void StartResizing() { throw new NotImplementedException("scaffold"); }
		public void EndResizing() { throw new NotImplementedException("scaffold"); }
		public void Zoom(double factor) { throw new NotImplementedException("scaffold"); }
		public void SetBoardRect(double left, double top, double width, double height) { throw new NotImplementedException("scaffold"); }
		public void WindowPosChanged(Rect rect) { throw new NotImplementedException("scaffold"); }
		public void WorkareaChanged() { throw new NotImplementedException("scaffold"); }
	}
}
