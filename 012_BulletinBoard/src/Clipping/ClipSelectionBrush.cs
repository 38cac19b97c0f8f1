using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BulletinBoard.Clipping
{
	/// <summary>
	/// The brush that paints the selected part of the screen capture inside the selection, so the
	/// selection shows the screen undimmed while the rest of the capture is darkened.
	/// </summary>
	public class ClipSelectionBrush
	{
		ImageBrush _brush;
		double _scaleX;
		double _scaleY;

		/// <summary>
		/// scaleX/scaleY: the resolution of the capture shown on screen over that of this copy.
		/// </summary>
		public ClipSelectionBrush(ImageSource capture, double scaleX, double scaleY)
		{
			_scaleX = scaleX;
			_scaleY = scaleY;
			_brush = new ImageBrush(capture);
			_brush.ViewboxUnits = BrushMappingMode.Absolute;
			_brush.Stretch = Stretch.Fill;
			_brush.Viewbox = Rect.Empty;
		}

		public Brush Brush
		{
			get { return _brush; }
		}

		/// <summary>
		/// Shows the part of the capture under selection (in relativeTo's coordinates). Like
		/// ClippingWindow.GetClip, the selection is taken to the screen and offset (the capture's
		/// top left in screen pixels) is taken off; the capture is a 96 dpi bitmap, one pixel a
		/// unit, and the scale takes that to this copy's units.
		/// </summary>
		public void SetSelection(FrameworkElement relativeTo, Rect selection, Vector offset)
		{
			Point topLeft = relativeTo.PointToScreen(selection.TopLeft) - offset;
			Point bottomRight = relativeTo.PointToScreen(selection.BottomRight) - offset;
			_brush.Viewbox = new Rect(new Point(topLeft.X * _scaleX, topLeft.Y * _scaleY),
			                          new Point(bottomRight.X * _scaleX, bottomRight.Y * _scaleY));
		}
	}
}
