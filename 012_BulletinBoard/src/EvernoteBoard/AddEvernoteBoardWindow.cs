using System;
using System.Windows;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Asks for the notebook of a new Evernote board: an existing one or the name of a new one.
	/// SCAFFOLDING: declarations only, to be written for real (issue 9).
	/// </summary>
	partial class AddEvernoteBoardWindow : Window
	{
		public AddEvernoteBoardWindow(EvernoteBoardMain main, EvernoteCache cache) { throw new NotImplementedException("scaffold"); }
		public bool ShowWindow() { throw new NotImplementedException("scaffold"); }
		public string NotebookName { get { throw new NotImplementedException("scaffold"); } }
		public string NotebookGuid { get { throw new NotImplementedException("scaffold"); } }
	}
}
