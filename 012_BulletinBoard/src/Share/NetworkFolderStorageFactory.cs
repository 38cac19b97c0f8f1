/*
 * Rebuilds a NetworkFolderStorage from XML using the text of the FolderPath element, and returns
 * null when that element is missing.
 */
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    /// <summary>
    /// ネットワーク上の共有フォルダのStorageを作るクラス
    /// </summary>
    class NetworkFolderStorageFactory : IBoardStorageFactory
    {
        public IBoardStorage Deserialize(XElement xmlElement)
        {
            string folderPath = XmlHelper.ReadElementText(xmlElement, "FolderPath", null);
            if(folderPath != null)
            {
                 return new NetworkFolderStorage(folderPath);
            }

            return null;
        }

        public string GetStorageClassName()
        {
            return NetworkFolderStorage.CLASS_NAME;
        }
    }
}
