using System;

namespace BulletinBoard
{
	/// <summary>
	/// The members of BulletinBoardMain that concern Evernote boards.
	/// </summary>
	public partial class BulletinBoardMain
	{
		EvernoteBoard.EvernoteBoardMain _evernoteBoardMain;

		/// <summary>
		/// Null until InitializeEvernoteBoardMain has run.
		/// </summary>
		internal EvernoteBoard.EvernoteBoardMain EvernoteBoardMain { get { return _evernoteBoardMain; } }

		/// <summary>
		/// Sets up the Evernote part: the Evernote button's menu, EvernoteSettings.xml, the saved
		/// sign-in and cache, and the auto-sync timer. It needs buttonEvernote and the settings
		/// storage, and must run before the boards are deserialized (BoardInfoDeserialized and the
		/// board gadget factory look up the caches it loads).
		/// </summary>
		internal void InitializeEvernoteBoardMain(bool sandbox)
		{
			_evernoteBoardMain = new EvernoteBoard.EvernoteBoardMain(this, sandbox);
		}
	}
}
