/*
 * Wraps a to-do gadget factory so that each new to-do gadget is hosted inside a note gadget tied
 * to the displayed board's Evernote cache. OnDisplay must run first to pick up the cache.
 * CreateGadget then wraps the inner gadget and embeds it, and deserializing through this factory
 * is not supported.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	internal class ToDoGadgetFactoryWrapper : IGadgetFactory, INoteGadgetFactory
	{
		/// <summary>
		/// This field is static, so Factory returns the factory passed to the most recently
		/// constructed wrapper.
		/// </summary>
		private static IGadgetFactory _factory;
		private EvernoteLib.EvernoteCache _cache = null;

		public ToDoGadgetFactoryWrapper(IGadgetFactory factory)
		{
			_factory = factory;
		}

		internal static IGadgetFactory Factory
		{
			get { return _factory; }
		}

		#region IGadgetFactory メンバ

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			IGadget outer = _factory.CreateGadget(defaultWidth, defaultHeight, storage, parameter);
			ToDoGadgetWrapper gadget = new ToDoGadgetWrapper(outer); 

			// If OnDisplay has not run yet, the cache passed here is still null.
			NoteGadget board = new NoteGadget(_cache, true);
			// We pass this wrapper object (and not outer gadget). 
			// Because this wrapper object (ToDoGadgetWrapper) has interface INoteGadget
			board.SetNoteGadget(gadget, storage, NoteGadget.NoteType.ToDo);

			Size size = gadget.GetFrameworkElement().GetSafeSize();
			board.SetElementSize(size);

			return board;
		}

		public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
		{
			throw new NotSupportedException();
		}

		public string GetDisplayName()
		{
			return _factory.GetDisplayName();
		}

		public string GetGadgetClassName()
		{
			return "EvernoteToDoGadget";
		}

		public FrameworkElement GetGadgetImage()
		{
			return _factory.GetGadgetImage();
		}

		public bool IsAvailable()
		{
			return true;
		}

		public void OnDisplay(IBulletinBoard board)
		{
			_factory.OnDisplay(board);
			
			// The cast requires the board to be a Board, and any other implementation throws here.
			this._cache = ((Board)board).EvernoteCache;
		}

		#endregion

		#region INoteGadgetFactory メンバ

		/// <summary>
		/// Returns the wrapper alone, without hosting it in a note gadget.
		/// </summary>
		public NoteGadgetWrapper CreateNoteGadgetWrapper(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			IGadget ig = _factory.CreateGadget(defaultWidth, defaultHeight, storage, parameter);
			ToDoGadgetWrapper wrapper = new ToDoGadgetWrapper(ig);
			return wrapper;
		}

		#endregion
	}
}
