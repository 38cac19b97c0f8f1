/*
 * Carries a gadget error as data rather than as message text. The constructor that is used fixes
 * Type (Silent, GenericMessage or SpecificMessage) together with whichever of name, code and text
 * it takes, and the private setters keep these values unchanged afterward.
 */
using System;

namespace BulletinBoard.GadgetV1
{
	/// <summary>
	/// ガジェット例外クラス。
	/// </summary>
	public class GadgetException : Exception
	{
		/// <summary>
		/// No name, code or text is set, so those properties stay null or zero.
		/// </summary>
		public GadgetException()
		{
			Type = GadgetExceptionType.Silent;
		}

		public GadgetException(string gadgetName, int errorCode)
		{
			Type = GadgetExceptionType.GenericMessage;
			GadgetName = gadgetName;
			ErrorCode = errorCode;
		}

		public GadgetException(string gadgetName, int errorCode, string specificMessage)
		{
			Type = GadgetExceptionType.SpecificMessage;
			GadgetName = gadgetName;
			ErrorCode = errorCode;
			SpecificMessage = specificMessage;
		}

		public GadgetExceptionType Type {
			get;
			private set;
		}

		public string GadgetName {
			get;
			private set;
		}

		public int ErrorCode {
			get;
			private set;
		}

		public string SpecificMessage {
			get;
			private set;
		}
	}
}
