using System;
using System.Windows.Controls;

namespace BulletinBoard.Gadget
{
	/// <summary>
	/// The context menu of a file gadget (also shown by the note preview): open, open the
	/// location, open with.
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	public partial class FileGadgetContextMenu : ContextMenu
	{
		public FileGadgetContextMenu()
		{
			InitializeComponent();
		}

		public void UpdateOpenWith(string extension, Func<string> getPath) { throw new NotImplementedException("scaffold"); }
	}
}
