/*
 * Runs one sync of an EvernoteCache, then repairs the data the app keeps about its boards. Sync
 * collects the active settings notes and the locally added notes, and hooks the cache's change and
 * conflict events for the length of the call. It then handles upload failures, reports errors,
 * re-serializes boards when a conflict branched a note, and rewrites settings notes whose embedded
 * GUIDs the service replaced. If either repair changed anything, it syncs a second time. The event
 * handlers send UI work through App.InvokeUiThread and record added notes and branching in fields
 * that Sync reads after the first sync. A lost token triggers re-authentication, and a shared
 * notebook reported as not found has its board removed.
 */
using Evernote.EDAM.Error;
using Evernote.EDAM.Type;
using EvernoteLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using Thrift.Transport;

namespace BulletinBoard.EvernoteBoard
{
    class SyncEvernoteCache
    {
        /// <summary>
        /// The settings source starts with NOTE_SOURCE_HIDDEN, so checks for the hidden prefix also
        /// exclude settings notes.
        /// </summary>
        const string NOTE_SOURCE_SETTINGS = "app.SolvimexBulletinBoard.Hidden.NotebookSettings";
        const string NOTE_SOURCE_HIDDEN = "app.SolvimexBulletinBoard.Hidden";

        EvernoteCache _cache;
        /// <summary>
        /// Filled by FindSettingsNotes and cache_NoteChanged; UpdateAddedNote pairs the two lists
        /// to rewrite GUIDs inside settings notes. Both lists live as long as this instance.
        /// </summary>
        List<NoteCache> _settingsNotes = new List<NoteCache>();
        List<NoteCache> _addedNotes = new List<NoteCache>();
        IEnumerable<EvernoteBoardInfo> _boardInfos;
        /// <summary>
        /// Set by NoteContentConflicted when a note other than a settings note conflicts; Sync
        /// reads it after the first sync to decide whether to re-serialize boards and sync again.
        /// </summary>
        bool _noteBranched = false;

        public SyncEvernoteCache(EvernoteCache cache, IEnumerable<EvernoteBoardInfo> boardInfos)
        {
            _cache = cache;
            _boardInfos = boardInfos;
        }

        public EvernoteCache Cache
        {
            get { return _cache; }
        }

        public List<NoteCache> SettingNotes
        {
            get { return _settingsNotes; }
        }

        /// <summary>
        /// Settings notes must be active and are added only once; added notes are taken whatever
        /// their source.
        /// </summary>
        internal void FindSettingsNotes()
        {
            foreach (var note in _cache.Notes)
            {
                if (note.Source == NOTE_SOURCE_SETTINGS && note.Note.Active)
                {
                    MyDebug.WriteLine("InitializeEvernoteBoards: notebook settings note " + note);
                    if (!_settingsNotes.Contains(note))
                    {
                        _settingsNotes.Add(note);
                    }
                }
                if (note.Added)
                {
                    MyDebug.WriteLine("InitializeEvernoteBoards: added note " + note);
                    _addedNotes.Add(note);
                }
            }
        }

        /// <summary>
        /// autoSync suppresses the message boxes and the thrown exception for upload failures and
        /// sync errors. Quota messages are still shown.
        /// </summary>
        internal void Sync(bool autoSync)
        {
            try
            {
                FindSettingsNotes();

                // The handlers are attached only for this call and removed in finally, so
                // conflicts and changes outside this sync never reach this object.
                _cache.NoteChanged += cache_NoteChanged;
                _cache.NoteContentConflicted += cache_NoteContentConflicted;
                SyncError error = _cache.Sync();
                bool needSyncAgain = false;

                if (error != null)
                {
                    if (0 < error.UploadFailedNotes.SafeCount())
                    {
                        string failedNotes = "";
                        foreach (var item in error.UploadFailedNotes)
                        {
                            MyDebug.WriteLine("UploadFailedNotes [{0}] Exception [{1}]", item.Note, item.Exception);
                            // Only visible notes created locally are handled here; hidden and
                            // settings notes that fail to upload are neither deleted nor listed.
                            if (!item.Note.Source.BeginsWith(NOTE_SOURCE_HIDDEN) &&
                                item.Note.Added)
                            {
                                // A failed new note is deleted unless the failure is a Thrift
                                // transport error or a WebException other than RequestCanceled. A
                                // cancelled request, or any other exception type, deletes it.
                                bool deleteNote = true;
                                if (item.Exception is TTransportException)
                                {
                                    MyDebug.WriteLine("TTransportException. Do not delete");
                                    deleteNote = false;
                                }
                                if (item.Exception is WebException)
                                {
                                    var webEx = (WebException)item.Exception;
                                    MyDebug.WriteLine("WebException [{0}]", webEx.Status);
                                    if (webEx.Status != WebExceptionStatus.RequestCanceled)
                                    {
                                        MyDebug.WriteLine("WebException. Do not delete");
                                        deleteNote = false;
                                    }
                                }
                                if (deleteNote)
                                {
                                    ErrorMessage.WriteErrorLog("Delete upload failed note [{0}]",
                                        null, item.Exception);
                                    _cache.DeleteNote(this, item.Note);
                                }
                                if (0 < failedNotes.Length)
                                {
                                    failedNotes += "\n"; 
                                }
                                // Kept and deleted notes are both listed, one title per line, each
                                // with a leading space.
                                failedNotes += " " + item.Note.Title;
                            }
                        }
                        if (!autoSync && !string.IsNullOrEmpty(failedNotes))
                        {
                            var resourceString = string.Format("{0}\n\n{1}", 
                                App.GetResourceString("ERROR_UPLOAD_NOTE_FAILED"), failedNotes);
                            AppMessage.AppMessageBoxText(resourceString, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    // In a manual sync any error is shown and then thrown, so it passes through
                    // the generic catch below, which logs it, runs the shared-notebook check and
                    // rethrows.
                    if (!autoSync && error.HasError)
                    {
                        EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_SYNC_ERROR",
                            ErrorCode.Sync, error.GetAnException(), null);
                        throw new Exception(App.GetResourceString("EVERNOTE_SYNC_ERROR"));
                    }
                }

                if (_noteBranched)
                {
                    MyDebug.WriteLine("Note branched");
                    foreach (var info in _boardInfos)
                    {
                        // ノート ＧＵＩＤが変わり、新しい ＧＵＩＤが古いノートに埋め込まれた。
                        // 古いＧＵＩＤが埋め込まれている部分 (ＧＵＩＤ、フォルダパス)を更新する
                        if (info.EvernoteBoardGadget != null)
                        {
                            App.InvokeUiThread(delegate
                            {
                                MyDebug.WriteLine("Serialize [{0}]", info.EvernoteBoardGadget.Board);
                                info.EvernoteBoardGadget.Board.Serialize();
                            });
                        }
                    }
                    needSyncAgain = true;
                }
                // Runs even after branching, so the GUID rewrite and the board serialization share
                // one extra sync.
                if (UpdateAddedNote())
                {
                    needSyncAgain = true;
                }

                // At most one extra sync runs, its returned error is ignored, and it is skipped
                // once the cache is cancelled.
                if (needSyncAgain && !(_cache.IsCancelled))
                {
                    MyDebug.WriteLine("Sync again");
                    _cache.Sync();
                }

                // Uses only the error from the first sync. Shared notebooks and premium accounts
                // see the same message; free accounts are asked, and Upgrade runs on the UI thread
                // only on Yes.
                if (error != null && error.QuotaReached)
                {
                    if (_cache.IsShared)
                    { 
                        // 共有ノートブックでノートを更新したが、クオータを超えた。
                        AppMessage.AppMessageBoxUiThread("ERROR_QUOTA_REACHED_PREMIUM",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (_cache.IsPremium)
                    {
                        // プレミアム会員でアップロード時にノートがクオータを超えた。
                        AppMessage.AppMessageBoxUiThread("ERROR_QUOTA_REACHED_PREMIUM",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // 無料会員でアップロード時にノートがクオータを超えた。
                        // プレミアム会員へのアップグレードを行う。
                        var result = AppMessage.AppMessageBoxUiThread("ERROR_QUOTA_REACHED_FREE",
                            MessageBoxButton.YesNo, MessageBoxImage.Information);
                        if (result == MessageBoxResult.Yes)
                        {
                            App.InvokeUiThread(delegate
                            {
                                EvernoteBoardMain.Upgrade(_cache);
                            });
                        }
                    }
                }
            }
            catch (EDAMUserException ex)
            {
                // A permission error on the authentication token is answered by re-authenticating
                // from the saved info and is not rethrown, so the caller sees a normal return. If
                // re-authentication fails, only the shared-notebook check runs. Any other user
                // exception propagates.
                if (ex.ErrorCode == EDAMErrorCode.PERMISSION_DENIED &&
                    ex.Parameter == "authenticationToken")
                {
                    try
                    {
                        _cache.AuthenticateFromSavedInfo();
                    }
                    catch (Exception exInner)
                    {
                        MyDebug.WriteLine(exInner);
                        CheckShareStopped(exInner);
                    }
                }
                else
                {
                    MyDebug.WriteLine(ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                CheckShareStopped(ex);
                throw;
            }
            finally
            {
                _cache.NoteChanged -= cache_NoteChanged;
                _cache.NoteContentConflicted -= cache_NoteContentConflicted;
            }
        }

        /// <summary>
        /// Sharing counts as stopped only for a shared cache whose failure is an
        /// EDAMNotFoundException on identifier SharedNotebook.id; the board removal then runs on
        /// the UI thread.
        /// </summary>
        void CheckShareStopped(Exception ex)
        {
            // 共有ノートブックが停止されていないかチェック
            if (_cache.IsShared &&
                ex is EDAMNotFoundException)
            {
                var nf = (EDAMNotFoundException)ex;
                MyDebug.WriteLine("EDAMNotFoundException id [{0}] key [{1}]", nf.Identifier, nf.Key);
                if (nf.Identifier == "SharedNotebook.id")
                {
                    // 共有停止メッセージを出力
                    App.InvokeUiThread(delegate
                    {
                        RemoveShareStoppedBoards();
                    });
                }
            }
        }

        void RemoveShareStoppedBoards()
        {
            try
            {
                // Reaches the board list through the first board info, so it needs at least one
                // info with a created gadget; an empty list or a missing gadget throws, and the
                // catch below only logs it.
                var main = _boardInfos.First().EvernoteBoardGadget.Board.Main;
                foreach (Board board in main.Boards)
                {
                    // Only the first board using this cache is reported and removed; the break
                    // ends the loop right after the removal.
                    if (board.EvernoteCache != null &&
                        board.EvernoteCache == _cache)
                    {
                        var format = App.GetResourceString("EVERNOTE_SHARING_STOPPED");
                        var message = string.Format(format, board.GetLabel());
                        AppMessage.AppMessageBoxText(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        main.RemoveBoard(board, false); // 停止したボードは削除する
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// 既存のノートにボードを追加する場合、新しく作成されるノートの ＧＵＩＤ に
        /// ＧＩＵＤ が付加される。
        /// 例：
        ///   354e82f3-b3e7-46ac-aad9-8b2efb514f77
        ///   →354e82f3-b3e7-46ac-aad9-8b2efb514f77_22d49933-6079-4f45-9ca2-1acf19a0c2d8
        /// 設定ファイルノートが上の状態でアップロードされた場合、
        /// アップロードし直す必要がある。
        /// </summary>
        bool UpdateAddedNote()
        {
            // Works on the note text only. Each settings note has every changed note GUID, then
            // its notebook's changed GUID, replaced with the service value. It is updated, and
            // another sync is requested, only if its text changed. Nothing happens when either
            // list is empty.
            bool needSyncAgain = false;
            MyDebug.WriteLine("UpdateAddedNote: added notes [{0}] setting notes [{1}]",
                _addedNotes.Count, _settingsNotes.Count);
            if (0 < _addedNotes.Count && 0 < _settingsNotes.Count)
            {
                // 各設定ファイルノート
                foreach (var noteSetting in _settingsNotes)
                {
                    MyDebug.WriteLine("UpdateAddedNote: etting note [{0}]", noteSetting);
                    string originalNoteSetting = noteSetting.NoteContent;
                    string modifiedNoteSetting = originalNoteSetting;

                    // 新しく作成された各ノート
                    // 例：354e82f3-b3e7-46ac-aad9-8b2efb514f77_22d49933-6079-4f45-9ca2-1acf19a0c2d8
                    foreach (var added in _addedNotes)
                    {
                        var cacheGuid = added.CacheGuid;
                        var serviceGuid = added.ServiceGuid;
                        // A GUID counts as changed when the service assigned a different,
                        // non-empty one; Replace swaps every occurrence of the cache GUID in the
                        // text.
                        if (cacheGuid != serviceGuid &&
                            !string.IsNullOrEmpty(serviceGuid))
                        {
                            // 設定ファイルから該当するノート ＧＵＩＤの部分を 
                            // 最適化された ＧＵＩＤ に変更する
                            // 古い ＧＵＩＤ をすべて 最適化された ＧＵＩＤ に変換
                            // 354e82f3-b3e7-46ac-aad9-8b2efb514f77_22d49933-6079-4f45-9ca2-1acf19a0c2d8
                            // →354e82f3-b3e7-46ac-aad9-8b2efb514f77
                            MyDebug.WriteLine("Note guid changed: {0} -> {1} note {2}",
                                cacheGuid, serviceGuid, added);
                            modifiedNoteSetting =
                                modifiedNoteSetting.Replace(cacheGuid, serviceGuid);
                        }
                        else
                        {
                            MyDebug.WriteLine("Note guid not changed: " + added);
                        }
                    }

                    try
                    {
                        // The notebook GUID is replaced only when it appears in the text. A failed
                        // lookup is logged, and the note GUID replacements made above still apply.
                        var notebookForSettingNote = _cache.NotebookFromGuid(noteSetting.NotebookCacheGuid);
                        var cacheGuidNotebook = notebookForSettingNote.CacheGuid;
                        var serviceGuidNotebook = notebookForSettingNote.ServiceGuid;
                        if (cacheGuidNotebook != serviceGuidNotebook &&
                            !string.IsNullOrEmpty(serviceGuidNotebook) &&
                            modifiedNoteSetting.Contains(cacheGuidNotebook))
                        {
                            MyDebug.WriteLine("Note guid changed: {0} -> {1} notebook [{2}] note {3}",
                                    cacheGuidNotebook, serviceGuidNotebook, notebookForSettingNote, noteSetting);
                            modifiedNoteSetting =
                                modifiedNoteSetting.Replace(cacheGuidNotebook, serviceGuidNotebook);    
                        }
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }

                    // 変更を確定
                    if (originalNoteSetting != modifiedNoteSetting)
                    {
                        MyDebug.WriteLine(
                            "Setting note changed \n--\n{0}\n--\n{1}\n--",
                            originalNoteSetting, modifiedNoteSetting);
                        // Raised only for notes whose text changed, so a settings note with
                        // nothing replaced never causes a second sync.
                        needSyncAgain = true;
                        noteSetting.UpdateContent(this, modifiedNoteSetting, false, false);
                    }
                }
            }
            return needSyncAgain;
        }

        /// <summary>
        /// Raised by the cache during Sync. The board update is sent to the UI thread with its
        /// errors only logged, and added notes without the hidden prefix are recorded for
        /// UpdateAddedNote.
        /// </summary>
        void cache_NoteChanged(object sender, EvernoteCache.NoteChangedEventArg e)
        {
            App.InvokeUiThread(delegate()
            {
                try
                {
                    NoteChanged(e);
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            });
            if (e.Type == EvernoteCache.ChangeType.Added &&
                !e.Note.Source.BeginsWith(NOTE_SOURCE_HIDDEN))
            {
                MyDebug.WriteLine("Note added {0}", e.Note);
                _addedNotes.Add(e.Note);
            }
        }

        /// <summary>
        /// The result is read from the captured local after InvokeUiThread returns; an exception
        /// during the merge leaves it null.
        /// </summary>
        void cache_NoteContentConflicted(object sender, EvernoteCache.NoteContentConflictedEventArgs e)
        {
            string mergedContent = null;
            App.InvokeUiThread(delegate()
            {
                try
                {
                    mergedContent = NoteContentConflicted(e);
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            });
            e.MergedContent = mergedContent;
        }

        /// <summary>
        /// Only settings notes are handled. If the note has no board settings, First() throws, and
        /// that is logged like any other failure; the board is left unchanged.
        /// </summary>
        void NoteChanged(EvernoteCache.NoteChangedEventArg e)
        {
            if (e.Note.Source == NOTE_SOURCE_SETTINGS)
            {
                try
                {
                    // ノートブックの設定が変更された
                    MyDebug.WriteLine("NoteChanged: setting note");
                    var info = EvernoteBoardMain.FindEvernoteBoardInfoFromNotebook(_cache, e.Note.NotebookCacheGuid);
                    if (info != null && info.EvernoteBoardGadget != null)
                    {
                        var xeSetting = SettingsNote.LoadSettingsNote(e.Note);
                        // ボードは先頭の設定で更新する
                        XDocument boardSettings = SettingsNote.BoardSettingsFromSettingsElement(xeSetting).First();
                        MyDebug.WriteLine("Setting note changed: board [{0}] note [{1}]",
                            info.EvernoteBoardGadget.Board, e.Note);
                        SettingsNote.UpdateEvernoteBoardFromSetting(_cache, info.EvernoteBoardGadget.Board,
                            info.EvernoteBoardGadget, boardSettings, BulletinBoard.Gadget.GadgetAddSource.None);
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// For settings notes it returns the merged content, or the local text when no board info
        /// is found or the merge yields nothing. For other notes it returns null and flags a
        /// branch, which Sync handles after the first sync.
        /// </summary>
        string NoteContentConflicted(EvernoteCache.NoteContentConflictedEventArgs e)
        {
            if (e.Note.Source == NOTE_SOURCE_SETTINGS)
            {
                // ノートブックの設定が複数の端末から変更された
                MyDebug.WriteLine("NoteContentConflicted: setting note");
                var info = EvernoteBoardMain.FindEvernoteBoardInfoFromNotebook(_cache, e.Note.NotebookCacheGuid);
                if (info != null)
                {
                    string mergedContent;
                    MergeSettingNote(info, e.OriginalContent, e.LocalContent, e.RemoteContent,
                        out mergedContent);
                    if (!string.IsNullOrEmpty(mergedContent))
                    {
                        MyDebug.WriteLine("merged");
                        return mergedContent;
                    }
                }
                MyDebug.WriteLine("use local content");
                return e.LocalContent;
            }
            else
            {
                _noteBranched = true;
                return null;
            }
        }

        /// <summary>
        /// Compares each pair of local and original board settings, with the remote content passed
        /// along. When MergeSettingsNote reports a change, the merged local settings become the new
        /// note content and are pushed into the board gadget; otherwise the local text is kept. The
        /// last pair processed sets the result, and errors within a pair are logged and skipped.
        /// Parsing the original and local content sits outside the try, so bad content propagates
        /// to cache_NoteContentConflicted, which logs it and leaves the result null.
        /// </summary>
        void MergeSettingNote(EvernoteBoardInfo info,
            string originalContent, string localContent, string remoteContent, out string mergedContent)
        {
            mergedContent = null;
            var original = SettingsNote.LoadSettingElementFromNoteContent(originalContent);
            var loacl = SettingsNote.LoadSettingElementFromNoteContent(localContent);

            try
            {
                foreach (var boardLocal in SettingsNote.BoardSettingsFromSettingsElement(loacl))
                {
                    foreach (var boardOriginal in SettingsNote.BoardSettingsFromSettingsElement(original))
                    {
                        try
                        {
                            // ローカルとリモートをマージする
                            var sOriginal = new BoardSettingNoteData();
                            sOriginal.Deserialize(boardOriginal);
                            var sLocal = new BoardSettingNoteData();
                            sLocal.Deserialize(boardLocal);
                            if (SettingsNote.MergeSettingsNote(_cache, sLocal, sOriginal, remoteContent))
                            {
                                // アップロードするノートの準備
                                var enml = SettingsNote.CreateSettingsNoteEnnote(
                                    new BoardSettingNoteData[] { sLocal });
                                mergedContent = EvernoteUtility.CreateNoteContent(enml);

                                // ボードが保存しているデータを更新
                                MyDebug.WriteLine("SettingUpdated [{0}]", info);
                                if (info.EvernoteBoardGadget != null)
                                {
                                    MyDebug.WriteLine("Update EvernoteBoardGadget");
                                    info.EvernoteBoardGadget.UpdateFromSettingNoteData(sLocal);
                                }
                                else
                                {
                                    MyDebug.WriteLine("Updated note is not deserialized");
                                }
                            }
                            else
                            {
                                // アップロードしない
                                MyDebug.WriteLine("Not updated. use local content");
                                mergedContent = localContent;
                            }
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Searches only the settings notes already collected, so it returns null until
        /// FindSettingsNotes has run or when the notebook has no settings note; the first match is
        /// returned.
        /// </summary>
        public NoteCache GetNotebookSettingsNote(NotebookCache notebook)
        {
            foreach (NoteCache note in _settingsNotes)
            {
                if (note.Source == NOTE_SOURCE_SETTINGS &&
                    note.NotebookCacheGuid == notebook.CacheGuid)
                {
                    return note;
                }
            }
            return null;
        }
    }
}
