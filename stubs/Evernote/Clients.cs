// Stands in for the Thrift clients of the Evernote SDK, UserStore.Client and NoteStore.Client:
// only the calls EvernoteLib makes. Each call goes to the in-process stand-in service
// (StandInService.cs) that serves the address the client's THttpClient was given.
using System.Collections.Generic;
using Evernote.EDAM.Type;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.UserStore;
using Evernote.StandIn;
using Thrift.Protocol;
using Thrift.Transport;

namespace Evernote.EDAM.UserStore
{
    public class UserStore
    {
        public class Client
        {
            readonly Service _service;

            public Client(TProtocol prot)
            {
                _service = Service.At(prot.Transport as THttpClient);
            }

            public bool checkVersion(string clientName, short edamVersionMajor, short edamVersionMinor)
            {
                return edamVersionMajor == Constants.EDAM_VERSION_MAJOR && edamVersionMinor <= Constants.EDAM_VERSION_MINOR;
            }

            public AuthenticationResult authenticate(string username, string password, string consumerKey, string consumerSecret)
            {
                // consumerKey and consumerSecret are dropped here, while the Evernote service
                // checks them against an issued API key and rejects the call when they match none.
                return _service.Authenticate(username, password);
            }

            public AuthenticationResult refreshAuthentication(string authenticationToken)
            {
                return _service.RefreshAuthentication(authenticationToken);
            }

            public User getUser(string authenticationToken)
            {
                return _service.GetUser(authenticationToken);
            }
        }
    }
}

namespace Evernote.EDAM.NoteStore
{
    public class NoteStore
    {
        public class Client
        {
            readonly Service _service;

            public Client(TProtocol prot)
            {
                _service = Service.At(prot.Transport as THttpClient);
            }

            public SyncState getSyncState(string authenticationToken)
            {
                return _service.GetSyncState(authenticationToken);
            }

            public SyncChunk getSyncChunk(string authenticationToken, int afterUSN, int maxEntries, bool fullSyncOnly)
            {
                return _service.GetSyncChunk(authenticationToken, afterUSN, maxEntries, fullSyncOnly);
            }

            public Notebook getNotebook(string authenticationToken, string guid)
            {
                return _service.GetNotebook(authenticationToken, guid);
            }

            public List<Tag> listTagsByNotebook(string authenticationToken, string notebookGuid)
            {
                return _service.ListTagsByNotebook(authenticationToken, notebookGuid);
            }

            public NoteList findNotes(string authenticationToken, NoteFilter filter, int offset, int maxNotes)
            {
                return _service.FindNotes(authenticationToken, filter, offset, maxNotes);
            }

            public Note getNote(string authenticationToken, string guid, bool withContent, bool withResourcesData,
                bool withResourcesRecognition, bool withResourcesAlternateData)
            {
                // withResourcesRecognition and withResourcesAlternateData are not passed on,
                // whereas the Evernote service includes the recognition and alternate data of the
                // note's resources when they are set.
                return _service.GetNote(authenticationToken, guid, withContent, withResourcesData);
            }

            public Resource getResource(string authenticationToken, string guid, bool withData, bool withRecognition,
                bool withAttributes, bool withAlternateData)
            {
                // withRecognition and withAlternateData are not passed on, whereas the Evernote
                // service returns the resource's recognition and alternate data when they are set.
                return _service.GetResource(authenticationToken, guid, withData, withAttributes);
            }

            public Notebook createNotebook(string authenticationToken, Notebook notebook)
            {
                return _service.CreateNotebook(authenticationToken, notebook);
            }

            public int updateNotebook(string authenticationToken, Notebook notebook)
            {
                return _service.UpdateNotebook(authenticationToken, notebook);
            }

            public int expungeNotebook(string authenticationToken, string guid)
            {
                return _service.ExpungeNotebook(authenticationToken, guid);
            }

            public Tag createTag(string authenticationToken, Tag tag)
            {
                return _service.CreateTag(authenticationToken, tag);
            }

            public SavedSearch createSearch(string authenticationToken, SavedSearch search)
            {
                return _service.CreateSearch(authenticationToken, search);
            }

            public Note createNote(string authenticationToken, Note note)
            {
                return _service.CreateNote(authenticationToken, note);
            }

            public Note updateNote(string authenticationToken, Note note)
            {
                return _service.UpdateNote(authenticationToken, note);
            }

            public int deleteNote(string authenticationToken, string guid)
            {
                return _service.DeleteNote(authenticationToken, guid);
            }

            public SharedNotebook createSharedNotebook(string authenticationToken, SharedNotebook sharedNotebook)
            {
                return _service.CreateSharedNotebook(authenticationToken, sharedNotebook);
            }

            public List<SharedNotebook> listSharedNotebooks(string authenticationToken)
            {
                return _service.ListSharedNotebooks(authenticationToken);
            }

            public int expungeSharedNotebooks(string authenticationToken, List<long> sharedNotebookIds)
            {
                return _service.ExpungeSharedNotebooks(authenticationToken, sharedNotebookIds);
            }

            public AuthenticationResult authenticateToSharedNotebook(string shareKey, string authenticationToken)
            {
                return _service.AuthenticateToSharedNotebook(shareKey, authenticationToken);
            }

            public SharedNotebook getSharedNotebookByAuth(string authenticationToken)
            {
                return _service.GetSharedNotebookByAuth(authenticationToken);
            }

            public void emailNote(string authenticationToken, NoteEmailParameters parameters)
            {
                _service.EmailNote(authenticationToken, parameters);
            }
        }
    }
}
