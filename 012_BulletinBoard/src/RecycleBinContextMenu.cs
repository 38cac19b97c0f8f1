using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The context menu of a board preview in the recycle bin. A right click selects the board
	/// first (with Ctrl, added to the selection), so the menu acts on the selected boards.
	/// </summary>
	partial class RecycleBinContextMenu : ContextMenu
	{
		RecycleBin _recycleBin;

		public RecycleBinContextMenu(RecycleBin recycleBin, Board board)
		{
			_recycleBin = recycleBin;

			InitializeComponent();
		}

		void menuRestore_Click(object sender, RoutedEventArgs e)
		{
			_recycleBin.RestoreSelectedBoards();
			UpdateTool();
		}

		void menuDelete_Click(object sender, RoutedEventArgs e)
		{
			_recycleBin.DeleteSelectedBoards();
			UpdateTool();
		}

		void UpdateTool()
		{
			if (_recycleBin.RecycleBinTool != null)
			{
				_recycleBin.RecycleBinTool.UpdateButtons();
			}
		}
	}
}
