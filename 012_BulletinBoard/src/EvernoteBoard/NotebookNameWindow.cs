using System;
using System.Windows;
using System.Windows.Input;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Asks for a notebook name.
	/// </summary>
	partial class NotebookNameWindow : Window
	{
		NotebookNameWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog with the given title, label and description texts, starting from name.
		/// Returns true with the trimmed name when closed with OK; OK needs a name that is not
		/// blank.
		/// </summary>
		public static bool NameDialog(string titleResourceId, string textResourceId, string descriptionResourceId, ref string name)
		{
			var win = new NotebookNameWindow();
			win.Title = App.GetResourceString(titleResourceId);
			win.textLabel.Text = App.GetResourceString(textResourceId);
			win.textDescription.Text = App.GetResourceString(descriptionResourceId);
			win.textName.Text = name;

			win.Owner = LocalApp.GetMainWindow();
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowInTaskbar = false;

			var modifier = new BulletinBoardDialogModifier(ChildWindowButton.OKCancel, true);
			modifier.Initialize(win);
			var buttonOk = modifier.buttonOk;
			buttonOk.IsEnabled = !string.IsNullOrEmpty(win.textName.Text.Trim());
			win.textName.TextChanged += (s, e) => { buttonOk.IsEnabled = !string.IsNullOrEmpty(win.textName.Text.Trim()); };
			win.Loaded += (s, e) =>
			{
				Keyboard.Focus(win.textName);
				win.textName.SelectAll();
			};

			if (win.ShowDialog() == true)
			{
				name = win.textName.Text.Trim();
				return true;
			}
			return false;
		}
	}
}
