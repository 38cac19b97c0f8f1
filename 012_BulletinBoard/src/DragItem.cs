using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// Drags boards and gadgets between the board, the boards list and the board previews.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public class DragItem
	{
		public DragItem(FrameworkElement parent, bool isMouse) { throw new NotImplementedException("scaffold"); }
		public static bool IsDragStarted(Point pos, Point mouseDown) { throw new NotImplementedException("scaffold"); }
		public FrameworkElement Parent { get { throw new NotImplementedException("scaffold"); } }
		public bool IsDragging { get { throw new NotImplementedException("scaffold"); } }
		public void SetArea(FrameworkElement area) { throw new NotImplementedException("scaffold"); }
		public void Show(bool show) { throw new NotImplementedException("scaffold"); }
		public void DragStart(object sender) { throw new NotImplementedException("scaffold"); }
		public void DragStart(List<FrameworkElement> elements, object sender) { throw new NotImplementedException("scaffold"); }
		public void CancelDrag() { throw new NotImplementedException("scaffold"); }
		public void ReleaseCapture() { throw new NotImplementedException("scaffold"); }
		public void OnMouseLeftButtonDownOnElement(FrameworkElement element, Point pt) { throw new NotImplementedException("scaffold"); }
		public bool OnMouseMove_TestDragStart(object sender, Point pt) { throw new NotImplementedException("scaffold"); }
		public void OnMouseMove_Dragging(object sender, Point pt) { throw new NotImplementedException("scaffold"); }
		public bool OnMouseLeftButtonUp(object sender) { throw new NotImplementedException("scaffold"); }
		public void OnDragFinished(out FrameworkElement target, out Vector offset) { throw new NotImplementedException("scaffold"); }
	}
}
