/*
 * Rebuilds BoxNetStorage instances from their serialized XML and keeps one process-wide account
 * token in a settings file. Deserialize uses the token stored with the storage and falls back to
 * the static AuthToken when that is empty. LoadStorageSettings must run before
 * SaveStorageSettings, because it sets the file path and save delegate that saving uses.
 */
using System.Xml.Linq;
using BulletinBoard;
using BulletinBoard.Share;
using System.IO;

namespace BulletinBoard.BoxNet {
    class BoxNetStorageFactory : IBoardStorageFactory {
        /// <summary>
        /// Returns null instead of throwing when, after the fallback, the token or the folder id is
        /// still empty.
        /// </summary>
        public IBoardStorage Deserialize(System.Xml.Linq.XElement xmlElement) {
            var token = XmlHelper.ReadElementText(xmlElement, BoxNetStorage.TOKEN_ELEMENT, null);
            if(string.IsNullOrEmpty(token)) {
                token = AuthToken;
            }
            var folderId = XmlHelper.ReadElementText(xmlElement, BoxNetStorage.FOLDER_ID_ELEMENT, null);
            if(!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(folderId)) {
                return new BoxNetStorage(token, folderId);
            }
            return null;
        }

        public string GetStorageClassName() {
            return BoxNetStorage.CLASS_NAME;
        }
        /// <summary>
        /// Static and shared by every factory and Deserialize call in the process.
        /// </summary>
        public static string AuthToken { get; set; }

        private static string _settingPath;
        // The main object's SaveXml, not the main object, so that StorageFactories loads without WPF
        // (Mono tests).
        private static System.Action<string, XDocument, bool> _saveXml;
        /// <summary>
        /// With no settings file AuthToken is left as it was. Main's SaveXml and the path are kept for
        /// SaveStorageSettings.
        /// </summary>
        public static void LoadStorageSettings(BulletinBoardMain main, string settingDir) {
            _saveXml = main.SaveXml;
            _settingPath = Path.Combine(settingDir, "BoxNetStorage.xml");
            if(!File.Exists(_settingPath)) {
                return;
            }
            var xml = main.LoadXml(_settingPath, true);
            var rootElm = XmlHelper.SelectSingleNode(xml, "BoxNetStorage");
            // A settings file with no Token element sets AuthToken to null.
            var token = XmlHelper.ReadElementText(rootElm, "Token", null);
            AuthToken = token;
            MyDebug.WriteLine("LoadStorageSettings: AuthToken loaded [{0}]", !string.IsNullOrEmpty(AuthToken));
        }

        /// <summary>
        /// Nothing is written while AuthToken is empty, so an existing file is never replaced by an
        /// empty token. The BoxNetStorage/Token layout matches what LoadStorageSettings reads.
        /// </summary>
        public static void SaveStorageSettings() {
            if(!string.IsNullOrEmpty(AuthToken)) {
                MyDebug.WriteLine("SaveStorageSettings: AuthToken saved");
                var xml = new XDocument(
                    new XElement("BoxNetStorage",
                        new XElement("Token", AuthToken)
                    )
                );

                _saveXml(_settingPath, xml, true);
            }
        }
    }
}
