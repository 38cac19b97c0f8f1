/*
 * Records one local copy of a file for a gadget: the gadget's GUID, the file name, the local path,
 * and the last write time as a UTC file time.
 */
using System;

namespace BulletinBoard.Share
{
    class FileLocalCopy
    {
        public Guid GadgetGuid { get; set; }
        public string FileName { get; set; }
        public string LocalPath { get; set; }
        public long LastWrittenTime { get; set; }

        public override string ToString()
        {
            // LastWrittenTime is read as a Windows UTC file time and shown as a short time string.
            return GadgetGuid.ToString() + " [" + FileName + "] [" + LocalPath + "] [" + DateTime.FromFileTimeUtc(LastWrittenTime).ToShortTimeString() + "]";
        }
    }
}
