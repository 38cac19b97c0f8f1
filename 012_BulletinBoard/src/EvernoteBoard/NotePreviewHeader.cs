using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The header of a note preview (title, notebook, tags, last update), and the same text as a
	/// tooltip. param is not used.
	/// </summary>
	partial class NotePreviewHeader : UserControl
	{
		public NotePreviewHeader(EvernoteCache cache, NoteCache note, object param)
		{
			InitializeComponent();

			textTitle.Text = note.Title;
			textNotebook.Text = NotebookName(cache, note);
			string tags = TagNames(cache, note);
			textTags.Text = tags;
			textTags.Visibility = string.IsNullOrEmpty(tags) ? Visibility.Collapsed : Visibility.Visible;
			textUpdated.Text = EvernoteUtility.TimeToString(note.Note.Updated);
		}

		/// <summary>
		/// One line each: title, notebook, tags (when the note has any), last update.
		/// </summary>
		public static string GetNoteTooltipString(EvernoteCache cache, NoteCache note, object param)
		{
			var lines = new List<string>();
			lines.Add(note.Title);
			lines.Add(NotebookName(cache, note));
			string tags = TagNames(cache, note);
			if (!string.IsNullOrEmpty(tags))
			{
				lines.Add(tags);
			}
			lines.Add(EvernoteUtility.TimeToString(note.Note.Updated));
			return string.Join("\n", lines.ToArray());
		}

		static string NotebookName(EvernoteCache cache, NoteCache note)
		{
			NotebookCache notebook;
			if (note.NotebookCacheGuid != null && cache.TryGetNotebookFromGuid(note.NotebookCacheGuid, out notebook))
			{
				return notebook.Notebook.Name;
			}
			return "";
		}

		/// <summary>
		/// "Tags: a, b" with the EVERNOTE_TAGS caption the board label uses, or "" without tags.
		/// </summary>
		static string TagNames(EvernoteCache cache, NoteCache note)
		{
			var names = new List<string>();
			if (note.TagsCacheGuid != null)
			{
				foreach (string guid in note.TagsCacheGuid)
				{
					TagCache tag;
					if (cache.TryGetTagFromGuid(guid, out tag))
					{
						names.Add(tag.Tag.Name);
					}
				}
			}
			if (names.Count == 0)
			{
				return "";
			}
			return App.GetResourceString("EVERNOTE_TAGS") + string.Join(", ", names.ToArray());
		}
	}
}
