using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The panel of board previews shown by the boards list and the preview mode.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public class PreviewPanel
	{
		public PreviewPanel(BulletinBoardMain main, Panel panel) { throw new NotImplementedException("scaffold"); }
		public Dictionary<Board, design.PreviewButton> PreviewButtons { get { throw new NotImplementedException("scaffold"); } }
		public FrameworkElement NewBoardButton { get { throw new NotImplementedException("scaffold"); } }
		public event Action<Board> NewBoardClicked;
		public void InitializePreview(List<Board> boards, double height, bool canAddBoard, bool showShadow, ref Size itemSize) { throw new NotImplementedException("scaffold"); }
		public Board GetBoardFromPanelChild(object child) { throw new NotImplementedException("scaffold"); }
		public BoardPreview GetBoardPreviewFromPanelChild(object child) { throw new NotImplementedException("scaffold"); }
		public void RemoveBoard(Board board) { throw new NotImplementedException("scaffold"); }
		public void UpdateBoardBackgroundColor(Board board) { throw new NotImplementedException("scaffold"); }
		public void UpdateBoardPreview(Board board) { throw new NotImplementedException("scaffold"); }
		public void UpdateCurrentBoard(Board board) { throw new NotImplementedException("scaffold"); }
	}
}
