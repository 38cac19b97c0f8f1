using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
	/// <summary>
	/// A board: the canvas that holds the pinned gadgets, its ink, its storage and share state.
	/// SCAFFOLDING: declarations only, to be written for real (issue 5).
	/// </summary>
	public partial class Board : Canvas, IBulletinBoard, IBulletinBoardInternal
	{
		public class AddGadgetParam { public double Angle; public double Scale; public int ZIndex; }

		public BulletinBoardMain Main { get { throw new NotImplementedException("scaffold"); } }
		public Guid Guid { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public string FileName { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsHidden { get { throw new NotImplementedException("scaffold"); } }
		public bool IsEditableBoard { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsEvernoteGridLayoutDummyBoard { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool CanAddGadget { get { throw new NotImplementedException("scaffold"); } }
		public bool CanUntile { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool EnableDrop { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsCaptureChanged { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsPreviewChanged { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsSkipAutoSync { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsDeserializeDelaying { get { throw new NotImplementedException("scaffold"); } }
		public int BoardIndex { get { throw new NotImplementedException("scaffold"); } }
		public int LastDoubleClickTimestamp { get { throw new NotImplementedException("scaffold"); } }
		public long ChangeLogTime { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }

		public Size DefaultGadgetSize { get { throw new NotImplementedException("scaffold"); } }
		public Size CacheBitmapSize { get { throw new NotImplementedException("scaffold"); } }
		public Brush BorderBackground { get { throw new NotImplementedException("scaffold"); } }
		public string BorderBackgroundResourceName { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public string BrushNameBeforeDeserializeDelayed { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public Border BoardBorder { get { throw new NotImplementedException("scaffold"); } }
		public Canvas GadgetsCanvas { get { throw new NotImplementedException("scaffold"); } }
		public InkBoard InkBoard { get { throw new NotImplementedException("scaffold"); } }
		public Dictionary<FrameworkElement, GadgetBase> GadgetBases { get { throw new NotImplementedException("scaffold"); } }
		public Dictionary<string, IGadgetFactory> GadgetFacories { get { throw new NotImplementedException("scaffold"); } }

		public Share.IBoardStorage LocalStorage { get { throw new NotImplementedException("scaffold"); } }
		public Share.IBoardStorage RemoteStorage { get { throw new NotImplementedException("scaffold"); } }
		public Share.IBoardStorage BoardLocalStorage { get { throw new NotImplementedException("scaffold"); } }
		internal Share.BoardModifyInfo LastModifyInfo { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		internal Share.BoardStorageInfo LocalStorageInfo { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		internal Share.BoardStorageInfo RemoteStorageInfo { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		internal Share.LocalCopy LocalCopy { get { throw new NotImplementedException("scaffold"); } }

		public GadgetBase AddGadget(IGadget gadget, Point pt, bool canUndo, GadgetAddSource source, Guid guid, AddGadgetParam param) { throw new NotImplementedException("scaffold"); }
		public GadgetBase AddGadget(IGadget gadget, Point pt, bool canUndo, GadgetAddSource source, Guid guid) { throw new NotImplementedException("scaffold"); }
		public GadgetBase AddFile(IShellFile file, Point pt) { throw new NotImplementedException("scaffold"); }
		public GadgetBase AddUrl(string url, Point pt) { throw new NotImplementedException("scaffold"); }
		internal void AddClip(Clipping.ClippingGadgetCreateParam param, Point pt, Size size) { throw new NotImplementedException("scaffold"); }
		public void AddReservedGuid(IGadget gadget, Guid guid) { throw new NotImplementedException("scaffold"); }
		public bool CheckAddGadget() { throw new NotImplementedException("scaffold"); }
		public bool CheckAddGadgetAsync() { throw new NotImplementedException("scaffold"); }
		public void RemoveGadget(IGadget gadget, bool b1, bool b2) { throw new NotImplementedException("scaffold"); }
		public void UnpinGadgetWithoutGadgetUnpinned(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public void UnpinSelectedGadgets(object param) { throw new NotImplementedException("scaffold"); }

		public DeserializeResult Deserialize(XDocument doc) { throw new NotImplementedException("scaffold"); }
		public GadgetBase DeserializeGadget(XElement gadgetElm, Guid guid, bool canUndo, GadgetAddSource source) { throw new NotImplementedException("scaffold"); }
		public bool DeserializeGadgetLayout(XElement layout, IGadget gadget, Guid guid, GadgetAddSource source) { throw new NotImplementedException("scaffold"); }
		public void DeserializeDelayed() { throw new NotImplementedException("scaffold"); }
		public XDocument Serialize() { throw new NotImplementedException("scaffold"); }
		internal XDocument Serialize(Share.BoardModifyInfo newModifyInfo) { throw new NotImplementedException("scaffold"); }
		public void SerializeGadgetLayout(XElement layout, GadgetBase gadget) { throw new NotImplementedException("scaffold"); }
		public void AddDeserializeFailedSettings(string xml) { throw new NotImplementedException("scaffold"); }
		public void ClearDeserializeFailedGadgetSettings() { throw new NotImplementedException("scaffold"); }
		public string GetBoardXmlPath() { throw new NotImplementedException("scaffold"); }

		public string GetInk() { throw new NotImplementedException("scaffold"); }
		public void SetInk(string ink) { throw new NotImplementedException("scaffold"); }
		public void SetInkIsf(string isf) { throw new NotImplementedException("scaffold"); }
		public void SetInkStrokes(System.Windows.Ink.StrokeCollection strokes) { throw new NotImplementedException("scaffold"); }
		public void OnInkChanged() { throw new NotImplementedException("scaffold"); }

		public List<GadgetBase> GetSelectedGadgets() { throw new NotImplementedException("scaffold"); }
		public void SelectItem(FrameworkElement element, bool addToSelection) { throw new NotImplementedException("scaffold"); }
		public void DeselectItem() { throw new NotImplementedException("scaffold"); }
		public void FocusBoard() { throw new NotImplementedException("scaffold"); }
		public void SetTop(GadgetBase gadget) { throw new NotImplementedException("scaffold"); }
		public void SetTopElement(UIElement element) { throw new NotImplementedException("scaffold"); }
		public void SetTopMargin(double margin) { throw new NotImplementedException("scaffold"); }
		public void MoveGadgets(List<GadgetBase> gadgets, Vector offset, bool b1, bool b2) { throw new NotImplementedException("scaffold"); }
		public void ChangeGadgetSize(GadgetBase gadget, double width, double height, ResizeEdge edge) { throw new NotImplementedException("scaffold"); }
		public void ChangeGadgetSizeWheel(GadgetBase gadget, double width, double height, ResizeEdge edge) { throw new NotImplementedException("scaffold"); }
		public void ChangePositionToFitInWindow(GadgetBase gadget) { throw new NotImplementedException("scaffold"); }
		public bool IsGadgetPositionValid(GadgetBase gadget) { throw new NotImplementedException("scaffold"); }
		public void TileGadgets() { throw new NotImplementedException("scaffold"); }
		public bool IsGridLayout() { throw new NotImplementedException("scaffold"); }
		public bool IsRunningEdittable() { throw new NotImplementedException("scaffold"); }
		public bool CanArchive() { throw new NotImplementedException("scaffold"); }
		public Point GetRandomAddPoint() { throw new NotImplementedException("scaffold"); }

		public GadgetBase HitTest(Point pointOnBoard) { throw new NotImplementedException("scaffold"); }
		public bool HitTestGadget(object source, Point pointOnBoard, bool isTouch, out GadgetBase gadget,
		                          out ResizeEdge edge, out bool isOnPin, out bool isDragItem) { throw new NotImplementedException("scaffold"); }
		public GadgetBase GetGadgetBase(FrameworkElement element) { throw new NotImplementedException("scaffold"); }
		public GadgetBase GetGadgetFromGuid(Guid guid) { throw new NotImplementedException("scaffold"); }
		public Share.GadgetStorage GetStorage(Guid guid) { throw new NotImplementedException("scaffold"); }

		public void PushUndoCommand(Undo.IUndoCommand command) { throw new NotImplementedException("scaffold"); }
		public void ClearUndoStack() { throw new NotImplementedException("scaffold"); }
		public void LoadGadgetsState(List<GadgetBase.State> states) { throw new NotImplementedException("scaffold"); }
		internal void CopySelectedGadgets(GadgetClipboard cb) { throw new NotImplementedException("scaffold"); }
		internal void CutSelectedGadgets(GadgetClipboard cb) { throw new NotImplementedException("scaffold"); }

		public BitmapSource GetCacheBitmapSource() { throw new NotImplementedException("scaffold"); }
		public BitmapSource GetPreviewBitmapSource(int width, int height) { throw new NotImplementedException("scaffold"); }
		public FrameworkElement GetPreviewElement(double width, double height, bool isCache) { throw new NotImplementedException("scaffold"); }
		public void SaveCacheBitmap() { throw new NotImplementedException("scaffold"); }
		public void SaveThumbnail() { throw new NotImplementedException("scaffold"); }

		public void OnBoardDragEntering(DragDropEventArg arg) { throw new NotImplementedException("scaffold"); }
		public void OnBoardDropping(DragDropEventArg arg) { throw new NotImplementedException("scaffold"); }
		public void OnBoardUpdated() { throw new NotImplementedException("scaffold"); }
		public void OnBoardShared(Share.IBoardStorage remote) { throw new NotImplementedException("scaffold"); }
		public void SetStorage(Share.IBoardStorage local, Share.IBoardStorage remote) { throw new NotImplementedException("scaffold"); }
		public void InitializeShareLastModifyInfo() { throw new NotImplementedException("scaffold"); }
		internal void AfterSync(bool b, Share.BoardModifyInfo info, long changeLogTime, string log) { throw new NotImplementedException("scaffold"); }
		public void SetBorderBackgroundResourceName(string name, bool b) { throw new NotImplementedException("scaffold"); }
		public void Delete() { throw new NotImplementedException("scaffold"); }
		public string GetLabel() { throw new NotImplementedException("scaffold"); }

		public FrameworkElement GetBoard() { throw new NotImplementedException("scaffold"); }
		public void OnGadgetSettingUpdated(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public void OnGadgetUpdated(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public void OnGadgetSizeChanged(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public int GetClassGadgetCountOnBoard(string gadgetClassName) { throw new NotImplementedException("scaffold"); }
		public int GetClassGadgetCountOnAllBoard(string gadgetClassName) { throw new NotImplementedException("scaffold"); }
		public void RemoveGadget(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public void UnpinGadget(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public IGadgetStorage GetStorage(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public bool HasLabel() { throw new NotImplementedException("scaffold"); }
		public void AddGadget(IGadget gadget, Point pt) { throw new NotImplementedException("scaffold"); }
		public Size GetBoardSize() { throw new NotImplementedException("scaffold"); }
		public Thickness GetTransparentArea() { throw new NotImplementedException("scaffold"); }
		public void ShowErrorMessage(string text, string errorInfo, Exception ex) { throw new NotImplementedException("scaffold"); }
		public string GetTempDirectory() { throw new NotImplementedException("scaffold"); }
		public bool IsGadgetOnBoard(IGadget gadget) { throw new NotImplementedException("scaffold"); }
		public FrameworkElement GetParentOfFactoryImage(IGadgetFactory factory) { throw new NotImplementedException("scaffold"); }
		public Canvas GetBoardCanvas() { throw new NotImplementedException("scaffold"); }
		public IBulletinBoardChildWindowHost GetChildWindowHost() { throw new NotImplementedException("scaffold"); }
		public bool IsSharedBoard() { throw new NotImplementedException("scaffold"); }
		public string GetLocalCopyPath(IGadgetStorage storage, string fileName) { throw new NotImplementedException("scaffold"); }
		public string CreateLocalCopy(IGadgetStorage storage, string fileName) { throw new NotImplementedException("scaffold"); }
		public void SetLocalCopyPath(IGadgetStorage storage, string fileName, string localCopyPath) { throw new NotImplementedException("scaffold"); }
		public void ShowNotify(IGadget gadget, bool show) { throw new NotImplementedException("scaffold"); }
		public void ShowGadgetPopupWindow(Window popupWindow, FrameworkElement gadgetElement, double timeout,
		                                  Action closeAction, bool allowShift) { throw new NotImplementedException("scaffold"); }
		public void WriteErrorLog(IGadget gadget, string text, Exception ex) { throw new NotImplementedException("scaffold"); }
		public void LeaveCurrentBoard() { throw new NotImplementedException("scaffold"); }
		public void ShowToolOnToolbar(FrameworkElement tool) { throw new NotImplementedException("scaffold"); }
		public void HideToolOnToolbar(FrameworkElement tool) { throw new NotImplementedException("scaffold"); }
		public Size GetDefaultGadgetSize() { throw new NotImplementedException("scaffold"); }
		public bool IsEvernoteBoard() { throw new NotImplementedException("scaffold"); }
		public event BoardEventHandler BoardSelected;
		public event BoardEventHandler BoardDeselected;
		public event BoardEventHandler BulletinBoardClosing;
		public event EventHandler<GadgetAddingEventArgs> GadgetAdding;
		public event EventHandler<GadgetAddedEventArgs> GadgetAdded;
		public event DragDropHandler BoardDragEntering;
		public event DragDropHandler BoardDropping;
		public event EventHandler<GadgetsUnpinningEventArgs> GadgetsUnpinning;
		public event EventHandler<GadgetsUnpinnedEventArgs> GadgetsUnpinned;

		public bool IsEditting() { throw new NotImplementedException("scaffold"); }
		public void SetTopMost(bool topMost) { throw new NotImplementedException("scaffold"); }
		public void ShowGarlaLin() { throw new NotImplementedException("scaffold"); }
		public void SetForegroundWindow() { throw new NotImplementedException("scaffold"); }
		public string GetUserSettingsDirectory() { throw new NotImplementedException("scaffold"); }
		public void ShowPinOnGadget(IGadget gadget, bool show) { throw new NotImplementedException("scaffold"); }
		public void ShowHelp() { throw new NotImplementedException("scaffold"); }
		public bool IsVega() { throw new NotImplementedException("scaffold"); }
		public bool IsVegaHome() { throw new NotImplementedException("scaffold"); }
		public void LoadResourceString(object target, string resourceId) { throw new NotImplementedException("scaffold"); }
		public void PinItLoaded(object richTextBox) { throw new NotImplementedException("scaffold"); }
		public void AddMarketPlaceBoard(string name, BitmapSource buttonIcon, IGadget gadget) { throw new NotImplementedException("scaffold"); }
	}
}
