/*
 * Serializable pair of a file name and its last-written time.
 */
using System;

namespace BulletinBoard.Share {
    [Serializable]
    class FileModifyInfo {
        public string FileName { get; set; }
        public long LastWrittenTime { get; set; }
    }
}
