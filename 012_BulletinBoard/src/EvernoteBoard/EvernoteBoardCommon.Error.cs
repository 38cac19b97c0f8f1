using System;
using Evernote.EDAM.Error;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The other half of EvernoteBoardCommon: the error message of an Evernote operation.
	/// </summary>
	partial class EvernoteBoardCommon
	{
		/// <summary>
		/// Shows the error dialog of ErrorMessage.ShowErrorMessage (the text of textResourceId,
		/// FATAL_ERROR when null, with the error code) and logs it. What the service said about
		/// the error (EDAM error code, parameter, identifier) goes with the hidden error info.
		/// </summary>
		public static void ShowEvernoteErrorMessage(string textResourceId, ErrorCode errorCode, Exception ex, string hiddenErrorInfo = null)
		{
			string edamInfo = null;
			if (ex is EDAMUserException)
			{
				var ue = (EDAMUserException)ex;
				edamInfo = string.Format("EDAMUserException [{0}] [{1}]", ue.ErrorCode, ue.Parameter);
			}
			else if (ex is EDAMSystemException)
			{
				var se = (EDAMSystemException)ex;
				edamInfo = string.Format("EDAMSystemException [{0}] [{1}]", se.ErrorCode, se.Message);
			}
			else if (ex is EDAMNotFoundException)
			{
				var nf = (EDAMNotFoundException)ex;
				edamInfo = string.Format("EDAMNotFoundException [{0}] [{1}]", nf.Identifier, nf.Key);
			}

			if (edamInfo != null)
			{
				hiddenErrorInfo = hiddenErrorInfo == null ? edamInfo : hiddenErrorInfo + " " + edamInfo;
			}
			MyDebug.WriteLine("ShowEvernoteErrorMessage [{0}] [{1}] [{2}]", textResourceId, errorCode, hiddenErrorInfo);
			ErrorMessage.ShowErrorMessage(textResourceId, errorCode, ex, hiddenErrorInfo);
		}
	}
}
