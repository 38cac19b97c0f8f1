using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace LanteRix.Others
{
    /// <summary>
    /// Reads a value of Summary.xml.
    /// </summary>
    class OperateXMLDoc
    {
        /// <summary>
        /// Text of the first element named tag, or defaultValue when there is none.
        /// </summary>
        public static string getValuefromXML(XmlDocument doc, string tag, string defaultValue)
        {
            XmlNodeList nodes = doc.GetElementsByTagName(tag);
            if (nodes.Count > 0)
            {
                return nodes[0].InnerText;
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// The schedule of the board web update, kept in UpInfo.xml beside the user's Summary.xml:
    /// when the server is asked next, and for which Summary.xml that time was set.
    /// A Summary.xml the schedule was not set for is asked for at once.
    /// </summary>
    class UpdateInfo
    {
        private const string ROOT = "UPDATE_INFO";
        private const string SUMMARY = "SUMMARY";
        private const string NEXT_REQUEST = "NEXT_REQUEST";
        private const string LAST_RESULT = "LAST_RESULT";
        /// <summary>
        /// The server is asked once a day, whatever the result.
        /// </summary>
        private static readonly TimeSpan REQUEST_SPAN = TimeSpan.FromHours(24);

        private string _summaryPath;
        private string _upInfoXmlPath;
        private string _lastResult = "";

        public DateTime nextRequestDay { get; private set; }

        public UpdateInfo(string summaryPath, string upInfoXmlPath)
        {
            _summaryPath = summaryPath;
            _upInfoXmlPath = upInfoXmlPath;
            nextRequestDay = DateTime.Now;

            if (!File.Exists(upInfoXmlPath))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(upInfoXmlPath);
                if (OperateXMLDoc.getValuefromXML(doc, SUMMARY, "") == summaryPath)
                {
                    nextRequestDay = DateTime.Parse(OperateXMLDoc.getValuefromXML(doc, NEXT_REQUEST, ""), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
            }
            catch (Exception)
            {
                // An unreadable schedule asks at once.
            }
        }

        /// <summary>
        /// The update was installed; its Summary.xml is the one the schedule now belongs to.
        /// </summary>
        public void setSuccessUpdate(string newSummaryXmlPath)
        {
            _summaryPath = newSummaryXmlPath;
            setNext("SuccessUpdated");
        }

        public void setSuccessNoUpdate()
        {
            setNext("SuccessNoUpdate");
        }

        public void setFailedUpdate()
        {
            setNext("Fail");
        }

        private void setNext(string result)
        {
            _lastResult = result;
            nextRequestDay = DateTime.Now + REQUEST_SPAN;
        }

        public void save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ROOT);
            doc.AppendChild(root);
            root.AppendChild(doc.CreateElement(SUMMARY)).InnerText = _summaryPath;
            root.AppendChild(doc.CreateElement(NEXT_REQUEST)).InnerText = nextRequestDay.ToString("o", CultureInfo.InvariantCulture);
            root.AppendChild(doc.CreateElement(LAST_RESULT)).InnerText = _lastResult;
            doc.Save(_upInfoXmlPath);
        }
    }
}
