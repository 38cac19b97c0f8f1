/*
 * Authenticates to a shared notebook through a shard's note store and keeps the SharedNotebook
 * record as SharedNotebook.xml beside the cached auth result. AuthenticateToSharedNotebook sends
 * the share key and token, passes the result through InitAuth, then fetches the notebook using the
 * token it just stored and saves it. Loading saved state reads the notebook file before the base
 * class reloads Auth.xml. Refreshing is turned off, so the session is renewed only by
 * AuthenticateFromSavedInfo, which replays the saved share key with a token from the optional
 * callback.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Evernote.EDAM.UserStore;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.Type;

using Thrift.Protocol;
using Thrift.Transport;

namespace EvernoteLib
{
    class ShareAuth : AuthBase
    {
        class ShareAuthXml
        {
            public const string FILENAME = "ShareAuth.xml";
            public const string ROOT = "ShareAuth";
            public const string SHARE_KEY = "ShareKey";
        }

        const string SHARED_NOTEBOOK_FILENAME = "SharedNotebook.xml";

        /// <summary>
        /// Optional; when it is null, AuthenticateFromSavedInfo sends an empty token.
        /// </summary>
        GetAuthTokenFunc _getAuthToken;
        /// <summary>
        /// Set after authenticating or loading; IsModifiable dereferences it, so it needs one of
        /// those to have run.
        /// </summary>
        private SharedNotebook _sharedNoetbook;

        public ShareAuth(string cacheDir, string edamBaseUrl, GetAuthTokenFunc getAuthToken)
            : base(cacheDir, edamBaseUrl)
        {
            _getAuthToken = getAuthToken;
        }

        public SharedNotebook SharedNotebook
        {
            get { return _sharedNoetbook; }
        }

        /// <summary>
        /// Uses the shardId argument, not the stored one, for the note store URL. InitAuth must run
        /// before getSharedNotebookByAuth because that call passes the AuthToken InitAuth has just
        /// set.
        /// </summary>
        public void AuthenticateToSharedNotebook(string shardId, string shareKey, string authToken)
        {
            NoteStore.Client nsClient = CreateNoteStore(NoteStoreUrl(shardId), 100000, 300000);
            AuthenticationResult authResult = nsClient.authenticateToSharedNotebook(shareKey, authToken);
            InitAuth(authResult);

            SharedNotebook snb = nsClient.getSharedNotebookByAuth(this.AuthToken);

            _sharedNoetbook = snb;

            SaveSharedNotebook(snb);
        }

        void SaveSharedNotebook(Evernote.EDAM.Type.SharedNotebook snb)
        {
            XmlSerializer xz = Serializer.SharedNotebookSerializer.GetSerializer();
            string fileName = GetCacheDirPath(SHARED_NOTEBOOK_FILENAME);
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                xz.Serialize(fs, snb);
            }
        }

        /// <summary>
        /// The notebook file is read first, so if it is missing the exception comes before Auth.xml
        /// is read and TryLoadAuth returns false.
        /// </summary>
        protected override void InitAuthFromSavedAuthResult()
        {
            _sharedNoetbook = LoadSharedNotebook();
            base.InitAuthFromSavedAuthResult();
        }

        SharedNotebook LoadSharedNotebook()
        {
            XmlSerializer xz = Serializer.SharedNotebookSerializer.GetSerializer();

            string fileName = GetCacheDirPath(SHARED_NOTEBOOK_FILENAME);
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                SharedNotebook snb = (SharedNotebook)xz.Deserialize(fs);
                return snb;
            }
        }

        internal bool IsModifiable
        {
            get { return _sharedNoetbook.NotebookModifiable; }
        }

        /// <summary>
        /// Needs an earlier result with PublicUserInfo, since the shard id comes from it, and
        /// reloads the share key from SharedNotebook.xml. An empty key throws before any network
        /// call; errors while authenticating are logged and rethrown.
        /// </summary>
        public override void AuthenticateFromSavedInfo()
        {
            string shardId = _authResult.PublicUserInfo.ShardId;
            _sharedNoetbook = LoadSharedNotebook();
            string shareKey = _sharedNoetbook.ShareKey;

            if (Utility.IsNullOrEmpty(shareKey))
            {
                throw new InvalidDataException("ShareAuth.TryAuthenticateFromSavedInfo: failed to load info");
            }

            try
            {
                string authToken = "";
                if (null != _getAuthToken)
                {
                    authToken = _getAuthToken();
                }
                AuthenticateToSharedNotebook(shardId, shareKey, authToken);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                throw ex;
            }
        }

        /// <summary>
        /// A failure while deleting SharedNotebook.xml is only logged, so DeleteAuth still goes on
        /// to clear the token and result.
        /// </summary>
        protected override void DeleteAuthInfo()
        {
            try
            {
                string fn = GetCacheDirPath(SHARED_NOTEBOOK_FILENAME);
                if (File.Exists(fn))
                {
                    MyDebug.WriteLine("Delete SharedNotebook [{0}]", fn);
                    File.Delete(fn);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Refreshing is off for shared-notebook sessions, so RefreshAuth returns false at once.
        /// </summary>
        protected override bool CanRefrest()
        {
            return false;
        }
    }
}
