// Stands in for the Evernote service (its user store and note store), in process: the EDAM
// clients (Clients.cs) call it directly. It keeps accounts, notebooks, tags, saved searches, notes,
// resources and shared notebooks, gives every change the account's next update sequence number,
// and answers with the EDAM errors the real service gives. An account is created at its first
// sign-in.
//
// State: one folder per service host (www.evernote.com, sandbox.evernote.com) under Folder, which
// the application setting "EvernoteStandInFolder" names (default: EvernoteStandIn under the user's
// application data). Inside: Users.xml (user id and name), and per account <id>/Account.xml, the
// resource bodies <id>/data/<md5> and the mails emailNote sends, <id>/Outbox/*.eml.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Evernote.EDAM.Error;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.Type;
using Evernote.EDAM.UserStore;
using Thrift.Transport;

namespace Evernote.StandIn
{
    /// <summary>Everything the service keeps about one account (written to Account.xml).</summary>
    public class AccountState
    {
        public User User;
        public string Salt;
        public string PasswordHash;
        public int UpdateCount;
        public long FullSyncBefore;
        public long Uploaded;
        public long LastSharedNotebookId;
        public List<Notebook> Notebooks = new List<Notebook>();
        public List<Tag> Tags = new List<Tag>();
        public List<SavedSearch> Searches = new List<SavedSearch>();
        public List<Note> Notes = new List<Note>();
        public List<SharedNotebook> SharedNotebooks = new List<SharedNotebook>();
        public List<ExpungedItem> Expunged = new List<ExpungedItem>();
        public List<IssuedToken> Tokens = new List<IssuedToken>();
    }

    public class ExpungedItem
    {
        public string Kind;
        public string Guid;
        public int Usn;
    }

    public class IssuedToken
    {
        public string Token;
        public long Expiration;
        public long SharedNotebookId;
    }

    public class UserEntry
    {
        public int Id;
        public string Username;
    }

    public class Service
    {
        public const string FOLDER_SETTING = "EvernoteStandInFolder";
        const string SHARD = "s1";
        const long TOKEN_LIFETIME = 60 * 60 * 1000L;
        const int DAILY_EMAIL_LIMIT = 50;
        const string NOTEBOOK = "Notebook", NOTE = "Note", TAG = "Tag", SEARCH = "SavedSearch";
        static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly object _lock = new object();
        static readonly Dictionary<System.Type, XmlSerializer> _serializers = new Dictionary<System.Type, XmlSerializer>();
        static readonly Regex EMAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        static readonly Regex USERNAME = new Regex("^[a-z0-9]([a-z0-9_-]{0,62}[a-z0-9])?$", RegexOptions.IgnoreCase);
        static string _folder;

        /// <summary>
        /// The folder the service keeps its state in.
        /// </summary>
        public static string Folder
        {
            get
            {
                if (_folder == null)
                {
                    _folder = ConfigurationManager.AppSettings[FOLDER_SETTING];
                    if (string.IsNullOrEmpty(_folder))
                    {
                        _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvernoteStandIn");
                    }
                }
                return _folder;
            }
            set { _folder = value; }
        }

        readonly string _dir;

        Service(string dir)
        {
            _dir = dir;
        }

        public static Service At(THttpClient transport)
        {
            if (transport == null) throw new TTransportException("No service address", null);
            return new Service(Path.Combine(Folder, new Uri(transport.Url).Host));
        }

        class Session
        {
            public AccountState Account;
            public SharedNotebook Share;
        }

        #region User store

        public AuthenticationResult Authenticate(string username, string password)
        {
            return Run(() =>
            {
                if (string.IsNullOrEmpty(username) || !USERNAME.IsMatch(username))
                    throw new EDAMUserException(EDAMErrorCode.INVALID_AUTH, "username");
                if (string.IsNullOrEmpty(password))
                    throw new EDAMUserException(EDAMErrorCode.INVALID_AUTH, "password");

                var users = LoadUsers();
                var entry = users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
                AccountState a;
                if (entry == null)
                {
                    // An unknown username gets a new account here, holding the password given. The
                    // real Evernote service instead answers an unknown username with an
                    // INVALID_AUTH error that names "username".
                    a = CreateAccount(users, username, password);
                }
                else
                {
                    a = Load(entry.Id);
                    if (HashPassword(a.Salt, password) != a.PasswordHash)
                        throw new EDAMUserException(EDAMErrorCode.INVALID_AUTH, "password");
                }
                var token = Issue(a, 0);
                Save(a);
                return Result(a, token);
            });
        }

        public AuthenticationResult RefreshAuthentication(string token)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                return Result(s.Account, Issue(s.Account, 0));
            });
        }

        public User GetUser(string token)
        {
            return WithToken(token, false, s =>
            {
                FullAccess(s);
                return Copy(s.Account.User);
            });
        }

        AccountState CreateAccount(List<UserEntry> users, string username, string password)
        {
            long now = Now();
            var a = new AccountState();
            a.User = new User
            {
                Id = users.Count == 0 ? 1 : users.Max(u => u.Id) + 1,
                Username = username,
                Name = username,
                Timezone = TimeZoneInfo.Local.Id,
                Privilege = PrivilegeLevel.NORMAL,
                ShardId = SHARD,
                Attributes = new UserAttributes { DailyEmailLimit = DAILY_EMAIL_LIMIT },
                Accounting = new Accounting(),
            };
            a.Salt = RandomHex(8);
            a.PasswordHash = HashPassword(a.Salt, password);
            a.FullSyncBefore = now;
            a.Notebooks.Add(new Notebook { Guid = NewGuid(), Name = username + "'s notebook", DefaultNotebook = true, UpdateSequenceNum = ++a.UpdateCount });
            UpdateAccounting(a);

            users.Add(new UserEntry { Id = a.User.Id, Username = username });
            Directory.CreateDirectory(_dir);
            Write(Path.Combine(_dir, "Users.xml"), users);
            return a;
        }

        AuthenticationResult Result(AccountState a, IssuedToken token)
        {
            var result = new AuthenticationResult { CurrentTime = Now(), AuthenticationToken = token.Token, Expiration = token.Expiration };
            if (token.SharedNotebookId == 0)
            {
                result.User = Copy(a.User);
            }
            else
            {
                result.PublicUserInfo = new PublicUserInfo { UserId = a.User.Id, ShardId = a.User.ShardId, Privilege = a.User.Privilege, Username = a.User.Username };
            }
            return result;
        }

        #endregion

        #region Sync

        public SyncState GetSyncState(string token)
        {
            return WithToken(token, false, s =>
            {
                FullAccess(s);
                return new SyncState { CurrentTime = Now(), FullSyncBefore = s.Account.FullSyncBefore, UpdateCount = s.Account.UpdateCount };
            });
        }

        /// <summary>
        /// The objects changed after afterUSN, in USN order, at most maxEntries of them. The chunk
        /// that reaches the last change has ChunkHighUSN == UpdateCount.
        /// </summary>
        public SyncChunk GetSyncChunk(string token, int afterUSN, int maxEntries, bool fullSyncOnly)
        {
            return WithToken(token, false, s =>
            {
                FullAccess(s);
                var a = s.Account;
                var entries = new List<KeyValuePair<int, Action<SyncChunk>>>();
                Action<int, Action<SyncChunk>> add = (usn, put) => { if (usn > afterUSN) entries.Add(new KeyValuePair<int, Action<SyncChunk>>(usn, put)); };

                foreach (var n in a.Notebooks) add(n.UpdateSequenceNum, c => (c.Notebooks = c.Notebooks ?? new List<Notebook>()).Add(Copy(n)));
                foreach (var t in a.Tags) add(t.UpdateSequenceNum, c => (c.Tags = c.Tags ?? new List<Tag>()).Add(Copy(t)));
                foreach (var q in a.Searches) add(q.UpdateSequenceNum, c => (c.Searches = c.Searches ?? new List<SavedSearch>()).Add(Copy(q)));
                foreach (var n in a.Notes)
                {
                    add(n.UpdateSequenceNum, c => (c.Notes = c.Notes ?? new List<Note>()).Add(Metadata(n)));
                    if (fullSyncOnly || n.Resources == null) continue;
                    foreach (var r in n.Resources)
                    {
                        add(r.UpdateSequenceNum, c => (c.Resources = c.Resources ?? new List<Resource>()).Add(CopyResource(a, r, false, true)));
                    }
                }
                if (!fullSyncOnly)
                {
                    foreach (var e in a.Expunged)
                    {
                        add(e.Usn, c =>
                        {
                            if (e.Kind == NOTEBOOK) (c.ExpungedNotebooks = c.ExpungedNotebooks ?? new List<string>()).Add(e.Guid);
                            else if (e.Kind == NOTE) (c.ExpungedNotes = c.ExpungedNotes ?? new List<string>()).Add(e.Guid);
                            else if (e.Kind == TAG) (c.ExpungedTags = c.ExpungedTags ?? new List<string>()).Add(e.Guid);
                            else (c.ExpungedSearches = c.ExpungedSearches ?? new List<string>()).Add(e.Guid);
                        });
                    }
                }

                var chunk = new SyncChunk { CurrentTime = Now(), UpdateCount = a.UpdateCount, ChunkHighUSN = a.UpdateCount };
                var sorted = entries.OrderBy(e => e.Key).ToList();
                for (int i = 0; i < sorted.Count; i++)
                {
                    if (i == maxEntries)
                    {
                        chunk.ChunkHighUSN = sorted[i - 1].Key;
                        break;
                    }
                    sorted[i].Value(chunk);
                }
                return chunk;
            });
        }

        #endregion

        #region Notebooks, tags, searches

        public Notebook GetNotebook(string token, string guid)
        {
            return WithToken(token, false, s => Copy(FindNotebook(s, guid, "Notebook.guid")));
        }

        public List<Tag> ListTagsByNotebook(string token, string notebookGuid)
        {
            return WithToken(token, false, s =>
            {
                FindNotebook(s, notebookGuid, "Notebook.guid");
                var used = s.Account.Notes.Where(n => n.Active && n.NotebookGuid == notebookGuid && n.TagGuids != null)
                    .SelectMany(n => n.TagGuids).ToList();
                return s.Account.Tags.Where(t => used.Contains(t.Guid)).Select(Copy).ToList();
            });
        }

        public Notebook CreateNotebook(string token, Notebook notebook)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                CheckName(a.Notebooks.Where(n => n.Name != null).Select(n => n.Name), notebook.Name, "Notebook.name");
                var stored = new Notebook { Guid = NewGuid(), Name = notebook.Name.Trim(), DefaultNotebook = notebook.DefaultNotebook };
                if (stored.DefaultNotebook) ClearDefault(a);
                stored.UpdateSequenceNum = ++a.UpdateCount;
                a.Notebooks.Add(stored);
                return Copy(stored);
            });
        }

        public int UpdateNotebook(string token, Notebook notebook)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                var stored = FindNotebook(s, notebook.Guid, "Notebook.guid");
                CheckName(a.Notebooks.Where(n => n != stored).Select(n => n.Name), notebook.Name, "Notebook.name");
                stored.Name = notebook.Name.Trim();
                if (notebook.DefaultNotebook && !stored.DefaultNotebook) ClearDefault(a);
                stored.DefaultNotebook = stored.DefaultNotebook || notebook.DefaultNotebook;
                return stored.UpdateSequenceNum = ++a.UpdateCount;
            });
        }

        /// <summary>
        /// Removes the notebook with its notes and shares; the default notebook stays.
        /// </summary>
        public int ExpungeNotebook(string token, string guid)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                var stored = FindNotebook(s, guid, "Notebook.guid");
                if (stored.DefaultNotebook) throw new EDAMUserException(EDAMErrorCode.DATA_CONFLICT, "Notebook.guid");
                foreach (var n in a.Notes.Where(n => n.NotebookGuid == guid).ToList())
                {
                    a.Notes.Remove(n);
                    Expunge(a, NOTE, n.Guid);
                }
                foreach (var sn in a.SharedNotebooks.Where(sn => sn.NotebookGuid == guid).ToList())
                {
                    RemoveShare(a, sn);
                }
                a.Notebooks.Remove(stored);
                return Expunge(a, NOTEBOOK, guid);
            });
        }

        public Tag CreateTag(string token, Tag tag)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                CheckName(a.Tags.Select(t => t.Name), tag.Name, "Tag.name");
                if (tag.Name.Contains(",")) throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "Tag.name");
                var stored = new Tag { Guid = NewGuid(), Name = tag.Name.Trim(), UpdateSequenceNum = ++a.UpdateCount };
                a.Tags.Add(stored);
                return Copy(stored);
            });
        }

        public SavedSearch CreateSearch(string token, SavedSearch search)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                CheckName(a.Searches.Select(q => q.Name), search.Name, "SavedSearch.name");
                if (string.IsNullOrWhiteSpace(search.Query)) throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "SavedSearch.query");
                var stored = new SavedSearch { Guid = NewGuid(), Name = search.Name.Trim(), Query = search.Query, Format = QueryFormat.USER, UpdateSequenceNum = ++a.UpdateCount };
                a.Searches.Add(stored);
                return Copy(stored);
            });
        }

        #endregion

        #region Notes and resources

        public NoteList FindNotes(string token, NoteFilter filter, int offset, int maxNotes)
        {
            return WithToken(token, false, s =>
            {
                var found = s.Account.Notes.Where(n => n.Active && InScope(s, n.NotebookGuid)
                        && (string.IsNullOrEmpty(filter.NotebookGuid) || n.NotebookGuid == filter.NotebookGuid)
                        && Matches(s.Account, n, filter.Words))
                    .OrderByDescending(n => n.Updated).ToList();
                return new NoteList { StartIndex = offset, TotalNotes = found.Count, Notes = found.Skip(offset).Take(maxNotes).Select(Metadata).ToList() };
            });
        }

        public Note GetNote(string token, string guid, bool withContent, bool withResourcesData)
        {
            return WithToken(token, false, s =>
            {
                var stored = FindNote(s, guid);
                var note = Metadata(stored);
                if (withContent) note.Content = stored.Content;
                if (stored.Resources != null) note.Resources = stored.Resources.Select(r => CopyResource(s.Account, r, withResourcesData, true)).ToList();
                return note;
            });
        }

        public Resource GetResource(string token, string guid, bool withData, bool withAttributes)
        {
            return WithToken(token, false, s =>
            {
                foreach (var n in s.Account.Notes.Where(n => n.Resources != null && InScope(s, n.NotebookGuid)))
                {
                    var r = n.Resources.FirstOrDefault(x => x.Guid == guid);
                    if (r != null) return CopyResource(s.Account, r, withData, withAttributes);
                }
                throw new EDAMNotFoundException("Resource.guid", guid);
            });
        }

        public Note CreateNote(string token, Note note)
        {
            return WithToken(token, true, s =>
            {
                var a = s.Account;
                CheckWritable(s);
                string notebookGuid = !string.IsNullOrEmpty(note.NotebookGuid) ? note.NotebookGuid
                    : s.Share != null ? s.Share.NotebookGuid : a.Notebooks.First(n => n.DefaultNotebook).Guid;
                FindNotebook(s, notebookGuid, "Note.notebookGuid");

                var stored = Copy(note);
                stored.Guid = NewGuid();
                stored.NotebookGuid = notebookGuid;
                stored.Active = true;
                stored.Deleted = 0;
                long now = Now();
                if (stored.Created == 0) stored.Created = now;
                if (stored.Updated == 0) stored.Updated = now;
                CheckNote(a, stored);
                long size = SetContent(stored, note.Content);
                stored.Resources = null;
                stored.UpdateSequenceNum = ++a.UpdateCount;
                size += UpdateResources(a, stored, note.Resources);
                Upload(a, size);
                a.Notes.Add(stored);
                return Metadata(stored);
            });
        }

        /// <summary>
        /// Replaces what the note carries: content (when given), title, notebook, tags, attributes,
        /// state and resources. A resource is kept when its guid (or, without data, its hash) is the
        /// note's already; one that comes with data is added.
        /// </summary>
        public Note UpdateNote(string token, Note note)
        {
            return WithToken(token, true, s =>
            {
                var a = s.Account;
                var stored = FindNote(s, note.Guid);
                CheckWritable(s);
                if (!string.IsNullOrEmpty(note.NotebookGuid))
                {
                    FindNotebook(s, note.NotebookGuid, "Note.notebookGuid");
                    stored.NotebookGuid = note.NotebookGuid;
                }
                stored.Title = note.Title;
                stored.TagGuids = note.TagGuids;
                CheckNote(a, stored);
                if (note.Attributes != null) stored.Attributes = Copy(note.Attributes);
                if (note.Created != 0) stored.Created = note.Created;
                stored.Updated = note.Updated != 0 ? note.Updated : Now();
                stored.Active = note.Active;
                stored.Deleted = note.Active ? 0 : (note.Deleted != 0 ? note.Deleted : Now());
                long size = note.Content != null ? SetContent(stored, note.Content) : 0;
                stored.UpdateSequenceNum = ++a.UpdateCount;
                if (note.Resources != null) size += UpdateResources(a, stored, note.Resources);
                Upload(a, size);
                return Metadata(stored);
            });
        }

        public int DeleteNote(string token, string guid)
        {
            return WithToken(token, true, s =>
            {
                var stored = FindNote(s, guid);
                CheckWritable(s);
                stored.Active = false;
                stored.Deleted = Now();
                return stored.UpdateSequenceNum = ++s.Account.UpdateCount;
            });
        }

        long SetContent(Note stored, string content)
        {
            ParseContent(content);
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            stored.Content = content;
            stored.ContentHash = Md5(bytes);
            stored.ContentLength = bytes.Length;
            return bytes.Length;
        }

        void CheckNote(AccountState a, Note note)
        {
            if (string.IsNullOrWhiteSpace(note.Title) || note.Title.Length > 255)
                throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "Note.title");
            if (note.TagGuids != null)
            {
                foreach (string g in note.TagGuids)
                {
                    if (!a.Tags.Any(t => t.Guid == g)) throw new EDAMNotFoundException("Tag.guid", g);
                }
            }
        }

        /// <summary>
        /// Gives the note the resources listed, storing the data of the new ones; returns the bytes
        /// added.
        /// </summary>
        long UpdateResources(AccountState a, Note stored, List<Resource> resources)
        {
            long size = 0;
            var old = stored.Resources ?? new List<Resource>();
            var result = new List<Resource>();
            foreach (var r in resources ?? new List<Resource>())
            {
                var kept = old.FirstOrDefault(x => (r.Guid != null && x.Guid == r.Guid) ||
                    (r.Guid == null && (r.Data == null || r.Data.Body == null) && r.Data != null && Hex(x.Data.BodyHash) == Hex(r.Data.BodyHash)));
                if (kept != null)
                {
                    if (r.Attributes != null) kept.Attributes = Copy(r.Attributes);
                    result.Add(kept);
                    continue;
                }
                if (r.Data == null || r.Data.Body == null)
                    throw new EDAMUserException(EDAMErrorCode.DATA_REQUIRED, "Resource.data");
                var res = Copy(r);
                res.Guid = NewGuid();
                res.NoteGuid = stored.Guid;
                res.Data = new Data { BodyHash = Md5(r.Data.Body), Size = r.Data.Body.Length };
                res.Recognition = null;
                res.AlternateData = null;
                res.Attributes = res.Attributes ?? new ResourceAttributes();
                string path = BodyPath(a, Hex(res.Data.BodyHash));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, r.Data.Body);
                res.UpdateSequenceNum = ++a.UpdateCount;
                size += res.Data.Size;
                result.Add(res);
            }
            stored.Resources = result;
            return size;
        }

        void Upload(AccountState a, long size)
        {
            if (a.Uploaded + size > a.User.Accounting.UploadLimit)
                throw new EDAMUserException(EDAMErrorCode.QUOTA_REACHED, "Accounting.uploadLimit");
            a.Uploaded += size;
        }

        /// <summary>
        /// A note without content or resource data, as the sync and search calls give it.
        /// </summary>
        Note Metadata(Note stored)
        {
            var note = Copy(stored);
            note.Content = null;
            if (note.Resources != null)
            {
                foreach (var r in note.Resources) r.Data.Body = null;
            }
            return note;
        }

        Resource CopyResource(AccountState a, Resource stored, bool withData, bool withAttributes)
        {
            var r = Copy(stored);
            if (withData) r.Data.Body = File.ReadAllBytes(BodyPath(a, Hex(r.Data.BodyHash)));
            if (!withAttributes) r.Attributes = null;
            return r;
        }

        #endregion

        #region Sharing and mail

        public SharedNotebook CreateSharedNotebook(string token, SharedNotebook sharedNotebook)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                FindNotebook(s, sharedNotebook.NotebookGuid, "SharedNotebook.notebookGuid");
                if (!string.IsNullOrEmpty(sharedNotebook.Email) && !EMAIL.IsMatch(sharedNotebook.Email))
                    throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "SharedNotebook.email");
                var stored = Copy(sharedNotebook);
                stored.Id = ++a.LastSharedNotebookId;
                stored.UserId = a.User.Id;
                stored.Username = a.User.Username;
                stored.ShareKey = string.Format("{0:x4}-{1}-{2}", a.User.Id, a.User.ShardId, RandomHex(16));
                a.SharedNotebooks.Add(stored);
                ++a.UpdateCount;
                return Copy(stored);
            });
        }

        public List<SharedNotebook> ListSharedNotebooks(string token)
        {
            return WithToken(token, false, s =>
            {
                FullAccess(s);
                return s.Account.SharedNotebooks.Select(Copy).ToList();
            });
        }

        public int ExpungeSharedNotebooks(string token, List<long> ids)
        {
            return WithToken(token, true, s =>
            {
                FullAccess(s);
                foreach (long id in ids)
                {
                    var sn = s.Account.SharedNotebooks.FirstOrDefault(n => n.Id == id);
                    if (sn == null) throw new EDAMNotFoundException("SharedNotebook.id", id.ToString());
                    RemoveShare(s.Account, sn);
                }
                return ++s.Account.UpdateCount;
            });
        }

        /// <summary>
        /// Signs in to the notebook a share key names. A share that requires login wants the
        /// token of a signed-in user.
        /// </summary>
        public AuthenticationResult AuthenticateToSharedNotebook(string shareKey, string token)
        {
            return Run(() =>
            {
                string[] parts = (shareKey ?? "").Split('-');
                int ownerId;
                AccountState a = null;
                if (parts.Length == 3 && int.TryParse(parts[0], NumberStyles.HexNumber, null, out ownerId)) a = Load(ownerId);
                var share = a == null ? null : a.SharedNotebooks.FirstOrDefault(n => n.ShareKey == shareKey);
                if (share == null) throw new EDAMNotFoundException("SharedNotebook.id", shareKey);
                if (share.RequireLogin)
                {
                    Session user = null;
                    try { user = Open(token); } catch (Exception) { }
                    if (user == null || user.Share != null) throw new EDAMUserException(EDAMErrorCode.INVALID_AUTH, "authenticationToken");
                }
                var issued = Issue(a, share.Id);
                Save(a);
                return Result(a, issued);
            });
        }

        public SharedNotebook GetSharedNotebookByAuth(string token)
        {
            return WithToken(token, false, s =>
            {
                if (s.Share == null) throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED, "SharedNotebook");
                return Copy(s.Share);
            });
        }

        /// <summary>
        /// Writes the mail (text, then the note's resources as attachments) to the account's Outbox
        /// folder. A day allows DailyEmailLimit recipients.
        /// </summary>
        public void EmailNote(string token, NoteEmailParameters parameters)
        {
            WithToken(token, true, s =>
            {
                FullAccess(s);
                var a = s.Account;
                var to = parameters.ToAddresses ?? new List<string>();
                var cc = parameters.CcAddresses ?? new List<string>();
                if (to.Count + cc.Count == 0) throw new EDAMUserException(EDAMErrorCode.DATA_REQUIRED, "NoteEmailParameters.toAddresses");
                if (to.Any(x => !EMAIL.IsMatch(x))) throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "NoteEmailParameters.toAddresses");
                if (cc.Any(x => !EMAIL.IsMatch(x))) throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "NoteEmailParameters.ccAddresses");
                Note note = parameters.Note;
                if (note == null && !string.IsNullOrEmpty(parameters.Guid))
                {
                    note = Copy(FindNote(s, parameters.Guid));
                    if (note.Resources != null) note.Resources = note.Resources.Select(r => CopyResource(a, r, true, true)).ToList();
                }
                if (note == null) throw new EDAMUserException(EDAMErrorCode.DATA_REQUIRED, "NoteEmailParameters.note");

                var attributes = a.User.Attributes;
                long today = Millis(DateTime.Today);
                if (attributes.SentEmailDate != today)
                {
                    attributes.SentEmailDate = today;
                    attributes.SentEmailCount = 0;
                }
                if (attributes.SentEmailCount + to.Count + cc.Count > attributes.DailyEmailLimit)
                    throw new EDAMUserException(EDAMErrorCode.LIMIT_REACHED, "NoteEmailParameters.toAddresses");
                attributes.SentEmailCount += to.Count + cc.Count;

                string boundary = "=_" + RandomHex(12);
                var mail = new StringBuilder();
                mail.AppendFormat("From: {0}\r\nTo: {1}\r\n", a.User.Username, string.Join(", ", to));
                if (cc.Count > 0) mail.AppendFormat("Cc: {0}\r\n", string.Join(", ", cc));
                mail.AppendFormat("Subject: =?utf-8?B?{0}?=\r\n", Base64(parameters.Subject ?? note.Title ?? ""));
                mail.AppendFormat("MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"{0}\"\r\n\r\n", boundary);
                string text = (parameters.Message ?? "") + "\r\n\r\n" + note.Title + "\r\n" + (note.Content != null ? ParseContent(note.Content).Value : "");
                mail.AppendFormat("--{0}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n{1}\r\n", boundary, Base64(text));
                foreach (var r in note.Resources ?? new List<Resource>())
                {
                    string name = r.Attributes != null && !string.IsNullOrEmpty(r.Attributes.FileName) ? r.Attributes.FileName : "attachment";
                    mail.AppendFormat("--{0}\r\nContent-Type: {1}; name=\"{2}\"\r\nContent-Disposition: attachment; filename=\"{2}\"\r\n" +
                        "Content-Transfer-Encoding: base64\r\n\r\n{3}\r\n", boundary, r.Mime, name, Convert.ToBase64String(r.Data.Body, Base64FormattingOptions.InsertLineBreaks));
                }
                mail.AppendFormat("--{0}--\r\n", boundary);

                string outbox = Path.Combine(AccountDir(a.User.Id), "Outbox");
                Directory.CreateDirectory(outbox);
                File.WriteAllText(Path.Combine(outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + RandomHex(2) + ".eml"), mail.ToString());
                return 0;
            });
        }

        void RemoveShare(AccountState a, SharedNotebook sn)
        {
            a.SharedNotebooks.Remove(sn);
            a.Tokens.RemoveAll(t => t.SharedNotebookId == sn.Id);
        }

        #endregion

        #region Search

        static readonly Regex TERM = new Regex("(-?)(?:([A-Za-z]+):)?(\"[^\"]*\"|\\S+)");

        /// <summary>
        /// Evernote's search grammar, the part a user types: words (a trailing * matches a prefix),
        /// "phrases", -negation, any:, intitle:, notebook:, tag:, source:, resource:, todo:,
        /// created: and updated: (day, week, month, year with -N, or yyyyMMdd).
        /// </summary>
        bool Matches(AccountState a, Note n, string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return true;
            query = query.Trim();
            bool any = query.StartsWith("any:", StringComparison.OrdinalIgnoreCase);
            if (any) query = query.Substring(4);

            string text = n.Title + " " + ParseContent(n.Content).Value;
            var results = new List<bool>();
            foreach (Match m in TERM.Matches(query))
            {
                string field = m.Groups[2].Value.ToLowerInvariant();
                string value = m.Groups[3].Value.Trim('"');
                bool hit;
                switch (field)
                {
                    case "": hit = HasWords(text, value); break;
                    case "intitle": hit = HasWords(n.Title, value); break;
                    case "notebook": hit = a.Notebooks.Any(b => b.Guid == n.NotebookGuid && Like(b.Name, value)); break;
                    case "tag": hit = n.TagGuids != null && a.Tags.Any(t => n.TagGuids.Contains(t.Guid) && Like(t.Name, value)); break;
                    case "source": hit = n.Attributes != null && Like(n.Attributes.Source, value); break;
                    case "resource": hit = n.Resources != null && n.Resources.Any(r => Like(r.Mime, value)); break;
                    case "created": hit = n.Created >= DateValue(value); break;
                    case "updated": hit = n.Updated >= DateValue(value); break;
                    case "todo":
                        hit = ParseContent(n.Content).Descendants("en-todo").Any(t => value == "*" ||
                            string.Equals((string)t.Attribute("checked") ?? "false", value, StringComparison.OrdinalIgnoreCase));
                        break;
                    default: hit = HasWords(text, m.Value.TrimStart('-')); break;
                }
                results.Add(m.Groups[1].Value == "-" ? !hit : hit);
            }
            return any ? results.Any(x => x) : results.All(x => x);
        }

        static bool HasWords(string text, string value)
        {
            text = (text ?? "").ToLowerInvariant();
            value = value.ToLowerInvariant();
            if (value.Contains(" ")) return text.Contains(value);
            var words = Regex.Split(text, @"\W+");
            return value.EndsWith("*") ? words.Any(w => w.StartsWith(value.TrimEnd('*'))) : words.Contains(value);
        }

        static bool Like(string s, string pattern)
        {
            if (s == null) return false;
            if (pattern.EndsWith("*")) return s.StartsWith(pattern.TrimEnd('*'), StringComparison.OrdinalIgnoreCase);
            return string.Equals(s, pattern, StringComparison.OrdinalIgnoreCase);
        }

        static long DateValue(string value)
        {
            var m = Regex.Match(value, @"^(day|week|month|year)([-+]\d+)?$", RegexOptions.IgnoreCase);
            DateTime today = DateTime.Today, t;
            if (m.Success)
            {
                int k = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "day": t = today.AddDays(k); break;
                    case "week": t = today.AddDays(-(int)today.DayOfWeek + 7 * k); break;
                    case "month": t = new DateTime(today.Year, today.Month, 1).AddMonths(k); break;
                    default: t = new DateTime(today.Year, 1, 1).AddYears(k); break;
                }
            }
            else if (!DateTime.TryParseExact(value, new[] { "yyyyMMdd", "yyyyMMdd'T'HHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out t))
            {
                throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, "NoteFilter.words");
            }
            return Millis(t);
        }

        #endregion

        #region Access checks and lookups

        void FullAccess(Session s)
        {
            if (s.Share != null) throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED, "SharedNotebook");
        }

        void CheckWritable(Session s)
        {
            if (s.Share != null && !s.Share.NotebookModifiable) throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED, "Note");
        }

        bool InScope(Session s, string notebookGuid)
        {
            return s.Share == null || s.Share.NotebookGuid == notebookGuid;
        }

        Notebook FindNotebook(Session s, string guid, string identifier)
        {
            if (!InScope(s, guid)) throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED, identifier);
            var n = s.Account.Notebooks.FirstOrDefault(x => x.Guid == guid);
            if (n == null) throw new EDAMNotFoundException(identifier, guid);
            return n;
        }

        Note FindNote(Session s, string guid)
        {
            var n = s.Account.Notes.FirstOrDefault(x => x.Guid == guid);
            if (n == null) throw new EDAMNotFoundException("Note.guid", guid);
            if (!InScope(s, n.NotebookGuid)) throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED, "Note.guid");
            return n;
        }

        /// <summary>
        /// A name of 1 to 100 characters that no other item has (case ignored).
        /// </summary>
        static void CheckName(IEnumerable<string> others, string name, string identifier)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > 100)
                throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT, identifier);
            if (others.Any(o => string.Equals(o, name.Trim(), StringComparison.OrdinalIgnoreCase)))
                throw new EDAMUserException(EDAMErrorCode.DATA_CONFLICT, identifier);
        }

        static void ClearDefault(AccountState a)
        {
            foreach (var n in a.Notebooks.Where(n => n.DefaultNotebook))
            {
                n.DefaultNotebook = false;
                n.UpdateSequenceNum = ++a.UpdateCount;
            }
        }

        static int Expunge(AccountState a, string kind, string guid)
        {
            int usn = ++a.UpdateCount;
            a.Expunged.Add(new ExpungedItem { Kind = kind, Guid = guid, Usn = usn });
            return usn;
        }

        /// <summary>
        /// Content passes here when it is well-formed XML whose root element is en-note. The real
        /// service also checks content against the ENML DTD and answers disallowed elements or
        /// attributes with ENML_VALIDATION.
        /// </summary>
        static XElement ParseContent(string content)
        {
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(new StringReader(content ?? ""), settings))
                {
                    var root = XDocument.Load(reader).Root;
                    if (root.Name.LocalName == "en-note") return root;
                }
            }
            catch (XmlException)
            {
            }
            throw new EDAMUserException(EDAMErrorCode.ENML_VALIDATION, "Note.content");
        }

        #endregion

        #region Tokens

        Session Open(string token)
        {
            var a = AccountFromToken(token);
            var issued = a == null ? null : a.Tokens.FirstOrDefault(t => t.Token == token);
            if (issued == null) throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED, "authenticationToken");
            if (issued.Expiration < Now()) throw new EDAMUserException(EDAMErrorCode.AUTH_EXPIRED, "authenticationToken");

            var s = new Session { Account = a };
            if (issued.SharedNotebookId != 0)
            {
                s.Share = a.SharedNotebooks.FirstOrDefault(n => n.Id == issued.SharedNotebookId);
                if (s.Share == null) throw new EDAMNotFoundException("SharedNotebook.id", issued.SharedNotebookId.ToString());
            }
            return s;
        }

        /// <summary>
        /// Tokens read "S=shard:U=user id:E=expiration:P=random", all hex but the shard.
        /// </summary>
        AccountState AccountFromToken(string token)
        {
            foreach (string field in (token ?? "").Split(':'))
            {
                int id;
                if (field.StartsWith("U=") && int.TryParse(field.Substring(2), NumberStyles.HexNumber, null, out id)) return Load(id);
            }
            return null;
        }

        IssuedToken Issue(AccountState a, long sharedNotebookId)
        {
            long now = Now();
            a.Tokens.RemoveAll(t => t.Expiration < now);
            long expiration = now + TOKEN_LIFETIME;
            var token = new IssuedToken
            {
                Token = string.Format("S={0}:U={1:x}:E={2:x}:P={3}", a.User.ShardId, a.User.Id, expiration, RandomHex(8)),
                Expiration = expiration,
                SharedNotebookId = sharedNotebookId,
            };
            a.Tokens.Add(token);
            return token;
        }

        #endregion

        #region State

        T WithToken<T>(string token, bool change, Func<Session, T> op)
        {
            return Run(() =>
            {
                var s = Open(token);
                T result = op(s);
                if (change) Save(s.Account);
                return result;
            });
        }

        /// <summary>
        /// One call at a time; a folder that cannot be read or written is a transport failure.
        /// </summary>
        static T Run<T>(Func<T> op)
        {
            lock (_lock)
            {
                try
                {
                    return op();
                }
                catch (IOException e)
                {
                    throw new TTransportException(e.Message, e);
                }
                catch (UnauthorizedAccessException e)
                {
                    throw new TTransportException(e.Message, e);
                }
            }
        }

        string AccountDir(int id)
        {
            return Path.Combine(_dir, id.ToString());
        }

        string BodyPath(AccountState a, string hash)
        {
            return Path.Combine(AccountDir(a.User.Id), "data", hash);
        }

        List<UserEntry> LoadUsers()
        {
            string path = Path.Combine(_dir, "Users.xml");
            return File.Exists(path) ? Read<List<UserEntry>>(path) : new List<UserEntry>();
        }

        AccountState Load(int id)
        {
            string path = Path.Combine(AccountDir(id), "Account.xml");
            if (!File.Exists(path)) return null;
            var a = Read<AccountState>(path);
            UpdateAccounting(a);
            return a;
        }

        void Save(AccountState a)
        {
            Directory.CreateDirectory(AccountDir(a.User.Id));
            Write(Path.Combine(AccountDir(a.User.Id), "Account.xml"), a);
        }

        /// <summary>
        /// The upload allowance starts again each month.
        /// </summary>
        static void UpdateAccounting(AccountState a)
        {
            var accounting = a.User.Accounting;
            accounting.UploadLimit = a.User.Privilege == PrivilegeLevel.PREMIUM
                ? Evernote.EDAM.Limits.Constants.EDAM_USER_UPLOAD_LIMIT_PREMIUM : Evernote.EDAM.Limits.Constants.EDAM_USER_UPLOAD_LIMIT_FREE;
            accounting.UploadLimitNextMonth = accounting.UploadLimit;
            if (accounting.UploadLimitEnd <= Now())
            {
                var now = DateTime.UtcNow;
                accounting.UploadLimitEnd = (long)(new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1) - EPOCH).TotalMilliseconds;
                a.Uploaded = 0;
            }
        }

        static XmlSerializer SerializerFor(System.Type type)
        {
            lock (_serializers)
            {
                XmlSerializer xs;
                if (!_serializers.TryGetValue(type, out xs)) _serializers[type] = xs = new XmlSerializer(type);
                return xs;
            }
        }

        static T Read<T>(string path)
        {
            using (var fs = File.OpenRead(path))
            {
                return (T)SerializerFor(typeof(T)).Deserialize(fs);
            }
        }

        static void Write<T>(string path, T value)
        {
            var ms = new MemoryStream();
            SerializerFor(typeof(T)).Serialize(ms, value);
            File.WriteAllBytes(path, ms.ToArray());
        }

        /// <summary>
        /// A copy that shares nothing with the stored object, so neither side changes the other.
        /// </summary>
        static T Copy<T>(T value)
        {
            if (value == null) return value;
            var xs = SerializerFor(typeof(T));
            var ms = new MemoryStream();
            xs.Serialize(ms, value);
            ms.Position = 0;
            return (T)xs.Deserialize(ms);
        }

        #endregion

        #region Helpers

        static long Now()
        {
            return (long)(DateTime.UtcNow - EPOCH).TotalMilliseconds;
        }

        static long Millis(DateTime local)
        {
            return (long)(local.ToUniversalTime() - EPOCH).TotalMilliseconds;
        }

        static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        static string RandomHex(int bytes)
        {
            var b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return Hex(b);
        }

        static byte[] Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return md5.ComputeHash(data);
        }

        static string Hex(byte[] b)
        {
            return b == null ? "" : BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
        }

        static string Base64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        static string HashPassword(string salt, string password)
        {
            using (var sha = SHA256.Create()) return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }

        #endregion
    }
}
