using System;

namespace BulletinBoard
{
	/// <summary>
	/// The members of BulletinBoardMain that concern Evernote boards.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public partial class BulletinBoardMain
	{
		internal EvernoteBoard.EvernoteBoardMain EvernoteBoardMain { get { throw new NotImplementedException("scaffold"); } }
	}
}
