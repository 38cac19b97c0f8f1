/*
 * Contracts for gadgets that show a cached note: they are set up from a note, from saved XML or as
 * a new note, report rotation and resize abilities, handle tooltips, pinning, sizing and
 * double-clicks, and accept note updates; a factory returns a NoteGadgetWrapper from default
 * sizes, storage and a parameter.
 */
using System.Windows;
using System.Xml.Linq;

using EvernoteLib;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	interface INoteGadget
	{
		void InitializeFromNote(EvernoteCache cache, NoteCache note, IGadgetStorage storage, double width, double height);

		void Deserialize(EvernoteCache cache, NoteCache note, XElement xmlElement, IGadgetStorage storage, double width, double height);

		void InitializeNew(object sender, EvernoteCache cache, string noetbookCacheGuid);

		FrameworkElement GetFrameworkElement();

		void ThumbnailUpdated(string path);

		// Resize가 가능한지 여부
		bool IsRotatable();
		bool IsHeightResizable();
		bool IsWidthResizable();
		ResizeType IsResizable();

		// 상태 정보를 기록
		void Serialize(XElement xmlElement, IGadgetStorage storage);

		/// <summary>
		/// customContent is passed by ref, so the gadget can replace it alongside the returned
		/// tooltip type.
		/// </summary>
		ToolTipType ToolTipOpening(ref object customContent);

		void OnPinned(IBulletinBoard board);

		// 게시된 사이즈 요청
		void OnSetSize(ref Size size, ResizeEdge edge);

		void OnDoubleClick(Point pointOnGadget);

		NoteCache Note { get; }

		void UpdateNote(NoteCache note, bool contentChanged);

		bool CanUpdateContent();

		string GetTooltipText();
	}

	interface INoteGadgetFactory
	{
		NoteGadgetWrapper CreateNoteGadgetWrapper(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter);
	}
}
