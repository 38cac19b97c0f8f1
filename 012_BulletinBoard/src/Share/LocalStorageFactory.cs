/*
 * Rebuilds a LocalStorage from XML written by LocalStorage.Serialize by reading the FolderPath
 * element.
 */
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    class LocalStorageFactory : IBoardStorageFactory
    {
        #region IBoardStorageFactory メンバ

        public string GetStorageClassName()
        {
            return LocalStorage.CLASS_NAME;
        }

        public IBoardStorage Deserialize(XElement xmlElement)
        {
            string storagePath = XmlHelper.ReadElementText(xmlElement, LocalStorage.FOLDER_PATH_ELEMENT, null);
            // A missing FolderPath element yields null instead of a storage.
            if (storagePath != null)
            {
                return new LocalStorage(storagePath);
            }
            return null;
        }

        #endregion
    }
}
