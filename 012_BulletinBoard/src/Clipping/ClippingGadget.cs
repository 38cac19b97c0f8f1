using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard.Clipping
{
	/// <summary>
	/// The gadget that shows a screen clipping, with the URL and title of the page it came from.
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	partial class ClippingGadget : UserControl, IGadget
	{
		public ClippingGadget(ClippingGadgetCreateParam param, double width, double height) { throw new NotImplementedException("scaffold"); }
		public static string GetClassName() { throw new NotImplementedException("scaffold"); }

		// IGadget
		public FrameworkElement GetFrameworkElement() { throw new NotImplementedException("scaffold"); }
		public string GetGadgetClassName() { throw new NotImplementedException("scaffold"); }
		public void OnDoubleClick(Point pointOnGadget) { throw new NotImplementedException("scaffold"); }
		public bool IsWidthResizable() { throw new NotImplementedException("scaffold"); }
		public bool IsHeightResizable() { throw new NotImplementedException("scaffold"); }
		public ResizeType IsResizable() { throw new NotImplementedException("scaffold"); }
		public bool IsRotatable() { throw new NotImplementedException("scaffold"); }
		public bool HasTooltip() { throw new NotImplementedException("scaffold"); }
		public string GetTooltipText() { throw new NotImplementedException("scaffold"); }
		public bool IsDraggable(Point pointOnGadget) { throw new NotImplementedException("scaffold"); }
		public bool IsSerializable() { throw new NotImplementedException("scaffold"); }
		public void Serialize(XElement xmlElement, IGadgetStorage storage) { throw new NotImplementedException("scaffold"); }
		public void OnPinned(IBulletinBoard board) { throw new NotImplementedException("scaffold"); }
		public void OnUnpinned() { throw new NotImplementedException("scaffold"); }
		public void OnDestroy() { throw new NotImplementedException("scaffold"); }
		public Size GetSize() { throw new NotImplementedException("scaffold"); }
		public void SetSize(Size size, ResizeEdge edge) { throw new NotImplementedException("scaffold"); }
		public string GetDescription() { throw new NotImplementedException("scaffold"); }
	}
}
