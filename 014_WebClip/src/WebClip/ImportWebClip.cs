/*
 * Loads a saved web page as XML, takes its title, converts the document into an Evernote note
 * marked with the web-clip source, and adds that note to the given cache under the given notebook.
 * Errors from loading, converting or adding reach the caller. Errors while looking up the title
 * are passed to MyDebug.ExceptionLog and replaced by a default title.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
using EvernoteLib;
using WebClip.NoteConverter;

namespace WebClip
{
    public class ImportWebClip
    {
        public const string	EN_WEBCLIP_SOURCE = "web.clip";
        public const string NOTE_NO_TITLE = "no title";		

		/// <summary>
		/// XmlDocument.Load needs well-formed XML, so a page that is not well formed throws here.
		/// The result is null when the converter returns no note.
		/// </summary>
		public NoteCache Import( string file, string url, object sender, EvernoteCache cache ,string notebookCacheGuid ) {
            NoteCache returnNoteCache = null;
           
            try
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.Load(file);

                string title = GetTitle(xDoc.DocumentElement);
                Evernote.EDAM.Type.Note newNote = Converter.CreateNote(xDoc, title, url, EN_WEBCLIP_SOURCE);

                if (newNote != null)
                {
                    returnNoteCache = cache.AddNote(sender, newNote, notebookCacheGuid);
                }
			}
			catch(Exception e) {
				throw e;
			}

			return returnNoteCache;
		}

        /// <summary>
        /// Searches only the root's direct "head" children and then their "title" children, both
        /// case-insensitive. The first text node found becomes the title.
        /// </summary>
        private string GetTitle(XmlElement xmlElement)
        {
            try
            {
                foreach (XmlNode xmlNode in xmlElement.ChildNodes) {
                    if (xmlNode.Name.ToLower() == "head") {
                        foreach (XmlNode xmlChild in xmlNode.ChildNodes) {
                            if (xmlChild.Name.ToLower() == "title") {
                                foreach (XmlNode titleNode in xmlChild.ChildNodes) {
                                    if (titleNode.NodeType == XmlNodeType.Text) {
                                        return titleNode.Value;
                                    }
                                }

                                // A title element with no text child, such as an empty <title/>,
                                // falls back to the file name from the document's BaseURI; for
                                // example ".../page.html" gives "page.html".
                                return System.IO.Path.GetFileName(xmlElement.BaseURI);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.ExceptionLog(ex);
            }
            // Reached when no head/title pair exists or when the lookup threw.
            return NOTE_NO_TITLE;
        }
	}
}
