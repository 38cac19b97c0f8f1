/*
 * Declares the core gadget contract, its optional extensions and the enums they exchange. IGadget
 * covers layout, sizing, tooltips, XML serialization and pin lifecycle callbacks. IGadget2 lets a
 * gadget answer property queries with a three-state result. Other interfaces add context menus and
 * conversion to a note. Many enums carry alias members that share values with earlier ones.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace BulletinBoard.Gadget
{
	public enum GadgetProperties
	{
		Temporaly,
		CanNotUnpin,
		CanNotCopy,
		CanNotSelect,
		ShowDescription,
		IsWidthResizable, IsHeightResizable, PreviewableContent, HasDragDropExtension, Resizable, Rotatable,
		Draggable, Replicatable, UrlFollowable, ContextMenu, GenericMoniker, HasToolTip, HasLabel
	}

	public enum GetGadgetPropertyResult
	{
		Default,
		True,
		False,
		/// <summary>
		/// Default is 0, so an unset result means not implemented; NotImplemented and NotHandled
		/// equal Default, and Implemented and Handled equal True.
		/// </summary>
		Implemented = True, Handled = True, NotImplemented = Default, NotHandled = Default
	}

	public enum ToolTipType
	{
		Text,
		Custom,
		Replace,
		None,
		Default = Text
	}

	public enum ResizeType
	{
		None,
		Resiable,
		Scalable,
		/// <summary>
		/// The aliases add no new values: FreeSizing, FREELY, NonProportional and AllEdge are all
		/// 1, and UNIFORM is 2.
		/// </summary>
		NONE = None, FreeSizing = Resiable, FREELY = Resiable, NonProportional = Resiable, AllEdge = Resiable, UNIFORM = Scalable
	}

	public interface IGadget
	{
		FrameworkElement GetFrameworkElement();
		string GetGadgetClassName();

		void OnDoubleClick( Point pointOnGadget );

		bool IsWidthResizable();
		bool IsHeightResizable();

		/// <summary>
		/// Returns a ResizeType rather than a bool, so the answer is None, Resiable or Scalable.
		/// </summary>
		ResizeType IsResizable();

		bool IsRotatable();

		bool HasTooltip();
		string GetTooltipText();
		bool IsDraggable( Point pointOnGadget );

		bool IsSerializable();
		void Serialize( XElement xmlElement, IGadgetStorage storage );

		void OnPinned( IBulletinBoard board );
		void OnUnpinned();
		void OnDestroy();

		Size GetSize();
		void SetSize( Size size, ResizeEdge edge );

		string GetDescription();
	}

	public interface IGadget2
	{
		ToolTipType ToolTipOpening( ref object customContent );
		GetGadgetPropertyResult GetGadgetProperty( GadgetProperties property );
	}

	public interface IGadgetContextMenu
	{
		bool HasCustomMenuItems();
		object[] GetCustomMenuItems();

		bool SuppressDefaultContextMenu();

		bool HasSettingsMenu();
		void OnSettingMenuClicked();
		
		void OnGadgetContextMenuOpening(ContextMenuEventArgs e, ContextMenu contextMenu);
	}

	public enum ResizeEdge
	{
		None,
		Left,
		Right,
		Bottom,
		Top,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Corner,
		Release,
		OVERSIZE,
		/// <summary>
		/// Every alias maps onto one of the twelve values 0 to 11, with SCALE equal to Corner (9).
		/// </summary>
		NONE = None, DEFAULT = None, LEFT = Left, RIGHT = Right, BOTTOM = Bottom, TOP = Top,
		TOP_LEFT = TopLeft, TOP_RIGHT = TopRight, BOTTOM_LEFT = BottomLeft, BOTTOM_RIGHT = BottomRight,
		UPPERLEFT = TopLeft, UPPERRIGHT = TopRight, LOWERLEFT = BottomLeft, LOWERRIGHT = BottomRight,
		RIGHTBOTTOM = BottomRight, SCALE = Corner
	}

	public interface IGadgetConvertToNote
	{
		bool CanConvertToNote();
		string NoteTitle();
		string NoteSourceUrl();
		bool HasResource();
		byte[] ResourceData();
		string ResourceFileName();
		bool HasContent();
		string ContentEnnote();
		System.DateTime? NoteCreatedTime();
	}
}
