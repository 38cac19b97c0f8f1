/*
 * Declares the board side of the gadget contract: the surface gadgets are pinned to, which they
 * report updates back to and from which they get storage, local file copies, popups, child windows
 * and logging. Boards raise selection, closing, add, unpin and drag-drop events. Adding and
 * unpinning each have a before event, whose args carry a settable Cancel, and an after event.
 * Enums and argument classes describe child window buttons and results, where a gadget came from
 * and what kind of drop occurred.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Gadget
{
	public delegate void BoardEventHandler( IBulletinBoard board, object param );

	public interface IBulletinBoard
	{
		FrameworkElement GetBoard();

		void OnGadgetSettingUpdated( IGadget gadget );
		void OnGadgetUpdated( IGadget gadget );
		void OnGadgetSizeChanged( IGadget gadget );

		int GetClassGadgetCountOnBoard( string gadgetClassName );
		int GetClassGadgetCountOnAllBoard( string gadgetClassName );

		void RemoveGadget( IGadget gadget );
		void UnpinGadget( IGadget gadget );
		/// <summary>
		/// The same IGadgetStorage type is passed to factories and, together with a file name, keys
		/// the local copy methods below.
		/// </summary>
		IGadgetStorage GetStorage( IGadget gadget );
		bool HasLabel();

		void AddGadget( IGadget gadget, Point pt );

		Size GetBoardSize();
		Thickness GetTransparentArea();

		void ShowErrorMessage( string text, string errorInfo, System.Exception ex );

		string GetTempDirectory();

		bool IsGadgetOnBoard( IGadget gadget );

		FrameworkElement GetParentOfFactoryImage( IGadgetFactory factory );

		Canvas GetBoardCanvas();
		IBulletinBoardChildWindowHost GetChildWindowHost();
		bool IsSharedBoard();

		string GetLocalCopyPath( IGadgetStorage storage, string fileName );
		string CreateLocalCopy( IGadgetStorage storage, string fileName );
		void SetLocalCopyPath( IGadgetStorage storage, string fileName, string localCopyPath );

		void ShowNotify( IGadget gadget, bool show );
		void ShowGadgetPopupWindow( Window popupWindow, FrameworkElement gadgetElement, double timeout, System.Action closeAction, bool allowShift );

		void WriteErrorLog( IGadget gadget, string text, System.Exception ex );

		void LeaveCurrentBoard();

		void ShowToolOnToolbar( FrameworkElement tool );
		void HideToolOnToolbar( FrameworkElement tool );

		event BoardEventHandler BoardSelected;
		event BoardEventHandler BoardDeselected;
		event BoardEventHandler BulletinBoardClosing;
		event System.EventHandler<GadgetAddingEventArgs> GadgetAdding;
		event System.EventHandler<GadgetsUnpinningEventArgs> GadgetsUnpinning;
		event System.EventHandler<GadgetAddedEventArgs> GadgetAdded;
		event System.EventHandler<GadgetsUnpinnedEventArgs> GadgetsUnpinned;
		event DragDropHandler BoardDragEntering;
		event DragDropHandler BoardDropping;

		Size GetDefaultGadgetSize();

		bool IsEvernoteBoard();
	}

	public interface IBulletinBoardChildWindowHost
	{
		/// <summary>
		/// Buttons and results are numbered separately: OK is 1 in both, but Cancel is 5 in
		/// ChildWindowButton and 2 in ChildWindowResult, so a cast between the two does not carry
		/// Cancel over.
		/// </summary>
		ChildWindowResult ShowChildWindow(FrameworkElement content, string title, ChildWindowButton button);
		void EnableButton(ChildWindowResult button, bool enable);
		void CloseChildWindow( ChildWindowResult result );
		IBulletinBoardChildWindowHost GetChildWindowHost();

		event RoutedEventHandler Loaded;
	}

	public enum ChildWindowResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No
	}

	public enum ChildWindowButton
	{
		None,
		OK,
		OKCancel,
		YesNo,
		YesNoCancel,
		Cancel,
		Ok = OK, OnlyOK = OK, OkCancel = OKCancel, OK_Cancel = OKCancel
	}

	public class GadgetAddedEventArgs : System.EventArgs
	{
        public IGadget Gadget { get; set; }
        public GadgetAddSource GadgetAddSource { get; set; }
	}

	public class GadgetAddingEventArgs : System.EventArgs
	{
		public IGadget Gadget { get; set; }
		public bool Cancel { get; set; }
		public GadgetAddSource GadgetAddSource { get; set; }
	}

	public class GadgetsUnpinnedEventArgs : System.EventArgs
	{
        public IEnumerable<IGadget> Gadgets { get; set; }
        public bool IsUnpin { get; set; }
	}

	public class GadgetsUnpinningEventArgs : System.EventArgs
	{
        public IEnumerable<IGadget> Gadgets { get; set; }
        public bool Cancel { get; set; }
	}

	public enum GadgetAddSource
	{
		Internal,
		Deserialize,
		Drop,
		Undo,
		Paste,
		API, Clipping, Initialize, Reload, USER, None,
		/// <summary>
		/// None is 10, not 0, so args whose source is never set report Internal; BoardData,
		/// Clipboard and Undoer equal Deserialize (1), Paste (4) and Undo (3).
		/// </summary>
		BoardData = Deserialize, Clipboard = Paste, Undoer = Undo
	}

	public delegate void DragDropHandler( IBulletinBoard board, DragDropEventArg arg );

	public class DragDropEventArg
	{
		public DropType DropType { get; set; }
		public object Param { get; set; }
		/// <summary>
		/// Defaults to false and is settable, so a handler of BoardDragEntering or BoardDropping
		/// can set it on the args object it was given.
		/// </summary>
		public bool Cancel { get; set; }
		public Point Point { get; set; }
		public Size Size { get; set; }
	}

	public enum DropType
	{
		None,
		File,
		FileContent,
		Url,
		ShellItem,
		Internal,
		Evernote, SuperFile, Clip,
		/// <summary>
		/// FileContet and ShellIdList are aliases equal to FileContent (2) and ShellItem (4).
		/// </summary>
		FileContet = FileContent, ShellIdList = ShellItem
	}
}
