/*
 * Saves an MSHTML page, the user's current selection, or one image as an XML-form HTML file with a
 * folder of downloaded images and frame files, then starts an external program with that file's
 * path and the source URL. IxteTo is the COM entry point: each public call creates a log, sets the
 * output path to FolderPath\clip.html and creates the clip.files folder, chooses what to save, and
 * finally launches the program. HtmlXmlConverter walks the MSHTML DOM recursively and copies
 * elements, attributes and text into an XmlDocument. While doing so it rewrites frame sources
 * through a map and replaces image sources with local copies. Frames are saved first, each by its
 * own recursive pass, so the map is filled before the enclosing page is converted. Logger appends
 * plain-text entries to a log file and swallows its own I/O errors.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using mshtml;
using System.Collections.Generic;
using Microsoft.Win32;
namespace IxteTo
{
    /// <summary>
    /// COM-visible class whose instance fields (_Logger, _outputFilePath, _clippingUrl, _selectObj)
    /// are reset by each public call and then read by the private helpers, so one instance handles
    /// one clip at a time.
    /// </summary>
    [Guid("646CE14C-1437-4ecb-A53C-0B07BE658ED1")]
    [ProgId("MelriNiaCom.IxteTo")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class IxteTo : IIxteTo
    {
        /// <summary>
        /// Name of the registry value that holds the launched program's executable path; the same
        /// string is also the executable's file name.
        /// </summary>
        public const string REG_TOSBULLETNEXE = "AlbeLio.exe";
        public const string ARG_ADD_WEBCLIP = "/webclip";
        /// <summary>
        /// Name of the main output file; its name without extension plus TMP_FOLDER_EXT gives the
        /// contents folder name, e.g. "clip" + ".files" = "clip.files".
        /// </summary>
        public const string TMP_FILE_NAME = "clip.html";
        public const string TMP_FOLDER_EXT = ".files";
        /// <summary>
        /// Opened once when the instance is constructed; if the key is absent this is null, and
        /// LaunchBulletinBoard throws before trying to start anything.
        /// </summary>
        public RegistryKey RegKeyBulletinBoard = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard");
        /// <summary>
        /// Set by hasSelectionArea when it finds a non-empty selection in the page or in any frame;
        /// only read afterwards by ClipPage.
        /// </summary>
        private IHTMLSelectionObject _selectObj = null;
        private string _clippingUrl = "";
        private Logger _Logger;
        private string _outputFilePath = "";

        /// <summary>
        /// Returns false instead of throwing; every failure is logged to clipping.log in
        /// FolderPath. The selection check must run before saving because it is what fills
        /// _selectObj.
        /// </summary>
        public bool ClipPage(object Document, string FolderPath)
        {
            try
            {
                _Logger = new Logger(FolderPath, "clipping.log");
                _outputFilePath = Path.Combine(FolderPath, TMP_FILE_NAME);
                // Kept so that LaunchBulletinBoard can pass the page URL even when only a
                // selection inside a frame is saved.
                _clippingUrl = ((IHTMLDocument2)Document).url;
                bool hasSelect = hasSelectionArea((IHTMLDocument2)Document);
                string ContentsFolder = Path.GetFileNameWithoutExtension(TMP_FILE_NAME) + TMP_FOLDER_EXT;
                // CreateDirectory does nothing if the folder already exists, so repeated clips
                // into one FolderPath reuse clip.files.
                Directory.CreateDirectory(Path.Combine(FolderPath, ContentsFolder));
                if (hasSelect)
                {
                    // _outputFilePath is passed by ref because the converter may fall back to a
                    // different file name, and the launched program must receive the name that was
                    // actually written.
                    SaveSelectionArea(_selectObj, ContentsFolder, ref _outputFilePath);
                }
                else
                {
                    SaveXMLfromHTML((IHTMLDocument2)Document, ContentsFolder, ref _outputFilePath);
                }
                // Runs only after the file is written; if saving throws, the program is not
                // started.
                LaunchBulletinBoard();
                return true;
            }
            catch (Exception ex)
            {
                _Logger.WriteErrorLog("Error",null,ex);
                return false;
            }
        }
        /// <summary>
        /// Same flow as ClipPage, except that the page URL comes from the element's owning document
        /// and only the image, or its enclosing link, is converted.
        /// </summary>
        public bool ClipImage(object Element, string FolderPath)
        {
            try
            {
                _Logger = new Logger(FolderPath, "clipping.log");
                _outputFilePath = Path.Combine(FolderPath, TMP_FILE_NAME);
                IHTMLDocument2 doc = (IHTMLDocument2)((IHTMLElement)Element).document;
                _clippingUrl = doc.url;
                string ContentsFolder = Path.GetFileNameWithoutExtension(TMP_FILE_NAME) + TMP_FOLDER_EXT;
                Directory.CreateDirectory(Path.Combine(FolderPath, ContentsFolder));
                SaveImage((IHTMLElement)Element, ContentsFolder, _outputFilePath);
                LaunchBulletinBoard();
                return true;
            }
            catch (Exception ex)
            {
                _Logger.WriteErrorLog("Error", null, ex);
                return false;
            }
        }

        /// <summary>
        /// Saves every reachable frame first, each into its own subfolder, recording frame URL
        /// -&gt; relative file path in dicFramesMap. Only then does it convert the body, so frame
        /// src attributes can be rewritten to the saved copies. Finally it writes an unconverted
        /// copy of the page beside the XML file.
        /// </summary>
        private void SaveXMLfromHTML(IHTMLDocument2 htmldoc2, string FolderName,ref string FilePath)
        {
            IHTMLFramesCollection2 frames = htmldoc2.frames;
            // FilePath's directory plus FolderName gives the folder for images and frames at this
            // level; nested frames therefore nest their folders one level per recursion.
            string ContentsFolderPath = Path.GetDirectoryName(FilePath);
            ContentsFolderPath = Path.Combine(ContentsFolderPath, FolderName);
            Dictionary<string, string> dicFramesMap = new Dictionary<string, string>();
            for (int idx = 0; idx < frames.length; idx++)
            {
                try
                {
                    object index=idx;
                    // item takes its index by ref as an object, so the loop counter is boxed
                    // first.
                    IHTMLWindow2 frameWin = (IHTMLWindow2)frames.item(ref index);
                    IHTMLDocument2 frameDoc = frameWin.document;
                    string frameUrl = frameDoc.url;
                    // A frame that fails is logged and skipped, and the page is still saved; that
                    // frame's src then has no map entry and the frame element is left out of the
                    // XML.
                    SaveXMLframe(frameDoc, ContentsFolderPath, FolderName, frameUrl,dicFramesMap);
                }
                catch (UnauthorizedAccessException uae)
                {
                    //http://support.microsoft.com/kb/910370/ja
                    _Logger.WriteLog("UnauthorizedAccessExeption occurred... this is normal error");
                }
                catch (Exception ex)
                {
                    _Logger.WriteErrorLog("Error",null,ex);
                }
            }
            HtmlXmlConverter HXconv = new HtmlXmlConverter(htmldoc2);
            if (!HXconv.Convert(htmldoc2.body, dicFramesMap, ContentsFolderPath,ref FilePath))
            {
                throw new Exception("Cannot convert the page");
            }
            // FilePath may have been changed by Convert's fallback, so the original copy is named
            // after the file that was actually written.
            SaveOrgHtmlDoc(htmldoc2, FilePath);
        }
        /// <summary>
        /// Converts one frame document by calling SaveXMLfromHTML recursively, then records where
        /// it was saved. The map key is the frame URL normalised through Uri, which is the form
        /// ConvertAttributes looks up. The value is relative to the parent file, e.g.
        /// "clip.files/menu.html".
        /// </summary>
        private void SaveXMLframe(IHTMLDocument2 htmldoc2, string ContentsFolderPath, string FolderName, string frameUrl,Dictionary<string,string>dicFramesMap)
        {
            string frameName = Path.GetFileNameWithoutExtension(frameUrl);
            string ContentsFolder = frameName + TMP_FOLDER_EXT;
            // Frames with no file name in their URL, or blank frames, are not saved and get no map
            // entry.
            if (frameName == "" || frameUrl=="about:blank")
            {
                return;
            }
            int idx = 0;
            // Appends a numeric suffix until the folder name is unused, so two frames with the
            // same file name do not share a contents folder.
            while (Directory.Exists(Path.Combine(ContentsFolderPath, ContentsFolder)))
            {
                idx++;
                frameName += idx.ToString();
                ContentsFolder = frameName + TMP_FOLDER_EXT;
            }
            string FileName = Path.GetFileName(htmldoc2.url);
            string FilePath = Path.Combine(ContentsFolderPath, FileName);
            try
            {
                Directory.CreateDirectory(Path.Combine(ContentsFolderPath, ContentsFolder));
            }
            catch (Exception dirEx)
            { 
                string msg = String.Format("Cannot Create directory({0})",Path.Combine(ContentsFolderPath, ContentsFolder));
                throw new Exception(msg);
            }
            try
            {
                SaveXMLfromHTML(htmldoc2, ContentsFolder,ref FilePath);
                FileName = Path.GetFileName(FilePath);
                // Dictionary.Add throws ArgumentException on a duplicate key, so a second frame
                // with the same URL lands in the catch below and keeps the first entry.
                dicFramesMap.Add(new Uri(frameUrl).ToString(), Path.Combine(FolderName, FileName));          
            }
            catch (ArgumentException Argex)
            {
                _Logger.WriteErrorLog("","",Argex);
                //開始部分がmailtoの場合、Pathを作れないため例外になる
                //しかし今のところ、frameとして登録しているのは、そういうものばかりだから問題ないと思うので、無視することにする
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the arguments as: /webclip "output path" "page URL". Double quotes inside the URL
        /// are replaced with %22 so they cannot end the quoted argument early.
        /// </summary>
        private void LaunchBulletinBoard()
        {
            string args = ARG_ADD_WEBCLIP + " \"" + _outputFilePath + "\" \"" + (_clippingUrl ?? "").Replace("\"", "%22") + "\"";
            if (RegKeyBulletinBoard == null)
            {
                throw new Exception("Cannot find Registry Key of BulletinBoard");
            }

            string BBpath = (string)RegKeyBulletinBoard.GetValue(REG_TOSBULLETNEXE);
            if (BBpath == "")
            {
                throw new Exception("Cannot read Registry of BulletinBoard");
            }
            // Process.Start returns null when no new process is started, which is treated as a
            // failure here.
            if (Process.Start(BBpath, args) == null)
            {
                throw new Exception("Cannot AlbeLio.exe start");
            }
        }
        /// <summary>
        /// If the image sits directly inside an &lt;A&gt; element, that link element is converted
        /// instead, so the clip keeps the image's hyperlink. The frame map stays empty because a
        /// lone image carries no frames.
        /// </summary>
        private void SaveImage(IHTMLElement imgelement, string FolderName, string FilePath)
        {
            try
            {
                string ContentsFolderPath = Path.GetDirectoryName(FilePath);
                ContentsFolderPath = Path.Combine(ContentsFolderPath, FolderName);
                IHTMLElement saveElement;
                if (string.Compare(imgelement.parentElement.tagName, "A", true) == 0)
                {
                    saveElement = imgelement.parentElement;
                }
                else
                {
                    saveElement = imgelement;
                }
                HtmlXmlConverter HXconv = new HtmlXmlConverter((IHTMLDocument2)imgelement.document);
                Dictionary<string, string> dicFramesMap = new Dictionary<string, string>();
                if (!HXconv.Convert(saveElement, dicFramesMap, ContentsFolderPath,ref FilePath))
                {
                    throw new Exception("Cannot convert the page");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Copies the selection's HTML into a new BODY element inside a document fragment, giving
        /// the converter a standalone element tree. The converter still receives the selection's
        /// owning document so it can use that document's URL and title.
        /// </summary>
        private void SaveSelectionArea(IHTMLSelectionObject selectionObj, string FolderName, ref string FilePath)
        {
            try
            {
                string ContentsFolderPath = Path.GetDirectoryName(FilePath);
                ContentsFolderPath = Path.Combine(ContentsFolderPath, FolderName);
                IHTMLTxtRange txtRange = (IHTMLTxtRange)selectionObj.createRange();
                // The owning document is taken from the range's parent element rather than from
                // the top page, because the selection may be inside a frame.
                IHTMLElement parent = txtRange.parentElement();
                IHTMLDocument2 doc = (IHTMLDocument2)parent.document;
                IHTMLDocument2 fragmentDoc = (IHTMLDocument2)((IHTMLDocument3)doc).createDocumentFragment();
                IHTMLElement fragmentBody = fragmentDoc.createElement("BODY");
                fragmentBody.innerHTML = txtRange.htmlText;
                HtmlXmlConverter HXconv = new HtmlXmlConverter(doc);
                Dictionary<string, string> dicFramesMap = new Dictionary<string, string>();
                if (!HXconv.Convert(fragmentBody, dicFramesMap, ContentsFolderPath,ref FilePath))
                {
                    throw new Exception("Cannot convert the page");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Looks for a selection in the page and, if none is found, in each frame recursively.
        /// _selectObj ends up holding the last selection found. The recursive call is made before
        /// the || so every frame is visited even after a hit.
        /// </summary>
        private bool hasSelectionArea(IHTMLDocument2 htmldoc2)
        {
            bool bExistsS = false;
            IHTMLSelectionObject thisSelObj = htmldoc2.selection;
            // MSHTML reports the selection type as the text "None" when nothing is selected.
            if (thisSelObj.type.ToString() != "None")
            {
                _selectObj = thisSelObj;
                bExistsS = true;
            }
            else
            {
                IHTMLFramesCollection2 frames = htmldoc2.frames;
                for (int idx = 0; idx < frames.length; idx++)
                {
                    try
                    {
                        object index = idx;
                        IHTMLWindow2 frameWin = (IHTMLWindow2)frames.item(ref index);
                        IHTMLDocument2 frameDoc = frameWin.document;
                        // Cross-domain frames throw UnauthorizedAccessException when their
                        // document is read; they are treated as having no selection.
                        bExistsS = hasSelectionArea(frameDoc) || bExistsS;
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        //http://support.microsoft.com/kb/910370/ja
                        _Logger.WriteLog("UnauthorizedAccessExeption occurred... this is normal error");
                    }
                    catch (Exception ex)
                    {
                        _Logger.WriteErrorLog("Error", null, ex);
                    }
                }
            }
            return bExistsS;
        }
        /// <summary>
        /// Uses the document's IPersistFile to write the page as MSHTML holds it. For example,
        /// XmlPath "C:\out\clip.html" writes "C:\out\clip.html_org.htm". Passing false keeps the
        /// document's own file association unchanged.
        /// </summary>
        private void SaveOrgHtmlDoc(IHTMLDocument2 htmldoc2, string XmlPath)
        {
            System.Runtime.InteropServices.ComTypes.IPersistFile pf = (System.Runtime.InteropServices.ComTypes.IPersistFile)htmldoc2;
            string ContentsFolderPath = Path.GetDirectoryName(XmlPath);
            pf.Save(Path.Combine(ContentsFolderPath,Path.GetFileName(XmlPath)) + "_org.htm", false);
        }
    }

    /// <summary>
    /// Builds one XmlDocument from one MSHTML subtree. Each instance serves a single Convert call,
    /// because a second call would try to append a second HTML root element to the same
    /// XmlDocument.
    /// </summary>
    class HtmlXmlConverter
    {
        /// <summary>
        /// Maximum length of a downloaded file's name, not counting its extension.
        /// </summary>
        public const int MAX_FILENAME_LENGTH = 10;
        private Logger _Logger;
        private XmlDocument _Xmldoc;
        private mshtml.IHTMLDocument2 _Htmldoc;
        private string _ContentsFolder;
        private Dictionary<string, string> _dicFramesMap;
        /// <summary>
        /// Contains compares whole strings, so only a src that is exactly one of these words is
        /// left unresolved.
        /// </summary>
        private List<string> ValidURLSchemes = new List<string>()
        {
            "http",
            "https",
            "file"
        };
        /// <summary>
        /// Elements with these tag names are dropped together with their whole subtree, so scripts,
        /// styles and fallback content do not reach the XML.
        /// </summary>
        private List<string> ignoreTagsList = new List<string>()
        {
            "NOFRAMES",
            "NOSCRIPT",
            "SCRIPT",
            "STYLE"
        };
        private string _srcUrl = "";
        /// <summary>
        /// Maps a resolved image URL to its local path, so an image used several times in one
        /// conversion is downloaded only once.
        /// </summary>
        private Dictionary<string, string> DownloadedFiles = new Dictionary<string, string>();


        /// <summary>
        /// Writes the XML declaration at construction time; the root element is added later by
        /// XmlFinalize.
        /// </summary>
        public HtmlXmlConverter(mshtml.IHTMLDocument2 htmldoc)
        {
            _Htmldoc = htmldoc;
            _srcUrl = htmldoc.url;
            _Xmldoc = new XmlDocument();
            XmlDeclaration decl = _Xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            _Xmldoc.AppendChild(decl);
        }

        private void Save(string FilePath)
        {
            _Xmldoc.Save(FilePath);
        }
        /// <summary>
        /// Returns false instead of throwing; callers in this file throw then, so that nothing
        /// unwritten is handed on.
        /// </summary>
        public bool Convert(mshtml.IHTMLElement srcElement, Dictionary<string, string> FrameMap, string ContentsSaveFolder, ref string FilePath)
        {
            try
            {
                _dicFramesMap = FrameMap;
                _ContentsFolder = ContentsSaveFolder;
                // The convert log is written in the same folder as the output file, so nested
                // frame conversions log beside their own files.
                _Logger = new Logger(Path.GetDirectoryName(FilePath), "convert.log");
                XmlElement XBodyContents = ConvertElement(srcElement);
                XmlFinalize(XBodyContents);
                try
                {
                    Save(FilePath);
                }
                catch (ArgumentException ae)
                {
                    // An ArgumentException from Save (for example, a file name built from a URL
                    // that is not a valid path) makes it retry as clip.html in the same folder.
                    // The caller sees the new name through the ref parameter.
                    FilePath = Path.Combine(Path.GetDirectoryName(FilePath), IxteTo.TMP_FILE_NAME);
                    Save(FilePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                _Logger.WriteErrorLog("Convertion error", FilePath, ex);
                return false;
            }
        }
        /// <summary>
        /// Wraps the converted tree as HTML &gt; HEAD &gt; TITLE and BODY. A converted BODY or
        /// FRAMESET is used directly as the body, while any other root (an image, a link) is placed
        /// inside a new BODY.
        /// </summary>
        private void XmlFinalize(XmlElement XBodyContents)
        {
            XmlElement xelement = _Xmldoc.CreateElement("HTML");
            XmlElement xhead = _Xmldoc.CreateElement("HEAD");
            XmlElement xtitle = _Xmldoc.CreateElement("TITLE");
            try
            {
                XmlElement xbody;
                if (string.Compare(XBodyContents.Name, "BODY", true) == 0 || string.Compare(XBodyContents.Name, "FRAMESET", true) == 0)
                {
                    xbody = XBodyContents;
                }
                else
                {
                    xbody = _Xmldoc.CreateElement("BODY");
                    xbody.AppendChild(XBodyContents);
                }
                string HtmlTitle = _Htmldoc.title;
                if ("" == HtmlTitle)
                {
                    HtmlTitle = Path.GetFileName(_Htmldoc.url);
                }
                xtitle.AppendChild(_Xmldoc.CreateTextNode(HtmlTitle));
                xhead.AppendChild(xtitle);
                xelement.AppendChild(xhead);
                xelement.AppendChild(xbody);
                _Xmldoc.AppendChild(xelement);
            }
            catch (Exception ex)
            {
                _Logger.WriteErrorLog("Finalize error", XBodyContents.OuterXml, ex);
                throw ex;
            }

        }
        private bool isFrame(mshtml.IHTMLElement htmlElement)
        {
            if ((string.Compare(htmlElement.tagName, "FRAME", true) == 0) || (string.Compare(htmlElement.tagName, "IFRAME", true) == 0))
            {
                return true;
            }
            return false;
        }
        private bool isImg(mshtml.IHTMLElement htmlElement)
        {
            if ((string.Compare(htmlElement.tagName, "IMG", true) == 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The comparison ignores case, so a tag name in any case matches the list.
        /// </summary>
        private bool isIgnoreElement(mshtml.IHTMLElement htmlElement)
        {
            foreach(string s in ignoreTagsList){
                if (string.Compare(s, htmlElement.tagName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Copies only the attributes set in the markup. It returns false when a frame's src has no
        /// entry in the frame map, and ConvertElement then drops that frame element.
        /// </summary>
        private bool ConvertAttributes(mshtml.IHTMLElement htmlElement, XmlElement xelement)
        {
            mshtml.IHTMLDOMNode domnode = (mshtml.IHTMLDOMNode)htmlElement;
            bool ret = true;
            bool bFrame = false;
            bool bImg = false;
            bFrame=isFrame(htmlElement);
            bImg = isImg(htmlElement);
            mshtml.IHTMLAttributeCollection attrs = (mshtml.IHTMLAttributeCollection)domnode.attributes;
            try{
            foreach (mshtml.IHTMLDOMAttribute attr in attrs)
            {
                // MSHTML lists every possible attribute, including defaults; specified filters
                // this down to the ones actually written in the markup.
                if (attr.specified)
                {
                    XmlAttribute xattr = _Xmldoc.CreateAttribute(attr.nodeName);
                    if (string.Compare(attr.nodeName, "src", true) == 0)
                    {
                        if (bFrame)
                        {
                            try
                            {
                                // Flag 4 asks MSHTML for the fully expanded URL, which matches the
                                // form of the keys SaveXMLframe stores.
                                string srcUri=(string)htmlElement.getAttribute("src",4);
                                if(_dicFramesMap.ContainsKey(srcUri)){
                                xattr.Value = _dicFramesMap[srcUri];
                                }
                                else
                                {
                                    ret=false;
                                    break;                                
                                }
                                xelement.Attributes.Append(xattr);
                                // The frame src is already appended here, so the general handling
                                // below is skipped for it.
                                continue;
                                
                            }
                            catch (Exception frmex)
                            {
                                _Logger.WriteErrorLog("Convertion frame's \"src\" attr", null, frmex);
                                throw frmex;
                            }

                        }
                    }
                    if (string.Compare(attr.nodeName, "src", true) == 0 && bImg != false)
                    {
                        // An img src becomes the local path of the downloaded copy; a download
                        // failure propagates, so the whole element is dropped.
                        xattr.Value=DownloadImage(htmlElement, attr);
                    }
                    else
                    {
                        if (attr.nodeValue != null)
                        {
                            // When the DOM value reads "0", the attribute is read again through
                            // getAttribute with flag 2, which returns the value as a string.
                            if (attr.nodeValue.ToString() == "0")
                            {
                                xattr.Value = htmlElement.getAttribute(attr.nodeName, 2).ToString();
                            }
                            else if(attr.nodeName.ToLower() == "style")
                            {
                                // style is taken from the element's cssText, because the attribute
                                // node does not give the inline style text directly.
                                xattr.Value = htmlElement.style.cssText;
                            }
                            else
                            {
                                xattr.Value = attr.nodeValue.ToString();
                            }
                            if (attr.nodeName.ToLower() == "href" || attr.nodeName.ToLower() == "src")
                            {
                                // Relative href and src values are turned into absolute URLs
                                // against the page URL, so links in the saved copy still point to
                                // the web.
                                xattr.Value=MakeValidUri(xattr.Value, htmlElement, attr);
                            }
                        }
                    }
                    xelement.Attributes.Append(xattr);
                }

            }
            }
            catch (Exception atrEx)
            {
                _Logger.WriteErrorLog("Convertion Attr error",null, atrEx);
                return false;
            }
            return ret;
        }
        /// <summary>
        /// Converts child elements recursively and copies text nodes. Node types other than element
        /// (1) and text (3), such as comments, are skipped. A failing child is logged and left out,
        /// and its siblings are still converted.
        /// </summary>
        private void ConvertChildren(mshtml.IHTMLElement htmlElement, XmlElement xelement)
        {
            try
            {
                mshtml.IHTMLDOMNode domnode = (mshtml.IHTMLDOMNode)htmlElement;
                mshtml.IHTMLDOMChildrenCollection childNodes = (mshtml.IHTMLDOMChildrenCollection)domnode.childNodes;
                foreach (mshtml.IHTMLDOMNode childNode in childNodes)
                {
                    switch (childNode.nodeType)
                    {
                        case 1://Element
                            try
                            {
                                XmlElement childElement = ConvertElement((mshtml.IHTMLElement)childNode);
                                if (childElement != null)
                                {
                                    xelement.AppendChild(childElement);
                                }
                            }
                            catch (Exception ex)
                            {
                                _Logger.WriteErrorLog("Convertion children error", htmlElement.outerHTML, ex);
                            }
                            break;
                        case 3://TEXT
                            XmlText text = _Xmldoc.CreateTextNode(childNode.nodeValue.ToString());
                            xelement.AppendChild(text);

                            break;
                        default:
                            //NOP
                            break;
                    }
                }
            }
            catch (Exception chex)
            {
                throw chex;
            }
        }

        /// <summary>
        /// Returns null to mean "leave this element out". This happens for ignored tags, frames
        /// with no src, frames not in the map, and any element whose conversion throws. The parent
        /// then skips it, and the rest of the tree continues.
        /// </summary>
        private XmlElement ConvertElement(mshtml.IHTMLElement htmlElement)
        {
            string tag = htmlElement.tagName;


            try
            {
                if (isIgnoreElement(htmlElement))
                {
                    return null;
                }
                if (isFrame(htmlElement))
                {
                    object frameSrc = htmlElement.getAttribute("src", 4);
                    // A frame without a src has nothing saved for it, so it is omitted rather than
                    // written with a dangling reference.
                    if (frameSrc == null || frameSrc.ToString() == "")
                    {
                        return null;
                    }
                }
                // CreateElement throws XmlException when the MSHTML tag name is not a valid XML
                // name; the catch below logs the position and drops the element.
                XmlElement xelement = _Xmldoc.CreateElement(tag);
                if (!ConvertAttributes(htmlElement, xelement))
                {
                    xelement = null;
                }
                else
                {
                    ConvertChildren(htmlElement, xelement);
                }
                return xelement;
            }
            catch (XmlException xmlex)
            {
                string strPos=String.Format("LineNo:{0} LinePosition:{1}",xmlex.LineNumber,xmlex.LinePosition);
                _Logger.WriteErrorLog(strPos, htmlElement.outerHTML, xmlex);
                return null;
            }
            catch (Exception ex)
            {
                _Logger.WriteErrorLog("Error convertion element", htmlElement.outerHTML, ex);
                return null;
            }
        }
        /// <summary>
        /// Resolves the image URL, reuses an earlier download when there is one, and otherwise
        /// fetches the image with the cache allowed. It writes the file into the contents folder
        /// and returns the full local path that becomes the src value.
        /// </summary>
        private string DownloadImage(mshtml.IHTMLElement htmlElement,mshtml.IHTMLDOMAttribute attr)
        {
            try
            {
                string imgSrc=(string)attr.nodeValue;
                string fileName="";
                imgSrc = MakeValidUri(imgSrc, htmlElement, attr);
                if (DownloadedFiles.ContainsKey(imgSrc))
                {
                    DownloadedFiles.TryGetValue(imgSrc, out fileName);
                    _Logger.WriteLog(String.Format("Already downloaded({0}) as {1}", imgSrc, fileName));
                }
                else
                {
                    System.Net.Cache.RequestCachePolicy cache = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
                    System.Net.WebRequest myReq = System.Net.WebRequest.Create(imgSrc);
                    myReq.CachePolicy = cache;
                    System.Net.WebResponse myRes = myReq.GetResponse();
                    // The name comes from ResponseUri, i.e. the address after any redirects, and
                    // is shortened by FileNameLengthCheck.
                    string trncFilePath = FileNameLengthCheck(myRes.ResponseUri.ToString());
                    fileName = Path.Combine(_ContentsFolder, trncFilePath);
                    // If a file with that name already exists, a numbered variant is chosen so an
                    // earlier download is not overwritten.
                    fileName = CheckFileExsist(fileName);
                    _Logger.WriteLog(String.Format("Download(B) file {0} to {1}", imgSrc, fileName));
                    Stream st = myRes.GetResponseStream();

                    FileStream so = System.IO.File.Create(fileName);
                    int byteSize;
                    // The response is copied in blocks of up to 10000 bytes until Read returns 0.
                    int downloadBlock = 10000;
                    byte[] downBuffer = new byte[downloadBlock];
                    while ((byteSize = st.Read(downBuffer, 0, downloadBlock)) > 0)
                    {
                        so.Write(downBuffer, 0, byteSize);
                    }
                    so.Close();
                    myRes.Close();
                    _Logger.WriteLog(String.Format("Downloaded file {0} to {1}", imgSrc, fileName));
                    // Recorded only after a full download, so a failed fetch is retried if the
                    // same image appears again.
                    DownloadedFiles.Add(imgSrc,fileName);
                }
                return fileName;
            }
            catch (Exception imgEx)
            {
                _Logger.WriteErrorLog("Convertion img's \"src\" attr",null, imgEx);
                throw imgEx;
            }
        }
        private string MakeValidUri(string src, mshtml.IHTMLElement htmlElement, mshtml.IHTMLDOMAttribute attr)
        {
            string value=src;
            if (!ValidURLSchemes.Contains(src))
            {
                string url = (string)htmlElement.getAttribute(attr.nodeName, 2);
                Uri baseUri = new Uri(_srcUrl);
                Uri uri = new Uri(baseUri,url);
                value = uri.ToString();
                _Logger.WriteLog(String.Format("Resolved uri {0} to {1}",src,value));
            }
            return value;
        }
        /// <summary>
        /// Example: "/pics/photograph_large.jpg?x=1" gives "photograph.jpg"; the query is left out
        /// by taking the URI's path only.
        /// </summary>
        private string FileNameLengthCheck(string FilePath)
        {
            string truncedFileName = "";
            Uri uri = new Uri(FilePath);
            string fullName = uri.AbsolutePath;
            string extName = Path.GetExtension(fullName);

            string fileName = Path.GetFileNameWithoutExtension(fullName);
            // Remove(MAX_FILENAME_LENGTH) keeps only the first ten characters of the name; the
            // extension is then added back unchanged.
            if (fileName.Length > MAX_FILENAME_LENGTH)
            {
                fileName = fileName.Remove(MAX_FILENAME_LENGTH);
            }
            truncedFileName = fileName + extName;
            return truncedFileName;
        }

        /// <summary>
        /// Tries the base name with 1, 2, 3 ... appended before the extension until no file exists.
        /// For example, "a.jpg" becomes "a1.jpg" and then "a2.jpg"; each try starts from the
        /// original name.
        /// </summary>
        private string CheckFileExsist(string localFilePath)
        {
            string newFilePath=localFilePath;
            string localFileDir = Path.GetDirectoryName(localFilePath);
            int idx = 0;
            while (System.IO.File.Exists(newFilePath))
            {
                idx++;
                string newFileName = Path.GetFileNameWithoutExtension(localFilePath) 
                                    + idx.ToString() 
                                    + Path.GetExtension(localFilePath);
                newFilePath = Path.Combine(localFileDir, newFileName);
                _Logger.WriteLog(String.Format("Rename {0} to {1}.",localFilePath,newFilePath));
            }
            return newFilePath;

        }
    }

    /// <summary>
    /// Appends text entries to one file in a given folder; nothing is kept open between writes.
    /// </summary>
    class Logger
    {
        private string _logFilePath;
        private string _logFileDir;
        public Logger(string OutputFolderPath, string FileName)
        {
            _logFileDir = OutputFolderPath;
            _logFilePath = Path.Combine(_logFileDir, FileName);
        }
        /// <summary>
        /// Builds an entry with the time, message, extra info, exception text and the current call
        /// stack, writes it, and returns the same text.
        /// </summary>
        public string WriteErrorLog(string text,string errorInfo, Exception ex)
        {
            DateTime dt = DateTime.Now;
            string ret = "---Error: " + dt.ToString() + "\r\n";
            ret+="---Message:\r\n";
            ret += text + "\r\n";
            ret += "---Info:\r\n";
            ret += errorInfo + "\r\n";

            if(ex!=null){
            ret += "Exception:" + ex.ToString() + "\r\n"
                   + ex.StackTrace.ToString();
            }

            StackTrace st = new StackTrace(true);
            ret += "---Stack: " + st.ToString();
            ret += "\r\n---\r\n";
            WriteLog(ret);
            return ret;
        }
        /// <summary>
        /// Appends the text as one entry to this logger's file.
        /// </summary>
        public void WriteLog(string text)
        {
            WriteLogFile(Path.GetFileName(_logFilePath), text + "\r\n");
        }

        /// <summary>
        /// Opens the file in append mode for each write, creating it if needed. Any I/O failure is
        /// swallowed so that logging can never interrupt a clip or a conversion.
        /// </summary>
        public void WriteLogFile(string fileName, string text)
        { 
            try
            {
                using (FileStream fs = new FileStream(Path.Combine(_logFileDir, fileName), FileMode.Append,FileAccess.Write))
                {
                    byte[] bytes = new System.Text.UTF8Encoding(true).GetBytes(text);
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                //NOP
            }
        }
    }
}
