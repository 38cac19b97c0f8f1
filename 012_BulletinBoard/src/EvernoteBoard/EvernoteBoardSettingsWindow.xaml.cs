/*
 * Modal settings dialog for choosing what a new Evernote board shows: one notebook, a set of tags
 * optionally limited to a notebook, or a saved search. The constructor fills the lists from the
 * cache, checks a default radio button, and keeps only the controls for the checked option
 * enabled. After ShowWindow returns true, the caller reads NotebookGuid, TagsGuid and
 * SavedSearchGuid; each answers only for its own checked option and otherwise returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;
using EvernoteLib;
using Evernote.EDAM.Type;
using BulletinBoard.Share;



namespace BulletinBoard.EvernoteBoard {
	/// <summary>
	/// EvernoteBoardSettingsWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class EvernoteBoardSettingsWindow : Window {

		internal EvernoteBoardSettingsWindow(EvernoteBoardMain main, EvernoteCache cache) {
			InitializeComponent();

			// notebooks
			foreach (NotebookCache nc in cache.Notebooks) {
                // Notebooks that already have a board are left out; if none remain, the notebook
                // option is disabled.
                if (!main.ContainsNotebookBoard(nc)) {
                    ComboBoxItem ci = new ComboBoxItem { Content = nc.Notebook.Name, Tag = nc.CacheGuid };
                    comboNotebooks.Items.Add(ci);
                }
			}
			if (comboNotebooks.Items.Count == 0) {
				radioNotebook.IsEnabled = false;
			} else {
				comboNotebooks.SelectedIndex = 0;
			}
			// notebooks for tags
			{
				// This all-notebooks entry has no Tag, so selecting it makes NotebookGuid return
				// null in tag mode.
				ComboBoxItem ci = new ComboBoxItem { Content = App.GetResourceString("EVERNOTE_ALL_NOTEBOOKS") };
				comboTagsNotebooks.Items.Add(ci);
			}
			// Unlike the notebook list, this one includes every cached notebook, even those that
			// already have a board.
			foreach (NotebookCache nc in cache.Notebooks) {
				ComboBoxItem ci = new ComboBoxItem { Content = nc.Notebook.Name, Tag = nc.CacheGuid };
				comboTagsNotebooks.Items.Add(ci);
			}
			comboTagsNotebooks.SelectedIndex = 0;
			// tags
			foreach (var tc in cache.Tags) {
				// Each tag check box keeps the tag's cache guid in Tag, which TagsGuid reads back.
				var cb = new TagCheckBox { TagName = tc.Tag.Name, Tag = tc.CacheGuid };
				wrapTags.Children.Add(cb);
			}
			// Saved Searches
			foreach (SavedSearchCache sc in cache.Searches) {
				ComboBoxItem ci = new ComboBoxItem {Content = sc.SavedSearch.Name, Tag = sc.CacheGuid };
				comboSavedSearches.Items.Add(ci);
			}
			if (comboSavedSearches.Items.Count == 0) {
				radioSearch.IsEnabled = false;
			} else {
				comboSavedSearches.SelectedIndex = 0;
			}

			// select initial radio checks
			if (0 < comboNotebooks.Items.Count) {
				radioNotebook.IsChecked = true;
			} else {
				radioTags.IsChecked = true;
			}

			// add event handler
			radioTags.Checked += (e, s) => UpdateState();
			radioNotebook.Checked += (e, s) => UpdateState();
			radioSearch.Checked += (e, s) => UpdateState();

			UpdateState();
		}

		private void EnableNotebooks(bool enable) {
			comboNotebooks.IsEnabled = enable;
		}
		private void EnableTags(bool enable) {
			comboTagsNotebooks.IsEnabled = enable;
			wrapTags.IsEnabled = enable;
		}
		private void EnalbeSearch(bool enable) {
			comboSavedSearches.IsEnabled = enable;
		}

		/// <summary>
		/// If no radio button is checked, the enabled states are left as they are.
		/// </summary>
		private void UpdateState() {
			if (radioNotebook.IsChecked == true) {
				EnableNotebooks(true);
				EnableTags(false);
				EnalbeSearch(false);
			} else if (radioTags.IsChecked == true) {
				EnableNotebooks(false);
				EnableTags(true);
				EnalbeSearch(false);
			} else if (radioSearch.IsChecked == true) {
				EnableNotebooks(false);
				EnableTags(false);
				EnalbeSearch(true);
			}
		}

		public bool ShowWindow() {
			this.Owner = LocalApp.GetMainWindow();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.ShowInTaskbar = false;

			// The modifier supplies the OK and Cancel buttons; the method returns true only when
			// the dialog result is true.
			var modifier = new BulletinBoardDialogModifier(ChildWindowButton.OKCancel, true);
			modifier.Initialize(this);
			
			ShowDialog();
			if (DialogResult == true) {
				return true;
			}
			return false;
		}

		#region public properties

		public string NotebookGuid {
			get {
				if (radioNotebook.IsChecked == true) {
					return (string)((ComboBoxItem)comboNotebooks.SelectedItem).Tag;
				}
				if (radioTags.IsChecked == true) {
					return (string)((ComboBoxItem)comboTagsNotebooks.SelectedItem).Tag;
				}
				return null;
			}
		}

		public string SavedSearchGuid {
			get {
				if (radioSearch.IsChecked == true) {
					return (string)((ComboBoxItem)comboSavedSearches.SelectedItem).Tag;
				}
				return null;
			}
		}

		/// <summary>
		/// In tag mode returns the guids of the checked boxes, possibly an empty list; in other
		/// modes returns null.
		/// </summary>
		public List<string> TagsGuid {
			get {
				if (radioTags.IsChecked == true) {
					var tags = new List<string>();
					foreach (var t in wrapTags.Children) {
						var cb = t as TagCheckBox;
						if (cb.IsChecked) {
							tags.Add((string)cb.Tag);
						}
					}
					return tags;
				}
				return null;
			}
		}

		#endregion
	}
}
