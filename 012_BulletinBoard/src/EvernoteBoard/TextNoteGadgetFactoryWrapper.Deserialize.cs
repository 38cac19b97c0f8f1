using System;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The other half of TextNoteGadgetFactoryWrapper: IGadgetFactory.Deserialize.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	internal partial class TextNoteGadgetFactoryWrapper
	{
		public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height) { throw new NotImplementedException("scaffold"); }
	}
}
