/*
 * Implements IBoardStorage on a local folder with System.IO. Every file or folder name passes
 * through GetPath: relative names are resolved under RootDir, while rooted paths are used as they
 * are. Sub-storages are new LocalStorage instances on child folders. A lock file holding a user
 * name marks ownership through TryLock and Unlock. Serialize stores RootDir under FolderPath,
 * which LocalStorageFactory.Deserialize reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    class LocalStorage:IBoardStorage
    {
        // IBoardStorageFactory
        internal const string CLASS_NAME = "LocalStorage";
        // XmlInterface
        internal const string FOLDER_PATH_ELEMENT = "FolderPath";
        const string LOCK_FILE_NAME = "storagelock";

        public LocalStorage(string rootDir)
        {
            RootDir = rootDir;
        }

        /// <summary>
        /// Example: with RootDir C:\Boards, "a.tbb" becomes C:\Boards\a.tbb, while D:\x.tbb is
        /// returned unchanged.
        /// </summary>
        public string GetPath(string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }
            return Path.Combine(RootDir, path);
        }

        /// <summary>
        /// ボードの格納場所、ファイル名ではなくフォルダまでのパスです。
        /// </summary>
        public string RootDir { get; set; }

        #region IBoardStorage メンバ

        public void CopyFile(string source, IBoardStorage destStorage, string dest)
        {
            // Between local storages the file is copied directly. For any other destination the
            // content is written through the destination storage.
            if (destStorage is LocalStorage)
            {
                // File.Copy without the overwrite flag throws IOException if the destination
                // already exists.
                File.Copy(GetPath(source), ((LocalStorage)destStorage).GetPath(dest));
            }
            else
            {
                using (Stream content = new FileStream(GetPath(source), FileMode.Open, FileAccess.Read))
                {
                    // No progress handler is passed for storage-to-storage copies.
                    destStorage.Create(dest, content, null);
                }
            }
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(GetPath(dir));
        }

        public void DeleteDirectory(string directory)
        {
            // The recursive flag removes the folder together with all of its contents.
            Directory.Delete(GetPath(directory), true);
        }

        public void DeleteFile(string file)
        {
            File.Delete(GetPath(file));
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(GetPath(directory));
        }

        public bool FileExists(string file)
        {
            return File.Exists(GetPath(file));
        }

        public string[] GetDirectories()
        {
            // Only names are returned, not full paths (for example, C:\Boards\b1 becomes b1), so
            // they can go straight back into GetPath. Directory.GetDirectories throws if RootDir
            // does not exist; GetFiles behaves the same way.
            string[] dirs = Directory.GetDirectories(RootDir);
            List<string> list = new List<string>();
            foreach (string str in dirs)
            {
                list.Add(Path.GetFileName(str));
            }
            return list.ToArray();
        }

        public string[] GetFiles()
        {
            string[] files = Directory.GetFiles(RootDir);
            List<string> list = new List<string>();
            foreach (string str in files)
            {
                list.Add(Path.GetFileName(str));
            }
            return list.ToArray();
        }

        public void MoveFile(string source, IBoardStorage destStorage, string dest)
        {
            // File.Move throws if a file already exists at the destination.
            File.Move(GetPath(source), ((LocalStorage)destStorage).GetPath(dest));
        }

        /// <summary>
        /// Returns null, rather than throwing, when the file is missing. Callers must check for
        /// null and own the returned stream, including disposing it.
        /// </summary>
        public Stream OpenRead(string file)
        {
            if (File.Exists(GetPath(file)))
            {
                return new FileStream(GetPath(file), FileMode.Open, FileAccess.Read);
            }
            return null;
        }

        public void Create(string file, Stream content, BulletinBoard.Share.CreateProgressHandler progressHandler)
        {
            // Ensures the root folder exists before the file is created in it.
            Directory.CreateDirectory(RootDir);
            // A seekable stream is rewound so the whole content is written even if it was read
            // before. A non-seekable stream is copied from its current position.
            if (content.CanSeek)
            {
                content.Seek(0, SeekOrigin.Begin);
            }
            // FileMode.Create truncates an existing file, so Create overwrites.
            using (FileStream stream = new FileStream(GetPath(file), FileMode.Create, FileAccess.ReadWrite))
            {
                StorageHelper.CopyStream(content, stream, progressHandler);
            }
        }

        /// <summary>
        /// Creates the child folder as a side effect, so the returned storage always points at an
        /// existing folder.
        /// </summary>
        public IBoardStorage GetSubDirectory(string directory)
        {
            CreateDirectory(directory);
            string fullPath = GetPath(directory);
            var storage = new LocalStorage(fullPath);
            return storage;
        }

        public bool IsConnected()
        {
            // Any exception while checking counts as not connected.
            try
            {
                return Directory.Exists(RootDir);
            }
            catch (Exception x)
            {
                MyDebug.WriteLine(x);
            }
            return false;
        }

        public bool IsEqual(IBoardStorage another)
        {
            if (another is LocalStorage)
            {
                String an = ((LocalStorage)another).RootDir;
                // The comparison is on the path strings only: C:\Boards and c:\boards are equal,
                // but C:\Boards\ with a trailing separator is not.
                return (String.Compare(RootDir, an, true) == 0); // 大文字・小文字を区別しない
            }
            return false;
        }

        public void Serialize(XElement xmlElement)
        {
            XmlHelper.WriteElement(xmlElement, FOLDER_PATH_ELEMENT, RootDir);
        }

        public string GetStorageClassName()
        {
            return CLASS_NAME;
        }

        /// <summary>
        /// 現在のストレージのパスを String で取得します。
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return RootDir;
        }

        public long GetFileLastWrittenTime(string file)
        {
            return Utility.GetLastWriteTime(GetPath(file));
        }

        public long GetFileSize(string file)
        {
            FileInfo info = new FileInfo(GetPath(file));
            return info.Length;
        }

        public GadgetStorage GetGadgetStorage(Guid gadgetGuid)
        {
            // The gadget's folder is named after the Guid's default 36-character string; it is not
            // created here.
            return new GadgetStorage(Path.Combine(RootDir, gadgetGuid.ToString()), gadgetGuid);
        }

        public void DeleteStorage()
        {
            Directory.Delete(RootDir, true);
        }

        public void CopyToLocalPath(string fileName, string localPath)
        {
            // Unlike CopyFile, this copy overwrites an existing target file.
            File.Copy(GetPath(fileName), localPath, true);
        }

        /// <summary>
        /// Returns true if the lock file was made by userName, whether it already existed with that
        /// name on its first line or was just created. Returns false for a lock held by another
        /// name, an unreadable lock file or any exception.
        /// </summary>
        public bool TryLock(string userName)
        {
            try
            {
                if (FileExists(LOCK_FILE_NAME))
                {
                    using (Stream stream = OpenRead(LOCK_FILE_NAME))
                    {
                        if (stream != null)
                        {
                            StreamReader r = new StreamReader(stream);
                            string lockMaker = r.ReadLine();
                            if ( userName == lockMaker )
                            {
                                MyDebug.WriteLine("Lock file was made by this user");
                                return true;
                            }
                            MyDebug.WriteLine("Lock file was made by [{0}]", lockMaker);
                        }
                    }
                    return false;
                }
                else
                {
                    try
                    {
                        Directory.CreateDirectory(RootDir);
                        // FileMode.CreateNew fails if the file appeared after the FileExists
                        // check, so a concurrent creator leads to false instead of being
                        // overwritten.
                        using (FileStream lockFile = new FileStream(GetPath(LOCK_FILE_NAME), FileMode.CreateNew, FileAccess.Write))
                        {
                            StorageHelper.CopyStream(userName.StringToStream(), lockFile);
                        }
                    }
                    catch (IOException x)
                    {
                        MyDebug.WriteLine("CreateNew failed [{0}]", x);
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception x)
            {
                MyDebug.WriteLine(x);
            }
            return false;
        }

        /// <summary>
        /// Deletes the lock file whatever name it holds; errors are only logged.
        /// </summary>
        public void Unlock()
        {
            try
            {
                if (FileExists(LOCK_FILE_NAME))
                {
                    DeleteFile(LOCK_FILE_NAME);
                }
                else
                {
                    MyDebug.WriteLine("Not locked");
                }
            }
            catch (Exception x)
            {
                MyDebug.WriteLine(x);
            }
        }

        /// <summary>
        /// Intentionally empty: the only state this class holds is RootDir, so there is nothing to
        /// refresh.
        /// </summary>
        public void RefreshStorageInfo()
        {
        }

        #endregion
    }
}
