// Stands in for the Evernote service (user store and note store), in process.
using System;
using System.Collections.Generic;
using Evernote.EDAM.Type;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.UserStore;
using Thrift.Transport;

namespace Evernote.StandIn
{
    public class Service
    {
        public static Service At(THttpClient transport) { throw new NotImplementedException("scaffold"); }
        public AuthenticationResult Authenticate(string username, string password) { throw new NotImplementedException("scaffold"); }
        public AuthenticationResult RefreshAuthentication(string token) { throw new NotImplementedException("scaffold"); }
        public User GetUser(string token) { throw new NotImplementedException("scaffold"); }
        public SyncState GetSyncState(string token) { throw new NotImplementedException("scaffold"); }
        public SyncChunk GetSyncChunk(string token, int afterUSN, int maxEntries, bool fullSyncOnly) { throw new NotImplementedException("scaffold"); }
        public Notebook GetNotebook(string token, string guid) { throw new NotImplementedException("scaffold"); }
        public List<Tag> ListTagsByNotebook(string token, string notebookGuid) { throw new NotImplementedException("scaffold"); }
        public NoteList FindNotes(string token, NoteFilter filter, int offset, int maxNotes) { throw new NotImplementedException("scaffold"); }
        public Note GetNote(string token, string guid, bool withContent, bool withResourcesData) { throw new NotImplementedException("scaffold"); }
        public Resource GetResource(string token, string guid, bool withData, bool withAttributes) { throw new NotImplementedException("scaffold"); }
        public Notebook CreateNotebook(string token, Notebook notebook) { throw new NotImplementedException("scaffold"); }
        public int UpdateNotebook(string token, Notebook notebook) { throw new NotImplementedException("scaffold"); }
        public int ExpungeNotebook(string token, string guid) { throw new NotImplementedException("scaffold"); }
        public Tag CreateTag(string token, Tag tag) { throw new NotImplementedException("scaffold"); }
        public SavedSearch CreateSearch(string token, SavedSearch search) { throw new NotImplementedException("scaffold"); }
        public Note CreateNote(string token, Note note) { throw new NotImplementedException("scaffold"); }
        public Note UpdateNote(string token, Note note) { throw new NotImplementedException("scaffold"); }
        public int DeleteNote(string token, string guid) { throw new NotImplementedException("scaffold"); }
        public SharedNotebook CreateSharedNotebook(string token, SharedNotebook sharedNotebook) { throw new NotImplementedException("scaffold"); }
        public List<SharedNotebook> ListSharedNotebooks(string token) { throw new NotImplementedException("scaffold"); }
        public int ExpungeSharedNotebooks(string token, List<long> ids) { throw new NotImplementedException("scaffold"); }
        public AuthenticationResult AuthenticateToSharedNotebook(string shareKey, string token) { throw new NotImplementedException("scaffold"); }
        public SharedNotebook GetSharedNotebookByAuth(string token) { throw new NotImplementedException("scaffold"); }
        public void EmailNote(string token, NoteEmailParameters parameters) { throw new NotImplementedException("scaffold"); }
    }
}
