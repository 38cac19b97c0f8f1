using System;

namespace BulletinBoard
{
	/// <summary>
	/// The members of BulletinBoardMain whose types rest on EvernoteLib (004): EvernoteBoardMain, and
	/// BoardsList, which uses it.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public partial class BulletinBoardMain
	{
		internal EvernoteBoard.EvernoteBoardMain EvernoteBoardMain { get { throw new NotImplementedException("scaffold"); } }
		public void TrimBoardsList(BoardsList list) { throw new NotImplementedException("scaffold"); }
	}
}
