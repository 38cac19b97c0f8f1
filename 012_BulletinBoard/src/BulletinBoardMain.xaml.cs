using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
	/// <summary>
	/// The main view inside MainWindow: the boards, the toolbar and the tools.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public partial class BulletinBoardMain : UserControl
	{
		public BulletinBoardMain() { throw new NotImplementedException("scaffold"); }

		public event BoardEvent BoardAdded;
		public event BoardEvent BoardRemoved;
		public event BoardEvent BoardHidden;
		public event BoardEvent BoardColorChanged;
		public event BoardEvent CurrentBoardChanged;
		public event BoardEvent BoardOrderChanged;
		public event BoardEvent BoardPreviewUpdated;

		public List<Board> Boards { get { throw new NotImplementedException("scaffold"); } }
		public Board CurrentBoard { get { throw new NotImplementedException("scaffold"); } }
		public Board MarketPlaceBoard { get { throw new NotImplementedException("scaffold"); } }
		public Size BoardSize { get { throw new NotImplementedException("scaffold"); } }
		public Size BoardPreviewSize { get { throw new NotImplementedException("scaffold"); } }
		public bool CanAddBoard { get { throw new NotImplementedException("scaffold"); } }
		public bool CanAddSharedBoard { get { throw new NotImplementedException("scaffold"); } }
		public bool IsAddEvernoteButtonEnable { get { throw new NotImplementedException("scaffold"); } }
		public bool IsPencilTool { get { throw new NotImplementedException("scaffold"); } }
		public ResizeBoard ResizeBoard { get { throw new NotImplementedException("scaffold"); } }
		internal DataStore DataStore { get { throw new NotImplementedException("scaffold"); } }
		internal Share.LocalStorage UserSettingsStorage { get { throw new NotImplementedException("scaffold"); } }
		internal Share.LocalStorage UserBoardsStorage { get { throw new NotImplementedException("scaffold"); } }
		public Guid UserGuid { get { throw new NotImplementedException("scaffold"); } }
		public double BoardScale { get { throw new NotImplementedException("scaffold"); } }
		public Thickness MainFrameMargin { get { throw new NotImplementedException("scaffold"); } }
		public Rect VisibleWindowRect { get { throw new NotImplementedException("scaffold"); } }

		public void BulletinBoardMain_Closing(object sender, System.ComponentModel.CancelEventArgs e) { throw new NotImplementedException("scaffold"); }
		public void BulletinBoardMain_StateChanged(object sender, EventArgs e) { throw new NotImplementedException("scaffold"); }
		public void BulletinBoardMain_Activated(object sender, EventArgs e) { throw new NotImplementedException("scaffold"); }
		public void BulletinBoardMain_Deactivated(object sender, EventArgs e) { throw new NotImplementedException("scaffold"); }
		public void OnMouseWheel(IntPtr wParam, IntPtr lParam) { throw new NotImplementedException("scaffold"); }
		public void SwitchBoard(int index) { throw new NotImplementedException("scaffold"); }
		public void Serialize() { throw new NotImplementedException("scaffold"); }
		public void OnCopyData(IntPtr wParam, IntPtr lParam) { throw new NotImplementedException("scaffold"); }
		public void OnBeginRotation() { throw new NotImplementedException("scaffold"); }
		public void OnTaskbarThumbnailGetIcon(Board board) { throw new NotImplementedException("scaffold"); }
		public void SetForegroundWindow() { throw new NotImplementedException("scaffold"); }

		public void SetCurrentBoard(Board board) { throw new NotImplementedException("scaffold"); }
		internal void SetCurrentBoard(Board board, AnimationDirection direction) { throw new NotImplementedException("scaffold"); }
		public void AddBoard(Board board) { throw new NotImplementedException("scaffold"); }
		public Board AddNewBoard() { throw new NotImplementedException("scaffold"); }
		public Board CreateBoard() { throw new NotImplementedException("scaffold"); }
		public Board CreateNewBoard() { throw new NotImplementedException("scaffold"); }
		public bool CheckAddBoard() { throw new NotImplementedException("scaffold"); }
		public void RemoveBoard(Board board, bool b) { throw new NotImplementedException("scaffold"); }
		public void AskAndRemoveBoard(Board board) { throw new NotImplementedException("scaffold"); }
		public void ArchiveBoard(Board board) { throw new NotImplementedException("scaffold"); }
		public void HideBoard(Board board, bool hide) { throw new NotImplementedException("scaffold"); }
		public void ChangeBoardOrder(Board board, int index) { throw new NotImplementedException("scaffold"); }
		public void OpenSharedBoard() { throw new NotImplementedException("scaffold"); }
		public Board DeserializeBoardFromBoardInfo(BoardInfo info) { throw new NotImplementedException("scaffold"); }
		public void SetRecycleBinBoards(List<BoardInfo> infos) { throw new NotImplementedException("scaffold"); }
		public void AddToDummyBoard(FrameworkElement element) { throw new NotImplementedException("scaffold"); }
		public void RemoveFromDummyBoard(UIElement element) { throw new NotImplementedException("scaffold"); }
		public void MoveBoardToDummyCanvas(Board board, bool b) { throw new NotImplementedException("scaffold"); }
		public void SerializeSingleBoard(Board board, bool b) { throw new NotImplementedException("scaffold"); }
		public Board GetBoardByOffset(int offset) { throw new NotImplementedException("scaffold"); }
		public void SwitchToNextBoard() { throw new NotImplementedException("scaffold"); }
		public void SwitchToPrevBoard() { throw new NotImplementedException("scaffold"); }

		public void SetBoardBackgroundBrush(Brush brush) { throw new NotImplementedException("scaffold"); }
		public void SetBoardBackgroundColor(Board board, string color) { throw new NotImplementedException("scaffold"); }
		public void SetCurrentBoardBackgroundColor(string color) { throw new NotImplementedException("scaffold"); }

		public void HideToolList() { throw new NotImplementedException("scaffold"); }
		public void TrimBoardsList(BoardsList list) { throw new NotImplementedException("scaffold"); }
		public void ShowBoardsList(bool b) { throw new NotImplementedException("scaffold"); }
		public void ShowToolListAndAdjust(FrameworkElement toolList, FrameworkElement button, Panel panel) { throw new NotImplementedException("scaffold"); }
		public void ShowToolOnToolbar(FrameworkElement tool) { throw new NotImplementedException("scaffold"); }
		public void HideToolOnToolbar(FrameworkElement tool) { throw new NotImplementedException("scaffold"); }
		public void RestoreFromPreviewMode() { throw new NotImplementedException("scaffold"); }
		public IBulletinBoardChildWindowHost GetChildWindowHost() { throw new NotImplementedException("scaffold"); }

		public XDocument LoadXml(string path, bool b) { throw new NotImplementedException("scaffold"); }
		public XDocument LoadXml(Share.IBoardStorage storage, string fileName, bool b) { throw new NotImplementedException("scaffold"); }
		public XDocument LoadXmlRemote(Share.IBoardStorage storage, string fileName) { throw new NotImplementedException("scaffold"); }
		public void SaveXml(string path, XDocument doc, bool b) { throw new NotImplementedException("scaffold"); }
		public void SaveXml(Share.IBoardStorage storage, string fileName, XDocument doc, bool b) { throw new NotImplementedException("scaffold"); }
		public void SaveXmlRemote(Share.IBoardStorage storage, string fileName, XDocument doc) { throw new NotImplementedException("scaffold"); }

		public string GetCopiesDir(bool create) { throw new NotImplementedException("scaffold"); }
		public bool IsBackground(object source) { throw new NotImplementedException("scaffold"); }
		public bool IsBoardPreviewUpdatedRegistered() { throw new NotImplementedException("scaffold"); }
		public bool IsOnFullscreenBoardsList(Point pointOnBoard) { throw new NotImplementedException("scaffold"); }
		public bool IsOnVislbleWindow(Point pointOnBoard) { throw new NotImplementedException("scaffold"); }
		public bool TryGetEvernoteGadgetFactoryWrapper(string className, out IGadgetFactory factory) { throw new NotImplementedException("scaffold"); }
		public void UpdateShareButtonState() { throw new NotImplementedException("scaffold"); }
	}
}
