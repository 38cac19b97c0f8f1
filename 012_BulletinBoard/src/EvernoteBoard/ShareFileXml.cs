/*
 * Reads and writes the XML share file that describes a shared Evernote notebook: a
 * BulletinBoardShare root with an Evernote child holding the share key, user name, notebook name
 * and two flags. ShareFileXml supplies only the element names. EvernoteBoardShareFile holds the
 * values, is built from a file by LoadEvernoteBoardShareFile, and is turned back into a document
 * by CreateShareFile, so reading and writing use the same names.
 */
using System;
using System.Xml.Linq;

namespace BulletinBoard.EvernoteBoard
{
    class ShareFileXml
    {
        public const string ROOT = "BulletinBoardShare";
        public const string EVERNOTE_SHARE = "Evernote";

        public const string EVERNOOTE_SHARE_KEY = "ShareKey";
        public const string EVERNOOTE_USER_NAME = "Username";
        public const string EVERNOOTE_NOTEBOOK_NAME = "NotebookName";
        public const string EVERNOOTE_NOTEBOOK_MODIFIABLE = "Modifiable";
        public const string EVERNOOTE_REQUIRE_LOGON = "RequireLogon";
    }

    class EvernoteBoardShareFile
    {
        public string ShareKey { get; set; }
        public string UserName { get; set; }
        public string NotebookName { get; set; }
        public bool Modifiable { get; set; }
        public bool RequireLogon { get; set; }

        public EvernoteBoardShareFile(string shareKey, string userName,
            string notebookName, bool isModifiable, bool requireLogon)
        {
            ShareKey = shareKey;
            UserName = userName;
            NotebookName = notebookName;
            Modifiable = isModifiable;
            RequireLogon = requireLogon;
        }

        /// <summary>
        /// Requires ShareKey, Username and NotebookName to be non-empty, otherwise it throws
        /// InvalidOperationException naming the path and all three values. Modifiable and
        /// RequireLogon default to false when missing.
        /// </summary>
        public static EvernoteBoardShareFile LoadEvernoteBoardShareFile(string path)
        {
            XDocument doc = XDocument.Load(path);
            var root = doc.SelectSingleNode(ShareFileXml.ROOT);
            var evernote = root.SelectSingleNode(ShareFileXml.EVERNOTE_SHARE);

            var shareKey = evernote.ReadElementText(ShareFileXml.EVERNOOTE_SHARE_KEY);
            var userName = evernote.ReadElementText(ShareFileXml.EVERNOOTE_USER_NAME);
            var notebookName = evernote.ReadElementText(ShareFileXml.EVERNOOTE_NOTEBOOK_NAME);
            if (string.IsNullOrEmpty(shareKey) ||
                string.IsNullOrEmpty(userName) ||
                string.IsNullOrEmpty(notebookName))
            {
                throw new System.InvalidOperationException(
                    string.Format("Share file invalid [{0}] UserName [{1}] NotebookName [{2}] ShareKey [{3}]", 
                    path, userName, notebookName, shareKey));
            }

            bool isModifiable = evernote.ReadElementBool(ShareFileXml.EVERNOOTE_NOTEBOOK_MODIFIABLE, false);
            bool requireLogon = evernote.ReadElementBool(ShareFileXml.EVERNOOTE_REQUIRE_LOGON, false);
            return new EvernoteBoardShareFile(shareKey, userName, notebookName,
                isModifiable, requireLogon);
        }

        /// <summary>
        /// Builds the document only; the caller saves it. Bool values become XML text through
        /// XElement, so Modifiable true is written as &lt;Modifiable&gt;true&lt;/Modifiable&gt;.
        /// </summary>
        public XDocument CreateShareFile()
        {
            XDocument doc = new XDocument(
                new XElement(ShareFileXml.ROOT,
                    new XElement(ShareFileXml.EVERNOTE_SHARE,
                        new XElement(ShareFileXml.EVERNOOTE_SHARE_KEY, ShareKey),
                        new XElement(ShareFileXml.EVERNOOTE_USER_NAME, UserName),
                        new XElement(ShareFileXml.EVERNOOTE_NOTEBOOK_NAME, NotebookName),
                        new XElement(ShareFileXml.EVERNOOTE_NOTEBOOK_MODIFIABLE, Modifiable),
                        new XElement(ShareFileXml.EVERNOOTE_REQUIRE_LOGON, RequireLogon)
                    )
                )
            );
            return doc;
        }
    }
}
