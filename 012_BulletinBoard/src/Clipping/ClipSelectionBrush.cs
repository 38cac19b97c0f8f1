using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BulletinBoard.Clipping
{
	/// <summary>
	/// The brush that paints the selected part of the screen capture inside the selection.
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	public class ClipSelectionBrush
	{
		public ClipSelectionBrush(ImageSource capture, double scaleX, double scaleY) { throw new NotImplementedException("scaffold"); }
		public Brush Brush { get { throw new NotImplementedException("scaffold"); } }
		public void SetSelection(FrameworkElement relativeTo, Rect selection, Vector offset) { throw new NotImplementedException("scaffold"); }
	}
}
