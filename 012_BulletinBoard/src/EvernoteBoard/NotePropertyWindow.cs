using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvernoteLib;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// Shows and edits the properties of a note (title, notebook, tags, source URL). The changes
	/// are kept in the cache the way the sync expects them (the values from the service stay in
	/// the note's Original* fields) and uploaded by the next sync. Notes of a shared notebook
	/// that cannot be modified are shown read-only.
	/// </summary>
	partial class NotePropertyWindow : Window
	{
		EvernoteCache _cache;
		NoteCache _note;

		public NotePropertyWindow(EvernoteCache cache, NoteCache note)
		{
			InitializeComponent();
			_cache = cache;
			_note = note;

			textTitle.Text = note.Title;

			foreach (NotebookCache nc in cache.Notebooks)
			{
				var item = new ComboBoxItem { Content = nc.Notebook.Name, Tag = nc.CacheGuid };
				comboNotebook.Items.Add(item);
				if (nc.CacheGuid == note.NotebookCacheGuid)
				{
					comboNotebook.SelectedItem = item;
				}
			}

			if (note.TagsCacheGuid != null)
			{
				foreach (string guid in note.TagsCacheGuid)
				{
					TagCache tag;
					if (cache.TryGetTagFromGuid(guid, out tag))
					{
						panelTags.Children.Add(new TagEditControl(cache, tag));
					}
				}
			}
			buttonAddTag.Click += (s, e) => panelTags.Children.Add(new TagEditControl(_cache, null));

			if (note.Note.Attributes != null)
			{
				textSourceUrl.Text = note.Note.Attributes.SourceURL;
			}

			textDates.Text = string.Format("{0} / {1}",
				EvernoteUtility.TimeToString(note.Note.Created), EvernoteUtility.TimeToString(note.Note.Updated));

			if (!cache.IsModifiable)
			{
				textTitle.IsReadOnly = true;
				comboNotebook.IsEnabled = false;
				panelTags.IsEnabled = false;
				buttonAddTag.IsEnabled = false;
				textSourceUrl.IsReadOnly = true;
			}
		}

		/// <summary>
		/// Shows the dialog modally; true when closed with OK and the note was changed.
		/// </summary>
		public bool ShowWindow()
		{
			this.Owner = LocalApp.GetMainWindow();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.ShowInTaskbar = false;

			var modifier = new BulletinBoardDialogModifier(
				_cache.IsModifiable ? ChildWindowButton.OKCancel : ChildWindowButton.OK, true);
			modifier.Initialize(this);

			if (ShowDialog() != true || !_cache.IsModifiable)
			{
				return false;
			}
			return Apply();
		}

		bool Apply()
		{
			bool changed = false;

			string title = textTitle.Text.Trim();
			if (title.Length > 0 && title != _note.Title)
			{
				if (string.IsNullOrEmpty(_note.OriginalTitle) && !_note.Added)
				{
					_note.OriginalTitle = _note.Note.Title;
				}
				_note.Note.Title = title;
				changed = true;
			}

			var notebookItem = comboNotebook.SelectedItem as ComboBoxItem;
			if (notebookItem != null && (string)notebookItem.Tag != _note.NotebookCacheGuid)
			{
				_note.NotebookCacheGuid = (string)notebookItem.Tag;
				changed = true;
			}

			List<string> tags = SelectedTags();
			List<string> current = _note.TagsCacheGuid ?? new List<string>();
			if (tags.Count != current.Count || tags.Except(current).Any())
			{
				if (!_note.OriginalTagSet && !_note.Added)
				{
					_note.OriginalTagsCacheGuid = new List<string>(current);
					_note.OriginalTagSet = true;
				}
				_note.TagsCacheGuid = tags;
				changed = true;
			}

			string sourceUrl = textSourceUrl.Text.Trim();
			string oldSourceUrl = _note.Note.Attributes != null ? _note.Note.Attributes.SourceURL : null;
			if (sourceUrl != (oldSourceUrl ?? ""))
			{
				if (_note.Note.Attributes == null)
				{
					_note.Note.Attributes = new Evernote.EDAM.Type.NoteAttributes();
				}
				_note.Note.Attributes.SourceURL = sourceUrl.Length > 0 ? sourceUrl : null;
				changed = true;
			}

			if (changed)
			{
				MyDebug.WriteLine("NotePropertyWindow: note changed [{0}]", _note);
				_cache.NoteModified(this, _note, false, true);
			}
			return changed;
		}

		/// <summary>
		/// The tags of the tag rows; a name typed that no tag has makes a new tag.
		/// </summary>
		List<string> SelectedTags()
		{
			var tags = new List<string>();
			foreach (var child in panelTags.Children)
			{
				var control = child as TagEditControl;
				if (control == null)
				{
					continue;
				}
				string name = control.GetSelectedTagName().Trim();
				if (name.Length == 0)
				{
					continue;
				}
				string guid = control.GetSelectedTagGuid();
				TagCache tag;
				if (guid == null || !_cache.TryGetTagFromGuid(guid, out tag) || tag.Tag.Name != name)
				{
					tag = _cache.Tags.FirstOrDefault(t => Utility.IsEqualIgnoreCase(t.Tag.Name, name));
					if (tag == null)
					{
						tag = _cache.AddNewTag(name);
					}
				}
				if (!tags.Contains(tag.CacheGuid))
				{
					tags.Add(tag.CacheGuid);
				}
			}
			return tags;
		}
	}
}
