using System;
using System.Windows.Controls;

namespace BulletinBoard.Clipping
{
	/// <summary>
	/// The toolbar shown on the board while a screen clipping is being taken.
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	public partial class ClippingTool : UserControl
	{
		public ClippingTool(BulletinBoardMain main, ClippingWindow window) { throw new NotImplementedException("scaffold"); }
		public void UpdateButtons() { throw new NotImplementedException("scaffold"); }
		public void CloseTool() { throw new NotImplementedException("scaffold"); }
	}
}
