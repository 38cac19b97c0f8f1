/*
 * Keeps a board's files and subfolders in one remote folder, using BoxNetHelper REST calls keyed
 * by folder and file ids. Reads answer from the cached "folder" element of a get_account_tree
 * listing. Writes call the service directly and then mark the cache stale. GetSubDirectory hands
 * out child storages cut from this listing, each linked back to its parent. A folder named "lock"
 * inside the storage acts as a mutex between users: TryLock creates it and Unlock deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using BulletinBoard.Share;
using System.Linq;

namespace BulletinBoard.BoxNet {
    /// <summary>
    /// Board storage on one cloud folder. The folder listing is cached in _folderElement and
    /// fetched again after any write here or in a folder below marks it dirty.
    /// </summary>
    class BoxNetStorage : IBoardStorage {
        internal const string CLASS_NAME = "BoxNetStorage";
        /// <summary>
        /// Element names shared with BoxNetStorageFactory.Deserialize, so Serialize and the factory
        /// must agree on them.
        /// </summary>
        internal const string TOKEN_ELEMENT = "Token";
        internal const string FOLDER_ID_ELEMENT = "FolderId";
        /// <summary>
        /// Name of the lock folder made by TryLock; GetDirectories hides it so it never looks like
        /// board content.
        /// </summary>
        private const string LOCK_FOLDER_NAME = "lock";

        /// <summary>
        /// Id of the lock folder taken by TryLock; while null, Unlock has to find the lock folder
        /// in a fresh listing.
        /// </summary>
        private string _lockFolderId;
        /// <summary>
        /// Remote id of this folder; every request and IsEqual key on it.
        /// </summary>
        private string _folderId;
        private BoxNetHelper _boxNet = new BoxNetHelper();

        /// <summary>
        /// Stays null until the first successful listing, and after a failed refresh it keeps the
        /// previous tree.
        /// </summary>
        private XElement _folderElement;
        // The storage whose listing holds this folder's: a write here makes it stale too.
        private BoxNetStorage _parent;

        /// <summary>
        /// Starts dirty, so the first read fetches the listing; nothing is requested here.
        /// </summary>
        public BoxNetStorage(string token, string folderId) {
            _boxNet.AuthToken = token;
            _folderId = folderId;
            IsElementDirty = true;
        }

        /// <summary>
        /// Used by GetSubDirectory: it starts clean with the parent's element for this folder, so
        /// reads need no request until a write here or below sets it dirty.
        /// </summary>
        private BoxNetStorage(string token, string folderId, XElement folderElement, BoxNetStorage parent) {
            _boxNet.AuthToken = token;
            _folderId = folderId;
            _folderElement = folderElement;
            _parent = parent;
            IsElementDirty = false;
        }


        /// <summary>
        /// Linear scan of files/file elements with an exact, case-sensitive file_name match; the
        /// first match wins. Returns null when there is no files element or no match. Callers
        /// refresh first.
        /// </summary>
        private string GetFileAttribute(string fileName, string attributeName) {
            var filesElm = XmlHelper.SelectSingleNode(_folderElement, "files");
            if(filesElm != null) {
                foreach(var fileElm in XmlHelper.SelectNodes(filesElm, "file")) {
                    var fn = XmlHelper.GetAttribute(fileElm, "file_name");
                    if(fileName == fn) {
                        var val = XmlHelper.GetAttribute(fileElm, attributeName);
                        return val;
                    }
                }
            }
            return null;
        }
    
        /// <summary>
        /// Same scan as GetFileAttribute, but over folders/folder elements matched by their name
        /// attribute.
        /// </summary>
        private string GetFolderAttribute(string folderName, string attributeName) {
            var foldersElm = XmlHelper.SelectSingleNode(_folderElement, "folders");
            if(foldersElm != null) {
                foreach(var folderElm in XmlHelper.SelectNodes(foldersElm, "folder")) {
                    var fn = XmlHelper.GetAttribute(folderElm, "name");
                    if(folderName == fn) {
                        var val = XmlHelper.GetAttribute(folderElm, attributeName);
                        return val;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only on a listing_ok status. On any other status or exception the cached
        /// element and the dirty flag stay as they were, so a later RefreshIfDirty tries again.
        /// </summary>
        private bool RefreshFolderElement() {
            try {
                var root = _boxNet.RestRequest("get_account_tree", true,
                    new BoxNetHelper.RestParam("folder_id", _folderId),
                    new BoxNetHelper.RestParam("params[]", "nozip"));
                if(BoxNetHelper.GetResponseStatus(root) == "listing_ok") {
                    var treeElm = XmlHelper.SelectSingleNode(root, "tree");
                    var folderElm = XmlHelper.SelectSingleNode(treeElm, "folder");
                    _folderElement = folderElm;
                    IsElementDirty = false;
                    return true;
                }
            }
            catch(Exception exp) {
                MyDebug.WriteLine(exp);
            }
            return false;
        }
        /// <summary>
        /// Any failure is ignored here, so reads go on with the old tree, or with none before the
        /// first success.
        /// </summary>
        private void RefreshIfDirty() {
            if(IsElementDirty) {
                RefreshFolderElement();
            }
        }

        private bool IsElementDirty { get; set; }

        /// <summary>
        /// After a write the listing of this folder and those of the folders above it are fetched
        /// again, so that a sub-storage taken from them later sees the write.
        /// </summary>
        private void SetElementDirty() {
            IsElementDirty = true;
            if(_parent != null) {
                _parent.SetElementDirty();
            }
        }

        /// <summary>
        /// Empty names and the lock folder are dropped; with no folders element the result is an
        /// empty array.
        /// </summary>
        public string[] GetDirectories() {
            RefreshIfDirty();
            var result = new List<string>();
            
            var foldersElm = XmlHelper.SelectSingleNode(_folderElement, "folders");
            if(foldersElm != null) {
                foreach(var folderElm in XmlHelper.SelectNodes(foldersElm, "folder")) {
                    var fn = XmlHelper.GetAttribute(folderElm, "name");
                    if(!string.IsNullOrEmpty(fn) && fn != LOCK_FOLDER_NAME) {
                        result.Add(fn);
                    }
                }
            }

            return result.ToArray();
        }
        /// <summary>
        /// Empty file names are skipped; with no files element the result is an empty array.
        /// </summary>
        public string[] GetFiles() {
            RefreshIfDirty();

            var result = new List<string>();

            var filesElm = XmlHelper.SelectSingleNode(_folderElement, "files");
            if(filesElm != null) {
                foreach(var fileElm in XmlHelper.SelectNodes(filesElm, "file")) {
                    var fn = XmlHelper.GetAttribute(fileElm, "file_name");
                    if(!string.IsNullOrEmpty(fn)) {
                        result.Add(fn);
                    }
                }
            }

            return result.ToArray();
        }
        /// <summary>
        /// GetFiles also calls RefreshIfDirty, but the flag is already clear by then, so this makes
        /// at most one request.
        /// </summary>
        public bool FileExists(string file){
            RefreshIfDirty();
            var files = GetFiles();
            return files.Contains(file);
        }
        /// <summary>
        /// Goes through GetDirectories, so asking for "lock" gives false even while the lock folder
        /// exists.
        /// </summary>
        public bool DirectoryExists(string directory) {
            RefreshIfDirty();
            var files = GetDirectories();
            return files.Contains(directory);
        }
        /// <summary>
        /// Returns null rather than throwing when the name is not in the listing or the download
        /// gives no stream; CopyToLocalPath turns that null into an exception.
        /// </summary>
        public Stream OpenRead(string file) {
            RefreshIfDirty();
            var fileId = GetFileAttribute(file, "id");
            if(!string.IsNullOrEmpty(fileId)) {
                var fileStream = _boxNet.DownloadFile(fileId);
                if(fileStream != null) {
                    return fileStream;
                }
                else {
                    MyDebug.WriteLine("download failed");
                }
            }
            else {
                MyDebug.WriteLine("file id not found");
            }
            return null;
        }
        /// <summary>
        /// Needs no refresh, because the upload targets the folder id and not a listed file id. Any
        /// status other than upload_ok throws with the raw response, and the cache is only marked
        /// dirty after success.
        /// </summary>
        public void Create(string file, Stream contents, CreateProgressHandler progressHandler) {
            var files = new List<KeyValuePair<string, Stream>>();
            files.Add(new KeyValuePair<string, System.IO.Stream>(file, contents));
            var uploadResult = _boxNet.UploadFiles(_folderId, files, null, progressHandler);
            var status = BoxNetHelper.GetResponseStatus(uploadResult);
            if(status !=  "upload_ok") {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, uploadResult.ToString());
            }
            SetElementDirty();
        }

        public void CreateDirectory(string dir) {
            var result = _boxNet.RestRequest("create_folder", true, 
                new BoxNetHelper.RestParam("parent_id", _folderId), 
                new BoxNetHelper.RestParam("name", dir),
                new BoxNetHelper.RestParam("share", "0"));
            var status = BoxNetHelper.GetResponseStatus(result);
            // s_folder_exists is accepted, so creating a directory that already exists succeeds.
            if(status != "create_ok" && status != "s_folder_exists") {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, result.ToString());
            }
            SetElementDirty();
        }

        /// <summary>
        /// The file id comes from the listing, so an unknown name throws before any request is
        /// sent.
        /// </summary>
        public void DeleteFile(string file) {
            RefreshIfDirty();
            string fileId = GetFileAttribute(file, "id");
            if(string.IsNullOrEmpty(fileId)) {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, "file not found: " + file);
            }
            var result = _boxNet.RestRequest("delete", true,
                new BoxNetHelper.RestParam("target", "file"),
                new BoxNetHelper.RestParam("target_id", fileId));
            var status = BoxNetHelper.GetResponseStatus(result);
            if(status !=  "s_delete_node") {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, result.ToString());
            }
            SetElementDirty();
        }

        /// <summary>
        /// Does not mark the cache dirty; DeleteDirectory does that after calling it, while Unlock
        /// does not.
        /// </summary>
        private void DeleteDirectoryById(string folderId) {
            var result = _boxNet.RestRequest("delete", true,
                new BoxNetHelper.RestParam("target", "folder"),
                new BoxNetHelper.RestParam("target_id", folderId));
            var status = BoxNetHelper.GetResponseStatus(result);
            if(status !=  "s_delete_node") {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, result.ToString());
            }
        }

        public void DeleteDirectory(string directory) {
            RefreshIfDirty();
            string folderId = GetFolderAttribute(directory, "id");
            if(string.IsNullOrEmpty(folderId)) {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, "directory not found: " + directory);
            }
            DeleteDirectoryById(folderId);
            SetElementDirty();
        }

        /// <summary>
        /// FileMode.Create creates or truncates localPath. A using block accepts a null stream, so
        /// the null check inside it runs before anything is disposed.
        /// </summary>
        public void CopyToLocalPath(string fileName, string localPath) {
            using(var stream = OpenRead(fileName)) {
                if(stream == null) {
                    throw new BulletinBoardException(ErrorCode.BoxNet, null, "file not found: " + fileName);
                }
                using(var fs = new System.IO.FileStream(localPath, FileMode.Create, FileAccess.Write)) {
                    StorageHelper.CopyStream(stream, fs);
                }
            }
        }

        /// <summary>
        /// create_folder works as a test-and-set. create_ok means this call made the lock.
        /// s_folder_exists means a lock is already there, and it counts as held only when its
        /// user_id equals the current account's user_id from get_account_info. Any other status or
        /// any exception returns false. Creating the lock does not mark the listing dirty.
        /// </summary>
        public bool TryLock(string userName) {
            try {
                var result = _boxNet.RestRequest("create_folder", true, 
                    new BoxNetHelper.RestParam("parent_id", _folderId), 
                    new BoxNetHelper.RestParam("name", LOCK_FOLDER_NAME),
                    new BoxNetHelper.RestParam("share", "0"));
                var status = BoxNetHelper.GetResponseStatus(result);
                if("create_ok" == status) {
                    // If the response has no folder element, _lockFolderId keeps its old value,
                    // and Unlock may fall back to looking the lock up by name.
                    var folder = XmlHelper.SelectSingleNode(result, "folder");
                    if(folder != null) {
                        _lockFolderId = XmlHelper.ReadElementText(folder, "folder_id", null);
                    }
                    MyDebug.WriteLine("lock success: id [{0}]", _folderId);
                    return true;
                }
                else if("s_folder_exists" == status) {
                    var folder = XmlHelper.SelectSingleNode(result, "folder");
                    var lockUserId = XmlHelper.ReadElementText(folder, "user_id", null);
                    var resultAccount = _boxNet.RestRequest("get_account_info", true);
                    MyDebug.WriteLine(resultAccount);
                    var user = XmlHelper.SelectSingleNode(resultAccount, "user");
                    var userUserId = XmlHelper.ReadElementText(user, "user_id", null);
                    // If either id is empty, the lock is treated as held by another user.
                    if(!string.IsNullOrEmpty(lockUserId) && !string.IsNullOrEmpty(userUserId) && lockUserId == userUserId) {
                        _lockFolderId = XmlHelper.ReadElementText(folder, "folder_id", null);
                        MyDebug.WriteLine("locked by same user. success: id [{0}]", _folderId);
                        return true;
                    }
                    else {
                        MyDebug.WriteLine("locked by another user. fail");
                        return false;
                    }
                    
                }
                else {
                    MyDebug.WriteLine("lock failed");
                    return false;
                }
            }
            catch(Exception exp) {
                MyDebug.WriteLine(exp);
                return false;
            }
        }
        /// <summary>
        /// Exceptions are logged and swallowed. With a remembered id the lock is deleted directly.
        /// Otherwise a forced listing is used, and any folder named lock is deleted whoever created
        /// it.
        /// </summary>
        public void Unlock() {
            try {
                if(!string.IsNullOrEmpty(_lockFolderId)) {
                    MyDebug.WriteLine("Unlock lockFolderId [{0}]", _lockFolderId);
                    DeleteDirectoryById(_lockFolderId);
                    // Only reached when the delete succeeded; if it throws, the id is kept so a
                    // later Unlock tries again.
                    _lockFolderId = null;
                }
                else {
                    // A forced refresh, because creating the lock never set the dirty flag and the
                    // cache may not contain it.
                    RefreshFolderElement();
                    var lockFolderId = GetFolderAttribute(LOCK_FOLDER_NAME, "id");
                    MyDebug.WriteLine("Unlock id [{0}]", lockFolderId);
                    if(!string.IsNullOrEmpty(lockFolderId)) {
                        DeleteDirectoryById(lockFolderId);
                    }
                }
            }
            catch(Exception exp) {
                MyDebug.WriteLine(exp);
            }
        }

        /// <summary>
        /// Exact name match that does not skip "lock"; returns null when nothing matches. The child
        /// shares this token, keeps its own BoxNetHelper, and has this storage as parent so its
        /// writes dirty this listing.
        /// </summary>
        public IBoardStorage GetSubDirectory(string directory) {
            RefreshIfDirty();
            var foldersElm = XmlHelper.SelectSingleNode(_folderElement, "folders");
            if(foldersElm != null) {
                foreach(var folderElm in XmlHelper.SelectNodes(foldersElm, "folder")) {
                    var fn = XmlHelper.GetAttribute(folderElm, "name");
                    if(directory == fn) {
                        var fi = XmlHelper.GetAttribute(folderElm, "id");
                        var bs = new BoxNetStorage(_boxNet.AuthToken, fi, folderElm, this);
                        return bs;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Always sends a listing request; on success it also replaces the cache and clears the
        /// dirty flag.
        /// </summary>
        public bool IsConnected() {
            return RefreshFolderElement();
        }


        /// <summary>
        /// Compares folder ids only; the token is not compared.
        /// </summary>
        public bool IsEqual(IBoardStorage another) {
            var bns = another as BoxNetStorage;
            if(bns == null) {
                return false;
            }
            return bns._folderId == _folderId;
        }


        /// <summary>
        /// Parses the listing's updated attribute with Int64.Parse, so text that is not a number
        /// throws FormatException. A missing value throws a BulletinBoardException whose message
        /// contains the whole cached tree.
        /// </summary>
        public long GetFileLastWrittenTime(string file) {
            RefreshIfDirty();
            var updated = GetFileAttribute(file, "updated");
            if(!string.IsNullOrEmpty(updated)) {
                var result = Int64.Parse(updated);
                return result;
            }
            throw new BulletinBoardException(ErrorCode.BoxNet, null, "updated time not found: file " + file + " tree: " + _folderElement.ToString());
        }

        /// <summary>
        /// Same pattern as GetFileLastWrittenTime, reading the size attribute.
        /// </summary>
        public long GetFileSize(string file) {
            RefreshIfDirty();
            var updated = GetFileAttribute(file, "size");
            if(!string.IsNullOrEmpty(updated)) {
                var result = Int64.Parse(updated);
                return result;
            }
            throw new BulletinBoardException(ErrorCode.BoxNet, null, "file size not found: file " + file + " tree: " + _folderElement.ToString());
        }

        /// <summary>
        /// Deletes this storage's own folder; SetElementDirty passes staleness up to the parent,
        /// whose listing held the folder.
        /// </summary>
        public void DeleteStorage() {
            var result = _boxNet.RestRequest("delete", true,
                new BoxNetHelper.RestParam("target", "folder"),
                new BoxNetHelper.RestParam("target_id", _folderId));
            var status = BoxNetHelper.GetResponseStatus(result);
            if(status !=  "s_delete_node") {
                throw new BulletinBoardException(ErrorCode.BoxNet, null, result.ToString());
            }
            SetElementDirty();
        }

        /// <summary>
        /// Only the token and folder id are written. Cache, parent and lock id are not, so a
        /// storage rebuilt by the factory starts dirty with no parent.
        /// </summary>
        public void Serialize(XElement xmlElement) {
            XmlHelper.WriteElement(xmlElement, TOKEN_ELEMENT, _boxNet.AuthToken);
            XmlHelper.WriteElement(xmlElement, FOLDER_ID_ELEMENT, _folderId);
        }

        public string GetStorageClassName() {
            return CLASS_NAME;
        }

        public string GetDescription() {
            return App.GetResourceString("BOX_NET_STORAGE_DESCRIPTION");
        }

        /// <summary>
        /// Forced refresh; the success result is discarded.
        /// </summary>
        public void RefreshStorageInfo() {
            RefreshFolderElement();
        }
        /// <summary>
        /// Manual check against a real folder. It lists folders and files with existence probes
        /// (including "_"-prefixed names that should not exist), then uploads, reads, re-uploads
        /// and deletes testfile.txt, and creates and deletes testFolder, asserting existence after
        /// each step.
        /// </summary>
        public static void Test(string token, string folderId) {
            var bns = new BoxNetStorage(token, folderId);

            var directories = bns.GetDirectories();
            var files = bns.GetFiles();

            MyDebug.WriteLine("-folders");
            foreach(var d in directories) {
                MyDebug.WriteLine(d);
                MyDebug.WriteLine(" folder: " + d);
                MyDebug.WriteLine(" Directory exists [{0}]", bns.DirectoryExists(d));
                MyDebug.WriteLine(" FileExists [{0}]", bns.FileExists(d));
                MyDebug.WriteLine(" DirectoryExists dummy [{0}]", bns.DirectoryExists("_" + d));
                var sub = bns.GetSubDirectory(d);
                var subDirs = sub.GetDirectories();
                var subFiles = sub.GetFiles();
                MyDebug.WriteLine(" -folders");
                foreach(var sd in subDirs) {
                    MyDebug.WriteLine("  " + sd);
                }
                MyDebug.WriteLine(" -files");
                foreach(var sf in subFiles) {
                    MyDebug.WriteLine("  " + sf);
                }
            }
            MyDebug.WriteLine("-files");
            foreach(var f in files) {
                MyDebug.WriteLine(" file: " + f);
                MyDebug.WriteLine(" FileExists [{0}]", bns.FileExists(f));
                MyDebug.WriteLine(" DirectoryExists [{0}]", bns.DirectoryExists(f));
                MyDebug.WriteLine(" FileExists dummy [{0}]", bns.FileExists("_" + f));
            }

            var file = "testfile.txt";
            var testContent = "This is a test file";
            using(var ms = new MemoryStream()) {
                using(var sw = new StreamWriter(ms)) {
                    sw.Write(testContent);
                    sw.Flush();
                    // Rewinds the stream after writing so the upload sends the content from
                    // position 0.
                    ms.Seek(0, SeekOrigin.Begin);
                    bns.Create(file, ms, null);
                    bool exists = bns.FileExists(file);
                    MyDebug.WriteLine("Test file is created. FileExists {0}", exists);
                    MyDebug.Assert(exists);

                    var lastUpdated = bns.GetFileLastWrittenTime(file);


                    // Waits one second before the second upload; both updated values are then
                    // logged side by side.
                    Interop.Sleep(1000);

                    using(var fs = bns.OpenRead(file)) {
                        using(var reader = new StreamReader(fs)) {
                            var resultString = reader.ReadToEnd();
                            MyDebug.WriteLine("File [{0}] content [{1}]", file, resultString);
                        }
                    }
                    using(var ms2 = new MemoryStream()) {
                        using(var sw2 = new StreamWriter(ms2)) {
                            sw2.Write(testContent);
                            sw2.Flush();
                            ms2.Seek(0, SeekOrigin.Begin);
                            bns.Create(file, ms2, null);

                            var lastUpdated2 = bns.GetFileLastWrittenTime(file);
                            MyDebug.WriteLine("Updated {0} {1}", lastUpdated, lastUpdated2);
                        }
                    }
                    bns.DeleteFile(file);
                    exists = bns.FileExists(file);
                    MyDebug.WriteLine("Test file is deleted. FileExists {0}", exists);
                    MyDebug.Assert(!exists);

                    var folder = "testFolder";
                    bns.CreateDirectory(folder);
                    exists = bns.DirectoryExists(folder);
                    MyDebug.WriteLine("Test folder is created. DirectoryExists {0}", exists);
                    MyDebug.Assert(exists);

                    bns.DeleteDirectory(folder);
                    exists = bns.DirectoryExists(folder);
                    MyDebug.WriteLine("Test folder is deldted. DirectoryExists {0}", exists);
                    MyDebug.Assert(!exists);

                }
            }

        }
    }
}
