using System;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The context menu of a board preview in the recycle bin.
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	partial class RecycleBinContextMenu : ContextMenu
	{
		public RecycleBinContextMenu(RecycleBin recycleBin, Board board) { throw new NotImplementedException("scaffold"); }
	}
}
