/*
 * Reports sync progress to a listener: each call passes the stage, its state and an info string.
 * The second group of names are aliases that share the first group's values.
 */
namespace EvernoteLib
{
    public delegate void SyncCallback(SyncProgress progress, SyncProgressState state, string info);
    public enum SyncProgress
    {
        GetInformation = 0, DownloadNote, DownloadResource, Upload, UploadNote,
        // The names the program's progress window reads.
        SyncingInfo = GetInformation, DownloadingNote = DownloadNote, DownloadingNoteContent = DownloadResource,
        UploadingNote = Upload, UploadingNoteContent = UploadNote
    }
}
