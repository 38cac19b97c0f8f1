/*
 * Keeps board directories inside one IBoardStorage: lists, deletes and opens them, and creates the
 * lowest free name from board0 to board99.
 */
using System;

namespace BulletinBoard.Share
{
    class BoardsStorage
    {
        const int MAX_BOARD = 100;
        const string BOARD_DIR_FORMAT = "board{0}";

        IBoardStorage _storage = null;
        public BoardsStorage(IBoardStorage storage)
        {
            _storage = storage;
        }

        public string[] GetBoards()
        {
            return _storage.GetDirectories();
        }

        public void DeleteBoard(string dir)
        {
            _storage.DeleteDirectory(dir);
        }

        public string CreateBoard()
        {
            string[] boards = GetBoards();
            
            // Picks the lowest free number; with board0 and board2 present, board1 is created.
            for (int num = 0; num < MAX_BOARD; ++num)
            {
                string dir = string.Format(BOARD_DIR_FORMAT, num);
                // Matching ignores case, so an existing "Board3" also occupies board3.
                string board = Array.Find(boards, e => string.Compare(e, dir, true)==0 );
                if(board == null)
                {
                    _storage.CreateDirectory(dir);
                    return dir;
                }
            }

            // Null means all 100 names are taken.
            return null;
        }

        public IBoardStorage GetBoardStorage(string dir)
        {
            return _storage.GetSubDirectory(dir);
        }
    }
}
