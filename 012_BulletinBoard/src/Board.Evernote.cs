using System;

namespace BulletinBoard
{
	/// <summary>
	/// The members of Board that concern Evernote boards (EvernoteLib types). A board is an
	/// Evernote board once its EvernoteBoardGadget is pinned: EvernoteBoardMain.EvernoteBoardGadgetAdded
	/// then hands it the board info.
	/// </summary>
	public partial class Board
	{
		EvernoteBoard.EvernoteBoardInfo _evernoteBoardInfo;

		/// <summary>
		/// Null on a board that is not an Evernote board.
		/// </summary>
		public EvernoteBoard.EvernoteBoardInfo EvernoteBoardInfo { get { return _evernoteBoardInfo; } }

		public EvernoteBoard.EvernoteBoardGadget EvernoteBoardGadget
		{
			get { return _evernoteBoardInfo != null ? _evernoteBoardInfo.EvernoteBoardGadget : null; }
		}

		public EvernoteLib.EvernoteCache EvernoteCache
		{
			get { return _evernoteBoardInfo != null ? _evernoteBoardInfo.Cache : null; }
		}

		public void SetEvernoteBoardInfo(EvernoteBoard.EvernoteBoardInfo info)
		{
			_evernoteBoardInfo = info;
		}
	}
}
