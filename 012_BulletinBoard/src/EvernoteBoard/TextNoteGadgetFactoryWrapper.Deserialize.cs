using System;
using System.Windows;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The other half of TextNoteGadgetFactoryWrapper: IGadgetFactory.Deserialize.
	/// </summary>
	internal partial class TextNoteGadgetFactoryWrapper
	{
		/// <summary>
		/// Restores a sticky note from its saved settings through the sticky-note factory and
		/// frames it as CreateGadget does: once pinned on an Evernote board it becomes a new note.
		/// </summary>
		public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
		{
			var gadget = TextNoteGadgetFactoryWrapper._factory.Deserialize(xmlElement, storage, width, height);

			var wrapper = new TextNoteGadgetWrapper(gadget);
			var child = new NoteGadget(_cache, true);
			child.SetNoteGadget(wrapper, storage, NoteGadget.NoteType.RichText);
			child.SetElementSize(new Size(width, height));

			return child;
		}
	}
}
