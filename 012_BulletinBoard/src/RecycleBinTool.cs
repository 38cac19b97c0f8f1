using System;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The toolbar of the recycle bin (restore, delete).
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	public partial class RecycleBinTool : UserControl
	{
		public void UpdateButtons() { throw new NotImplementedException("scaffold"); }
	}
}
