using System;
using System.Windows;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Asks for a notebook name.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	partial class NotebookNameWindow : Window
	{
		public static bool NameDialog(string titleResourceId, string textResourceId, string descriptionResourceId, ref string name) { throw new NotImplementedException("scaffold"); }
	}
}
