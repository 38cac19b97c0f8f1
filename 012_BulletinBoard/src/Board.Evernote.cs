using System;

namespace BulletinBoard
{
	/// <summary>
	/// The members of Board that concern Evernote boards (EvernoteLib types).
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
