namespace EvernoteLib
{
    /// <summary>
    /// Progress of a download or upload in bytes, and the note being uploaded.
    /// </summary>
    public class SyncProgressState
    {
        public double TotalSize { get; set; }
        public double DownloadedSize { get; set; }
        public NoteCache UploadingNotebook { get; set; }
    }
}
