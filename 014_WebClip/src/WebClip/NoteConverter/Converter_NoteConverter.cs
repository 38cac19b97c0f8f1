/*
 * Turns a clipped web page held as an XmlDocument into an Evernote note. CreateNote finds the
 * page's BODY or FRAMESET, and ContentDocument rebuilds it as an en-note document that carries a
 * DTD doctype. ResolveByDtd and then ResolveLinks edit that document in place, and the note takes
 * the en-note markup together with the image resources gathered during conversion. ContentDocument
 * copies elements with lowercased names, turns frames and framesets into table rows, cells or
 * inline content, and swaps images stored beside the clip for en-media markup. ResolveByDtd
 * repairs one reported error at a time and revalidates from the start until the DTD reports none,
 * while ResolveLinks strips src and href values that are not absolute http, https or file
 * addresses.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace WebClip.NoteConverter
{
    class Converter
    {
        /// <summary>
        /// Both resolve steps edit cd's document in place, and xDataNode is the en-note element
        /// inside that document, so their removals show in the OuterXml taken afterwards. Any
        /// failed step throws instead of returning a partial note; the note's resources are the
        /// images ContentDocument read from disk while converting.
        /// </summary>
        public static Evernote.EDAM.Type.Note CreateNote(XmlDocument srcXml, string title, string url, string source)
        {
            // Convert HTML to Evernote DTD Format (ENML)
            ContentDocument cd = new ContentDocument();
            XmlNode xDataNode = null;
            XmlNode bodyNode = GetBodyNode(srcXml);

            if (bodyNode == null)
            {
                throw new Exception("Could not find BODY or FRAMESET tab at webclipped XmlDocument");
            }

            try
            {
                xDataNode = cd.CreateData(bodyNode);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Validate and Resolve by Dtd 
            if (!ResolveByDtd.Validation(cd._ContentDataDocumnet))
            {
                throw new Exception("Failed to Resolve webclipped data by DTD.");
            }

            // Resolve href and src in <a>,<img> with Accurate link
            if (!ResolveLinks.Validation(cd._ContentDataDocumnet))
            {
                throw new Exception("Failed to Resolve href and src value.");
            }

            string enml = xDataNode.OuterXml;
            Evernote.EDAM.Type.Note newNote = EvernoteLib.EvernoteUtility.NewNote(title, enml, true, source);

            newNote.Attributes.SourceURL = url;
            newNote.Resources = cd.Resources;
            return newNote;
        }

        

        /// <summary>
        /// Checks every direct child for BODY or FRAMESET, ignoring case, before descending, then
        /// searches each child's subtree in order and returns the first hit. For a document whose
        /// only child is &lt;html&gt;&lt;head/&gt;&lt;body/&gt;&lt;/html&gt;, the first pass finds
        /// nothing, the recursion into html finds body among its children, and that node is
        /// returned. srcNode itself is never tested, and null means no match at any depth.
        /// </summary>
        public static XmlNode GetBodyNode(XmlNode srcNode)
        {
            foreach (XmlNode xNode in srcNode.ChildNodes)
            {
                if ((String.Compare(xNode.Name, "BODY", true) == 0) || (String.Compare(xNode.Name, "FRAMESET", true) == 0))
                {
                    return xNode;
                }
            }

            foreach (XmlNode xNode in srcNode.ChildNodes)
            {
                XmlNode node = GetBodyNode(xNode);
                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The scheme and attribute lists are public, mutable and static, so a change made to either
    /// affects every later check. Attribute names are lowercased before lookup, so HREF and Src are
    /// matched too.
    /// </summary>
    class ResolveLinks
    {
        public static List<string> ValidURLSchemes = new List<string>{"http", "https", "file"};
        public static List<string> LinkAttributes  = new List<string>{"src", "href"};

        /// <summary>
        /// Any exception is logged and reported as false, but attributes removed before it was
        /// thrown stay removed.
        /// </summary>
        public static bool Validation(XmlDocument xmlDoc)
        {
            try
            {
                Check(xmlDoc);

                return true;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                return false;
            }
        }

        static void Check(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.HasChildNodes)
                {
                    Check(node);
                }

                XmlAttributeCollection xAttrs = node.Attributes;
                // Bad attributes are gathered first and removed only after the loop, so the
                // attribute collection is not changed while it is being enumerated.
                List<XmlAttribute> invalidLinkList = new List<XmlAttribute>();

                if (xAttrs != null)
                {
                    foreach (XmlAttribute attr in xAttrs)
                    {
                        if (LinkAttributes.Contains(attr.Name.ToLower()))
                        {
                            try
                            {
                                MyDebug.WriteLine("Check linkattr({0})[{1}]", attr.Name, attr.Value);

                                Uri newUri = new Uri(attr.Value);

                                if (!ValidURLSchemes.Contains(newUri.Scheme.ToLower()))
                                {
                                    MyDebug.WriteLine("Add InvalidLinkList({0})[{1}]", attr.Name, attr.Value);
                                    invalidLinkList.Add(attr);
                                }
                            }
                            catch (UriFormatException)
                            {
                                MyDebug.WriteLine("Add InvalidLinkList({0})[{1}]", attr.Name, attr.Value);
                                invalidLinkList.Add(attr);
                            }
                        }
                    }
                }

                // Only element nodes carry attributes, so a node with entries in this list can be
                // cast to XmlElement. Removal goes by the attribute's full name.
                if (invalidLinkList.Count != 0)
                {
                    foreach (XmlAttribute invalidAttr in invalidLinkList)
                    {
                        MyDebug.WriteLine("Remove attribute({0})", invalidAttr.Name);
                        ((XmlElement)node).RemoveAttribute(invalidAttr.Name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// All state is static and shared between Validation, the reader callback and the repair
    /// methods, so only one validation can run at a time. The callback fills the error fields, and
    /// Validation reads them after each Read.
    /// </summary>
    class ResolveByDtd
    {
        static bool _isInvalid = false;
        static List<string> _invalidAttrNameList = new List<string>();
        static XmlDocument _xmldoc;
        static string _invalidElementName;

        /// <summary>
        /// Validation rereads the whole document after every repair. If &lt;x&gt; is an element the
        /// DTD does not declare, the Read that meets it raises the callback, which records "x".
        /// ResolveElement then unwraps every &lt;x&gt; in the document, the document is saved and
        /// read again from the top, and the loop ends with true only after a full pass that raises
        /// no error.
        /// </summary>
        public static bool Validation(XmlDocument xmlDoc)
        {
            try
            {
                _xmldoc = xmlDoc;

                // Reads the document from its saved form, so the DOCTYPE that Init added is what
                // drives validation.
                Stream stream = new MemoryStream();
                _xmldoc.Save(stream);

                stream.Seek(0, SeekOrigin.Begin);

                XmlReaderSettings setting = new XmlReaderSettings();
                setting.ValidationType = ValidationType.DTD;
                // Allows the DOCTYPE to be processed, and the EnmlDtdResolver set here is the
                // XmlResolver the reader uses to fetch the DTD it names.
                setting.ProhibitDtd = false;
                setting.XmlResolver = new EnmlDtdResolver();

                setting.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationCallBack);

                XmlReader xmlReader = XmlReader.Create(stream, setting);

                xmlReader.MoveToContent();
                // The validation callback runs synchronously inside Read, so _isInvalid already
                // shows any error for the node just read.
                while (xmlReader.Read())
                {
                    if (_isInvalid)
                    {
                        xmlReader.Close();
                        stream.Dispose();
                        // An error on text or another node names no element to mend, and reading
                        // again would only meet it again.
                        if (_invalidElementName == "" || !Resolve())
                        {
                            _isInvalid = false;
                            return false;
                        }
                        // Restarts from the first node because the repair may have moved or
                        // removed nodes anywhere in the document, which makes the old reader's
                        // position meaningless.
                        stream = new MemoryStream();
                        _xmldoc.Save(stream);
                        stream.Seek(0, SeekOrigin.Begin);
                        xmlReader = XmlReader.Create(stream, setting);
                        xmlReader.MoveToContent();
                    }

                    // The error fields are cleared after every Read, so each recorded error is
                    // repaired only once and one node's error cannot carry over to the next node.
                    _invalidAttrNameList.Clear();
                    _invalidElementName = "";
                    _isInvalid = false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                return false;
            }
        }

        /// <summary>
        /// The sender is the validating reader, so its current node shows what failed. An element
        /// error records the element's name. An attribute error also adds the attribute's name to
        /// the list, so several bad attributes reported for one element are all removed in a single
        /// repair.
        /// </summary>
        static void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            try
            {
                XmlReader xmlReader = (XmlReader)sender;
                _isInvalid = true;

                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    _invalidElementName = xmlReader.Name;
                }
                else if (xmlReader.NodeType == XmlNodeType.Attribute)
                {
                    string invalidAttrName = xmlReader.Name;

                    _invalidAttrNameList.Add(invalidAttrName);

                    // Steps to the owning element to read its name, then back to the attribute so
                    // the reader is left where validation had it.
                    xmlReader.MoveToElement();
                    _invalidElementName = xmlReader.Name;
                    xmlReader.MoveToAttribute(invalidAttrName);
                }
                else
                {
                    // _isInvalid is still set here, so Validation stops and returns false for this
                    // error.
                    MyDebug.WriteLine("\tValidation error(Cannot Handle):{0}", args.Message);
                }
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
            }
        }

        /// <summary>
        /// Unwraps every element with the recorded name, one at a time in document order, and
        /// requeries the document each time. For &lt;p&gt;&lt;x&gt;hi&lt;/x&gt;&lt;/p&gt; the
        /// result is &lt;p&gt;hi&lt;/p&gt;. With
        /// &lt;p&gt;&lt;x&gt;&lt;!--c--&gt;&lt;/x&gt;&lt;/p&gt;, the comment is discarded, p is
        /// left empty and is removed as well.
        /// </summary>
        static bool ResolveElement()
        {
            try
            {
                while (_xmldoc.GetElementsByTagName(_invalidElementName).Count != 0)
                {
                    XmlNode errorNode = _xmldoc.GetElementsByTagName(_invalidElementName).Item(0);
                    XmlNode errorNodeNextSibling = errorNode.NextSibling;
                    XmlNode errorNodeParentNode = errorNode.ParentNode;

                    errorNodeParentNode.RemoveChild(errorNode);

                    // InsertBefore moves each kept child out of errorNode, and other children are
                    // removed, so the loop always shrinks errorNode and ends. A null next sibling
                    // makes InsertBefore append at the end of the parent.
                    while (errorNode.HasChildNodes)
                    {
                        XmlNode childNode = errorNode.ChildNodes.Item(0);
                        if (childNode.NodeType == XmlNodeType.Element || childNode.NodeType == XmlNodeType.Text)
                        {
                            errorNodeParentNode.InsertBefore(childNode, errorNodeNextSibling);
                        }
                        else
                        {
                            errorNode.RemoveChild(childNode);
                        }
                    }

                    // Only the direct parent is removed when it ends up empty; emptiness is not
                    // checked any further up the tree.
                    if (!errorNodeParentNode.HasChildNodes)
                    {
                        MyDebug.WriteLine("Remove node({0})", errorNodeParentNode.Name);
                        errorNodeParentNode.ParentNode.RemoveChild(errorNodeParentNode);
                    }
                }
                MyDebug.WriteLine("\tResolved error({0})", _invalidElementName);
                return true;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Strips the listed attributes from every element with that name, not only the one the
        /// reader flagged, so one error report cleans all copies at once.
        /// </summary>
        static bool ResolveAttribute()
        {
            try
            {
                foreach (XmlNode node in _xmldoc.GetElementsByTagName(_invalidElementName))
                {
                    XmlElement eachElement = (XmlElement)node;

                    if (node.Attributes.Count != 0)
                    {
                        foreach (string attr in _invalidAttrNameList)
                        {
                            if (eachElement.HasAttribute(attr))
                            {
                                eachElement.RemoveAttribute(attr);
                                MyDebug.WriteLine("\tResolved attribute error({0}:{1})", _invalidElementName, attr);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                return false;
            }
        }

        /// <summary>
        /// An empty attribute list means the error was on the element itself, so the whole element
        /// is unwrapped; otherwise only the attributes go.
        /// </summary>
        private static bool Resolve()
        {
            if (_invalidAttrNameList.Count == 0)
            {
                return ResolveElement();
            }
            else
            {
                return ResolveAttribute();
            }
        }
    }

    /// <summary>
    /// Each instance builds one en-note document. Resources and DownloadedFiles fill up while
    /// CreateData runs, and the resolve classes edit _ContentDataDocumnet afterwards.
    /// </summary>
    class ContentDocument
    {
        #region ConstString
        /// <summary>
        /// The DTD file name is resolved next to the executable in Init, and the network address is
        /// used only when that fails.
        /// </summary>
        const string EN_DTD_LOCAL = "enml2.dtd";
        const string EN_DTD = "http://xml.evernote.com/pub/enml2.dtd";
        public const string BODY_TAG = "BODY";
        public const string FRAME_TAG = "FRAME";
        public const string IFRAME_TAG = "IFRAME";
        public const string FRAMESET_TAG = "FRAMESET";
        public const string IMG_TAG = "IMG";

        public const string COLS_ATTR = "cols";
        public const string SRC_ATTR = "src";
        public const string TITLE_ATTR = "title";
        public const string EN_NOTE_TAG = "en-note";
        public const string EN_TR_TAG = "tr";
        public const string EN_TD_TAG = "td";
        public const string EN_TABLE_TAG = "table";
        public const string EN_BORDER_ATTR = "border";
        public const string EN_BORDER_VALUE = "2";
        public const string EN_COL_TAG = "col";
        /// <summary>
        /// FileNameLengthCheck cuts a file name to this many characters, not counting its
        /// extension.
        /// </summary>
        public const int MAX_FILENAME_LENGTH = 10;
        #endregion

        #region Member Parameter
        [DllImport("urlmon.dll")]
        static extern int URLDownloadToFile(IntPtr pcaller, string url, string filename, uint reserved, IntPtr pcallbackfunc);

        public XmlDocument _ContentDataDocumnet { get; private set; }
        /// <summary>
        /// Holds each image read from disk, in the order it was first met.
        /// </summary>
        public List<Evernote.EDAM.Type.Resource> Resources = new List<Evernote.EDAM.Type.Resource>();
        /// <summary>
        /// Keyed by the raw src string, not the resolved path, so "a.png" and "./a.png" count as
        /// two different files.
        /// </summary>
        public Dictionary<string, Evernote.EDAM.Type.Resource> DownloadedFiles 
            = new Dictionary<string, Evernote.EDAM.Type.Resource>();
        public int ResourcesNum { get; private set; }

        /// <summary>
        /// The folder of the clipped page. Images and frame files are read only from inside it, and
        /// when it is null nothing is read.
        /// </summary>
        private string _baseDirectory;

        #endregion

        #region Main Method
        public ContentDocument()
        {
            _ContentDataDocumnet = new XmlDocument();
        }

        /// <summary>
        /// Init appends the declaration and doctype to the document, so an instance supports only
        /// one CreateData call. The returned node is the en-note element now in the document.
        /// </summary>
        public XmlNode CreateData(XmlNode srcNode)
        {
            Init();

            _baseDirectory = String.IsNullOrEmpty(srcNode.BaseURI)
                ? null
                : Path.GetDirectoryName(new Uri(srcNode.BaseURI).LocalPath);

            XmlNode xEnNote = _ContentDataDocumnet.CreateElement(EN_NOTE_TAG);

            if (isFrameSet(srcNode)) // set xml option at FrameSet's Node, convert Node in ConvertFrameSet
            {
                ConvertFrameSet(srcNode, ref xEnNote);
            }
            else if (isBody(srcNode)) // convert Node in ConvertBodyNode
            {
                ConvertBodyNode(srcNode, ref xEnNote);
            }
            else
            {
                throw new Exception("Could not found BODY or FRAMESET tag.");
            }


            // Appended last so the root element follows the declaration and doctype that Init
            // added.
            return _ContentDataDocumnet.AppendChild(xEnNote);
        }
        #endregion

        #region CheckTypeOfNode Method

        private bool isBody(XmlNode xmlNode)
        {
            if (String.Compare(xmlNode.Name, BODY_TAG, true) == 0)
            {
                return true;
            }
            return false;
        }

        private bool isFrame(XmlNode xmlNode)
        {
            if (String.Compare(xmlNode.Name, FRAME_TAG, true) == 0)
            {
                return true;
            }
            return false;
        }

        private bool isIFrame(XmlNode xmlNode)
        {
            if (String.Compare(xmlNode.Name, IFRAME_TAG, true) == 0)
            {
                return true;
            }
            return false;
        }

        private bool isFrameSet(XmlNode xmlNode)
        {
            if (String.Compare(xmlNode.Name, FRAMESET_TAG, true) == 0)
                return true;
            return false;
        }

        private bool isImg(XmlNode xmlNode)
        {
            if (String.Compare(xmlNode.Name, IMG_TAG, true) == 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Convert Methods
        /// <summary>
        /// A null node is skipped, and a div element with no children is dropped. Text and other
        /// elements are appended as they are. Returns the appended node, or null when nothing was
        /// added or AppendChild threw.
        /// </summary>
        private XmlNode AppendConvertedNode(XmlNode newNode, ref XmlNode dstNode)
        {
            try
            {
                XmlNode appendedNode = null;

                if (newNode != null)
                {
                    // if converted node is Div tag and it has no child node, don't Append child node
                    if (newNode.NodeType != XmlNodeType.Element ||
                        newNode.Name.ToLower() != "div" ||
                        newNode.HasChildNodes == true)
                    {
                        appendedNode = dstNode.AppendChild(newNode);
                    }
                }
                return appendedNode;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
            }
            return null;
        }
        
        /// <summary>
        /// SetAttributeNode replaces any attribute with the same name. Because ConvertAttribute
        /// lowercases names, a source element with both HREF and href ends up with only the one
        /// copied last.
        /// </summary>
        private XmlAttribute AppendConvertedAttribute(XmlAttribute newAttr, ref XmlElement dstElement)
        {
            return dstElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Each child is converted and appended on its own, so an exception in one child is logged
        /// and the remaining children still go through. ConvertFrameSet also uses this to put a
        /// frameset's frames into its table row.
        /// </summary>
        private void ConvertBodyNode(XmlNode srcBodyNode, ref XmlNode dstNode)
        {
            foreach (XmlNode node in srcBodyNode.ChildNodes)
            {
                try
                {
                    XmlNode convertedNode = ConvertNode(node, ref dstNode);
                    AppendConvertedNode(convertedNode, ref dstNode);
                }
                catch (Exception ex) {
                    MyDebug.ExceptionLog(ex);
                }
            }
        }

        private void ConvertAttribute(XmlNode srcNode, ref XmlElement dstElement)
        {
            foreach (XmlAttribute attr in srcNode.Attributes)
            {
                XmlAttribute newAttr = _ContentDataDocumnet.CreateAttribute(attr.Name.ToLower());
                newAttr.Value = attr.Value;
                AppendConvertedAttribute(newAttr, ref dstElement);
            }
        }

        /// <summary>
        /// Frames, framesets and images are checked by name before the generic copy. A FRAMESET
        /// returns null because ConvertFrameSet has already appended its table to dstNode. Any
        /// other element is rebuilt with a lowercased name and copied attributes, and its children
        /// are converted recursively. An exception discards the whole subtree.
        /// </summary>
        private XmlNode ConvertNode(XmlNode srcNode, ref XmlNode dstNode)
        {
            try
            {
                if (isFrame(srcNode) || isIFrame(srcNode))
                {
                    return ConvertFrame(srcNode, ref dstNode);
                }
                if (isFrameSet(srcNode))
                {
                    ConvertFrameSet(srcNode, ref dstNode);
                    return null; // if srcNode is <FRAMESET> in <BODY>
                }
                if (isImg(srcNode))
                {
                    return ConvertResources(srcNode); // if srcNode is <IMG>, in <BODY> or nested
                }

                XmlNode newNode;
                if (srcNode.NodeType == XmlNodeType.Text)
                {
                    newNode = _ContentDataDocumnet.CreateTextNode(srcNode.Value);
                    return newNode;
                }

                XmlElement newElement = _ContentDataDocumnet.CreateElement(srcNode.Name.ToLower());
                XmlNode retNode = newElement;
                ConvertAttribute(srcNode, ref newElement);

                foreach (XmlNode node in srcNode.ChildNodes)
                {
                    XmlNode retnewNode = null;

                    // Below the top level, a FRAMESET is only logged and dropped. Node kinds other
                    // than elements and text, such as comments, are dropped too.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (isFrame(node) || isIFrame(node))
                        {
                            retnewNode = ConvertFrame(node, ref retNode);
                        }
                        else if (isFrameSet(node))
                        {
                            MyDebug.WriteLine("Specified <FRAMESET> as a childnode in <BODY>.");
                        }
                        else
                        {
                            retnewNode = ConvertNode(node, ref retNode);
                        }
                    }
                    else if (node.NodeType == XmlNodeType.Text)
                    {
                        retnewNode = _ContentDataDocumnet.CreateTextNode(node.Value);
                    }
                    else
                    {
                        MyDebug.WriteLine("Specified XmlNodeType is {0}. It is not handled...", node.NodeType.ToString());
                    }

                    AppendConvertedNode(retnewNode, ref retNode);
                }
                return retNode;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                return null;
            }
            
        }

        /// <summary>
        /// Reads only the first src attribute and returns null when there is none, when it points
        /// outside the clip folder, or when loading fails. An IFRAME's content is appended straight
        /// into dstNode and the method returns null. A FRAME's content is built inside a td, which
        /// is returned alone when the frame sits in a FRAMESET and wrapped in a tr otherwise.
        /// </summary>
        private XmlNode ConvertFrame(XmlNode FrameNode, ref XmlNode dstNode)
        {
            try
            {
                XmlNode parentNode = FrameNode.ParentNode;
                XmlNode trNode = _ContentDataDocumnet.CreateElement(EN_TR_TAG);
                XmlNode tdNode = _ContentDataDocumnet.CreateElement(EN_TD_TAG);
                XmlNode retNode = null;

                XmlDocument FrameDocument = new XmlDocument();
                foreach (XmlAttribute attr in FrameNode.Attributes)
                {
                    if (String.Compare(attr.Name, SRC_ATTR, true) == 0)
                    {
                        // A relative src is resolved against the attribute's own base URI, so
                        // frames inside a loaded frame document resolve against that document's
                        // location.
                        Uri baseUri = new Uri(attr.BaseURI);
                        Uri srcUri = new Uri(baseUri, attr.Value);
                        // As with images, only a frame saved inside the clip's folder is read.
                        if (!srcUri.IsFile || !IsInsideBaseDirectory(srcUri.LocalPath))
                        {
                            break;
                        }

                        MyDebug.WriteLine("Load frame document. ({0})", srcUri.ToString());

                        FrameDocument.Load(srcUri.ToString());
                        XmlNode bodyNode = Converter.GetBodyNode(FrameDocument);
                        XmlNode tmpDstNode = null;

                        if (isIFrame(FrameNode))
                        {
                            tmpDstNode = dstNode;
                        }
                        else
                        {
                            tmpDstNode = tdNode;
                        }

                        // Images inside the frame resolve against the frame document's URI, but
                        // they must still lie inside the outer clip's folder.
                        foreach (XmlNode node in bodyNode.ChildNodes)
                        {
                            XmlNode convertedNode = ConvertNode(node, ref tmpDstNode);
                            AppendConvertedNode(convertedNode, ref tmpDstNode);
                        }

                        if (isFrameSet(parentNode))
                        {
                            retNode = tdNode;
                            break;
                        }
                        else if (isIFrame(FrameNode))
                        {
                            retNode = null;
                            break;
                        }
                        else
                        {
                            trNode.AppendChild(tdNode);
                            retNode = trNode;
                            break;
                        }
                    }
                }
                return retNode;
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
            }
            return null;
        }

        /// <summary>
        /// &lt;frameset cols="30%,70%"&gt;&lt;frame src="l.htm"/&gt;&lt;frame
        /// src="r.htm"/&gt;&lt;/frameset&gt; becomes &lt;table border="2"&gt;&lt;col span="2"
        /// width="30%,70%"/&gt;&lt;tr&gt;&lt;td&gt;…&lt;/td&gt;&lt;td&gt;…&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;,
        /// which is then appended to dstNode. Only the first cols attribute is used.
        /// </summary>
        private void ConvertFrameSet(XmlNode FrameSetNode, ref XmlNode dstNode)
        {
            try
            {
                XmlElement tableNode = _ContentDataDocumnet.CreateElement(EN_TABLE_TAG);
                XmlAttribute borderAttribute = _ContentDataDocumnet.CreateAttribute(EN_BORDER_ATTR);
                borderAttribute.Value = EN_BORDER_VALUE;
                AppendConvertedAttribute(borderAttribute, ref tableNode);

                try
                {
                    foreach (XmlAttribute attrFrameSet in FrameSetNode.Attributes)
                    {
                        if (String.Compare(attrFrameSet.Name, COLS_ATTR, true) == 0)
                        {
                            XmlElement newAttr = _ContentDataDocumnet.CreateElement(EN_COL_TAG);
                            // The attribute's name already matched cols, and Split always returns
                            // at least one part, so the count here is at least 1; an empty value
                            // gives span 1.
                            int colSpans = NumOfColSpans(attrFrameSet);
                            if (colSpans > 0)
                            {
                                newAttr.SetAttribute("span", colSpans.ToString());
                                newAttr.SetAttribute("width", attrFrameSet.Value);
                                XmlNode tmpDstNode = tableNode;
                                AppendConvertedNode(newAttr, ref tmpDstNode);
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.ExceptionLog(ex);
                }

                // Every frame goes into this single row. A nested FRAMESET child puts its table
                // straight into the row, without wrapping it in a td.
                XmlNode eachTrNode = _ContentDataDocumnet.CreateElement(EN_TR_TAG);
                {
                    XmlNode node2 = tableNode.AppendChild(eachTrNode);

                    ConvertBodyNode(FrameSetNode, ref node2);

                    AppendConvertedNode(tableNode, ref dstNode);
                }
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
            }

        }

        private string FileNameLengthCheck(string FilePath)
        {
            string retFileName = "";

            string strbuf = new Uri(FilePath).LocalPath;
            string strbuf2 = Path.GetExtension(strbuf);
            string strbuf3 = Path.GetFileNameWithoutExtension(strbuf);

            if (strbuf3.Length > MAX_FILENAME_LENGTH)
            {
                strbuf3 = strbuf3.Remove(MAX_FILENAME_LENGTH);
            }
            retFileName = strbuf3 + strbuf2;
            return retFileName;
        }
        
        /// <summary>
        /// Replaces an IMG with an en-media fragment for a file that lies inside the clip folder,
        /// or returns null so the image is dropped. A missing or empty src also gives null.
        /// </summary>
        private XmlNode ConvertResources(XmlNode imgNode)
        {
            try
            {
                string EmptyPage = "";
                Evernote.EDAM.Type.Resource tmpres = null;
                
                // in <IMG> tag, Specify src as URLString
                if (((XmlElement)imgNode).GetAttributeNode(SRC_ATTR) != null)
                {
                    EmptyPage = ((XmlElement)imgNode).GetAttribute(SRC_ATTR);
                }
                
                if (EmptyPage != "")
                {
                    Uri baseUri = new Uri(imgNode.BaseURI);
                    Uri filePathUri = new Uri(baseUri, EmptyPage);
                    string filePath = filePathUri.LocalPath;
                    bool isAdded = false;

                    // A cache hit reuses the earlier resource and leaves isAdded false, so the
                    // same src is never added to Resources twice.
                    if (DownloadedFiles.ContainsKey(EmptyPage))
                    {
                        DownloadedFiles.TryGetValue(EmptyPage, out tmpres);
                        MyDebug.WriteLine("Already Downloaded {0}", EmptyPage);
                    }
                    else if (File.Exists(filePath) && IsInsideBaseDirectory(filePath))
                    {
                        isAdded = true;
                        tmpres = EvernoteLib.EvernoteUtility.ResourceFromFile(filePath);
                        tmpres.Attributes.SourceURL = "";
                    }
                    // When tmpres is still null at this point, the tmpres.Mime read below throws
                    // into the catch at the latest, so the image yields null.
                    var node = _ContentDataDocumnet.CreateDocumentFragment();

                    string enmedia = EvernoteLib.EvernoteUtility.EnMediaFromResoruce(tmpres);
                    node.InnerXml = enmedia;

                    // Only a resource whose MIME type differs from what the helper returns for an
                    // empty extension is kept. A rejected file is not cached, so a later IMG with
                    // the same src reads the file again.
                    if (tmpres.Mime != EvernoteLib.EvernoteUtility.GetMimeFromExtension(""))
                    {
                        // A title on an enclosing <a> is copied onto the en-media element, which
                        // is the fragment's first child.
                        if (imgNode.ParentNode.Name.ToLower() == "a")
                        {
                            XmlNode parentNode = imgNode.ParentNode;
                            XmlAttribute attr = ((XmlElement)parentNode).GetAttributeNode(TITLE_ATTR);

                            if (attr != null)
                            {
                                XmlElement newNode = (XmlElement)node.FirstChild;
                                newNode.SetAttribute(TITLE_ATTR, attr.Value);
                            }
                        }

                        if (isAdded)
                        {
                            Resources.Add(tmpres);
                            DownloadedFiles.Add(EmptyPage, tmpres);
                        }
                        return node;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Both paths are made full, and a trailing separator is added so that base C:\clips does
        /// not match C:\clips2\a.png. C:\clips\img\a.png passes, while C:\clips\..\other\a.png
        /// normalizes to C:\other\a.png and fails. The comparison ignores case, and an empty base
        /// always fails.
        /// </summary>
        private bool IsInsideBaseDirectory(string filePath)
        {
            if (String.IsNullOrEmpty(_baseDirectory))
            {
                return false;
            }
            string baseDir = Path.GetFullPath(_baseDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Counts comma-separated entries: cols="*,2*,100" gives 3. Returns -1 for an attribute not
        /// named cols.
        /// </summary>
        private static int NumOfColSpans(XmlAttribute attr)
        {
            int retNum = -1;
            if (String.Compare(attr.Name, COLS_ATTR, true) == 0)
            {
                string[] array = attr.Value.Split(',');
                retNum = array.Length;
            }
            return retNum;
        }

        /// <summary>
        /// Builds a doctype with en-note as its root name and dtdPath as its system identifier,
        /// with no public identifier or internal subset.
        /// </summary>
        private XmlDocumentType CreateDTD(string dtdPath)
        {
            return _ContentDataDocumnet.CreateDocumentType(EN_NOTE_TAG, null, dtdPath, null);
        }

        #endregion

        #region XmlInit Method
        /// <summary>
        /// Must run before the en-note element is appended, because the declaration has to come
        /// first and the doctype before the root element. Failing to add the declaration, or to add
        /// either doctype, ends CreateData with an exception.
        /// </summary>
        private void Init()
        {
            try
            {
                XmlDeclaration xml_Declaration = _ContentDataDocumnet.CreateXmlDeclaration("1.0", "UTF-8", null);
                _ContentDataDocumnet.AppendChild(xml_Declaration);
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                throw new Exception("Could not append xml declaration");
            }

            try
            {
                // DTD Save
                string path = Application.ExecutablePath;
                Uri localUri = new Uri(path);
                Uri dtdUri = new Uri(localUri, EN_DTD_LOCAL);
                XmlDocumentType docType = CreateDTD(dtdUri.ToString());

                MyDebug.WriteLine("Created dtd tag", docType.OuterXml);
                _ContentDataDocumnet.AppendChild(docType);
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
                // If building or appending the local doctype throws, the network DTD address is
                // tried instead.
                MyDebug.WriteLine("Could not append local dtd declaration. retry to Network dtd");
                try
                {
                    _ContentDataDocumnet.AppendChild(CreateDTD(EN_DTD));
                }
                catch( Exception ex2 ) {
                    MyDebug.ExceptionLog(ex2);
                    throw new Exception("Could not append dtd declaration.(local file and network file)");
                }
            }
        }
        #endregion

    }
}
