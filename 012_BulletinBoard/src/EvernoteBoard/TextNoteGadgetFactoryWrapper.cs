/*
 * Wraps another gadget factory so its text gadgets appear on Evernote boards as rich-text note
 * gadgets. CreateGadget builds the inner gadget, wraps it in a TextNoteGadgetWrapper and places
 * that inside a NoteGadget sized to the wrapped element, while CreateNoteGadgetWrapper stops at
 * the wrapper. OnDisplay has to run before CreateGadget so the board's EvernoteCache is in hand
 * for the NoteGadget. URLDropInfo carries the URL, position, size, board and gadget of a URL drop.
 */
using System.Windows;
using BulletinBoard.Gadget;
using EvernoteLib;
using System.Windows.Controls;

namespace BulletinBoard.EvernoteBoard
{
	internal partial class TextNoteGadgetFactoryWrapper : IGadgetFactory, INoteGadgetFactory
    {
		/// <summary>
		/// Static, so every instance shares the factory given to the most recent constructor, and
		/// the Factory property returns that same one.
		/// </summary>
		private static IGadgetFactory _factory;
		private EvernoteCache _cache;

		public TextNoteGadgetFactoryWrapper(IGadgetFactory factory)
        {
			TextNoteGadgetFactoryWrapper._factory = factory;
        }

		internal static IGadgetFactory Factory {
			get { return TextNoteGadgetFactoryWrapper._factory; }
		}

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			var gadget = TextNoteGadgetFactoryWrapper._factory.CreateGadget(defaultWidth, defaultHeight, storage, parameter);

			var wrapper = new TextNoteGadgetWrapper(gadget);
			var child = new NoteGadget(_cache, true);
			child.SetNoteGadget(wrapper, storage, NoteGadget.NoteType.RichText);

			Size size = wrapper.GetFrameworkElement().GetSafeSize();
			child.SetElementSize(size);

			return child;
		}

		public string GetDisplayName()
		{
			return TextNoteGadgetFactoryWrapper._factory.GetDisplayName();
		}

		public string GetGadgetClassName()
		{
			return "EvernoteStickyNoteGadget";
		}

		public FrameworkElement GetGadgetImage()
		{
			return TextNoteGadgetFactoryWrapper._factory.GetGadgetImage();
		}

		public bool IsAvailable()
		{
			return true;
		}

		public void OnDisplay(IBulletinBoard board)
		{
			TextNoteGadgetFactoryWrapper._factory.OnDisplay(board);
			// The cast throws for any IBulletinBoard that is not a Board.
			_cache = ((Board)board).EvernoteCache;
		}

		public NoteGadgetWrapper CreateNoteGadgetWrapper(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			var gadget = TextNoteGadgetFactoryWrapper._factory.CreateGadget(defaultWidth, defaultHeight, storage, parameter);

			var wrapper = new TextNoteGadgetWrapper(gadget);
			return wrapper;
		}
	}

	internal class URLDropInfo
	{
		public string droppedUrl;
		public Point droppedPoint;
		public Size droppedSize;

		public Board droppedBoard;

		public EvernoteBoardGadget EvernoteBoardGadgetInstance;
	}
}
