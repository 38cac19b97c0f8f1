using System;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The other half of EvernoteBoardCommon: the error message of an Evernote operation.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	partial class EvernoteBoardCommon
	{
		public static void ShowEvernoteErrorMessage(string textResourceId, ErrorCode errorCode, Exception ex, string hiddenErrorInfo = null) { throw new NotImplementedException("scaffold"); }
	}
}
