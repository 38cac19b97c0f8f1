/*
 * Tests the cache library end to end against the local service that the base class places in a
 * fresh folder. The areas covered are sign-in and its saved files, token renewal, shared
 * notebooks, full, incremental, single-note and cancelled sync, sharing, emailing, search and
 * attachment copies. Many tests act as two devices of one account by opening caches under two
 * names: they change one, sync it, then sign in or sync the other and check what arrived. The
 * calls keep an order: authenticate, then sync, then download contents before note text is read.
 */
extern alias EvernoteLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evernote.EDAM.Error;
using EvernoteLib::EvernoteLib;
using Xunit;

public class EvernoteTests : EvernoteTestBase
{
    [Fact]
    public void SignInSavesTheSignInAndSignOutDeletesIt()
    {
        var cache = NewCache("a");
        cache.Authenticate("alice", "secret");
        Assert.Equal("alice", cache.Username);
        // Authenticating writes AuthInfo.txt in the cache folder; the rest of the test shows that
        // deleting the sign-in removes both the flag and that file.
        Assert.True(File.Exists(Path.Combine(cache.CacheDir, "AuthInfo.txt")));

        cache.DeleteAuthInfo();
        Assert.False(cache.IsLoggedOn);
        Assert.False(File.Exists(Path.Combine(cache.CacheDir, "AuthInfo.txt")));
        // A fresh cache of the same name reads only what is on disk, so false here proves the
        // deletion reached the files and not just this object's state.
        Assert.False(NewCache("a").TryLoadAuth());
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        NewCache("a").Authenticate("alice", "secret");
        // The refused attempt runs on a separate device, b, so its folder can be checked
        // afterwards for a leftover sign-in.
        var ex = Assert.Throws<EDAMUserException>(() => NewCache("b").Authenticate("alice", "wrong"));
        Assert.Equal(EDAMErrorCode.INVALID_AUTH, ex.ErrorCode);
        Assert.Equal("password", ex.Parameter);
        // A failed sign-in leaves nothing in b's folder for a later cache of that name to load.
        Assert.False(NewCache("b").TryLoadAuth());
    }

    [Fact]
    public void SavedSignInAndCacheAreRestored()
    {
        var first = SignedIn("a");
        var note = AddTextNote(first, "Kept", "kept text");
        // Save(true) writes the cache to its folder, and the new cache of the same name below has
        // only that to read.
        first.Save(true);

        var again = NewCache("a");
        // TryLoadCache restores the sign-in as well as the notes, as the user name check shows.
        Assert.True(again.TryLoadCache());
        Assert.Equal("alice", again.Username);
        var back = again.NoteFromGuid(note.CacheGuid);
        Assert.Contains("kept text", back.NoteContent);
        // The reloaded note still points at the default notebook through its notebook cache GUID.
        Assert.Equal(again.DefaultNotebook.CacheGuid, back.NotebookCacheGuid);
    }

    [Fact]
    public void ExpiringTokenIsRefreshedAndExpiredOneSignsInAgain()
    {
        var cache = NewCache("a");
        cache.Authenticate("alice", "secret");
        string first = cache.AuthToken;

        // With five minutes left, the saved token is near its end; the reloaded device ends up
        // with a different token that GetUser still accepts.
        var refreshed = Restart(cache, TimeSpan.FromMinutes(5));
        Assert.NotEqual(first, refreshed.AuthToken);
        Assert.Equal("alice", refreshed.GetUser().Username);

        // A negative span makes the saved token already expired; the reloaded device still obtains
        // a new token the service accepts.
        var signedInAgain = Restart(refreshed, TimeSpan.FromMinutes(-1));
        Assert.NotEqual(refreshed.AuthToken, signedInAgain.AuthToken);
        Assert.Equal("alice", signedInAgain.GetUser().Username);
    }

    /// <summary>
    /// Starts the device again with its saved token ending after the given time.
    /// </summary>
    EvernoteCache Restart(EvernoteCache cache, TimeSpan expiresIn)
    {
        string path = Path.Combine(cache.CacheDir, "Auth.xml");
        var doc = XDocument.Load(path);
        // The code adds milliseconds to CurrentTime, so five minutes adds 300000 and minus one
        // minute subtracts 60000.
        doc.Root.Element("Expiration").Value = (EvernoteUtility.CurrentTime() + (long)expiresIn.TotalMilliseconds).ToString();
        doc.Save(path);
        // The cache name is the folder name, so this reopens the same device with the edited
        // Auth.xml.
        var again = NewCache(Path.GetFileName(cache.CacheDir));
        Assert.True(again.TryLoadAuth());
        return again;
    }

    [Fact]
    public void SharedNotebookIsJoinedFromItsShareKey()
    {
        var owner = SignedIn("owner");
        var team = owner.AddNewNotebook("Team", false);
        owner.Sync();
        AddTextNote(owner, "Agenda", "for the team", team);
        // This note goes to the default notebook and must not reach the guest, who sees a single
        // note below.
        AddTextNote(owner, "Private", "not shared");
        owner.Sync();
        // The returned share information is all the guest needs to pass to
        // AuthenticateToSharedNotebook.
        string shareInfo = owner.ShareNotebook(team, "bob@example.com", false, false);

        var guest = NewCache("guest");
        guest.AuthenticateToSharedNotebook(shareInfo, null);
        guest.SyncFull();
        guest.DownloadNoteContents();
        // The guest gets a read-only cache holding exactly the shared notebook and its one note.
        Assert.False(guest.IsModifiable);
        Assert.Equal("Team", guest.Notebooks.Single().Notebook.Name);
        Assert.Contains("for the team", guest.Notes.Single().NoteContent);

        // TryLoadCacheShared works from the guest's saved files until DeleteAuthInfo removes them,
        // SharedNotebook.xml included.
        Assert.True(NewCache("guest").TryLoadCacheShared(null));
        guest.DeleteAuthInfo();
        Assert.False(NewCache("guest").TryLoadCacheShared(null));
        Assert.False(File.Exists(Path.Combine(guest.CacheDir, "SharedNotebook.xml")));
    }

    [Fact]
    public void FullSyncBringsTheAccountIntoAFreshCache()
    {
        var a = SignedIn("a");
        var tag = a.AddNewTag("work");
        var projects = a.AddNewNotebook("Projects", false);
        // AddTag takes the tag's cache GUID; the tag, notebook and note all go up in the one Sync
        // below.
        AddTextNote(a, "Plan", "the plan", projects).AddTag(tag.CacheGuid);
        Assert.False(a.Sync().HasError);

        var b = SignedIn("b");
        var plan = b.Notes.Single();
        Assert.Equal("Plan", plan.Title);
        Assert.Equal("Projects", b.NotebookFromGuid(plan.NotebookCacheGuid).Notebook.Name);
        Assert.Equal("work", b.TagFromGuid(plan.TagsCacheGuid.Single()).Tag.Name);
        // Two notebooks: the default one and Projects.
        Assert.Equal(2, b.Notebooks.Count());
    }

    [Fact]
    public void NoteContentsAndAttachmentsAreDownloadedAsHtml()
    {
        var a = SignedIn("a");
        string png = Path.Combine(Root, "pic.png");
        File.WriteAllBytes(png, Png);
        // NoteFromFile builds a note around the file as its attachment.
        a.AddNote(this, EvernoteUtility.NoteFromFile(a, png, "test"), a.DefaultNotebook.CacheGuid);
        a.Sync();

        var b = SignedIn("b");
        var note = b.Notes.Single();
        var resource = note.FirstResource;
        // Attachment paths are stored relative; GetFullPath resolves them against the cache.
        Assert.False(Path.IsPathRooted(resource.Path));
        Assert.True(File.Exists(resource.GetFullPath()));
        string hash = EvernoteUtility.HashToString(EvernoteUtility.GetHash(Png));
        var img = XDocument.Load(note.HtmlPath).Descendants("img").Single();
        // In the note's HTML, the img points into a folder named after the hash of the content,
        // which holds the file under its own name.
        Assert.Equal(Path.Combine(hash, "pic.png"), (string)img.Attribute("src"));
    }

    [Fact]
    public void IncrementalSyncBranchesAConflictingNote()
    {
        var a = SignedIn("a");
        AddTextNote(a, "Shopping", "one");
        a.Sync();
        var b = SignedIn("b");
        // Device a changes the note and syncs first, so b's edit of the same old version conflicts
        // when b syncs.
        a.Notes.Single().UpdateContent(this, "<en-note>from a</en-note>", false, true);
        a.Sync();

        EvernoteCache.NoteContentConflictedEventArgs conflict = null;
        // The event hands over the text b started from as OriginalContent and the text a synced as
        // RemoteContent.
        b.NoteContentConflicted += (s, e) => conflict = e;
        b.Notes.Single().UpdateContent(this, "<en-note>from b</en-note>", false, true);
        // The conflict does not fail the sync; the note is branched, so after a's next sync the
        // account holds two notes, one with each text.
        Assert.False(b.Sync().HasError);
        Assert.Contains("one", conflict.OriginalContent);
        Assert.Contains("from a", conflict.RemoteContent);

        a.Sync();
        var contents = a.Notes.Select(n => n.NoteContent).ToList();
        Assert.Equal(2, contents.Count);
        Assert.Single(contents, c => c.Contains("from a"));
        Assert.Single(contents, c => c.Contains("from b"));
    }

    [Fact]
    public void SingleNoteIsUploadedAndDownloadedAlone()
    {
        var a = SignedIn("a");
        AddTextNote(a, "Single", "v1");
        a.Sync();
        var b = SignedIn("b");

        var note = a.Notes.Single();
        note.UpdateContent(this, "<en-note>v2</en-note>", false, true);
        // SyncUploadSingleNote sends just this note and clears its Modified flag.
        a.SyncUploadSingleNote(note);
        Assert.False(note.Modified);

        var other = b.Notes.Single();
        // Device b fetches only this note, and its content becomes v2 without a full sync.
        b.SyncDownloadSingleNote(other);
        Assert.Contains("v2", other.NoteContent);
    }

    [Fact]
    public void CancelledSyncStopsUploadingAndFullSyncsNextTime()
    {
        var a = SignedIn("a");
        AddTextNote(a, "One", "1");
        AddTextNote(a, "Two", "2");
        // The callback cancels on its first call, so the sync stops with one of the two added
        // notes still marked Added.
        a.SyncCallback += (progress, state, info) => a.CancelSync();
        a.Sync();

        Assert.True(a.IsCancelled);
        Assert.Single(a.Notes, n => n.Added);
        // The cancelled sync leaves LastSyncTime in Sync.xml at 0, so the next sync starts from
        // nothing.
        Assert.Equal("0", (string)XDocument.Load(Path.Combine(a.CacheDir, "Sync.xml")).Root.Attribute("LastSyncTime"));
    }

    [Fact]
    public void OfflineEditsReachTheServiceAtTheNextSync()
    {
        var a = SignedIn("a");
        var tag = a.AddNewTag("todo");
        var temp = a.AddNewNotebook("Temp", false);
        var keep = AddTextNote(a, "Keep", "keep", temp);
        keep.AddTag(tag.CacheGuid);
        // A note added and deleted before any sync is never uploaded.
        a.DeleteNote(this, AddTextNote(a, "Drop", "never uploaded"));
        var scratch = a.AddNewNotebook("Scratch", false);
        AddTextNote(a, "Scratch note", "x", scratch);
        // Deleting a notebook that was never synced takes its note with it; b later shows Keep as
        // its only active note.
        a.DeleteNotebook(this, scratch);
        var trash = AddTextNote(a, "Trash", "x");
        a.Sync();

        // Trash was uploaded before this delete, so b still receives it, but marked inactive
        // rather than removed.
        a.DeleteNote(this, trash);
        keep.UpdateContent(this, "<en-note>edited</en-note>", false, true);
        a.Sync();
        var b = SignedIn("b");
        var active = b.Notes.Where(n => n.IsActive).ToList();
        Assert.Equal("Keep", active.Single().Title);
        Assert.Contains("edited", active.Single().NoteContent);
        Assert.Equal("Temp", b.NotebookFromGuid(active.Single().NotebookCacheGuid).Notebook.Name);
        Assert.Equal("todo", b.TagFromGuid(active.Single().TagsCacheGuid.Single()).Tag.Name);

        // ActivateNote restores the deleted note, and after a and b both sync, b shows it active
        // again.
        a.ActivateNote(this, trash);
        a.Sync();
        b.Sync();
        Assert.True(b.Notes.Single(n => n.Title == "Trash").IsActive);
    }

    [Fact]
    public void NotebookIsSharedListedAndUnshared()
    {
        var a = SignedIn("a");
        var team = a.AddNewNotebook("Team", false);
        // The address is checked: a value that is not an e-mail address is refused, and the error
        // names SharedNotebook.email.
        var bad = Assert.Throws<EDAMUserException>(() => a.ShareNotebook(team, "not-an-address", true, false));
        Assert.Equal("SharedNotebook.email", bad.Parameter);

        string key = a.ShareNotebook(team, "bob@example.com", true, false);
        var share = a.ListSharedNotebooks().Single();
        Assert.Equal(key, share.ShareKey);
        // SharedNotebookFromNotebook finds the same share starting from the notebook.
        Assert.Equal(share.Id, a.SharedNotebookFromNotebook(team).Single().Id);

        a.ExpungeSharedNotebook(share.Id);
        Assert.Empty(a.ListSharedNotebooks());
        // After ExpungeSharedNotebook the old key no longer signs in, and the service reports the
        // share id as not found.
        var gone = Assert.Throws<EDAMNotFoundException>(() => NewCache("guest").AuthenticateToSharedNotebook(key, null));
        Assert.Equal("SharedNotebook.id", gone.Identifier);
    }

    [Fact]
    public void NoteIsEmailedWithItsAttachment()
    {
        var a = SignedIn("a");
        var resource = EvernoteUtility.ResourceFromData(Png, "board.png");
        var note = EvernoteUtility.NoteFromContentAndResource("Invitation", "<p>Join my board</p>", resource, "test");
        // EmailNote raises the account's SentEmailCount and writes the message as an .eml file
        // somewhere under Root, which the test reads back.
        a.EmailNote(new List<string> { "bob@example.com" }, null, "Board", "Hello", note);

        Assert.Equal(1, a.GetUser().Attributes.SentEmailCount);
        string mail = File.ReadAllText(Directory.GetFiles(Root, "*.eml", SearchOption.AllDirectories).Single());
        Assert.Contains("To: bob@example.com", mail);
        // The attachment keeps the name given to ResourceFromData in its headers.
        Assert.Contains("filename=\"board.png\"", mail);
    }

    [Fact]
    public void NotesAreFoundAndSavedSearchesFollowThem()
    {
        var a = SignedIn("a");
        AddTextNote(a, "Groceries", "milk and bread");
        AddTextNote(a, "Work", "report due");
        a.Sync();
        var found = a.FindNotes("milk", 0);
        Assert.Equal("Groceries", found.Notes.Single().Title);

        // CreateSearch runs the query at once: intitle:groc* matches titles beginning with groc,
        // and so far only Groceries does.
        var search = a.CreateSearch("Shopping", "intitle:groc*");
        Assert.Equal(found.Notes.Single().CacheGuid, search.SearchResult.Single());
        AddTextNote(a, "Grocery list", "eggs");
        a.Sync();
        // After a second matching note is synced, UpdateSearchResult returns true and the result
        // grows to two.
        Assert.True(search.UpdateSearchResult());
        Assert.Equal(2, search.SearchResult.Count);
    }

    [Fact]
    public void EditedCopyOfAnAttachmentIsUploadedAtTheNextSync()
    {
        var a = SignedIn("a");
        string file = Path.Combine(Root, "doc.txt");
        File.WriteAllText(file, "first");
        var note = a.AddNote(this, EvernoteUtility.NoteFromFile(a, file, "test"), a.DefaultNotebook.CacheGuid);
        a.Sync();

        // GetOrCreateCopyPath gives a file path the test can edit in place of the cached
        // attachment.
        string copy = note.FirstResource.GetOrCreateCopyPath();
        File.WriteAllText(copy, "second version");
        // The copy's write time is moved a minute ahead, so it counts as changed at the next sync.
        File.SetLastWriteTimeUtc(copy, DateTime.UtcNow.AddMinutes(1));
        Assert.False(a.Sync().HasError);
        string html = File.ReadAllText(note.HtmlPath);
        // The link target is the text between href=" and the next quote, and it is taken relative
        // to the HTML file's folder; the +6 skips the six characters of href=".
        string link = html.Substring(html.IndexOf("href=\"") + 6).Split('"')[0];
        Assert.Equal("second version", File.ReadAllText(Path.Combine(Path.GetDirectoryName(note.HtmlPath), link)));

        var b = SignedIn("b");
        var resource = b.Notes.Single().FirstResource;
        // The second device downloads the new text, which shows the upload replaced the
        // attachment's data.
        Assert.Equal("second version", File.ReadAllText(resource.GetFullPath()));

        // An attachment that has no file name is copied under its cache file's name.
        resource.Resource.Attributes.FileName = null;
        Assert.Equal("second version", File.ReadAllText(resource.GetOrCreateCopyPath()));
    }

    [Fact]
    public void EntityNamesKeepTheirCase()
    {
        // Entity names are case-sensitive: &Agrave; and &agrave; give 192 and 224, and &larr; and
        // &lArr; give 8592 and 8656.
        Assert.Equal("&#192;&#224;&#8592;&#8656;",
            CharacterEntityReference.ResolveCharacterEntityReferences("&Agrave;&agrave;&larr;&lArr;"));
    }
}
