using System.Windows.Controls;

namespace StickyNote
{
	/// <summary>
	/// Holds the note's colour items under menuRoot; ContextMenuHelper.GetMenuItems takes them
	/// out for the gadget's context menu and the FormatPanel's background menu.
	/// </summary>
	public partial class StickyNoteContextMenu : ContextMenu
	{
		public StickyNoteContextMenu()
		{
			InitializeComponent();
		}
	}
}
