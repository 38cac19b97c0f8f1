/*
 * Implements the mshtml interfaces that IxteTo uses on top of a parse of XHTML, and answers web
 * requests for one URL prefix in process. FakeDocument parses its body into a FakeElement tree,
 * with FakeText for non-element nodes and FakeAttr for attributes. The whole tree shares the
 * document, whose url resolves relative attribute values. Frames and the selection are a list and
 * fields that the tests fill in. FakeWeb, once registered for its prefix, answers each request
 * with the URL's path and query as the body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Xml;
using mshtml;

// A small IE DOM for IxteTo's tests, made from XHTML through the mshtml interfaces.

class FakeNodes : List<object>, IHTMLAttributeCollection, IHTMLDOMChildrenCollection
{
    /// <summary>
    /// One list serves as both the attribute and the child collection, and both interface
    /// enumerators hand back the list's own.
    /// </summary>
    IEnumerator IHTMLAttributeCollection.GetEnumerator() { return GetEnumerator(); }
    IEnumerator IHTMLDOMChildrenCollection.GetEnumerator() { return GetEnumerator(); }
}

class FakeAttr : IHTMLDOMAttribute
{
    public string nodeName { get; set; }
    public object nodeValue { get; set; }
    public bool specified { get; set; }
}

class FakeText : IHTMLDOMNode
{
    public FakeText(string text) { nodeValue = text; }
    /// <summary>
    /// Type 3 is a DOM text node; every non-element XML node, comments included, becomes one of
    /// these holding its Value.
    /// </summary>
    public int nodeType { get { return 3; } }
    /// <summary>
    /// Each read returns a new empty list, so a text node never reports children.
    /// </summary>
    public object childNodes { get { return new FakeNodes(); } }
    public object attributes { get { return null; } }
    public object nodeValue { get; private set; }
}

class FakeStyle : IHTMLStyle
{
    public string cssText { get; set; }
}

class FakeElement : IHTMLElement, IHTMLDOMNode
{
    private FakeDocument _doc;
    private FakeNodes _attrs = new FakeNodes();
    private FakeNodes _children = new FakeNodes();

    /// <summary>
    /// Tag names are upper-cased, so Find and callers compare against names such as IMG.
    /// </summary>
    public FakeElement(string tag, FakeDocument doc) { tagName = tag.ToUpper(); _doc = doc; }

    /// <summary>
    /// Builds an element and its subtree from an XML element, as IE parses markup.
    /// </summary>
    public static FakeElement Build(XmlElement x, FakeDocument doc, FakeElement parent)
    {
        // Attributes keep their XML names and are all marked as specified.
        var e = new FakeElement(x.Name, doc) { parentElement = parent };
        foreach (XmlAttribute a in x.Attributes)
        {
            e._attrs.Add(new FakeAttr { nodeName = a.Name, nodeValue = a.Value, specified = true });
        }
        e.AddChildren(x);
        return e;
    }

    private void AddChildren(XmlElement x)
    {
        foreach (XmlNode n in x.ChildNodes)
        {
            // Child elements are built recursively with this element as their parent.
            _children.Add(n is XmlElement ? (object)Build((XmlElement)n, _doc, this) : new FakeText(n.Value));
        }
    }

    public FakeElement Find(string tag)
    {
        foreach (object n in _children)
        {
            var e = n as FakeElement;
            // The search is depth-first: a child is checked, then its subtree, before the next
            // sibling, and the first match is returned.
            var found = e == null ? null : e.tagName == tag ? e : e.Find(tag);
            if (found != null) return found;
        }
        return null;
    }

    public object getAttribute(string name, int flags)
    {
        foreach (FakeAttr a in _attrs)
        {
            // Attribute names match without regard to case, as in HTML.
            if (string.Compare(a.nodeName, name, true) == 0)
            {
                // Flag 4 gives the URL resolved against the document, as IE does.
                return flags == 4 ? new Uri(new Uri(_doc.url), (string)a.nodeValue).ToString() : a.nodeValue;
            }
        }
        // A missing attribute gives null whatever the flags.
        return null;
    }
    public string tagName { get; private set; }
    public IHTMLElement parentElement { get; private set; }
    /// <summary>
    /// Each read builds a new style object from the style attribute; without that attribute,
    /// cssText is null.
    /// </summary>
    public IHTMLStyle style { get { return new FakeStyle { cssText = (string)getAttribute("style", 2) }; } }
    public object document { get { return _doc; } }
    public string innerHTML
    {
        set
        {
            var x = new XmlDocument();
            // The value is wrapped in one root so that a fragment with several top-level nodes
            // parses; the old children are cleared only after a successful parse, so bad markup
            // throws and leaves them in place.
            x.LoadXml("<x>" + value + "</x>");
            _children.Clear();
            AddChildren(x.DocumentElement);
        }
    }
    /// <summary>
    /// Only the opening tag, with no attributes or content.
    /// </summary>
    public string outerHTML { get { return "<" + tagName + ">"; } }
    public int nodeType { get { return 1; } }
    public object childNodes { get { return _children; } }
    public object attributes { get { return _attrs; } }
    public object nodeValue { get { return null; } }
}

class FakeSelection : IHTMLSelectionObject, IHTMLTxtRange
{
    public FakeElement Parent;
    /// <summary>
    /// There is no selection until a test sets a type such as Text.
    /// </summary>
    public string type { get; set; } = "None";
    /// <summary>
    /// The selection is its own range, so the htmlText and Parent a test sets are exactly what the
    /// range reports.
    /// </summary>
    public object createRange() { return this; }
    public string htmlText { get; set; }
    public IHTMLElement parentElement() { return Parent; }
}

class FakeWindow : IHTMLWindow2
{
    public IHTMLDocument2 document { get; set; }
}

class FakeFrames : List<FakeWindow>, IHTMLFramesCollection2
{
    /// <summary>
    /// The index arrives boxed and must hold an int.
    /// </summary>
    public object item(ref object index) { return this[(int)index]; }
    public int length { get { return Count; } }
}

class FakeDocument : IHTMLDocument2, IHTMLDocument3, IPersistFile
{
    public FakeDocument(string url, string title, string xhtmlBody)
    {
        this.url = url;
        this.title = title;
        var x = new XmlDocument();
        x.LoadXml(xhtmlBody);
        // The XHTML root element becomes Body, with no parent.
        Body = FakeElement.Build(x.DocumentElement, this, null);
    }
    public FakeElement Body;
    public FakeFrames Frames = new FakeFrames();
    public FakeSelection Selection = new FakeSelection();

    public IHTMLElement body { get { return Body; } }
    public string title { get; private set; }
    public IHTMLSelectionObject selection { get { return Selection; } }
    public IHTMLFramesCollection2 frames { get { return Frames; } }
    public string url { get; private set; }
    public IHTMLElement createElement(string tag) { return new FakeElement(tag, this); }
    /// <summary>
    /// A fragment is an empty document with the same URL, so relative URLs inside it resolve the
    /// same way.
    /// </summary>
    public IHTMLDocument2 createDocumentFragment() { return new FakeDocument(url, "", "<BODY/>"); }

    /// <summary>
    /// Only the title is written inside HTML tags, which is enough to show that a file was saved.
    /// </summary>
    public void Save(string fileName, bool remember) { File.WriteAllText(fileName, "<HTML>" + title + "</HTML>"); }
    public void GetClassID(out Guid id) { id = Guid.Empty; }
    public int IsDirty() { return 1; }
    public void Load(string fileName, int mode) { }
    public void SaveCompleted(string fileName) { }
    public void GetCurFile(out string fileName) { fileName = null; }
}

/// <summary>
/// Serves "http://ixteto.test/..." in-process: the body of each answer is the URL's path and query.
/// </summary>
class FakeWeb : WebRequest, IWebRequestCreate
{
    private Uri _uri;
    /// <summary>
    /// The registration holds for the whole process, so every WebRequest.Create for this prefix
    /// goes to a FakeWeb.
    /// </summary>
    public static void Register() { WebRequest.RegisterPrefix("http://ixteto.test/", new FakeWeb()); }
    /// <summary>
    /// The registered instance only acts as a factory; each request gets a new object that holds
    /// its URI.
    /// </summary>
    public WebRequest Create(Uri uri) { return new FakeWeb { _uri = uri }; }
    public override Uri RequestUri { get { return _uri; } }
    public override WebResponse GetResponse() { return new Response { Uri = _uri }; }

    class Response : WebResponse
    {
        public Uri Uri;
        public override Uri ResponseUri { get { return Uri; } }
        public override Stream GetResponseStream() { return new MemoryStream(Encoding.ASCII.GetBytes(Uri.PathAndQuery)); }
        public override void Close() { }
    }
}
