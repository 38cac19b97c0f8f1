using System;
using System.Windows;
using System.Xml.Linq;
using EvernoteLib;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The inside of a note gadget whose note holds a single attached file: its icon, open, drag
	/// the file out.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	class FileNoteGadget : INoteGadget
	{
		public FileNoteGadget(NoteGadget gadget) { throw new NotImplementedException("scaffold"); }

		public void InitializeFromNote(EvernoteCache cache, NoteCache note, IGadgetStorage storage, double width, double height) { throw new NotImplementedException("scaffold"); }
		public void Deserialize(EvernoteCache cache, NoteCache note, XElement xmlElement, IGadgetStorage storage, double width, double height) { throw new NotImplementedException("scaffold"); }
		public void InitializeNew(object sender, EvernoteCache cache, string noetbookCacheGuid) { throw new NotImplementedException("scaffold"); }
		public FrameworkElement GetFrameworkElement() { throw new NotImplementedException("scaffold"); }
		public void ThumbnailUpdated(string path) { throw new NotImplementedException("scaffold"); }
		public bool IsRotatable() { throw new NotImplementedException("scaffold"); }
		public bool IsHeightResizable() { throw new NotImplementedException("scaffold"); }
		public bool IsWidthResizable() { throw new NotImplementedException("scaffold"); }
		public ResizeType IsResizable() { throw new NotImplementedException("scaffold"); }
		public void Serialize(XElement xmlElement, IGadgetStorage storage) { throw new NotImplementedException("scaffold"); }
		public ToolTipType ToolTipOpening(ref object customContent) { throw new NotImplementedException("scaffold"); }
		public void OnPinned(IBulletinBoard board) { throw new NotImplementedException("scaffold"); }
		public void OnSetSize(ref Size size, ResizeEdge edge) { throw new NotImplementedException("scaffold"); }
		public void OnDoubleClick(Point pointOnGadget) { throw new NotImplementedException("scaffold"); }
		public NoteCache Note { get { throw new NotImplementedException("scaffold"); } }
		public void UpdateNote(NoteCache note, bool contentChanged) { throw new NotImplementedException("scaffold"); }
		public bool CanUpdateContent() { throw new NotImplementedException("scaffold"); }
		public string GetTooltipText() { throw new NotImplementedException("scaffold"); }
	}
}
