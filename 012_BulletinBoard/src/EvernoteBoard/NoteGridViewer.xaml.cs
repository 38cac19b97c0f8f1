/*
 * Shows notes as a scrollable grid of items and lets the user select, drag, delete and
 * touch-scroll them. UpdateNotes refills the panel from a note list. It keeps a dictionary from
 * note to grid item so known notes reuse their items. Each item's gadget is built lazily once the
 * item is visible, either on the next layout pass or from a scroll timer. Mouse and stylus
 * handlers share down-point and flag fields to tell taps, double taps, drags and pans apart. A pan
 * feeds TouchScroll, whose smoothed velocity drives an inertia timer after StopTouchScroll.
 * Initialize must run before anything uses the cache or either board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BulletinBoard.Gadget;
using BulletinBoard.Input;
using BulletinBoard.Share;
using EvernoteLib;
using System.IO;
using static BulletinBoard.GadgetBase;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// NoteGridViewer.xaml の相互作用ロジック
	/// </summary>
	public partial class NoteGridViewer : UserControl, IGridModeCustomize
	{
		/// <summary>
		/// Maps each shown note to its grid item so UpdateNotes can reuse items across refreshes;
		/// all selection helpers iterate its values, not the panel children.
		/// </summary>
		Dictionary<NoteCache, NoteGridItem> _items = new Dictionary<NoteCache, NoteGridItem>();

		/// <summary>
		/// Set by an item's left-button press in search-window mode, and cleared on button up or
		/// when a drag starts; while set, moving past the drag threshold from _mouseDownPoint
		/// starts a drag.
		/// </summary>
		bool _isMouseDown;
		Point _mouseDownPoint;

		/// <summary>
		/// Per-gesture stylus state: the down point is the origin for both pan and tap distance,
		/// _startPan marks a pan in progress, and the two disable flags are reset on stylus down
		/// and then set by item_MouseLeftButtonDown.
		/// </summary>
		Point _stylusDownPoint;
		bool _startPan;
		bool _disableDrag;
		bool _disablePan;
		bool _isStylusDown;
		NoteGridItem _stylusDownItem;
		/// <summary>
		/// Item, timestamp and position of the last single tap, compared on the next tap to detect
		/// a double tap.
		/// </summary>
		NoteGridItem _lastTapItem;

		int _lastTapTime;
		Point _lastTapPoint;

		/// <summary>
		/// Set by UpdateNotes so the next LayoutUpdated builds gadgets for visible items once the
		/// new children have been laid out.
		/// </summary>
		bool _updated;

		/// <summary>
		/// Created on first scroll and restarted by each scroll event; it stops itself when no
		/// visible item lacks a gadget.
		/// </summary>
		System.Windows.Forms.Timer _scrollTimer;

		public NoteGridViewer()
		{
			InitializeComponent();

			// Default mode with a fixed item size; Initialize can replace the mode.
			this.LayoutMode = GadgetBase.LayoutMode.GridLayoutSearchWindow;
			this.ItemWidth = 108;
			this.ItemHeight = 130;

			scrollNotes.ScrollChanged += new ScrollChangedEventHandler(scrollNotes_ScrollChanged);

			this.LayoutUpdated += new EventHandler(NoteGridViewer_LayoutUpdated);
			this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(NoteGridViewer_MouseLeftButtonDown);
			this.MouseMove += new MouseEventHandler(NoteGridViewer_MouseMove);
			this.MouseLeftButtonUp += new MouseButtonEventHandler(NoteGridViewer_MouseLeftButtonUp);

			this.SizeChanged += new SizeChangedEventHandler(NoteGridViewer_SizeChanged);
		}

		/// <summary>
		/// Ends a pending press without dragging and releases mouse capture.
		/// </summary>
		void NoteGridViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_isMouseDown)
			{
				MyDebug.WriteLine("MouseUp " + e.GetPosition(this));
				_isMouseDown = false;
				Mouse.Capture(null);
			}
		}

		/// <summary>
		/// Returns cache GUIDs of the selected items in dictionary order, or an empty list when
		/// nothing is selected.
		/// </summary>
		List<string> GetSelectedNoteGuids()
		{
			List<string> noteGuids = new List<string>();
			foreach (var value in _items.Values)
			{
				if (value.IsSelected)
				{
					noteGuids.Add(value.NoteGadget.Note.CacheGuid);
				}
			}
			return noteGuids;
		}
		
		/// <summary>
		/// Starts a drag-and-drop of all selected notes once the pointer leaves the drag threshold
		/// around the press point, unless a stylus press on an unselected item disabled dragging.
		/// </summary>
		void NoteGridViewer_MouseMove(object sender, MouseEventArgs e)
		{
			if (_isMouseDown)
			{
				var pos = e.GetPosition(this);
				if (DragItem.IsDragStarted(pos, _mouseDownPoint)
					&& !_disableDrag)
				{
					try
					{
						MyDebug.WriteLine("DratStart {0}", pos);

						// The press flag is cleared and capture released before the drag, so this
						// press cannot start another drag after DoDragDrop returns.
						_isMouseDown = false;
						Mouse.Capture(null);
						
						// Refreshes the content of the selected gadget wrappers before their notes
						// are packed into the drag data.
						CheckAndUpdateNoteGadgetWrapper(true);

						DataObject dataObject = new DataObject();
						DragNotes.StartDragNotesFromSearch(dataObject, _cache, GetSelectedNoteGuids());
						DragDropEffects effect = DragDrop.DoDragDrop(this
							, dataObject, DragDropEffects.Move);
						MyDebug.WriteLine("DoDragDrop [{0}]", effect);

						// A Move result means the notes were dropped elsewhere, so listeners are
						// told the notebook changed; exceptions during the drag are only logged.
						if (effect == DragDropEffects.Move && this.NotebookChanged != null)
						{
							this.NotebookChanged();
						}
					}
					catch (Exception exc)
					{
						MyDebug.WriteLine(exc);
					}
				}

				MyDebug.WriteLine("MouseMove {0} disable drag [{1}]", pos, _disableDrag);
			}
		}

		const string SEARCH_STORAGE_DIR = "SearchStorage";
		/// <summary>
		/// Stores the cache and original board and builds a dummy board whose storage folder lies
		/// under the cache directory; that board is handed to every new grid item.
		/// </summary>
		public void Initialize(BulletinBoardMain main, EvernoteCache cache, Board originalBoard, LayoutMode layoutMode)
		{
			_cache = cache;
			
			this.LayoutMode = layoutMode;
			_originalBoard = originalBoard;

			_dummyBoard = main.CreateNewBoard();
			BulletinBoard.Share.LocalStorage storage = new LocalStorage(System.IO.Path.Combine(cache.CacheDir, SEARCH_STORAGE_DIR));
			_dummyBoard.FileName = "Board.xml";
			_dummyBoard.SetStorage(storage, null);
			_dummyBoard.IsEvernoteGridLayoutDummyBoard = true;
			
			// The dummy board is sized and added to its canvas on a layout pass, when the canvas
			// has an actual size; the Parent check makes later passes skip it.
			LayoutUpdated += (EventHandler)delegate(object e, EventArgs s)
				{
					if (_dummyBoard.Parent == null)
					{
						_dummyBoard.Width = dummyBoardCanvas.ActualWidth;
						_dummyBoard.Height = dummyBoardCanvas.ActualHeight;
						dummyBoardCanvas.Children.Add(_dummyBoard);
					}
				};

			// Stylus handlers are hooked only in search-window mode, so the other modes get no
			// tap, double-tap or pan handling from this control.
			if (this.LayoutMode == LayoutMode.GridLayoutSearchWindow)
			{
				this.StylusDown += new StylusDownEventHandler(NoteGridViewer_StylusDown);
				this.StylusMove += new StylusEventHandler(NoteGridViewer_StylusMove);
				this.StylusUp += new StylusEventHandler(NoteGridViewer_StylusUp);
			}
		}

		const double VELOCITY_RESET_INTERVAL = 100; // ms
		/// <summary>
		/// Ends a stylus gesture: a pan ends with inertia, otherwise a lift within 10 pixels of the
		/// down point on an item is a tap that selects it.
		/// </summary>
		void NoteGridViewer_StylusUp(object sender, StylusEventArgs e)
		{
			_disableDrag = false;
			_isStylusDown = false;

			var pos = e.GetPosition(this);
			MyDebug.WriteLine("StylusUp {0}", pos);

			bool hitNote = false;
			if (_startPan)
			{
				StopTouchScroll();
				MouseStylusCapture.ReleaseCapture(false);
			}
			else if (_stylusDownItem != null)
			{
				var dif = pos - _stylusDownPoint;
				if (dif.Length < 10)
				{
					MyDebug.WriteLine("Tap item [{0}]", _stylusDownItem.GadgetBase);
					SelectItem(_stylusDownItem);
					
					hitNote = true;

					// A second tap on the same item within 500 ms and 50 pixels of the first is a
					// double tap; it opens the item and clears hitNote so a third tap starts a new
					// pair. Example: taps 300 ms and 20 pixels apart double-tap, taps 600 ms apart
					// do not.
					if (_stylusDownItem == _lastTapItem)
					{
						int timeStamp = e.Timestamp;
						int dt = timeStamp - _lastTapTime;
						var dp = pos - _lastTapPoint;

						MyDebug.WriteLine(" Second tap: interal [{0}] position dif [{1}]", dt, dp);

						if (dt < 500 && dp.Length < 50)
						{
							MyDebug.WriteLine("Double tap");
							hitNote = false;
							_stylusDownItem.GadgetBase.OnDoubleClick(e.GetPosition(_stylusDownItem.GadgetBase.GadgetElement));
						}
					}
				}
			}

			// A single tap is remembered for double-tap detection and schedules the tooltip; any
			// other outcome forgets the last tap.
			if (hitNote)
			{
				_lastTapItem = _stylusDownItem;
				_lastTapTime = e.Timestamp;
				_lastTapPoint = pos;
				
				_stylusDownItem.GadgetBase.StartShowToolTipTimer(700);
			}
			else
			{
				_lastTapItem = null;
			}

			_stylusDownItem = null;
		}

		/// <summary>
		/// Panning starts only when the content can scroll and the stylus is more than 50 pixels
		/// from the down point; each later move scrolls by the total vertical travel since the down
		/// point, not the step since the last move.
		/// </summary>
		void NoteGridViewer_StylusMove(object sender, StylusEventArgs e)
		{
			var pos = e.GetPosition(this);

			MyDebug.WriteLine("StylusMove {0}", pos);

			// _disablePan is set when the press hit a Path shape or, through
			// item_MouseLeftButtonDown, an item that was already selected or pressed by mouse.
			if (_disablePan) return;
			if (!_startPan && IsScrollable)
			{
				if (50 < (pos - _stylusDownPoint).Length)
				{
					MyDebug.WriteLine("StylusMove: Start Pan");
					StartTouchScroll();

					MouseStylusCapture.Capture(this, false);
					_startPan = true;
				}
			}

			if (_startPan)
			{
				TouchScroll(pos.Y - _stylusDownPoint.Y);
			}
		}

		/// <summary>
		/// Resets per-gesture state; _stylusDownItem is set again by item_MouseLeftButtonDown when
		/// the press lands on an item.
		/// </summary>
		void NoteGridViewer_StylusDown(object sender, StylusDownEventArgs e)
		{
			var pos = e.GetPosition(this);
			var path = e.OriginalSource is System.Windows.Shapes.Path;
			_disableDrag = false;
			_disablePan = path;
			_stylusDownItem = null;

			MyDebug.WriteLine("StylusDown {0} Source [{1}] Source [{2}]", pos, e.OriginalSource, e.Source);

			_stylusDownPoint = pos;
			_startPan = false;
			_isStylusDown = true;
		}
		
		/// <summary>
		/// A press on the bare scroller background clears every selection, and any press stops
		/// running inertia scrolling.
		/// </summary>
		void NoteGridViewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			MyDebug.WriteLine("NoteGridViewer_MouseLeftButtonDown " + e.OriginalSource);

			if (e.OriginalSource == scrollNotes)
			{
				MyDebug.WriteLine("NoteGridViewer_MouseLeftButtonDown: deselect");
				foreach (var value in _items.Values)
				{
					value.IsSelected = false;
				}
			}

			if (_touchInertiaTimer != null && _touchInertiaTimer.Enabled)
			{
				MyDebug.WriteLine("ResetTouchScroll");
				ResetTouchScroll();
			}
		}

		/// <summary>
		/// Runs the one-shot gadget build requested by UpdateNotes, after the new items have a
		/// layout.
		/// </summary>
		void NoteGridViewer_LayoutUpdated(object sender, EventArgs e)
		{
			if (_updated)
			{
				UpdateItemsImage();
				_updated = false;
			}
		}

		/// <summary>
		/// Gadget creation for newly exposed items is spread over scroll timer ticks rather than
		/// done inside the scroll event.
		/// </summary>
		void scrollNotes_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			UpdateItemsImageScroll();
		}
		
		#region IGridModeCustomize メンバ

		public double ItemWidth
		{
			get;
			set;
		}

		public double ItemHeight
		{
			get;
			set;
		}

		/// <summary>
		/// Sorts the given list in place with the newest created first, then refills the panel,
		/// reusing items for known notes and creating items of ItemWidth by ItemHeight for new
		/// ones.
		/// </summary>
		public void UpdateNotes(List<NoteCache> notes)
		{
			MyDebug.WriteLine("UpdateNotes: {0}", notes.Count);
			// Returns 1 when x is older, so an earlier note sorts after a later one; equal
			// creation times keep comparer order 0.
			notes.Sort((x, y) => { return
				x.Note.Created < y.Note.Created? 1
				: x.Note.Created == y.Note.Created? 0
				: -1;
			});

			panelNotes.Children.Clear();

			// Starts with every known note, and each note seen again is struck off; hidden or
			// inactive notes skipped below also stay here, so their items are dropped too.
			var removeList = _items.Keys.ToList<NoteCache>();
			foreach (var value in notes)
			{
				// Notes whose source attribute starts with this prefix, and inactive notes, get no
				// item.
				if (value.Note.Attributes.Source.BeginsWith("app.SolvimexBulletinBoard.Hidden")) continue;
				if (!value.IsActive) continue;

				NoteGridItem item;
				if (!_items.TryGetValue(value, out item))
				{
					item = new NoteGridItem(_cache, value, _dummyBoard);
					item.Width = this.ItemWidth;
					item.Height = this.ItemHeight;
					
					_items.Add(value, item);
					
					item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(item_MouseLeftButtonDown);
					item.PreviewMouseRightButtonDown += new MouseButtonEventHandler(item_MouseRightButtonDown);
				}
				else
				{
					removeList.Remove(value);
				}
				panelNotes.Children.Add(item);
			}

			foreach (var value in removeList)
			{
				MyDebug.WriteLine("Note removed [{0}]", value);
				NoteGridItem item;
				// Dropped items lose their press handlers and dictionary entry; the panel was
				// already cleared above.
				if (_items.TryGetValue(value, out item))
				{
					item.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(item_MouseLeftButtonDown);
					item.PreviewMouseRightButtonDown -= new MouseButtonEventHandler(item_MouseRightButtonDown);

					_items.Remove(value);
				}
			}

			// Gadgets are built on the next layout pass, once the items have positions to test
			// visibility against.
			_updated = true;
		}

		/// <summary>
		/// Right-clicking an unselected item makes it the only selection so a menu acts on it; a
		/// selected item keeps a multiple selection, except in search-window mode, where the
		/// clicked item always becomes the sole selection.
		/// </summary>
		void item_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				NoteGridItem item = (NoteGridItem)sender;
				if (!item.IsSelected || this.LayoutMode == GadgetBase.LayoutMode.GridLayoutSearchWindow) // If multiple selection clear this time
				{
					foreach (var value in _items.Values)
					{
						if (value != item)
						{
							value.IsSelected = false;
						}
					}
					item.IsSelected = true; 
				}
			}
			catch (Exception exc)
			{
				MyDebug.WriteLine(exc);
			}
		}

		/// <summary>
		/// Records the pressed item for the stylus handlers and decides whether this press may drag
		/// or pan.
		/// </summary>
		void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				NoteGridItem item = (NoteGridItem)sender;
				bool alreadySelected = item.GadgetBase.IsSelected;
				MyDebug.WriteLine("item_MouseLeftButtonDown [{0}] selected [{1}]", item.GadgetBase, alreadySelected);

				_stylusDownItem = item;
				// A stylus press on an unselected item is handled as a tap or pan, so dragging is
				// off and panning on; a mouse press, or a stylus press on an already selected
				// item, allows dragging and blocks panning.
				if (_isStylusDown && !alreadySelected)
				{
					MyDebug.WriteLine("Disable drag");
					_disableDrag = true;
					_disablePan = false; // 2014.06.16 for convenience. Allow scroll by drag start from note
				}
				else
				{
					_disableDrag = false;
					_disablePan = true;
				}

				// In GridLayout mode the press never selects; otherwise it selects now unless
				// dragging was disabled, in which case the stylus tap selects on lift.
				if (this.LayoutMode != GadgetBase.LayoutMode.GridLayout
					&& !_disableDrag)
				{
					SelectItem(item);
				}

				// Only search-window mode records a drag origin, so drags from
				// NoteGridViewer_MouseMove happen only there.
				if (this.LayoutMode == LayoutMode.GridLayoutSearchWindow)
				{
					_isMouseDown = true;
					_mouseDownPoint = e.GetPosition(this);
				}
			}
			catch (Exception exc)
			{
				MyDebug.WriteLine(exc);
			}
		}

		/// <summary>
		/// Selects the first item showing the given gadget; no match leaves the selection as it
		/// was.
		/// </summary>
		public void SelectGadget(BulletinBoard.GadgetBase gadget)
		{
			foreach (var value in _items.Values)
			{
				if (value.GadgetBase == gadget)
				{
					SelectItem(value);
					return;
				}
			}
		}

		/// <summary>
		/// An already selected item is left as is; otherwise other selections are cleared unless
		/// Ctrl is held, in which case the item is added to them.
		/// </summary>
		void SelectItem(NoteGridItem item)
		{
			MyDebug.WriteLine("SelectItem [{0}]", item.GadgetBase);
			if (!item.IsSelected)
			{
				if (!WpfUtility.IsCtrlKeyDown()) // Mutil select by Ctrl + Click
				{
					foreach (var value in _items.Values)
					{
						if (value != item)
						{
							value.IsSelected = false;
						}
					}
				}
				item.IsSelected = true;
			}
		}

		/// <summary>
		/// Each scroll event restarts the 50 ms timer, which keeps ticking until every visible item
		/// has a gadget.
		/// </summary>
		void UpdateItemsImageScroll()
		{
			if (_scrollTimer == null)
			{
				_scrollTimer = new System.Windows.Forms.Timer();
				_scrollTimer.Tick += new EventHandler(scrollTimer_Tick);
				_scrollTimer.Interval = 50; // msec
			}
			_scrollTimer.Start();
		}

		/// <summary>
		/// Each tick builds the gadget for at most one visible item lacking one, spreading the work
		/// over ticks, and stops the timer on the first tick that finds none. An item counts as
		/// visible when its bottom is below the viewport top and its top above the viewport bottom,
		/// so partial overlap counts.
		/// </summary>
		void scrollTimer_Tick(object sender, EventArgs e)
		{
			NoteGridItem item = null;
			double height = scrollNotes.ActualHeight;
			foreach (NoteGridItem value in panelNotes.Children)
			{
				Point posTop = value.gridNote.TranslatePoint(new Point(0, 0), scrollNotes);
				Point posBtm = value.gridNote.TranslatePoint(new Point(value.gridNote.ActualWidth, value.gridNote.ActualHeight), scrollNotes);
				bool visible = 0 < posBtm.Y && posTop.Y < height;
				if (visible)
				{
					if (!value.IsGadgetCreated)
					{
						MyDebug.WriteLine("Visible [{0}] Pos {1} - {2} height {3} {4}", visible, posTop.Y, posBtm.Y, height, value);
						item = value;
						break;
					}
				}
			}
			if (item != null)
			{
				MyDebug.WriteLine("CreateNoteGadget " + item);
				GadgetBase gadget = item.CreateNoteGadget(this.LayoutMode);
				if (gadget != null)
				{
					gadget.GridModeCustomize = this;
				}
			}
			else
			{
				MyDebug.WriteLine("Stop scroll timer");
				_scrollTimer.Stop();
			}
		}

		// +[Redo][TouchLauncher][2015/04/15][Flickering NoteCard image needs scrolling once]------
		private void UpdateItemsImage()
		{
			// Uses the same visibility test as scrollTimer_Tick but builds gadgets for all visible
			// items in one pass.
			double height = scrollNotes.ActualHeight;
			foreach (NoteGridItem value in panelNotes.Children)
			{
				Point posTop = value.gridNote.TranslatePoint(new Point(0, 0), scrollNotes);
				Point posBtm = value.gridNote.TranslatePoint(new Point(value.gridNote.ActualWidth, value.gridNote.ActualHeight), scrollNotes);
				bool visible = 0 < posBtm.Y && posTop.Y < height;
				if (visible)
				{
					if (!value.IsGadgetCreated)
					{
						MyDebug.WriteLine("Visible [{0}] Pos {1} - {2} height {3} {4}", visible, posTop.Y, posBtm.Y, height, value);
						MyDebug.WriteLine("CreateNoteGadget " + value);
						GadgetBase gadget = value.CreateNoteGadget(this.LayoutMode);
						if (gadget != null)
						{
							gadget.GridModeCustomize = this;
						}
					}
				}
			}
		}
		// -[Redo][TouchLauncher]------

		Board _dummyBoard;
		Board _originalBoard;
		EvernoteCache _cache;

		/// <summary>
		/// Builds the item's gadget first if it has none, then passes the new thumbnail path to it;
		/// notes with no item are only logged.
		/// </summary>
		public void NoteImageWritten(NoteCache note, string cacheImagePath)
		{
			NoteGridItem item;
			if (_items.TryGetValue(note, out item))
			{
				if (item.NoteGadget == null)
				{
					GadgetBase gadget = item.CreateNoteGadget(this.LayoutMode);
					if (gadget != null)
					{
						gadget.GridModeCustomize = this;
					}
				}
				item.NoteGadget.ThumbnailUpdated(cacheImagePath);
			}
			else
			{
				MyDebug.WriteLine("NoteImageWritten: NoteGadget not found [{0}]", note.CacheGuid);
			}
		}

		/// <summary>
		/// Only items whose gadget already exists are refreshed; the title text is copied from the
		/// gadget's note after it has processed the change.
		/// </summary>
		public void NoteUpdated(object sender, EvernoteCache.NoteChangedEventArg arg)
		{
			NoteGridItem item;
			if (_items.TryGetValue(arg.Note, out item))
			{
				if (item.NoteGadget != null)
				{
					MyDebug.WriteLine("Note updated " + arg.Note);
					
					item.NoteGadget.NoteUpdated(sender, arg);

					item.textTitle.Text = item.NoteGadget.Note.Title;
				}
			}
		}

		public LayoutMode LayoutMode
		{
			get;
			private set;
		}

		/// <summary>
		/// True only when two or more items are selected.
		/// </summary>
		public bool IsMultiSelection()
		{
			int selectedCount = 0;
			foreach (var value in _items.Values)
			{
				if (value.IsSelected)
				{
					selectedCount++;
				}
			}
			MyDebug.WriteLine("IsMultiSelection " + selectedCount);
			return 1 < selectedCount;
		}

		/// <summary>
		/// After the user confirms, deletes every selected note through the cache and pushes one
		/// undo command covering the whole batch onto the original board, when one was given.
		/// </summary>
		public void OnMenuClear()
		{
			if (BulletinBoard.EvernoteBoard.EvernoteBoardGadget.AskDeleteNote()) // Confilm deletion
			{
				List<NoteCache> notes = new List<NoteCache>();
				foreach (var value in _items.Values)
				{
					if (value.IsSelected)
					{
						notes.Add(value.NoteGadget.Note);
					}
				}
				MyDebug.WriteLine("OnMenuClear " + notes.Count);
				
				foreach (var value in notes)
				{
					_cache.DeleteNote(this, value);
				}

				if (_originalBoard != null)
				{
					_originalBoard.PushUndoCommand(new GridDeleteNotesUndoCommand(_cache, notes));
				}
			}
		}


		public List<GadgetBase> GetSelectedGadgets()
		{
			List<GadgetBase> list = new List<GadgetBase>();
			foreach (var value in _items.Values)
			{
				if (value.IsSelected)
				{
					list.Add(value.GadgetBase);
				}
			}
			return list;
		}

		/// <summary>
		/// Items whose gadget has not been built yet are left out.
		/// </summary>
		public List<GadgetBase> GetGadgets()
		{
			List<GadgetBase> list = new List<GadgetBase>();
			foreach (var value in _items.Values)
			{
				if (value.GadgetBase != null)
				{
					list.Add(value.GadgetBase);
				}
			}
			return list;
		}

		public event Action NotebookChanged;

		public void DeselectItem()
		{
			foreach (var value in _items.Values)
			{
				if (value.IsSelected)
				{
					value.IsSelected = false;
				}
			}
		}

		/// <summary>
		/// Maps the board point into dummy-board coordinates and returns the first built gadget
		/// whose grid edge test hits; isDrag comes from the last gadget tested, and the edge is
		/// always None.
		/// </summary>
		public bool HitTestGadget(object obj, Point pointOnBoard, bool isTouch, out GadgetBase selectedGadget, out ResizeEdge selectedEdge, out bool isPin, out bool isDrag)
		{
			selectedGadget = null;
			selectedEdge = ResizeEdge.None;
			isPin = false; isDrag = false;

			var pointOnPreview = _originalBoard.GadgetsCanvas.TranslatePoint(pointOnBoard, _dummyBoard);
			foreach (GadgetBase gadget in GetGadgets())
			{
				if (gadget.HitTestEdgeGrid(pointOnPreview, out isDrag))
				{
					selectedGadget = gadget;
					selectedEdge = ResizeEdge.None;
					break;
				}
			}
			return null != selectedGadget;
		}

		/// <summary>
		/// With onlySelected false every item is checked; a failure on one item is logged and the
		/// loop goes on to the rest.
		/// </summary>
		public void CheckAndUpdateNoteGadgetWrapper(bool onlySelected)
		{
			foreach (var value in _items.Values)
			{
				try
				{
					if (!onlySelected || value.IsSelected)
					{
						if (value.NoteGadget != null)
						{
							NoteGadgetWrapper wrapper = value.NoteGadget.INoteGadget as NoteGadgetWrapper;
							if (wrapper != null)
							{
								wrapper.CheckAndUpdateContent();
							}
						}
					}
				}
				catch (Exception exc)
				{
					MyDebug.WriteLine(exc);
				}
			}
		}
		#endregion

		/// <summary>
		/// True when the content is taller than the viewport.
		/// </summary>
		public bool IsScrollable { get { return 0 < scrollNotes.ScrollableHeight; } }

		#region Touch scroll methods

		/// <summary>
		/// _touchScrollPrevY holds the last pan distance from the down point and, during inertia,
		/// the accumulated distance; _touchScrollVelocity is in pixels per second.
		/// </summary>
		System.Windows.Forms.Timer _touchInertiaTimer;
		double _touchScrollPrevY;
		int _touchScrollCount;
		int _lastTouchScrollTick;
		double _touchScrollVelocity;
		const int TOUCH_SCROLL_TIMER_INTERVAL = 20; // msec

		/// <summary>
		/// Starts at 1 and drops by DECELATION_RATIO each 20 ms tick, so inertia fades to zero
		/// after about ten ticks.
		/// </summary>
		double _intertiaVelocityRatio;
		const double DECELATION_RATIO = 0.1;

		/// <summary>
		/// Overscroll past either end shifts the scroller margin by up to 30 pixels; with no
		/// velocity left it springs back 10 pixels per tick.
		/// </summary>
		const double BOUNDARY_MARGIN = 30; // pixel
		const double BOUNDARY_OFFSET_VEL = 10; // pixel / 20 msec
		double _boundaryOffset;
		
		double _startScrollOffset;

		/// <summary>
		/// A release after this many moves or fewer carries no velocity into inertia.
		/// </summary>
		const int MIN_TOUCH_SCROLL_COUNT = 3;

		/// <summary>
		/// Stops any inertia and records the current offset, which TouchScroll and the inertia
		/// timer measure from.
		/// </summary>
		public void StartTouchScroll()
		{
			try
			{
				ResetTouchScroll();
				_startScrollOffset = scrollNotes.VerticalOffset;
			}
			catch (Exception exc)
			{
				MyDebug.WriteLine(exc);
			}
		}

		void ResetTouchScroll()
		{
			if (_touchInertiaTimer != null && _touchInertiaTimer.Enabled)
			{
				_touchInertiaTimer.Stop();
			}

			_touchScrollPrevY = 0;
			_touchScrollCount = 0;
			_touchScrollVelocity = 0;

			if (0 != _boundaryOffset)
			{
				SetBoundaryOffset(0);
			}
		}

		/// <summary>
		/// y is the total vertical stylus travel since the down point, and the content moves to
		/// start offset minus y. Velocity blends the previous value and the latest step rate, and
		/// resets to zero if the direction flips or steps are more than 100 ms apart.
		/// </summary>
		public void TouchScroll(double y)
		{
			try
			{
				if (!IsScrollable) return;

				double offsetTarget = _startScrollOffset - y;
				SetScrollOffset(offsetTarget);

				double offsetY = y - _touchScrollPrevY;
				_touchScrollPrevY = y;
				// The first call has no previous tick, so it only records one and computes no
				// velocity.
				if (_touchScrollCount == 0)
				{
					_lastTouchScrollTick = Environment.TickCount;
				}
				else
				{
					int tick = Environment.TickCount;
					int dt = tick - _lastTouchScrollTick;
					_lastTouchScrollTick = tick;

					MyDebug.WriteLine("Velocity {0} interval {1}", _touchScrollVelocity, dt);
					if (0 < dt)
					{
						double v = (1000 * offsetY) / dt; // pixe / sec
						if ((0 < v && _touchScrollVelocity < 0)
							|| (0 < _touchScrollVelocity && v < 0))
						{
							MyDebug.WriteLine("Sign changed {0} {1}", v, _touchScrollVelocity);
							_touchScrollVelocity = 0;
						}

						if (VELOCITY_RESET_INTERVAL < dt)
						{
							MyDebug.WriteLine("Interval too long {0}", dt);
							_touchScrollVelocity = 0;
						}

						// Even blend of old and new rate. Example: a previous 400 px/s and a 12
						// pixel step in 20 ms (600 px/s) give 500 px/s.
						_touchScrollVelocity = _touchScrollVelocity * 0.5 + v * 0.5;
						MyDebug.WriteLine("Velocity {0} ({1}) interval {2}", _touchScrollVelocity, v, dt);
					}
				}

				MyDebug.WriteLine("TouchScroll {0} ({1}) Tick count {2} velocity [{3}]"
					, offsetY, y, _lastTouchScrollTick, _touchScrollVelocity);
				
				_touchScrollCount++;
			}
			catch (Exception exc)
			{
				MyDebug.WriteLine(exc);
			}
		}

		/// <summary>
		/// Targets beyond either end clamp the scroll and turn the excess into a boundary offset
		/// capped at 30 pixels. Example: target -45 scrolls to 0 with offset -30; a target 20 past
		/// ScrollableHeight gives +20.
		/// </summary>
		void SetScrollOffset(double targetOffset)
		{
			if (targetOffset < 0)
			{
				scrollNotes.ScrollToVerticalOffset(0);

				double bm = Math.Max(targetOffset, -BOUNDARY_MARGIN);
				SetBoundaryOffset(bm);

				MyDebug.WriteLine("Boundary offset {0} target {1} margin {2}", _boundaryOffset, targetOffset, this.Margin);
			}
			else if (scrollNotes.ScrollableHeight < targetOffset)
			{
				scrollNotes.ScrollToVerticalOffset(scrollNotes.ScrollableHeight);

				double bm = Math.Min(targetOffset - scrollNotes.ScrollableHeight, BOUNDARY_MARGIN);
				SetBoundaryOffset(bm);

				MyDebug.WriteLine("Boundary offset {0} target {1} margin {2}", _boundaryOffset, targetOffset, this.Margin);
			}
			else
			{
				if (0 != _boundaryOffset)
				{
					SetBoundaryOffset(0);
				}
				scrollNotes.ScrollToVerticalOffset(targetOffset);
			}
		}

		/// <summary>
		/// A negative offset moves the scroller down and a positive one up by trading top and
		/// bottom margin. Example: -20 gives top 20 and bottom -20.
		/// </summary>
		void SetBoundaryOffset(double boundaryOffset)
		{
			Thickness margin = new Thickness(0);
			margin.Top -= boundaryOffset;
			margin.Bottom += boundaryOffset;
			scrollNotes.Margin = margin;
			_boundaryOffset = boundaryOffset;
		}

		/// <summary>
		/// Velocity is kept only if more than three moves were seen and the last came within 100 ms
		/// of release. When overscrolled, velocity is dropped and the timer only springs the margin
		/// back; otherwise a nonzero velocity starts inertia at full ratio.
		/// </summary>
		public void StopTouchScroll()
		{
			try
			{
				if (MIN_TOUCH_SCROLL_COUNT < _touchScrollCount)
				{
					int tick = Environment.TickCount;
					int dt = tick - _lastTouchScrollTick;
					MyDebug.WriteLine("StopTouchScroll : interval {0}", dt);
					if (VELOCITY_RESET_INTERVAL < dt)
					{
						_touchScrollVelocity = 0;
					}
				}
				else
				{
					MyDebug.WriteLine("StopTouchScroll : scroll count is not enough {0}", _touchScrollCount);
					_touchScrollVelocity = 0;
				}
				MyDebug.WriteLine("StopTouchScroll: velocity {0}", _touchScrollVelocity);

				if (0 != _boundaryOffset)
				{
					_touchScrollVelocity = 0;
					StartInertiaTimer();
				}
				else if(0 != _touchScrollVelocity)
				{
					_intertiaVelocityRatio = 1;
					StartInertiaTimer();
				}
			}
			catch (Exception exc)
			{
				MyDebug.WriteLine(exc);
			}
		}

		/// <summary>
		/// The timer is created once with a 20 ms interval and restarted on each call.
		/// </summary>
		void StartInertiaTimer()
		{
			if (_touchInertiaTimer == null)
			{
				_touchInertiaTimer = new System.Windows.Forms.Timer();
				_touchInertiaTimer.Interval = TOUCH_SCROLL_TIMER_INTERVAL;
				_touchInertiaTimer.Tick += new EventHandler(touchInertiaTimer_Tick);
			}
			_touchInertiaTimer.Start();
		}

		/// <summary>
		/// While velocity and ratio remain, each tick adds velocity times ratio over 20 ms to the
		/// distance; for example, 500 px/s at ratio 0.5 adds 5 pixels. Hitting the 30-pixel cap
		/// ends inertia. With no velocity the margin eases back 10 pixels per tick, and the timer
		/// stops at zero.
		/// </summary>
		void touchInertiaTimer_Tick(object sender, EventArgs e)
		{
			if (0 != _touchScrollVelocity 
				&& 0 < _intertiaVelocityRatio)
			{
				double v = _touchScrollVelocity * _intertiaVelocityRatio;
				double offsetY = (v * TOUCH_SCROLL_TIMER_INTERVAL) / 1000;
				_touchScrollPrevY += offsetY;

				MyDebug.WriteLine("Velocity {0} Offset {1}", v, offsetY);

				SetScrollOffset(_startScrollOffset - _touchScrollPrevY);

				_intertiaVelocityRatio = Math.Max(_intertiaVelocityRatio - DECELATION_RATIO, 0);
				if (0 == _intertiaVelocityRatio)
				{
					_touchScrollVelocity = 0;
				}

				if (Math.Abs(_boundaryOffset) == BOUNDARY_MARGIN)
				{
					_touchScrollVelocity = 0; // Stop inertia
				}
			}
			else
			{
				if (0 != _boundaryOffset)
				{
					if (0 < _boundaryOffset)
					{
						double offsetBottom = Math.Max(_boundaryOffset - BOUNDARY_OFFSET_VEL, 0);
						SetBoundaryOffset(offsetBottom);
					}
					else
					{
						double offsetBottom = Math.Min(_boundaryOffset + BOUNDARY_OFFSET_VEL, 0);
						SetBoundaryOffset(offsetBottom);
					}
					MyDebug.WriteLine("Boundary offset {0}", _boundaryOffset);
				}
				else
				{
					MyDebug.WriteLine("Stop timer");
					_touchInertiaTimer.Stop();
				}
			}
		}
		
		/// <summary>
		/// Starts inertia from an outside flick velocity clamped to plus or minus 3000 px/s,
		/// measured from the current offset.
		/// </summary>
		public void FlickVertical(double velocity)
		{
			MyDebug.WriteLine("###FlickVertical {0}", velocity);

			const double FLICK_MAX_VELOCITY = 3000;

			_touchScrollVelocity = velocity;
			if (FLICK_MAX_VELOCITY < _touchScrollVelocity)
			{
				_touchScrollVelocity = FLICK_MAX_VELOCITY;
			}
			else if (_touchScrollVelocity < -FLICK_MAX_VELOCITY)
			{
				_touchScrollVelocity = -FLICK_MAX_VELOCITY;
			}
			
			_touchScrollPrevY = 0;

			_intertiaVelocityRatio = 1;

			_startScrollOffset = scrollNotes.VerticalOffset;
			StartInertiaTimer();
		}

		#endregion

		/// <summary>
		/// Clips drawing to the control's bounds, so content shifted by a boundary margin is not
		/// drawn outside it.
		/// </summary>
		void NoteGridViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.Clip = new RectangleGeometry(new Rect(0, 0, e.NewSize.Width, e.NewSize.Height));
		}
	}
}
