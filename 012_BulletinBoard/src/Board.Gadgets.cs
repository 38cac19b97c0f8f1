using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BulletinBoard.Clipping;
using BulletinBoard.EvernoteBoard;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using BulletinBoard.Undo;

namespace BulletinBoard
{
	/// <summary>
	/// Adding and removing gadgets, selection, moving, resizing, hit tests, tiling and lookups.
	/// </summary>
	public partial class Board
	{
		static Random _random = new Random();

		#region Adding

		/// <summary>
		/// Pins a gadget: pt is its pin position. GadgetAdding may cancel the add or swap the
		/// gadget for another one (whose guid may have been reserved), and a GadgetAdded handler
		/// may take it off again at once (a note grid shows its notes itself). Returns null when
		/// the board is full or the add is cancelled.
		/// </summary>
		public GadgetBase AddGadget(IGadget gadget, Point pt, bool canUndo, GadgetAddSource source, Guid guid, AddGadgetParam param)
		{
			if (gadget == null)
			{
				return null;
			}
			if (!CanAddGadget)
			{
				MyDebug.WriteLine("AddGadget: board is full [{0}]", gadget);
				return null;
			}

			if (Guid.Empty == guid)
			{
				if (!_reservedGuids.TryGetValue(gadget, out guid))
				{
					guid = Guid.NewGuid();
				}
			}
			_reservedGuids[gadget] = guid;

			try
			{
				GadgetAddingEventArgs adding = new GadgetAddingEventArgs();
				adding.Gadget = gadget;
				adding.GadgetAddSource = source;
				if (GadgetAdding != null)
				{
					GadgetAdding(this, adding);
				}
				if (adding.Cancel)
				{
					MyDebug.WriteLine("AddGadget: canceled [{0}]", gadget);
					return null;
				}
				if (adding.Gadget != gadget)
				{
					// The handler put another gadget in its place: the first one is dropped.
					MyDebug.WriteLine("AddGadget: [{0}] replaced by [{1}]", gadget, adding.Gadget);
					gadget.OnDestroy();
					GetStorage(guid).DeleteStorage();
					gadget = adding.Gadget;
					if (!_reservedGuids.TryGetValue(gadget, out guid))
					{
						guid = Guid.NewGuid();
					}
				}

				GadgetBase gadgetBase = new GadgetBase(gadget, this, GadgetBase.LayoutMode.Normal);
				gadgetBase.Guid = guid;
				GadgetBases.Add(gadgetBase.GadgetElement, gadgetBase);
				GadgetsCanvas.Children.Add(gadgetBase);
				try
				{
					if (param != null)
					{
						gadgetBase.Angle = param.Angle;
						gadgetBase.Scale = param.Scale;
						Panel.SetZIndex(gadgetBase, param.ZIndex);
					}
					else
					{
						SetTop(gadgetBase);
					}
					if (IsBottomMost(gadget))
					{
						SetBottom(gadgetBase);
					}
					gadgetBase.Position = pt;
					gadgetBase.IsEditable = IsRunningEdittable();

					gadget.OnPinned(this);
				}
				catch
				{
					// A gadget that fails to pin is not left half on the board.
					GadgetBases.Remove(gadgetBase.GadgetElement);
					GadgetsCanvas.Children.Remove(gadgetBase);
					throw;
				}
				RaiseInkBoard();

				if (GadgetAdded != null)
				{
					GadgetAddedEventArgs added = new GadgetAddedEventArgs();
					added.Gadget = gadget;
					added.GadgetAddSource = source;
					GadgetAdded(this, added);
				}
				if (canUndo && GadgetBases.ContainsValue(gadgetBase))
				{
					PushUndoCommand(new AddGadgetsUndoCommand(this, gadget, gadgetBase.SaveState()));
				}
				MarkChanged();
				return gadgetBase;
			}
			finally
			{
				_reservedGuids.Remove(gadget);
			}
		}

		public GadgetBase AddGadget(IGadget gadget, Point pt, bool canUndo, GadgetAddSource source, Guid guid)
		{
			return AddGadget(gadget, pt, canUndo, source, guid, null);
		}

		public void AddGadget(IGadget gadget, Point pt)
		{
			AddGadget(gadget, pt, false, GadgetAddSource.API, Guid.Empty, null);
		}

		/// <summary>
		/// A file, folder or shell item dropped on the board becomes a file gadget.
		/// </summary>
		public GadgetBase AddFile(IShellFile file, Point pt)
		{
			if (!CanAddGadget)
			{
				return null;
			}
			FileGadgetFactory factory = GadgetFacories[typeof(FileGadget).FullName] as FileGadgetFactory;
			Size size = DefaultGadgetSize;
			return AddNewGadget(storage => factory.CreateFileGadget(size.Width, size.Height, storage, file), pt, GadgetAddSource.Drop);
		}

		/// <summary>
		/// Creates a gadget in a new storage and pins it at pt, fitted in the window; the storage
		/// is deleted again when no gadget comes of it.
		/// </summary>
		GadgetBase AddNewGadget(Func<GadgetStorage, IGadget> create, Point pt, GadgetAddSource source)
		{
			Guid guid = Guid.NewGuid();
			GadgetStorage storage = GetStorage(guid);
			IGadget gadget = create(storage);
			GadgetBase added = (gadget != null) ? AddGadget(gadget, pt, true, source, guid) : null;
			if (added != null)
			{
				ChangePositionToFitInWindow(added);
			}
			else
			{
				storage.DeleteStorage();
			}
			return added;
		}

		/// <summary>
		/// A URL dropped on the board becomes a gadget of the plug-in that declares the URL target.
		/// </summary>
		public GadgetBase AddUrl(string url, Point pt)
		{
			IGadgetFactory factory = _gadgetFactories.UrlGadgetfactory;
			if (factory == null)
			{
				MyDebug.WriteLine("AddUrl: no URL gadget factory");
				return null;
			}
			if (!CanAddGadget)
			{
				return null;
			}
			Size size = DefaultGadgetSize;
			return AddNewGadget(storage => factory.CreateGadget(size.Width, size.Height, storage, url), pt, GadgetAddSource.Drop);
		}

		/// <summary>
		/// A screen clipping lands at pt with the size it had on the clipping window.
		/// </summary>
		internal void AddClip(ClippingGadgetCreateParam param, Point pt, Size size)
		{
			if (!CheckAddGadget())
			{
				return;
			}
			try
			{
				AddNewGadget(storage => new ClippingGadgetFactory().CreateGadget(size.Width, size.Height, storage, param), pt, GadgetAddSource.Clipping);
			}
			catch (Exception e)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.FailedToDrop, e);
			}
		}

		public void AddReservedGuid(IGadget gadget, Guid guid)
		{
			_reservedGuids[gadget] = guid;
		}

		/// <summary>
		/// Tells the user when the board is full.
		/// </summary>
		public bool CheckAddGadget()
		{
			if (!CanAddGadget)
			{
				AppMessage.AppMessageBox("GADGET_FULL", MessageBoxButton.OK, MessageBoxImage.Information);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Like CheckAddGadget, but the message is shown later, so that a drag in progress is not
		/// held up by it.
		/// </summary>
		public bool CheckAddGadgetAsync()
		{
			if (!CanAddGadget)
			{
				Dispatcher.BeginInvoke(new AppMessageBoxDeletage(AppMessage.AppMessageBox), "GADGET_FULL", MessageBoxButton.OK, MessageBoxImage.Information);
				return false;
			}
			return true;
		}

		/// <summary>
		/// A pin position where a gadget of the default size lies wholly on the board.
		/// </summary>
		public Point GetRandomAddPoint()
		{
			Size boardSize = GetBoardSize();
			Size size = DefaultGadgetSize;
			double width = Math.Max(0, boardSize.Width - size.Width);
			double height = Math.Max(0, boardSize.Height - _topMargin - size.Height);
			Point pin = GadgetBase.GetPinPosition(size);
			return new Point(_random.NextDouble() * width + pin.X,
			                 _topMargin + _random.NextDouble() * height + pin.Y);
		}

		#endregion

		#region Removing

		/// <summary>
		/// Takes a gadget off the board without asking anyone; its storage stays.
		/// GadgetsUnpinned is raised with IsUnpin false.
		/// </summary>
		public void RemoveGadget(IGadget gadget)
		{
			RemoveGadget(gadget, true, false);
		}

		/// <summary>
		/// Takes a gadget off the board. raiseUnpinned raises GadgetsUnpinned (IsUnpin false);
		/// destroy lets the gadget release what it holds, for a gadget that will not come back.
		/// The storage is left to the caller.
		/// </summary>
		public void RemoveGadget(IGadget gadget, bool raiseUnpinned, bool destroy)
		{
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			if (gadgetBase == null)
			{
				MyDebug.WriteLine("RemoveGadget: not on board [{0}]", gadget);
				return;
			}
			TakeOff(gadgetBase);
			if (destroy)
			{
				gadget.OnDestroy();
			}
			if (raiseUnpinned && GadgetsUnpinned != null)
			{
				GadgetsUnpinnedEventArgs unpinned = new GadgetsUnpinnedEventArgs();
				unpinned.Gadgets = new IGadget[] { gadget };
				unpinned.IsUnpin = false;
				GadgetsUnpinned(this, unpinned);
			}
			MarkChanged();
		}

		/// <summary>
		/// The user unpins a gadget (IBulletinBoard): undoable, with both unpin events.
		/// </summary>
		public void UnpinGadget(IGadget gadget)
		{
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			if (gadgetBase != null)
			{
				UnpinGadgets(new List<GadgetBase> { gadgetBase }, true);
			}
		}

		/// <summary>
		/// Unpins a gadget whose content is already gone elsewhere: undoable, but no handler is
		/// asked or told.
		/// </summary>
		public void UnpinGadgetWithoutGadgetUnpinned(IGadget gadget)
		{
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			if (gadgetBase != null)
			{
				UnpinGadgets(new List<GadgetBase> { gadgetBase }, false);
			}
		}

		/// <summary>
		/// Unpins the selected gadgets that may be unpinned, as one undo step.
		/// </summary>
		public void UnpinSelectedGadgets(object param)
		{
			List<GadgetBase> gadgets = new List<GadgetBase>();
			foreach (GadgetBase gadgetBase in GetSelectedGadgets())
			{
				if (!HasGadgetProperty(gadgetBase.Gadget, GadgetProperties.CanNotUnpin))
				{
					gadgets.Add(gadgetBase);
				}
			}
			if (0 < gadgets.Count)
			{
				UnpinGadgets(gadgets, true);
			}
		}

		/// <summary>
		/// GadgetsUnpinning may cancel the whole unpin. The gadgets' storage is kept by the undo
		/// command until it leaves the undo stack.
		/// </summary>
		void UnpinGadgets(List<GadgetBase> gadgetBases, bool raiseEvents)
		{
			List<IGadget> gadgets = gadgetBases.Select(g => g.Gadget).ToList();
			if (raiseEvents && GadgetsUnpinning != null)
			{
				GadgetsUnpinningEventArgs unpinning = new GadgetsUnpinningEventArgs();
				unpinning.Gadgets = gadgets;
				GadgetsUnpinning(this, unpinning);
				if (unpinning.Cancel)
				{
					MyDebug.WriteLine("UnpinGadgets: canceled");
					return;
				}
			}

			List<GadgetBase.State> states = new List<GadgetBase.State>();
			foreach (GadgetBase gadgetBase in gadgetBases)
			{
				states.Add(gadgetBase.SaveState());
				TakeOff(gadgetBase);
			}
			PushUndoCommand(new UnpinGadgetsUndoCommand(this, gadgets, states));

			if (raiseEvents && GadgetsUnpinned != null)
			{
				GadgetsUnpinnedEventArgs unpinned = new GadgetsUnpinnedEventArgs();
				unpinned.Gadgets = gadgets;
				unpinned.IsUnpin = true;
				GadgetsUnpinned(this, unpinned);
			}
			MarkChanged();
		}

		void TakeOff(GadgetBase gadgetBase)
		{
			gadgetBase.IsSelected = false;
			GadgetBases.Remove(gadgetBase.GadgetElement);
			GadgetsCanvas.Children.Remove(gadgetBase);
			_notifyingGadgets.Remove(gadgetBase.Gadget);
			gadgetBase.Gadget.OnUnpinned();
		}

		#endregion

		#region Selection and layout

		public List<GadgetBase> GetSelectedGadgets()
		{
			if (IsGridLayout())
			{
				return EvernoteBoardGadget.NoteGridViewer.GetSelectedGadgets();
			}
			List<GadgetBase> list = new List<GadgetBase>();
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				if (gadgetBase.IsSelected)
				{
					list.Add(gadgetBase);
				}
			}
			return list;
		}

		/// <summary>
		/// Selects the gadget of the element, alone or added to the selection, and gives the
		/// board the keyboard.
		/// </summary>
		public void SelectItem(FrameworkElement element, bool addToSelection)
		{
			GadgetBase gadgetBase = GetGadgetBase(element);
			if (gadgetBase == null || gadgetBase.CanNotSelect)
			{
				return;
			}
			if (!addToSelection)
			{
				foreach (GadgetBase other in GadgetBases.Values)
				{
					if (other != gadgetBase && other.IsSelected)
					{
						other.IsSelected = false;
					}
				}
			}
			gadgetBase.IsSelected = true;
			SetTop(gadgetBase);
			FocusBoard();
			IsCaptureChanged = true;
		}

		public void DeselectItem()
		{
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				if (gadgetBase.IsSelected)
				{
					gadgetBase.IsSelected = false;
					IsCaptureChanged = true;
				}
			}
			if (IsGridLayout())
			{
				EvernoteBoardGadget.NoteGridViewer.DeselectItem();
			}
		}

		public void FocusBoard()
		{
			Keyboard.Focus(this);
		}

		/// <summary>
		/// Raises the gadget above the others; a bottom-most gadget stays at the bottom. The ink
		/// stays above every gadget.
		/// </summary>
		public void SetTop(GadgetBase gadget)
		{
			if (IsBottomMost(gadget.Gadget))
			{
				return;
			}
			WpfUtility.SetTop(GadgetsCanvas, gadget);
			RaiseInkBoard();
		}

		public void SetTopElement(UIElement element)
		{
			Canvas canvas = VisualTreeHelper.GetParent(element) as Canvas;
			if (canvas == null)
			{
				canvas = GadgetsCanvas;
			}
			WpfUtility.SetTop(canvas, element);
		}

		void RaiseInkBoard()
		{
			SetTopElement(InkBoard);
		}

		void SetBottom(GadgetBase gadget)
		{
			int z = Panel.GetZIndex(gadget);
			foreach (UIElement element in GadgetsCanvas.Children)
			{
				if (element != gadget && element is GadgetBase)
				{
					z = Math.Min(z, Panel.GetZIndex(element) - 1);
				}
			}
			Panel.SetZIndex(gadget, z);
		}

		static bool IsBottomMost(IGadget gadget)
		{
			IGadgetInternal internalGadget = gadget as IGadgetInternal;
			return internalGadget != null && internalGadget.IsBottomMost();
		}

		internal static bool HasGadgetProperty(IGadget gadget, GadgetProperties property)
		{
			IGadget2 gadget2 = gadget as IGadget2;
			return gadget2 != null && gadget2.GetGadgetProperty(property) == GetGadgetPropertyResult.True;
		}

		/// <summary>
		/// Moves the gadgets by offset. canUndo records one undo step for all of them; fit pulls
		/// each one back inside the board.
		/// </summary>
		public void MoveGadgets(List<GadgetBase> gadgets, Vector offset, bool canUndo, bool fit)
		{
			List<GadgetBase.State> before = SaveStates(gadgets);
			foreach (GadgetBase gadgetBase in gadgets)
			{
				gadgetBase.Position = gadgetBase.Position + offset;
				if (fit)
				{
					ChangePositionToFitInWindow(gadgetBase);
				}
			}
			if (canUndo)
			{
				PushUndoCommand(new GadgetStateUndoCommand(this, before, SaveStates(gadgets)));
			}
			MarkChanged();
		}

		/// <summary>
		/// Resizes a gadget from the given edge (the size on the board, as GadgetBase.GetSize gives
		/// it). A size the board cannot hold is refused and the old size stays.
		/// </summary>
		public void ChangeGadgetSize(GadgetBase gadget, double width, double height, ResizeEdge edge)
		{
			if (width <= 0 || height <= 0 || double.IsNaN(width) || double.IsNaN(height))
			{
				return;
			}
			Size oldSize = gadget.GetSize();
			gadget.SetSize(new Size(width, height), edge);
			gadget.UpdateLayout();
			if (!IsGadgetPositionValid(gadget))
			{
				gadget.SetSize(oldSize, edge);
				gadget.UpdateLayout();
			}
			MarkChanged();
		}

		/// <summary>
		/// The wheel resizes step by step; the steps on one gadget make one undo command.
		/// </summary>
		public void ChangeGadgetSizeWheel(GadgetBase gadget, double width, double height, ResizeEdge edge)
		{
			List<GadgetBase> gadgets = new List<GadgetBase> { gadget };
			List<GadgetBase.State> before = SaveStates(gadgets);
			ChangeGadgetSize(gadget, width, height, edge);
			ChangePositionToFitInWindow(gadget);
			List<GadgetBase.State> after = SaveStates(gadgets);

			WheelGadgetStateUndoCommand last = PeekUndoCommand() as WheelGadgetStateUndoCommand;
			if (last != null && last.IsSameGadget(gadget.Gadget))
			{
				last.SetRedoStates(after);
			}
			else
			{
				PushUndoCommand(new WheelGadgetStateUndoCommand(this, before, after));
			}
		}

		/// <summary>
		/// Moves the gadget the least distance that puts it wholly on the board, below the top
		/// margin. A gadget larger than the board keeps its top-left corner on the board.
		/// </summary>
		public void ChangePositionToFitInWindow(GadgetBase gadget)
		{
			if (gadget == null)
			{
				return;
			}
			Rect bounds = GetGadgetBounds(gadget);
			Size boardSize = GetBoardSize();
			Vector move = new Vector(0, 0);

			if (boardSize.Width < bounds.Right)
			{
				move.X = boardSize.Width - bounds.Right;
			}
			if (bounds.Left + move.X < 0)
			{
				move.X = -bounds.Left;
			}
			if (boardSize.Height < bounds.Bottom)
			{
				move.Y = boardSize.Height - bounds.Bottom;
			}
			if (bounds.Top + move.Y < _topMargin)
			{
				move.Y = _topMargin - bounds.Top;
			}

			if (move.X != 0 || move.Y != 0)
			{
				gadget.Position = gadget.Position + move;
				MarkChanged();
			}
		}

		/// <summary>
		/// True when the gadget, as turned and scaled now, fits on the board.
		/// </summary>
		public bool IsGadgetPositionValid(GadgetBase gadget)
		{
			Rect bounds = GetGadgetBounds(gadget);
			Size boardSize = GetBoardSize();
			return bounds.Width <= boardSize.Width && bounds.Height <= boardSize.Height - _topMargin;
		}

		/// <summary>
		/// The box the gadget covers on the board, rotation and scale included.
		/// </summary>
		Rect GetGadgetBounds(GadgetBase gadget)
		{
			UpdateLayout();
			FrameworkElement element = gadget.GadgetElement;
			if (element != null && 0 < element.ActualWidth && 0 < element.ActualHeight && GadgetsCanvas.IsAncestorOf(element))
			{
				return element.TransformToAncestor(GadgetsCanvas).TransformBounds(
					new Rect(0, 0, element.ActualWidth, element.ActualHeight));
			}
			return new Rect(gadget.TopLeft, gadget.GetBoundingSize());
		}

		/// <summary>
		/// Lays the gadgets out in rows (shrinking them if they do not fit); Untile puts them back.
		/// </summary>
		public void TileGadgets()
		{
			ArrangeGadgets(true);
		}

		/// <summary>
		/// Stacks the gadgets in the lower-left corner; Untile puts them back.
		/// </summary>
		public void PileGadgets()
		{
			ArrangeGadgets(false);
		}

		List<GadgetBase.State> _untileStates;

		void ArrangeGadgets(bool tile)
		{
			try
			{
				List<GadgetBase> gadgets = GetArrangeableGadgets();
				List<GadgetBase.State> before = SaveStates(gadgets);
				if (tile)
				{
					Tile t = new Tile();
					t.DefaultSize = DefaultGadgetSize;
					t.TileGadgets(this, GetBoardSize(), gadgets);
				}
				else
				{
					new Pile().PileGadgets(this, GetBoardSize(), gadgets);
				}
				PushUndoCommand(new GadgetStateUndoCommand(this, before, SaveStates(gadgets)));
				_untileStates = before;
				CanUntile = true;
				MarkChanged();
			}
			catch (Exception e)
			{
				ErrorMessage.ShowErrorMessage("FATAL_ERROR", tile ? ErrorCode.Tile : ErrorCode.Pile, e);
			}
		}

		/// <summary>
		/// Puts the gadgets back where they were before the last tile or pile.
		/// </summary>
		public void UntileGadgets()
		{
			if (!CanUntile || _untileStates == null)
			{
				return;
			}
			List<GadgetBase.State> before = SaveStates(GetArrangeableGadgets());
			LoadGadgetsState(_untileStates);
			PushUndoCommand(new GadgetStateUndoCommand(this, before, _untileStates));
			_untileStates = null;
			CanUntile = false;
		}

		/// <summary>
		/// The gadgets tiling moves: not the bottom-most ones, not the labels, not those that
		/// cannot be selected.
		/// </summary>
		List<GadgetBase> GetArrangeableGadgets()
		{
			List<GadgetBase> gadgets = new List<GadgetBase>();
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				if (!IsBottomMost(gadgetBase.Gadget) && !gadgetBase.IsLabel && !gadgetBase.CanNotSelect)
				{
					gadgets.Add(gadgetBase);
				}
			}
			return gadgets;
		}

		static List<GadgetBase.State> SaveStates(IEnumerable<GadgetBase> gadgets)
		{
			List<GadgetBase.State> states = new List<GadgetBase.State>();
			foreach (GadgetBase gadgetBase in gadgets)
			{
				states.Add(gadgetBase.SaveState());
			}
			return states;
		}

		/// <summary>
		/// Puts each gadget of the list back into its saved state (undo of a move, resize or
		/// tile).
		/// </summary>
		public void LoadGadgetsState(List<GadgetBase.State> states)
		{
			foreach (GadgetBase.State state in states)
			{
				GadgetBase gadgetBase = GetGadgetFromGuid(state.guid);
				if (gadgetBase == null && state.gadget != null)
				{
					gadgetBase = FindGadgetBase(state.gadget);
				}
				if (gadgetBase != null)
				{
					gadgetBase.LoadState(state);
				}
			}
			UpdateLayout();
			MarkChanged();
		}

		#endregion

		#region Hit tests and lookups

		/// <summary>
		/// The topmost gadget under the point, in board coordinates.
		/// </summary>
		public GadgetBase HitTest(Point pointOnBoard)
		{
			GadgetBase found = null;
			VisualTreeHelper.HitTest(GadgetsCanvas, null,
				result =>
				{
					found = FindGadgetBase(result.VisualHit);
					return found != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters(pointOnBoard));
			return found;
		}

		/// <summary>
		/// Finds the gadget that source (or, without one, the point) belongs to; the gadget tells
		/// which part of it was hit: a resize edge, its pin, or a part that drags it. On a grid
		/// layout the note grid answers for its items.
		/// </summary>
		public bool HitTestGadget(object source, Point pointOnBoard, bool isTouch, out GadgetBase gadget,
		                          out ResizeEdge edge, out bool isOnPin, out bool isDragItem)
		{
			gadget = null;
			edge = ResizeEdge.None;
			isOnPin = false;
			isDragItem = false;

			if (source is NoteGridViewer && IsGridLayout())
			{
				return EvernoteBoardGadget.NoteGridViewer.HitTestGadget(source, pointOnBoard, isTouch,
					out gadget, out edge, out isOnPin, out isDragItem);
			}

			gadget = FindGadgetBase(source as DependencyObject);
			if (gadget == null && source == null)
			{
				gadget = HitTest(pointOnBoard);
			}
			if (gadget == null)
			{
				return false;
			}

			edge = gadget.GetResizeEdge(source, pointOnBoard, isTouch, out isOnPin, out isDragItem);
			return true;
		}

		/// <summary>
		/// The GadgetBase of this board that holds obj, or null.
		/// </summary>
		GadgetBase FindGadgetBase(DependencyObject obj)
		{
			while (obj != null && obj != this)
			{
				GadgetBase gadgetBase = obj as GadgetBase;
				if (gadgetBase != null && GadgetBases.ContainsValue(gadgetBase))
				{
					return gadgetBase;
				}
				DependencyObject parent = null;
				if (obj is Visual || obj is Visual3D)
				{
					parent = VisualTreeHelper.GetParent(obj);
				}
				if (parent == null)
				{
					parent = LogicalTreeHelper.GetParent(obj);
				}
				obj = parent;
			}
			return null;
		}

		GadgetBase FindGadgetBase(IGadget gadget)
		{
			if (gadget == null)
			{
				return null;
			}
			GadgetBase gadgetBase;
			FrameworkElement element = gadget.GetFrameworkElement();
			if (element != null && GadgetBases.TryGetValue(element, out gadgetBase))
			{
				return gadgetBase;
			}
			foreach (GadgetBase value in GadgetBases.Values)
			{
				if (value.Gadget == gadget)
				{
					return value;
				}
			}
			return null;
		}

		public GadgetBase GetGadgetBase(FrameworkElement element)
		{
			GadgetBase gadgetBase;
			if (element != null && GadgetBases.TryGetValue(element, out gadgetBase))
			{
				return gadgetBase;
			}
			return null;
		}

		public GadgetBase GetGadgetFromGuid(Guid guid)
		{
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				if (gadgetBase.Guid == guid)
				{
					return gadgetBase;
				}
			}
			return null;
		}

		/// <summary>
		/// The folder, named after the gadget's guid, that holds a gadget's files.
		/// </summary>
		public GadgetStorage GetStorage(Guid guid)
		{
			return ((LocalStorage)LocalStorage).GetGadgetStorage(guid);
		}

		public IGadgetStorage GetStorage(IGadget gadget)
		{
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			if (gadgetBase != null)
			{
				return GetStorage(gadgetBase.Guid);
			}
			Guid guid;
			if (gadget != null && _reservedGuids.TryGetValue(gadget, out guid))
			{
				return GetStorage(guid);
			}
			return null;
		}

		#endregion

		#region Double click

		/// <summary>
		/// A mouse double click on a gadget reaches it here; the input handler's own double tap
		/// skips taps older than LastDoubleClickTimestamp.
		/// </summary>
		void Board_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount != 2 || IsGridLayout() || _main.IsPencilTool)
			{
				return;
			}
			GadgetBase gadgetBase = FindGadgetBase(e.OriginalSource as DependencyObject);
			if (gadgetBase == null)
			{
				gadgetBase = HitTest(e.GetPosition(GadgetsCanvas));
			}
			if (gadgetBase == null)
			{
				return;
			}
			LastDoubleClickTimestamp = e.Timestamp;
			gadgetBase.OnDoubleClick(e.GetPosition(gadgetBase.GadgetElement));
		}

		#endregion
	}
}
