/*
 * Records where a note drag started and puts a list of note GUIDs into the drag data, so a later
 * drop can be checked against it. The source board and cache are static and stay set until the
 * next drag starts; nothing clears them after a drop. IsDropNotes compares a target board's cache
 * with the recorded one.
 */
using System.Windows;
using System.Collections.Generic;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    static class DragNotes
    {
        public static Board BoardFrom { get; private set; }
        public static EvernoteCache CacheFrom { get; private set; }

        /// <summary>
        /// ボードからドラッグしたときのドラッグ情報を保持する
        /// </summary>
        public static void StartDragNotesFromBoard(DataObject dataObject, Board boardFrom, List<string> noteCacheGuids)
        {
            BoardFrom = boardFrom;
            CacheFrom = boardFrom.EvernoteCache;

            // The GUID list is stored under this format name, and IsDraggingNotes looks for the
            // same name.
            dataObject.SetData("BulletinBoardNoteGadgets", noteCacheGuids);
        }

        /// <summary>
        /// 検索からドラッグしたときのドラッグ情報を保持する
        /// </summary>
        public static void StartDragNotesFromSearch(DataObject dataObject, EvernoteCache cache, List<string> noteCacheGuids)
        {
            // A drag from search results has no source board, so only its cache is kept for the
            // drop check.
            BoardFrom = null;
            CacheFrom = cache;

            dataObject.SetData("BulletinBoardNoteGadgets", noteCacheGuids);
        }

        public static bool IsDropNotes(IDataObject data, Board board)
        {
            // A drop is accepted only when board.IsEvernoteBoard() is true, the data carries the
            // note format, and the target's cache is the one recorded at drag start; notes dragged
            // from another cache are refused.
            if (board.IsEvernoteBoard() && IsDraggingNotes(data))
                if (board.EvernoteCache == CacheFrom)
                    return true;
            return false;
        }

        /// <summary>
        /// ドラッグデータがNoteかどうかチェック
        /// </summary>
        public static bool IsDraggingNotes(IDataObject data)
        {
            // With autoConvert false, only data stored under exactly this format counts.
            return data.GetDataPresent("BulletinBoardNoteGadgets", false) ? true : false;
        }
    }
}
