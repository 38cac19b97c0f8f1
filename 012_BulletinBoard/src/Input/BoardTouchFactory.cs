/*
 * Turns a mouse or touch press on the board into the IBoardTouch object that will handle the
 * gesture, or null when nothing should. OnMouseDown first hides the tool list and works out which
 * element was pressed: from the event source in the usual case, or by hit-testing the board point
 * when a touch arrives while the stylus holds capture. It then returns null during a swipe
 * animation or while the pencil tool is active, and returns a background touch when the board is
 * not editable. Otherwise the board's gadget hit test chooses between an item touch, a pin drag, a
 * NoteGridViewer touch, a background touch or nothing. A result that is not an ItemTouch clears
 * ItemTouch.LastTapInfo.
 */
using System.Windows;
using System.Windows.Input;

using BulletinBoard.EvernoteBoard;
using BulletinBoard.Gadget;

namespace BulletinBoard.Input
{
	static class BoardTouchFactory
	{
		#region Factory method
		/// <summary>
		/// Side effects happen before the early returns: the tool list is hidden first, and
		/// selection, focus, pin dragging or mouse capture may change depending on the branch
		/// taken. pointOnBoard is used only for hit tests, while isTouch and stylusId are passed on
		/// to the touch object that is created.
		/// </summary>
		static internal IBoardTouch OnMouseDown( Board board, object sender, InputEventArgs e, Point pointOnBoard, bool isTouch, int stylusId )
		{
			board.Main.HideToolList();

			FrameworkElement source = null;
			DependencyObject originalSource = null;
			if ( null != e )
			{
				originalSource = (DependencyObject)e.OriginalSource;
			}

			// Clicks on Evernote bar

			bool isClickOnEvernote = false;

			// A press anywhere on the EvernoteBoardLabel counts as a press on the bar, which is
			// later treated like the background, unless the original element lies inside its
			// boarderSearch part.
			if ( e.Source is EvernoteBoardLabel )
			{
				EvernoteBoardLabel evernote = (EvernoteBoardLabel)e.Source;

				if ( evernote.boarderSearch.IsAncestorOf( originalSource ) )
				{
					isClickOnEvernote = false;
				}
				else
				{
					isClickOnEvernote = true;
				}

				MyDebug.WriteLine( "OriginalSource [{0}] isEvernotBar [{1}]", originalSource, isClickOnEvernote );
			}

			bool isBackground = true;
			
			//If it is a touch input and mouse capture is done with pen device, element is not got with e.Source. 
			//Compare with stylus id to get element in this case. It goes wrong with other methods. 

			if ( ( false == isTouch ) || ( false == MouseStylusCapture.IsStylusCaptured ) )
			{
				isBackground = board.Main.IsBackground( e.Source ) || isClickOnEvernote;

				source = e.Source as FrameworkElement;
				MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: source [{0}] originalSource [{3}] IsBackground [{1}] Capture [{2}] [{3}]",
								   source, isBackground, Mouse.Captured, Stylus.Captured, e.OriginalSource );
			}
			else
			{
				// While the stylus holds capture, e.Source does not name the touched element, so
				// the gadget under pointOnBoard is looked up directly. When no gadget is found,
				// isBackground stays true.
				GadgetBase gadget = board.HitTest( pointOnBoard );
				if ( null != gadget )
				{
					source = gadget.GadgetElement;
					MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: HitTest [{0}]", source );
					isBackground = false;
				}
			}

			// 通常操作出来ないけど、バグで操作されちゃった時の用心。

			if ( BoardSwipeAnimation.IsAnimating )
			{
				MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: BoardSwipeAnimation.IsAnimating" );
				return null;
			}

			if ( board.Main.IsPencilTool )
			{
				MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: IsPencilTool" );
				return null;
			}

			// Board is not edittable

			IBoardTouch touch = null;
			if ( false == board.IsRunningEdittable() )
			{
				MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: This board is not edittable" );
				touch = new BoardBackgroundTouch( board, isTouch, stylusId );
			}
			else
			{
				// Item hit test

				GadgetBase gadget;
				ResizeEdge resizeEdge;
				bool isOnPin;
				bool isDragItem;

				// HitTestGadget fills gadget, resizeEdge, isOnPin and isDragItem from the chosen
				// source and point. Its result decides whether an item touch is built or the
				// background and nothing cases below are tried.
				if ( board.HitTestGadget( source, pointOnBoard, isTouch, out gadget, out resizeEdge, out isOnPin, out isDragItem ) )
				{
					// A pin press starts pin dragging on the gadget and leaves touch null, so an
					// ordinary ItemTouch is still created at the null check below.
					if ( isOnPin )
					{
						MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: Click on pin [{0}]", gadget.Gadget );
						gadget.StartPinDragging();
					}
					else if ( source is NoteGridViewer || isClickOnEvernote )
					{
						if ( isClickOnEvernote )
						{
							MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: Click on Evernote bar" );

							// A mouse release is done on LuceneSearch, if click on Evernote bar.
							// (Makes Lucene search not deselected)

							board.DeselectItem();
							board.FocusBoard();
							touch = new BoardBackgroundTouch( board, isTouch, stylusId );
						}
						else
						{
						// A note grid viewer works for a gadget.

							bool hitOnResizePath = ( originalSource is System.Windows.Shapes.Path );

							NoteGridViewer noteGridViewer = (NoteGridViewer)source;

							// Only a press on the scrollNotes element itself, or on a Path shape,
							// gets the grid ItemTouch. Other presses inside the viewer fall
							// through to the generic ItemTouch below.
							if ( ( noteGridViewer.scrollNotes == originalSource ) || hitOnResizePath )
							{
								MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: Click on NoteGridViewer [{0}] edge [{1}] drag [{2}]",
												   gadget.Gadget, resizeEdge, isDragItem );
								// The touch is always built with isTouch true here.
								// IsGridTouchEmuration is then set for mouse input, for a hit on a
								// Path, or when the viewer cannot scroll.
								touch = new ItemTouch( board, true, stylusId, gadget, resizeEdge, isDragItem );

								// Regard as a mouse click.
								if ( false == isTouch || hitOnResizePath || ( false == noteGridViewer.IsScrollable ) )
									( (ItemTouch)touch ).IsGridTouchEmuration = true;
							}
						}
					}

					if ( null == touch )
					{
						MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: Click on gadget [{0}] edge [{1}] drag [{2}]",
										   gadget.Gadget, resizeEdge, isDragItem );
						touch = new ItemTouch( board, isTouch, stylusId, gadget, resizeEdge, isDragItem );
					}
				}
				else if ( isBackground )
				{
					MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: Click on board" );
					board.DeselectItem();
					board.FocusBoard();
					touch = new BoardBackgroundTouch( board, isTouch, stylusId );
				}
				else
				{
					// Neither a gadget nor the background was hit, so touch stays null, and any
					// mouse capture still held by a Board is released.
					MyDebug.WriteLine( "BoardTouchFactory.OnMouseDown: Nothing" );

					// バグっておかしくなっていたら解法しよう
					if ( Mouse.Captured is Board )
					{
						MyDebug.WriteLine( "BoardTouchFactory: release board capture" );
						Mouse.Capture( null );
					}
				}
			}

			// LastTapInfo survives only across consecutive presses that produce an ItemTouch. A
			// background touch, or a null from the branches above, clears it; the early returns
			// for animation and the pencil tool leave it untouched.
			if ( false == ( touch is ItemTouch ) )
			{
				// Reset last tap info if it is not a ItemTouch.
				ItemTouch.LastTapInfo = null;
			}

			return touch;
		}

        public static bool IsTouch { get; set; }
		#endregion Factory method
	}
}
