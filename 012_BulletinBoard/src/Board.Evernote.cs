using System;

namespace BulletinBoard
{
	/// <summary>
	/// The members of Board whose types come from EvernoteLib (004) or rest on it.
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	public partial class Board
	{
		public EvernoteBoard.EvernoteBoardInfo EvernoteBoardInfo { get { throw new NotImplementedException("scaffold"); } }
		public EvernoteBoard.EvernoteBoardGadget EvernoteBoardGadget { get { throw new NotImplementedException("scaffold"); } }
		public EvernoteLib.EvernoteCache EvernoteCache { get { throw new NotImplementedException("scaffold"); } }
		public void SetEvernoteBoardInfo(EvernoteBoard.EvernoteBoardInfo info) { throw new NotImplementedException("scaffold"); }
	}
}
