/*
 * Seven static classes each hold one XmlSerializer for a single type in a static readonly field
 * and return it from GetSerializer. The field is set at the latest when the class is first used,
 * so each serializer is built once per process and every caller gets that same instance.
 */
using System.Xml.Serialization;

using Evernote.EDAM.Type;
using Evernote.EDAM.UserStore;

namespace EvernoteLib.Serializer
{
    // One XmlSerializer per cached type, built once: the cache files (Notebooks.xml, Notes.xml...)
    // and the sign-in files (Auth.xml, SharedNotebook.xml) are written and read with them.

    static class NotebookSerializer
    {
        /// <summary>
        /// GetSerializer hands back this same instance on every call, so callers must not dispose
        /// or replace it.
        /// </summary>
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(NotebookCache));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }

    static class NoteSerializer
    {
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(NoteCache));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }

    static class ResourceSerializer
    {
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ResourceCache));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }

    static class TagSerializer
    {
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(TagCache));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }

    static class SavedSearchSerializer
    {
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(SavedSearchCache));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }

    static class SharedNotebookSerializer
    {
        /// <summary>
        /// SharedNotebook and AuthenticationResult come from the imported service namespaces, not
        /// from the cache classes, so they are written as defined there.
        /// </summary>
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(SharedNotebook));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }

    static class AuthenticationResultSerializer
    {
        static readonly XmlSerializer _serializer = new XmlSerializer(typeof(AuthenticationResult));
        public static XmlSerializer GetSerializer() { return _serializer; }
    }
}
