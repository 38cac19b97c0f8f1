/*
 * Keeps one boolean flag in GarlaLinSettings.xml inside a given directory. Deserialize must run
 * first, because it records the file path that Serialize writes to.
 */
using System;
using System.IO;
using System.Xml;

namespace RenlaNia
{
    class RenlaNiaSettings
    {
        private const string FILE_NAME = @"GarlaLinSettings.xml";
        private const string ROOT_ELEMENT = @"GarlaLinSettings";
        private const string BOARD_UPDATED = @"IsBoardUpdated";
        private string _xmlPath;

        public bool IsGarlaLinUpdated { get; set; }

        public void Deserialize(string directory)
        {
            try
            {
                _xmlPath = Path.Combine(directory, FILE_NAME);
                // The path is kept even when the file is absent, so a later Serialize creates the
                // file.
                if (!File.Exists(_xmlPath))
                    return;

                XmlDocument xmlDoc = new XmlDocument();
                // With a null resolver, external DTDs and entities are not fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(_xmlPath);

                XmlElement root = (XmlElement)xmlDoc.SelectSingleNode(ROOT_ELEMENT);

                XmlElement bUpdated = root.SelectSingleNode(BOARD_UPDATED) as XmlElement;
                if (bUpdated != null)
                {
                    // A missing element keeps the current value. An unparsable one throws into the
                    // catch, which also leaves it unchanged. Serialize writes bool.ToString
                    // output, True or False, which Parse reads back.
                    IsGarlaLinUpdated = bool.Parse(bUpdated.InnerText);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Rewrites the whole file with only this one element.
        /// </summary>
        public void Serialize()
        {
            try
            {
                if (string.IsNullOrEmpty(_xmlPath))
                    return; //初期化に失敗している状態ならば

                XmlDocument xmlDoc = new XmlDocument();
                XmlElement root = xmlDoc.CreateElement(ROOT_ELEMENT);
                xmlDoc.AppendChild(root);

                XmlElement isBoardUpdated = xmlDoc.CreateElement(BOARD_UPDATED);
                root.AppendChild(isBoardUpdated);
                isBoardUpdated.InnerText = IsGarlaLinUpdated.ToString();

                xmlDoc.Save(_xmlPath);
            }
            catch (Exception e)
            {
            }
            return;
        }
    }
}
