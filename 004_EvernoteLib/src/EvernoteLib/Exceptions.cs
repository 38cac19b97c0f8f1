using System;

namespace EvernoteLib
{
    /// <summary>
    /// The account's upload quota is used up until the given time (service milliseconds).
    /// </summary>
    public class UploadLimitReachedException : Exception
    {
        public UploadLimitReachedException(long uploadLimitEnd)
            : base("Upload limit reached until " + EvernoteUtility.TimeToString(uploadLimitEnd))
        {
            UploadLimitEnd = uploadLimitEnd;
        }

        public long UploadLimitEnd { get; private set; }
    }

    /// <summary>
    /// A note is larger than the account allows.
    /// </summary>
    public class NoteMaxSizeException : Exception
    {
        public NoteMaxSizeException(int size, int max)
            : base(string.Format("Note size {0} exceeds {1}", size, max))
        {
            Size = size;
            Max = max;
        }

        public int Size { get; private set; }
        public int Max { get; private set; }
    }
}
