using System;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
	/// <summary>
	/// One copied or cut gadget on the gadget clipboard, enough to add it again to a board.
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	class GadgetCopyInfo
	{
		public GadgetBase PasteTo(Board board, GadgetAddSource source) { throw new NotImplementedException("scaffold"); }
	}
}
