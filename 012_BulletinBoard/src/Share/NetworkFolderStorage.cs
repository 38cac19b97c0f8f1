/*
 * Board storage for a shared network folder. All file and directory work goes to a LocalStorage
 * rooted at the same path. What it adds is its own class name for serialization, and a connection
 * check that tests whether the root directory exists right now. It compares equal only with other
 * NetworkFolderStorage instances, by root path ignoring case. Subdirectories come back as
 * NetworkFolderStorage again. RefreshStorageInfo does nothing.
 */
using System.IO;
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    /// <summary>
    /// ネットワーク上の共有フォルダのStorage
    /// </summary>
    class NetworkFolderStorage : IBoardStorage
    {
        /// <summary>
        /// The same value is returned by NetworkFolderStorageFactory.GetStorageClassName.
        /// </summary>
        internal const string CLASS_NAME = "NetworkFolderStorage";
        
        /// <summary>
        /// Every path-based operation is forwarded to this instance.
        /// </summary>
        private LocalStorage _localStorage;

        public NetworkFolderStorage(string rootDir)
        {
            _localStorage = new LocalStorage(rootDir);
        }
        #region IBoardStorage メンバ

        public string RootDir
        {
            get { return _localStorage.RootDir; }
        }

        public void Create(string file, Stream content, CreateProgressHandler progressHandler)
        {
            _localStorage.Create(file, content, progressHandler);
        }

        public void CreateDirectory(string dir)
        {
            _localStorage.CreateDirectory(dir);
        }

        public void DeleteDirectory(string directory)
        {
            _localStorage.DeleteDirectory(directory);
        }

        public void DeleteFile(string file)
        {
            _localStorage.DeleteFile(file);
        }

        public bool DirectoryExists(string directory)
        {
            return _localStorage.DirectoryExists(directory);
        }

        public bool FileExists(string file)
        {
            return _localStorage.FileExists(file);
        }

        public IBoardStorage GetSubDirectory(string directory)
        {
            // Wrapped again so the sub-storage keeps this class name and this IsConnected and
            // IsEqual behaviour rather than LocalStorage's.
            return new NetworkFolderStorage(_localStorage.GetPath(directory));
        }

        public string GetDescription()
        {
            return _localStorage.GetDescription();
        }

        public string[] GetDirectories()
        {
            return _localStorage.GetDirectories();
        }

        public string[] GetFiles()
        {
            return _localStorage.GetFiles();
        }

        public string GetStorageClassName()
        {
            return CLASS_NAME;
        }

        public bool IsConnected()
        {
            try
            {
                // Directory.Exists reports an unreachable or invalid path as false. Anything that
                // still throws is logged, and false is returned.
                return System.IO.Directory.Exists(RootDir);
            }
            catch (System.Exception e)
            {
                MyDebug.WriteLine(e);
            }

            return false;
        }

        public bool IsEqual(IBoardStorage another)
        {
            if (another is NetworkFolderStorage)
            {
                string anotherRootDir = ((NetworkFolderStorage)another).RootDir;
                // Compares ignoring case, so \\Server\Share and \\server\share are equal. A path
                // with a trailing separator still differs from one without.
                return string.Compare(RootDir, anotherRootDir, true) == 0;
            }

            return false;
        }

        public Stream OpenRead(string file)
        {
            return _localStorage.OpenRead(file);
        }

        public void Serialize(XElement xmlElement)
        {
            // The XML comes entirely from LocalStorage.Serialize.
            // NetworkFolderStorageFactory.Deserialize reads a FolderPath element back.
            _localStorage.Serialize(xmlElement);
        }

        public long GetFileLastWrittenTime(string file)
        {
            return _localStorage.GetFileLastWrittenTime(file);
        }

        public long GetFileSize(string file)
        {
            return _localStorage.GetFileSize(file);
        }

        public GadgetStorage GetGadgetStorage(System.Guid gadgetGuid)
        {
            return _localStorage.GetGadgetStorage(gadgetGuid);
        }

        public void DeleteStorage()
        {
            _localStorage.DeleteStorage();
        }

        public void CopyToLocalPath(string fileName, string localPath)
        {
            _localStorage.CopyToLocalPath(fileName, localPath);
        }

        public bool TryLock(string userName)
        {
            return _localStorage.TryLock(userName);
        }

        public void Unlock()
        {
            _localStorage.Unlock();
        }

        public void RefreshStorageInfo()
        {
            //何もしない
        }

        #endregion
    }
}
