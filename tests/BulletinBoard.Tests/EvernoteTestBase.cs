extern alias EvernoteLib;
using System;
using System.IO;
using EvernoteLib::EvernoteLib;
using Evernote.StandIn;
using Xunit;

[CollectionDefinition("EvernoteService", DisableParallelization = true)]
public class EvernoteServiceCollection { }

/// <summary>
/// Shared setup of the Evernote tests: the stand-in service and every cache live in a fresh
/// temporary folder. A cache name is a folder, so two caches of one name are one device started
/// twice, and two names are two devices of the same account.
/// </summary>
[Collection("EvernoteService")]
public abstract class EvernoteTestBase : IDisposable
{
    protected static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    protected readonly string Root = Path.Combine(Path.GetTempPath(), "evernote-tests-" + Guid.NewGuid().ToString("N"));

    protected EvernoteTestBase()
    {
        Service.Folder = Path.Combine(Root, "service");
    }

    public void Dispose()
    {
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    protected EvernoteCache NewCache(string name)
    {
        return new EvernoteCache(Path.Combine(Root, name), true);
    }

    /// <summary>
    /// A device signed in as alice, fully synced, with the note contents downloaded.
    /// </summary>
    protected EvernoteCache SignedIn(string name)
    {
        var cache = NewCache(name);
        cache.Authenticate("alice", "secret");
        cache.SyncFull();
        cache.DownloadNoteContents();
        return cache;
    }

    protected NoteCache AddTextNote(EvernoteCache cache, string title, string text, NotebookCache notebook = null)
    {
        var note = EvernoteUtility.NewNote(title, text, false, "test");
        return cache.AddNote(this, note, (notebook ?? cache.DefaultNotebook).CacheGuid);
    }
}
