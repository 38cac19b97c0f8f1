/*
 * Holds one EDAM authentication result, caches it as Auth.xml in a cache directory, and builds
 * Thrift user-store and note-store clients from a base URL and the current shard id. InitAuth is
 * where every result is accepted: it takes the shard id from User or PublicUserInfo, stores the
 * result and token, logs, and rewrites Auth.xml. TryLoadAuth reads that file back through the
 * overridable InitAuthFromSavedAuthResult, and RefreshAuth asks the user store for a new result
 * and passes it through InitAuth as well. Subclasses supply AuthenticateFromSavedInfo and
 * DeleteAuthInfo, and can turn off refreshing through CanRefrest. The user properties read
 * _authResult without a null check, so they need InitAuth to have run first.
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
    abstract class AuthBase
    {
        /// <summary>
        /// File name of the cached authentication result, resolved inside _cacheDir by the save,
        /// load and delete paths.
        /// </summary>
        private class AuthXml
        {
            public const string FILENAME = "Auth.xml";
            public const string ROOT = "Auth";
        }

        private class AuthDataXml
        {
            public const string FILENAME = "AuthData.xml";
            public const string ROOT = "AuthData";
        }

        private const string USERINFO_FILENAME = "UserInfo.dat";

        /// <summary>
        /// Null until InitAuth succeeds and again after DeleteAuth; IsExpired and IsExpiring report
        /// true while it is null.
        /// </summary>
        protected AuthenticationResult _authResult = null;

        string _cacheDir;
        string _edamBaseUrl;
        /// <summary>
        /// Copied from the result's AuthenticationToken in InitAuth; TryLoadAuth and RefreshAuth
        /// treat an empty value as not authenticated.
        /// </summary>
        string _authToken = null;
        /// <summary>
        /// Set only by InitAuth and used to build the note store URL; DeleteAuth leaves it as it
        /// was.
        /// </summary>
        protected string _shardId = null;

        abstract public void AuthenticateFromSavedInfo();

        /// <summary>
        /// Called by DeleteAuth after Auth.xml is removed, so a subclass can remove the extra files
        /// it keeps.
        /// </summary>
        protected abstract void DeleteAuthInfo();

        protected AuthBase(string cacheDir, string edamBaseUrl)
        {
            _cacheDir = cacheDir;
            _edamBaseUrl = edamBaseUrl;
        }

        protected string GetCacheDirPath(string filename)
        {
            return Path.Combine(_cacheDir, filename);
        }

        public AuthenticationResult AuthResult
        {
            get { return _authResult; }
        }

        public string AuthToken
        {
            get { return _authToken; }
        }

        public string ShardId
        {
            get { return _shardId; }
        }

        /// <summary>
        /// Prefers the full User record, falls back to PublicUserInfo, and reports false when the
        /// result carries neither.
        /// </summary>
        public bool IsPremium
        {
            get
            {
                if (null != _authResult.User)
                {
                    return (PrivilegeLevel.PREMIUM == _authResult.User.Privilege);
                }

                if (null != _authResult.PublicUserInfo)
                {
                    return (PrivilegeLevel.PREMIUM == _authResult.PublicUserInfo.Privilege);
                }

                return false;
            }
        }

        /// <summary>
        /// Same lookup order as IsPremium; gives an empty string when neither record is present.
        /// </summary>
        public string UserName
        {
            get
            {
                if (null != _authResult.User)
                {
                    return _authResult.User.Username;
                }

                if (null != _authResult.PublicUserInfo)
                {
                    return _authResult.PublicUserInfo.Username;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Read only from User; a result carrying just PublicUserInfo yields 0.
        /// </summary>
        public int UserId
        {
            get
            {
                if (null != _authResult.User)
                {
                    return _authResult.User.Id;
                }
                else
                    return 0;
            }
        }

        public string Timezone
        {
            get
            {
                if (null != _authResult.User)
                {
                    return _authResult.User.Timezone;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Gives 0 when either User or its Accounting is missing.
        /// </summary>
        public long UploadLimit
        {
            get
            {
                if (null != _authResult.User && null != _authResult.User.Accounting)
                {
                    return _authResult.User.Accounting.UploadLimit;
                }

                return 0;
            }
        }

        /// <summary>
        /// Hides tokens in log output: a null or empty token passes through unchanged so the log
        /// still shows that it is missing, and any other value becomes four asterisks.
        /// </summary>
        static string MaskToken(string token)
        {
            return String.IsNullOrEmpty(token) ? token : "****";
        }

        /// <summary>
        /// FileMode.Create replaces an existing Auth.xml; any write or serialization error reaches
        /// the caller of InitAuth.
        /// </summary>
        void SaveAuthResult(AuthenticationResult result)
        {
            XmlSerializer xz = Serializer.AuthenticationResultSerializer.GetSerializer();
            string fileName = Path.Combine(_cacheDir, AuthXml.FILENAME);

            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                xz.Serialize(fs, result);
            }
        }

        /// <summary>
        /// Throws when the file is missing or does not deserialize; TryLoadAuth checks existence
        /// first and catches the rest.
        /// </summary>
        AuthenticationResult LoadAuthResult()
        {
            XmlSerializer xz = Serializer.AuthenticationResultSerializer.GetSerializer();

            string fileName = Path.Combine(_cacheDir, AuthXml.FILENAME);
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                AuthenticationResult result = (AuthenticationResult)xz.Deserialize(fs);
                return result;
            }
        }

        public UserStore.Client CreateUserStore()
        {
            return CreateUserStore(_edamBaseUrl);
        }

        /// <summary>
        /// Appends "/edam/user" to the base URL, so a base of X gives X/edam/user, and wraps the
        /// binary protocol with TProtocolWrapper; unlike the note store, no timeouts are set here.
        /// </summary>
        internal static UserStore.Client CreateUserStore(string edamBaseUrl)
        {
            string userStoreUrl = edamBaseUrl + "/edam/user";

            THttpClient thc = new THttpClient(userStoreUrl);
            TBinaryProtocol tbp = new TBinaryProtocol(thc);
            TProtocol prt = TProtocolWrapper.Create(tbp);
            UserStore.Client userStore = new UserStore.Client(prt);
            return userStore;
        }

        /// <summary>
        /// Uses _shardId, so this only gives a usable URL after InitAuth has run.
        /// </summary>
        public NoteStore.Client CreateNoteStore(int timeout, int readWriteTimeout)
        {
            return CreateNoteStore(NoteStoreUrl(_shardId), timeout, readWriteTimeout);
        }

        /// <summary>
        /// Passes 100000 as the connect timeout and 300000 as the read timeout.
        /// </summary>
        public NoteStore.Client CreateNoteStore()
        {
            return CreateNoteStore(NoteStoreUrl(_shardId), 100000, 300000);
        }

        internal static NoteStore.Client CreateNoteStore(string noteStoreUrl, int timeout, int readWriteTimeout)
        {
            // NoteStore
            THttpClient tnt = new THttpClient(noteStoreUrl);
            tnt.SetConnectTimeout(timeout);
            tnt.SetReadTimeout(readWriteTimeout);
            TBinaryProtocol nbp = new TBinaryProtocol(tnt);
            TProtocol nprt = TProtocolWrapper.Create(nbp);
            return new NoteStore.Client(nprt);
        }

        /// <summary>
        /// Virtual so a subclass can load its own saved state first; InitAuth then writes the
        /// loaded result back to Auth.xml.
        /// </summary>
        protected virtual void InitAuthFromSavedAuthResult()
        {
            AuthenticationResult auth = LoadAuthResult();
            InitAuth(auth);
        }

        /// <summary>
        /// Returns false when Auth.xml is absent, when the loaded result lacks a token or shard id,
        /// or on any exception, such as InitAuth throwing for a missing shard. When the token is
        /// empty, InitAuth has already stored the loaded result, so the fields stay set even though
        /// false is returned.
        /// </summary>
        public bool TryLoadAuth()
        {
            try
            {
                string fn = Path.Combine(_cacheDir, AuthXml.FILENAME);
                if (!File.Exists(fn))
                {
                    MyDebug.WriteLine("Auth XML [{0}] not found", fn);
                    return false;
                }

                InitAuthFromSavedAuthResult();

                if (String.IsNullOrEmpty(_authToken) || String.IsNullOrEmpty(_shardId))
                {
                    MyDebug.WriteLine("TryLoadAuth invalid [{0}] [{1}]", MaskToken(_authToken), _shardId);
                    return false;
                }

                MyDebug.WriteLine("TryLoadAuth [{0}] [{1}]", MaskToken(_authToken), _shardId);
                return true;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Converts the local current time with EvernoteUtility.TimeFromLocalTime into the same
        /// scale as Expiration and reports expired once Expiration is earlier.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                if (null == _authResult)
                {
                    return true;
                }

                long expiration = EvernoteUtility.TimeFromLocalTime(DateTime.Now);
                return (_authResult.Expiration < expiration);
            }
        }

        /// <summary>
        /// Counts as expiring once the current time is within 600000 of Expiration. For example,
        /// Expiration 5000000 and current time 4500000 give 4400000 &lt; 4500000, so true; at
        /// current time 4300000 it is false.
        /// </summary>
        public bool IsExpiring
        {
            get
            {
                if (null == _authResult)
                {
                    return true;
                }

                long currentTime = EvernoteUtility.CurrentTime();
                return (_authResult.Expiration - 600000L < currentTime);
            }
        }

        /// <summary>
        /// The base class always allows refreshing; ShareAuth overrides this to return false.
        /// </summary>
        protected virtual bool CanRefrest()
        {
            return true;
        }

        /// <summary>
        /// Checks run in order: refreshing allowed, token present, not yet expired. Only then is
        /// refreshAuthentication called with the current token. All failures, including service
        /// errors, are logged and return false, leaving the previous result in place.
        /// </summary>
        public bool RefreshAuth()
        {
            if (!CanRefrest())
            {
                return false;
            }

            try
            {
                if (String.IsNullOrEmpty(_authToken))
                {
                    MyDebug.WriteLine("RefreshAuth: Auth token is empty");
                    return false;
                }

                if (IsExpired)
                {
                    MyDebug.WriteLine("RefreshAuth: Expired. Expiration [{0}]", EvernoteUtility.TimeToString(_authResult.Expiration));
                    return false;
                }

                // Captured before the call so the previous User record can be attached to the new
                // result.
                User user = _authResult.User;
                UserStore.Client userStore = this.CreateUserStore();
                AuthenticationResult authResult = userStore.refreshAuthentication(_authToken);

                MyDebug.WriteLine("refreshAuthentication success: AuthenticationToken [{0}] Expiration [{1}] CurrentTime [{2}]", MaskToken(authResult.AuthenticationToken), EvernoteUtility.TimeToString(authResult.Expiration), EvernoteUtility.TimeToString(authResult.CurrentTime));
                if (null != user)
                {
                    MyDebug.WriteLine("Username [{0}] Email [{1}] Privilege [{2}] Id [{3}]", user.Name, user.Email, user.Privilege, user.Id);
                }
                // Overwrites whatever User the refreshed result carries, even with null, so the
                // user properties and the shard id keep coming from the earlier record; a null
                // User with no PublicUserInfo makes InitAuth throw, which is caught below.
                authResult.User = user;

                InitAuth(authResult);
                return true;
            }
            catch (System.Exception ex)
            {
                MyDebug.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Throws InvalidDataException before touching any field when the result has neither User
        /// nor PublicUserInfo. After the fields are assigned, a failure in SaveAuthResult still
        /// propagates, so the in-memory state can be updated even when the file is not.
        /// </summary>
        protected void InitAuth(AuthenticationResult authResult)
        {
            if (null != authResult.User)
            {
                _shardId = authResult.User.ShardId;
            }
            else if (null != authResult.PublicUserInfo)
            {
                _shardId = authResult.PublicUserInfo.ShardId;
            }
            else
            {
                throw new InvalidDataException("ShardId not found");
            }

            _authResult = authResult;
            _authToken = authResult.AuthenticationToken;

            MyDebug.WriteLine("InitAuth: Username [{0}] AuthToken [{1}] ShardId [{2}] NoteStore [{3}] UserID [{4}] IsPremium [{5}]",
                UserName, MaskToken(_authToken), _shardId, NoteStoreUrl(_shardId), UserId, IsPremium);

            if (null != authResult.User && null != authResult.User.Accounting)
            {
                Accounting acc = authResult.User.Accounting;
                // Logged only when the user has Accounting filled in.
                MyDebug.WriteLine("Privilege [{0}]  UploadLimit [{1}] UploadLimitNextMonth [{2}]", authResult.User.Privilege, acc.UploadLimit, acc.UploadLimitNextMonth);
            }

            SaveAuthResult(_authResult);
        }

        /// <summary>
        /// Appends "/edam/note/" and the shard id to the base URL; for shard s1 the result is
        /// base/edam/note/s1, and a null shard id leaves the URL ending in a slash.
        /// </summary>
        protected string NoteStoreUrl(string shardId)
        {
            return _edamBaseUrl + "/edam/note/" + shardId;
        }

        /// <summary>
        /// A failure while deleting Auth.xml is logged and skipped, so DeleteAuthInfo still runs
        /// and the token and result are still cleared.
        /// </summary>
        public virtual void DeleteAuth()
        {
            string fn = Path.Combine(_cacheDir, AuthXml.FILENAME);
            try
            {
                if (File.Exists(fn))
                {
                    MyDebug.WriteLine("Delete AuthXml [{0}]", fn);
                    File.Delete(fn);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }

            DeleteAuthInfo();
            _authToken = null;
            _authResult = null;
        }
    }
}
