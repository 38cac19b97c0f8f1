// Stands in for the data types, errors and constants of the Evernote SDK (EDAM): only the members
// that EvernoteLib, WebClip and the program call. They are plain classes that XmlSerializer can
// write and read, since the cache keeps them in its XML files.
using System;
using System.Collections.Generic;

namespace Evernote.EDAM.Type
{
    public enum PrivilegeLevel
    {
        NORMAL = 1, PREMIUM = 3, VIP = 5, MANAGER = 7, SUPPORT = 8, ADMIN = 9
    }

    public enum QueryFormat
    {
        USER = 1, SEXP = 2
    }

    public class Data
    {
        public byte[] BodyHash { get; set; }
        public int Size { get; set; }
        public byte[] Body { get; set; }
    }

    public class ResourceAttributes
    {
        public string SourceURL { get; set; }
        public long Timestamp { get; set; }
        public string FileName { get; set; }
    }

    public class Resource
    {
        public string Guid { get; set; }
        public string NoteGuid { get; set; }
        public Data Data { get; set; }
        public string Mime { get; set; }
        public short Width { get; set; }
        public short Height { get; set; }
        public short Duration { get; set; }
        public Data Recognition { get; set; }
        public ResourceAttributes Attributes { get; set; }
        public int UpdateSequenceNum { get; set; }
        public Data AlternateData { get; set; }
    }

    public class NoteAttributes
    {
        public string SourceURL { get; set; }
        public string Source { get; set; }
    }

    public class Note
    {
        public string Guid { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public byte[] ContentHash { get; set; }
        public int ContentLength { get; set; }
        public long Created { get; set; }
        public long Updated { get; set; }
        public long Deleted { get; set; }
        public bool Active { get; set; }
        public int UpdateSequenceNum { get; set; }
        public string NotebookGuid { get; set; }
        public List<string> TagGuids { get; set; }
        public List<Resource> Resources { get; set; }
        public NoteAttributes Attributes { get; set; }
    }

    public class Notebook
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public int UpdateSequenceNum { get; set; }
        public bool DefaultNotebook { get; set; }
    }

    public class Tag
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public int UpdateSequenceNum { get; set; }
    }

    public class SavedSearch
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Query { get; set; }
        public QueryFormat Format { get; set; }
        public int UpdateSequenceNum { get; set; }
    }

    public class Accounting
    {
        public long UploadLimit { get; set; }
        public long UploadLimitEnd { get; set; }
        public long UploadLimitNextMonth { get; set; }
    }

    public class UserAttributes
    {
        public int SentEmailCount { get; set; }
        public long SentEmailDate { get; set; }
        public int DailyEmailLimit { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Timezone { get; set; }
        public PrivilegeLevel Privilege { get; set; }
        public string ShardId { get; set; }
        public UserAttributes Attributes { get; set; }
        public Accounting Accounting { get; set; }
    }

    public class SharedNotebook
    {
        public long Id { get; set; }
        public int UserId { get; set; }
        public string NotebookGuid { get; set; }
        public string Email { get; set; }
        public bool NotebookModifiable { get; set; }
        public bool RequireLogin { get; set; }
        public string ShareKey { get; set; }
        public string Username { get; set; }

        public override string ToString()
        {
            return string.Format("SharedNotebook(Id [{0}] NotebookGuid [{1}] Email [{2}] Modifiable [{3}] RequireLogin [{4}] Username [{5}])",
                Id, NotebookGuid, Email, NotebookModifiable, RequireLogin, Username);
        }
    }
}

namespace Evernote.EDAM.Error
{
    public enum EDAMErrorCode
    {
        UNKNOWN = 1, BAD_DATA_FORMAT = 2, PERMISSION_DENIED = 3, INTERNAL_ERROR = 4, DATA_REQUIRED = 5,
        LIMIT_REACHED = 6, QUOTA_REACHED = 7, INVALID_AUTH = 8, AUTH_EXPIRED = 9, DATA_CONFLICT = 10,
        ENML_VALIDATION = 11, SHARD_UNAVAILABLE = 12
    }

    public class EDAMUserException : Exception
    {
        public EDAMUserException(EDAMErrorCode errorCode, string parameter)
            : base(errorCode + " " + parameter)
        {
            ErrorCode = errorCode;
            Parameter = parameter;
        }

        public EDAMErrorCode ErrorCode { get; set; }
        public string Parameter { get; set; }
    }

    public class EDAMSystemException : Exception
    {
        public EDAMSystemException(EDAMErrorCode errorCode, string message)
            : base(errorCode + " " + message)
        {
            ErrorCode = errorCode;
        }

        public EDAMErrorCode ErrorCode { get; set; }
    }

    public class EDAMNotFoundException : Exception
    {
        public EDAMNotFoundException(string identifier, string key)
            : base("Not found " + identifier + " " + key)
        {
            Identifier = identifier;
            Key = key;
        }

        public string Identifier { get; set; }
        public string Key { get; set; }
    }
}

namespace Evernote.EDAM.Limits
{
    public static class Constants
    {
        public const int EDAM_NOTE_SIZE_MAX_FREE = 26214400;
        public const int EDAM_NOTE_SIZE_MAX_PREMIUM = 52428800;
        public const long EDAM_USER_UPLOAD_LIMIT_FREE = 62914560;
        public const long EDAM_USER_UPLOAD_LIMIT_PREMIUM = 1073741824;
    }
}

namespace Evernote.EDAM.NoteStore
{
    using Evernote.EDAM.Type;

    public class SyncState
    {
        public long CurrentTime { get; set; }
        public long FullSyncBefore { get; set; }
        public int UpdateCount { get; set; }
    }

    public class SyncChunk
    {
        public long CurrentTime { get; set; }
        public int ChunkHighUSN { get; set; }
        public int UpdateCount { get; set; }
        public List<Note> Notes { get; set; }
        public List<Notebook> Notebooks { get; set; }
        public List<Tag> Tags { get; set; }
        public List<SavedSearch> Searches { get; set; }
        public List<Resource> Resources { get; set; }
        public List<string> ExpungedNotes { get; set; }
        public List<string> ExpungedNotebooks { get; set; }
        public List<string> ExpungedTags { get; set; }
        public List<string> ExpungedSearches { get; set; }
    }

    public class NoteFilter
    {
        public string Words { get; set; }
        public string NotebookGuid { get; set; }
        public string TimeZone { get; set; }
    }

    public class NoteList
    {
        public int StartIndex { get; set; }
        public int TotalNotes { get; set; }
        public List<Note> Notes { get; set; }
    }

    public class NoteEmailParameters
    {
        public string Guid { get; set; }
        public Note Note { get; set; }
        public List<string> ToAddresses { get; set; }
        public List<string> CcAddresses { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
    }
}

namespace Evernote.EDAM.UserStore
{
    using Evernote.EDAM.Type;

    public static class Constants
    {
        public const short EDAM_VERSION_MAJOR = 1;
        public const short EDAM_VERSION_MINOR = 25;
    }

    public class PublicUserInfo
    {
        public int UserId { get; set; }
        public string ShardId { get; set; }
        public PrivilegeLevel Privilege { get; set; }
        public string Username { get; set; }
    }

    public class AuthenticationResult
    {
        public long CurrentTime { get; set; }
        public string AuthenticationToken { get; set; }
        public long Expiration { get; set; }
        public User User { get; set; }
        public PublicUserInfo PublicUserInfo { get; set; }
    }
}
