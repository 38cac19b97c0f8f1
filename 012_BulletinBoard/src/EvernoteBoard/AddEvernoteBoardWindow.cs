using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvernoteLib;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Asks for the notebook of a new Evernote board: an existing one that has no board yet, or
	/// the name of a new one. OK stays disabled until the choice is complete, and for a name that
	/// an existing notebook already has.
	/// </summary>
	partial class AddEvernoteBoardWindow : Window
	{
		EvernoteBoardMain _main;
		Button _buttonOk;

		public AddEvernoteBoardWindow(EvernoteBoardMain main, EvernoteCache cache)
		{
			InitializeComponent();
			_main = main;

			foreach (NotebookCache nc in cache.Notebooks)
			{
				if (!main.ContainsNotebookBoard(nc))
				{
					comboNotebooks.Items.Add(new ComboBoxItem { Content = nc.Notebook.Name, Tag = nc.CacheGuid });
				}
			}
			if (comboNotebooks.Items.Count == 0)
			{
				radioExisting.IsEnabled = false;
				radioNew.IsChecked = true;
			}
			else
			{
				comboNotebooks.SelectedIndex = 0;
				radioExisting.IsChecked = true;
			}

			radioExisting.Checked += (s, e) => UpdateState();
			radioNew.Checked += (s, e) => UpdateState();
			textNotebookName.TextChanged += (s, e) => UpdateState();
		}

		/// <summary>
		/// Shows the dialog modally over the main window; true when closed with OK.
		/// </summary>
		public bool ShowWindow()
		{
			this.Owner = LocalApp.GetMainWindow();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.ShowInTaskbar = false;

			var modifier = new BulletinBoardDialogModifier(ChildWindowButton.OKCancel, true);
			modifier.Initialize(this);
			_buttonOk = modifier.buttonOk;
			UpdateState();

			Loaded += (s, e) =>
			{
				if (radioNew.IsChecked == true)
				{
					Keyboard.Focus(textNotebookName);
				}
			};
			ShowDialog();
			return DialogResult == true;
		}

		void UpdateState()
		{
			bool existing = radioExisting.IsChecked == true;
			comboNotebooks.IsEnabled = existing;
			textNotebookName.IsEnabled = !existing;
			if (_buttonOk != null)
			{
				if (existing)
				{
					_buttonOk.IsEnabled = comboNotebooks.SelectedItem != null;
				}
				else
				{
					string name = textNotebookName.Text.Trim();
					_buttonOk.IsEnabled = 0 < name.Length && !_main.NotebookNameExists(name);
				}
			}
		}

		/// <summary>
		/// The name of the notebook to create; null when an existing notebook was chosen.
		/// </summary>
		public string NotebookName
		{
			get { return radioNew.IsChecked == true ? textNotebookName.Text.Trim() : null; }
		}

		/// <summary>
		/// The cache guid of the chosen existing notebook; null when a new one is to be created.
		/// </summary>
		public string NotebookGuid
		{
			get
			{
				if (radioExisting.IsChecked == true && comboNotebooks.SelectedItem != null)
				{
					return (string)((ComboBoxItem)comboNotebooks.SelectedItem).Tag;
				}
				return null;
			}
		}
	}
}
