/*
 * Shared static helpers for the board's Evernote features. NoteDebugString formats a note for
 * logs, and OpenSourceURL opens a note's source link. EditNote checks the network, blocks shared
 * caches, uploads a locally added note, then opens the editor and re-downloads the note if it
 * changed. AddNoteErrorMessage maps add-note exceptions to message boxes. DownloadResource saves a
 * cached resource to a path the user picks. IsNetworkAvailable both tests connectivity and warns
 * the user, so callers only need to return when it gives false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// Evernote Board共通
    /// </summary>
    partial class EvernoteBoardCommon
    {
        public const string EVERNOTE_SHARE_CACHE_DIR_PREFIX = "EvernoteShare";

        /// <summary>
        /// Source identifiers are built by appending suffixes, so SOURCE_NOTEBOOK expands to
        /// SOURCE_BASE + ".Hidden.NotebookSettings" and nests under SOURCE_HIDDEN.
        /// </summary>
        public const string SOURCE_BASE = "app.SolvimexBulletinBoard";
        public const string SOURCE_PINIT = SOURCE_BASE + ".PinIt";
        public const string SOURCE_TODO = SOURCE_BASE + ".ToDoList";
        public const string SOURCE_HIDDEN = SOURCE_BASE + ".Hidden";
        public const string SOURCE_NOTEBOOK = SOURCE_HIDDEN + ".NotebookSettings";

        /// <summary>
        /// When the guid is in the cache, the result shows the note's guid and title. Otherwise
        /// only the passed guid is shown, so "abc" gives "Note([abc])".
        /// </summary>
        public static string NoteDebugString(EvernoteCache cache, string noteGuid)
        {
            NoteCache note;
            if (cache.TryGetNoteFromeGuid(noteGuid, out note))
            {
                return string.Format("Note([{0}] [{1}])", note.Note.Guid, note.Title);
            }
            return string.Format("Note([{0}])", noteGuid);
        }


        public static void OpenSourceURL(NoteCache note)
        {
            // Attributes is checked for null before SourceURL is read. The URL must also be
            // non-empty and pass Utility.IsUrl before it is given to Process.Start; otherwise
            // nothing happens.
            if (note.Note.Attributes != null
                && !string.IsNullOrEmpty(note.Note.Attributes.SourceURL)
                && Utility.IsUrl(note.Note.Attributes.SourceURL))
            {
                Process.Start(note.Note.Attributes.SourceURL);
            }
        }

        public static void EditNote(EvernoteCache cache, NoteCache note)
        {
            // IsNetworkAvailable has already shown the warning, so this only returns.
            if (!IsNetworkAvailable())
                return;

            // Shared caches cannot be edited here, so the user is told and the method returns
            // before any sync.
            if (cache.IsShared)
            {
                AppMessage.AppMessageBox("EVERNOTE_CANNOT_EDIT_SHARED_NOTE",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // A note added locally is uploaded before the editor opens. This call is outside the
            // try below, so its exceptions reach the caller.
            if (note.Added)
            {
                MyDebug.WriteLine("Upload added note before edit");
                cache.SyncUploadSingleNote(note);
            }

            SingleNoteEditorWindow editor = new SingleNoteEditorWindow();
            editor.ShowEditor(cache, note);
            // IsChanged is read after ShowEditor returns. Only a reported change triggers a fresh
            // download of the note into the cache.
            if (editor.IsChanged)
            {
                // A failed download is only logged, so the user sees no error here.
                try
                {
                    cache.SyncDownloadSingleNote(note);
                }
                catch (System.Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }
        }

        public static void AddNoteErrorMessage(EvernoteCache cache, System.Exception ex)
        {
            // NoteMaxSizeException and UploadLimitReachedException get their own messages. Every
            // other exception falls through to the generic add-note error with the
            // EvernoteConvertGadget code.
            if (ex is NoteMaxSizeException)
            {
                MyDebug.ExceptionLog(ex);
                AppMessage.AppMessageBox("ERROR_NOTE_SIZE_MAX",
                                         MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (ex is UploadLimitReachedException)
            {
                MyDebug.ExceptionLog(ex);
                // Premium or shared caches get a plain error. A free account is asked Yes/No
                // instead, and Yes starts the upgrade flow.
                if (cache.IsPremium
                    || cache.IsShared)
                {
                    AppMessage.AppMessageBox("ERROR_ADD_NOTE_QUOTA_REACHED_PREMIUM",
                                             MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    if (AppMessage.AppMessageBox("ERROR_ADD_NOTE_QUOTA_REACHED_FREE",
                        MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                    {
                        EvernoteBoardMain.Upgrade(cache);
                    }
                }
            }
            else
            {
                ShowEvernoteErrorMessage("ERROR_ADD_NOTE", ErrorCode.EvernoteConvertGadget, ex);
            }
        }

        /// <summary>
        /// リソースをダウンロードしユーザが選択したファイルとして保存
        /// </summary>
        public static void DownloadResource(ResourceCache res)
        {
            try
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.OverwritePrompt = true;
                    dialog.FileName = res.FileName;
                    string extension = Path.GetExtension(res.FileName);
                    // A filter is set only when the file name has an extension, so "report.pdf"
                    // gives "*.pdf|*.pdf". A file with no extension leaves the dialog unfiltered.
                    if (!string.IsNullOrEmpty(extension))
                    {
                        dialog.Filter = string.Format("*{0}|*{0}", extension);
                    }

                    DialogResult result = dialog.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        string copyTo = dialog.FileName;
                        string srcPath = res.GetFullPath();
                        // Overwrite is passed as true because OverwritePrompt has already made the
                        // user confirm replacing an existing file.
                        File.Copy(srcPath, copyTo, true);
                        MyDebug.WriteLine("Copy [{0}] to [{1}]", srcPath, copyTo);

                        string text = string.Format(App.GetResourceString("EVERNOTE_RESOURCE_DOWNLOADED"), copyTo);
                        // Answering Yes opens the saved copy with its default handler through
                        // Process.Start.
                        if (AppMessage.AppMessageBoxText(text, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            Process.Start(copyTo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, copy or open steps ends here and is reported with the
                // EvernoteDownloadResource code.
                ShowEvernoteErrorMessage("EVERNOTE_ERROR", ErrorCode.EvernoteDownloadResource, ex);
            }

        }

        /// <summary>
        /// ネットワーク利用可能性チェック
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            // GetIsNetworkAvailable only reports whether some network connection is up. It does
            // not show that the Evernote service can be reached.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                AppMessage.AppMessageBox("ERROR_NO_INTERNET",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

    }
}
