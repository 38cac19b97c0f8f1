using System;

namespace BulletinBoard.Input
{
	/// <summary>
	/// Routes a board's mouse, stylus and touch input to the IBoardTouch that
	/// BoardTouchFactory.OnMouseDown picks for each gesture.
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	static class BoardInputHandler
	{
		public static bool IsMultiTouching { get { throw new NotImplementedException("scaffold"); } }
	}
}
