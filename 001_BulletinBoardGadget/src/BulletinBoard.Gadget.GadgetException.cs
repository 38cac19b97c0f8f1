/*
 * Defines the exception gadgets raise, where the constructor overload alone picks its Type: no
 * arguments gives Silent, a name and code give GenericMessage, and adding a message gives
 * SpecificMessage.
 */
using System;

namespace BulletinBoard.Gadget
{
	public class GadgetException : Exception
	{
		public GadgetException()
		{
			this.Type = GadgetExceptionType.Silent;
		}

		public GadgetException( string gadgetName, int errorCode )
		{
			this.Type = GadgetExceptionType.GenericMessage;
			this.GadgetName = gadgetName;
			this.ErrorCode = errorCode;
		}

		public GadgetException( string gadgetName, int errorCode, string specificMessage )
		{
			this.Type = GadgetExceptionType.SpecificMessage;
			this.GadgetName = gadgetName;
			this.ErrorCode = errorCode;
			this.SpecificMessage = specificMessage;
		}

		public GadgetExceptionType Type { get; private set; }
		public string GadgetName { get; private set; }
		public int ErrorCode { get; private set; }
		public string SpecificMessage { get; private set; }
	}

	public enum GadgetExceptionType
	{
		Silent,
		GenericMessage,
		SpecificMessage,
		/// <summary>
		/// Fatal shares GenericMessage's value 1, so the two cannot be told apart and cannot both
		/// be case labels in one switch.
		/// </summary>
		Fatal = GenericMessage
	}
}
