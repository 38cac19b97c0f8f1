using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
	/// <summary>
	/// The frame of one pinned gadget on a board: position, size, angle, scale, selection, pin.
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	public partial class GadgetBase : UserControl
	{
		public class State
		{
			public IGadget gadget;
			public Guid guid;
			public Point position;
			public Size size;
			public double angle;
			public double scale;
		}
		public enum LayoutMode
		{
			Normal,
			GridLayout,
			GridLayoutSearchWindow
		}

		public GadgetBase(IGadget gadget, Board board, LayoutMode mode) { throw new NotImplementedException("scaffold"); }
		public static Point GetPinPosition(Size size) { throw new NotImplementedException("scaffold"); }
		public Point GetPinPosition() { throw new NotImplementedException("scaffold"); }

		public IGadget Gadget { get { throw new NotImplementedException("scaffold"); } }
		public FrameworkElement GadgetElement { get { throw new NotImplementedException("scaffold"); } }
		public Guid Guid { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public double Angle { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public double Scale { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public Point Position { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public Point TopLeft { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsSelected { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsEditable { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsLabel { get { throw new NotImplementedException("scaffold"); } }
		public bool IsPinVisible { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool CanNotSelect { get { throw new NotImplementedException("scaffold"); } }
		public int DoubleClickDeselectTime { get { throw new NotImplementedException("scaffold"); } }
		public State PushedState { get { throw new NotImplementedException("scaffold"); } }
		public IGridModeCustomize GridModeCustomize { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public Canvas rotateCanvas;
		public Canvas scaleCanvas;
		public event Action<GadgetBase> Deselected;

		public Size GetSize() { throw new NotImplementedException("scaffold"); }
		public Size GetGadgetSize() { throw new NotImplementedException("scaffold"); }
		public Size GetBoundingSize() { throw new NotImplementedException("scaffold"); }
		public void SetSize(Size size) { throw new NotImplementedException("scaffold"); }
		public void SetSize(Size size, ResizeEdge edge) { throw new NotImplementedException("scaffold"); }
		public void Shrink(double width, double height) { throw new NotImplementedException("scaffold"); }
		public State SaveState() { throw new NotImplementedException("scaffold"); }
		public void LoadState(State state) { throw new NotImplementedException("scaffold"); }
		public void PushState() { throw new NotImplementedException("scaffold"); }
		public void OnDoubleClick(Point pointOnGadget) { throw new NotImplementedException("scaffold"); }
		public void OnMouseDown() { throw new NotImplementedException("scaffold"); }
		public void OnMouseUp() { throw new NotImplementedException("scaffold"); }
		public void SelectItem() { throw new NotImplementedException("scaffold"); }
		public void StartPinDragging() { throw new NotImplementedException("scaffold"); }
		public void StartShowToolTipTimer(int milliseconds) { throw new NotImplementedException("scaffold"); }
		public void UpdateResizeEdge() { throw new NotImplementedException("scaffold"); }
		public bool HitTestEdgeGrid(Point point, out bool isDrag) { throw new NotImplementedException("scaffold"); }
	}
}
