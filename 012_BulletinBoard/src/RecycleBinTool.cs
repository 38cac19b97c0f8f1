using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The toolbar of the recycle bin: restore or delete the selected boards, empty the bin.
	/// </summary>
	public partial class RecycleBinTool : UserControl
	{
		BulletinBoardMain _main;
		RecycleBin _recycleBin;

		/// <summary>
		/// The bin reports selection changes to this tool.
		/// </summary>
		public RecycleBinTool(BulletinBoardMain main, RecycleBin recycleBin)
		{
			_main = main;
			_recycleBin = recycleBin;
			_recycleBin.RecycleBinTool = this;

			InitializeComponent();

			UpdateButtons();
		}

		/// <summary>
		/// Restore and delete need a selected board, emptying a board in the bin.
		/// </summary>
		public void UpdateButtons()
		{
			buttonRestore.IsEnabled = _recycleBin.IsSelected;
			buttonDelete.IsEnabled = _recycleBin.IsSelected;
			buttonEmpty.IsEnabled = (0 < _recycleBin.BoardCount);
		}

		/// <summary>
		/// Closes the bin with its tool.
		/// </summary>
		public void CloseTool()
		{
			_recycleBin.Close();
			_main.HideToolOnToolbar(this);
			_main.HideToolList();
		}

		void buttonRestore_Click(object sender, RoutedEventArgs e)
		{
			_recycleBin.RestoreSelectedBoards();
			UpdateButtons();
		}

		void buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			_recycleBin.DeleteSelectedBoards();
			UpdateButtons();
		}

		void buttonEmpty_Click(object sender, RoutedEventArgs e)
		{
			_recycleBin.DeleteAllBoards();
			UpdateButtons();
		}

		void buttonDone_Click(object sender, RoutedEventArgs e)
		{
			CloseTool();
		}
	}
}
