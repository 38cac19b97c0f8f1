/*
 * Builds file-based gadgets from an IShellFile, and rebuilds them from saved XML, preferring a
 * cached bitmap and falling back to the real file. Deserialize first lets clipping gadgets go to
 * their own factory. Otherwise it resolves the target from an item id list, then a link, then the
 * "file" element, and records whether the target is relative to the gadget storage. The archive,
 * restore and V2 conversion members rewrite the "file", "cache" and "cacheIcon" elements in place
 * so the same XML points at archived, restored or newly copied files. ReadFileFullPath is the
 * shared step that turns a stored, possibly relative "file" value into a full path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BulletinBoard.Clipping;
using BulletinBoard.Share;
using BulletinBoard.Vega;
using global::WebClip;

namespace BulletinBoard.Gadget
{
    class FileGadgetFactory : IGadgetFactory, IGadgetFactoryArchive 
                             ,IGadgetFactoryConverterV2
    {
        /// <summary>
        /// These suffixes are appended to the full shell file name rather than replacing its
        /// extension: for report.docx the thumbnail is report.docx.png and the icon is
        /// report.docx.icon.png.
        /// </summary>
        public const string THUMBNAIL_EXT = ".png";
        public const string ICON_EXT = ".icon.png";
        private IBulletinBoard _board;

        /// <summary>
        /// Builds the same icon path that CreateFileGadget uses, from the shell file name alone.
        /// </summary>
        public static string CreateIconFilePath(IBulletinBoard board, IShellFile shellFile)
        {
            return shellFile.FileName + ICON_EXT;
        }

        /// <summary>
        /// IGadgetFactoryのメソッド (新規作成)
        /// </summary>
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, 
                                    IGadgetStorage storage, object parameter)
        {
            // Only an IShellFile is accepted as the parameter; any other object, null included, is
            // logged and gives null. Exceptions are logged and swallowed, so callers see only null
            // on failure.
            try
            {
                var filePath = parameter as IShellFile;
                if (filePath == null)
                {
                    MyDebug.WriteLine("Invalid parameter {0}", parameter);
                    return null;
                }

                return CreateFileGadget(defaultWidth, defaultHeight, storage, filePath);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// FileGadget作成
        /// </summary>
        public FileGadget CreateFileGadget(double defaultWidth, double defaultHeight, 
                                           IGadgetStorage storage, IShellFile shellFile)
        {
            try
            {
                // Thumbnail and icon paths are the shell file name with THUMBNAIL_EXT and ICON_EXT
                // appended, and are passed to FileGadget along with the storage and default size.
                var thumbPath = shellFile.FileName + THUMBNAIL_EXT;
                var iconPath = shellFile.FileName + ICON_EXT;
                var result = new FileGadget(shellFile, thumbPath, iconPath, 
                                               storage, defaultWidth, defaultHeight);
                return result;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                return null;
            }
        }

        public string GetDisplayName()
        {
            // FindResource throws when the key is absent from the application resources; the as
            // cast gives null if the resource is not a string.
            return Application.Current.FindResource("FILE_GADGET_DISPLAY_NAME") as string;
        }

        public string GetGadgetClassName()
        {
            return typeof(FileGadget).FullName;
        }

        /// <summary>
        /// IGadgetFactoryのメソッド (復旧)
        /// </summary>
        public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            //クリッピングの場合
            if (ClippingGadgetFactory.IsClippingGadget(xmlElement))
            {
                // Clipping gadgets are rebuilt entirely by ClippingGadgetFactory, so none of the
                // shell file resolution below runs for them.
                return ClippingGadgetFactory.DeserializeClippingGadget(
                                                 xmlElement, storage, width, height);
            }

            //実行するファイルを特定する
            bool preInstall = XmlHelper.ReadElementBool(xmlElement, "preinstall", false);
            // Three sources are tried in turn, each only while shellFile is still null: item id
            // list, then link, then the plain path element.
            IShellFile shellFile = null;
            bool isFileRelative = false;

            //アイテムリストから抽出
            if (shellFile == null)
            {
                shellFile = ShellFileItemIdList.Deserialize(xmlElement);
            }

            //リンクから抽出
            if (shellFile == null)
            {
                shellFile = ShellFileLink.Deserialize(xmlElement, storage);
                if (shellFile != null)
                {
                    // A link read from the XML is resolved against the gadget storage, so the
                    // gadget is marked relative.
                    isFileRelative = true;
                }
            }

            //パスから抽出
            if (shellFile == null)
            {
                // isFileRelative becomes true here only when the "relative" element is set and the
                // path was joined to the storage root.
                var filePath = ReadFileFullPath(xmlElement, storage, ref isFileRelative);
                // The undecoded text is kept because the %StartMenu% test below must see the
                // stored form, before DecodeSpecialFolder rewrites it.
                string originalFilePath = filePath;
                if (preInstall)
                {
                    filePath = StringUtility.DecodeSpecialFolder(filePath);
                }
                if (filePath != null)
                {
                    shellFile = new ShellFilePath(filePath);
                }
                // Preinstalled gadgets must point at an existing file. A path starting with
                // %StartMenu% when VegaSettings.IsHome is set is retried: passes i = 0..9 each log
                // and call Interop.Sleep(1000), and at i = 10 the method logs and throws
                // GadgetException, giving eleven existence checks in all. Any other missing file
                // throws on the first check.
                if (preInstall)
                {
                    bool isStartMenuFile = 0 == originalFilePath.IndexOf("%StartMenu%");
                    for (int i = 0;; ++i)
                    {
                        if (File.Exists(filePath))
                        {
                            break;
                        }
                        if (isStartMenuFile && VegaSettings.IsHome)
                        {
                            if (i < 10)
                            {
                                ErrorMessage.WriteErrorLog("Deserialize: File [" + filePath + 
                                                            "] does not exist (StartMenu). retry " + i);
                                Interop.Sleep(1000);
                                continue;
                            }
                            ErrorMessage.WriteErrorLog("Deserialize: File [" + filePath + 
                                                        "] does not exist (StartMenu)");
                            throw new GadgetException();
                        }
                        ErrorMessage.WriteErrorLog("Deserialize: File [" + filePath + 
                                                    "] does not exist");
                        throw new GadgetException();
                    }
                }
            }

            // Reached when no source gave a shell file, e.g. the XML has no item id list, no link
            // and no "file" element.
            if (shellFile == null)
            {
                MyDebug.WriteLine("FileGadget: failed to load setting");
                return null;
            }

            //キャッシュから
            FileGadget gadget = DeserializeCached(shellFile, xmlElement, storage, width, height);
            if (gadget == null)
            {
                MyDebug.WriteLine("FileGadget: Create from file [{0}]", shellFile);
                //キャッシュから作れなかったのでファイルから作る
                gadget = CreateFileGadget(width, height, storage, shellFile);
                gadget.SetSize(new Size(width, height), ResizeEdge.DEFAULT);
            }

            // These flags come from the XML and from the resolution above, and are applied
            // whichever path built the gadget.
            gadget.IsRelative = isFileRelative;
            bool isCopy = XmlHelper.ReadElementBool(xmlElement, "copy", false);
            bool isCapturedPreview = XmlHelper.ReadElementBool(xmlElement, "capturedPreview", false);
            gadget.IsCopy = isCopy;
            gadget.IsCapturedPreview = isCapturedPreview;

            return gadget;
        }

        /// <summary>
        /// キャッシュファイルから作る
        /// </summary>
        private FileGadget DeserializeCached(IShellFile shellFile, XElement xmlElement, 
                                             IGadgetStorage storage, double width, double height)
        {
            // Stays null on any exception, including bool.Parse failing on non-boolean text, so
            // Deserialize falls back to building the gadget from the file.
            FileGadget result = null;			

            try
            {
                // Each element read below is required; the first one that is missing or empty
                // aborts with a log line and null.
                string cachePath = XmlHelper.ReadElementText(xmlElement, "cache", null);
                if (string.IsNullOrEmpty(cachePath))
                {
                    MyDebug.WriteLine("DeserializeCached: cachePath is empty");
                    return null;
                }

                string displayName = XmlHelper.ReadElementText(xmlElement, "displayName", null);
                if (string.IsNullOrEmpty(displayName))
                {
                    MyDebug.WriteLine("DeserializeCached: displayName is empty");
                    return null;
                }

                string strIsIcon = XmlHelper.ReadElementText(xmlElement, "icon", null);
                if (string.IsNullOrEmpty(strIsIcon))
                {
                    MyDebug.WriteLine("DeserializeCached: strIsIcon is empty");
                    return null;
                }
                bool isIcon = bool.Parse(strIsIcon);

                string cacheIconPath = null;
                // An icon cache path is required only for non-icon gadgets whose shell file is a
                // file path; in every other case cacheIconPath stays null.
                if (!isIcon && shellFile.IsFilePath)
                {
                    cacheIconPath = XmlHelper.ReadElementText(xmlElement, "cacheIcon", null);
                    if (string.IsNullOrEmpty(cacheIconPath))
                    {
                        MyDebug.WriteLine("Icon cache doesn't exist [{0}]", cacheIconPath);
                        return null;
                    }
                }

                string strIsFolder = XmlHelper.ReadElementText(xmlElement, "folder", null);
                if (string.IsNullOrEmpty(strIsFolder))
                {
                    MyDebug.WriteLine("DeserializeCached: strIsFolder is empty");
                    return null;
                }
                bool isFolder = bool.Parse(strIsFolder);

                //キャッシュに記録してるIsLinkが更新に追いついていないかもしれないのでファイルからリンク状態を振り直す
                bool isLink = XmlHelper.ReadElementBool(xmlElement, "link", false);
                ShellFileLink shellFileLink;
                if (isLink && (shellFile is ShellFilePath))
                {
                    try
                    {
                        shellFileLink = new ShellFileLink((ShellFilePath)shellFile, storage);
                        MyDebug.WriteLine("ShellFilePath [{0}] to ShellFileLink [{1}]", shellFile.FilePath, shellFileLink.FilePath);
                        shellFile = shellFileLink;
                        isLink = false;
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }
                }
                
                // Existence is checked through storage.FileExists, the same storage that the
                // bitmap is then loaded from.
                if (!storage.FileExists(cachePath))
                {
                    MyDebug.WriteLine("DeserializeCached: Cache [{0}] does not exist", cachePath);
                    return null;
                }

                BitmapSource source = FileGadget.CreateBitmapSoruceFromFile(cachePath, storage);
                if (source == null)
                {
                    MyDebug.WriteLine("DeserializeCached: failed to create bitmap [{0}]", cachePath);
                    return null;
                }
                // The image is sized to the saved width and height; the cache path, icon path and
                // flags go to FileGadget unchanged.
                var image = new System.Windows.Controls.Image()
                                                       {
                                                           Source = source,
                                                           Width = width,
                                                           Height = height,
                                                       };
                    
                result = new FileGadget(image, shellFile, cachePath, cacheIconPath,
                                        displayName, isIcon, isFolder, storage);
                MyDebug.WriteLine("FileGadget: Create from cache [{0}]", cachePath);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
            return result;
        }

        /// <summary>
        /// No preview element is provided for this gadget type, and IsAvailable below reports true
        /// in every case.
        /// </summary>
        public System.Windows.FrameworkElement GetGadgetImage()
        {
            return null;
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(IBulletinBoard board)
        {
            _board = board;
        }

        /// <summary>
        /// 実ファイルのフルパスを用意
        /// </summary>
        private string ReadFileFullPath(XElement xmlElement, IGadgetStorage storage, ref bool isFileRelative)
        {
            // A missing "file" element gives null, which callers treat as a gadget whose target is
            // not stored as a plain path.
            string filePath = XmlHelper.ReadElementText(xmlElement, "file", null);
            if (filePath == null)
            {
                return null;
            }

            //相対パスかどうか
            bool relative = XmlHelper.ReadElementBool(xmlElement, "relative", false);
            // Relative paths are joined to the storage root: a RootDir of C:\board\g1 and a file
            // of sound.wav give C:\board\g1\sound.wav. The cast requires the storage to be a
            // GadgetStorage and throws otherwise.
            if (relative)
            {
                var dirStorage = (GadgetStorage)storage;
                string baseDir = dirStorage.RootDir;
                filePath = Path.Combine(baseDir, filePath);
                isFileRelative = true;
            }
            return filePath;
        }

        #region IGadgetFactoryArchive メンバ

        /// <summary>
        /// Matches on the full path first, then on the file name alone, both ignoring case. A full
        /// path match anywhere wins; otherwise the first name match wins, so two files with the same
        /// name in different folders can map to the same archive entry.
        /// </summary>
        private bool TryGetArchiveFile(Dictionary<string, string> archivedFiles, 
                                       string fileName, out string archiveFile)
        {
            //フルパスが一致するか
            foreach (var pair in archivedFiles)
            {
                if (string.Compare(pair.Key, fileName, true) == 0)
                {
                    archiveFile = pair.Value;
                    return true;
                }
            }
            foreach (var pair in archivedFiles)
            {
                if (string.Compare(Path.GetFileName(pair.Key), Path.GetFileName(fileName), true) == 0)
                {
                    archiveFile = pair.Value;
                    return true;
                }
            }
            // On failure the out value is an empty string; callers rely on the return value, not
            // on this text.
            archiveFile = "";
            return false;
        }

        public bool ArchiveGadget(XElement xmlElement, IGadgetStorage storage, Dictionary<string, string> archivedFiles)
        {
            //ファイルを記録する
            string filePath;
            // Returns true when there is no "file" element, since there is no path to archive.
            // Returns false when the file is not among the archived files, and in that case the
            // XML is left unchanged. The cache and cache icon are rewritten only when a match is
            // found; a missing one does not fail the archive.
            bool isFileRelative = false;
            filePath = ReadFileFullPath(xmlElement, storage, ref isFileRelative);
            if (filePath == null)
            {
                return true;
            }
            string archiveFile;
            if (TryGetArchiveFile(archivedFiles, filePath, out archiveFile))
            {
                XmlHelper.WriteElement(xmlElement, "file", archiveFile);
            }
            else
            {
                MyDebug.WriteLine("FileGadgetFactory.ArchiveGadget: File [{0}] does not exist", filePath);
                return false;
            }

            //キャッシュファイルを記録する
            string cacheFile = XmlHelper.ReadElementText(xmlElement, "cache", null);
            if (!string.IsNullOrEmpty(cacheFile))
            {
                string archiveCacheFile;
                if (TryGetArchiveFile(archivedFiles, cacheFile, out archiveCacheFile))
                {
                    XmlHelper.WriteElement(xmlElement, "cache", archiveCacheFile);
                }
            }

            //キャッシュのアイコンファイルも記録する
            string cacheIconFile = XmlHelper.ReadElementText(xmlElement, "cacheIcon", null);
            if (!string.IsNullOrEmpty(cacheIconFile))
            {
                string archiveCacheIconFile;
                if (TryGetArchiveFile(archivedFiles, cacheIconFile, out archiveCacheIconFile))
                {
                    XmlHelper.WriteElement(xmlElement, "cacheIcon", archiveCacheIconFile);
                }
            }

            return true;
        }

        public string[] GetAssociatedFiles(XElement xmlElement, IGadgetStorage storage)
        {
            // Lists the file, its cache and, if present, its cache icon. The cache entry is added
            // even when its element is absent, as an empty string. A null return means the gadget
            // has no "file" element.
            List<string> files = new List<string>();

            //XMLが指すファイル
            bool isFileRelative = false;
            string filePath;
            filePath = ReadFileFullPath(xmlElement, storage, ref isFileRelative);
            if (filePath == null)
            {
                //ShellFileItemIdListやShellFileLinkから取得する場合
                return null;
            }
            files.Add(filePath);

            //キャッシュファイル
            string cache = XmlHelper.ReadElementText(xmlElement, "cache", "");
            files.Add(cache);

            string cacheIcon = XmlHelper.ReadElementText(xmlElement, "cacheIcon", "");
            if (!string.IsNullOrEmpty(cacheIcon))
            {
                files.Add(cacheIcon);
            }

            return files.ToArray();
        }

        public bool RestoreGadget(XElement xmlElement, IGadgetStorage storage, Dictionary<string, string> restoredFiles)
        {
            //ファイルを記録する
            string filePath = XmlHelper.ReadElementText(xmlElement, "file", null);
            if (filePath == null)
            {
                return true;
            }
            string restoreFile;
            if (!string.IsNullOrEmpty(filePath) && restoredFiles.TryGetValue(filePath, out restoreFile))
            {
                //テンポラリにあるファイルを移動
                bool isFileRelative = XmlHelper.ReadElementBool(xmlElement, "relative", false);
                MyDebug.WriteLine("RestoreGadget: file [{0}] relative {1}", filePath, isFileRelative);
                if (isFileRelative)
                {
                    //相対(WAVE)
                    string copyFile = storage.CopyFromLocal(restoreFile, true);
                    MyDebug.WriteLine("Relarive file extracted [{0}] move [{1}]", restoreFile, copyFile);
                    XmlHelper.WriteElement(xmlElement, "file", copyFile);

                    //特殊処理
                    if (ClippingGadgetFactory.IsClippingGadget(xmlElement))
                    {
                        ClippingGadgetFactory.OnRestoreFileMoved(xmlElement, storage, copyFile);
                    }
                }
                else
                {
                    //絶対
                    XmlHelper.WriteElement(xmlElement, "file", restoreFile);
                }
            }
            else
            {
                // A missing file is only logged: "file" stays unchanged and the method still
                // returns true.
                MyDebug.WriteLine("File [{0}] not found", filePath);
                //いまのところ存在しない場合でもリストアできないような事にはしないでおく
            }

            //キャッシュファイルを記録する
            string cacheFile = XmlHelper.ReadElementText(xmlElement, "cache", null);
            if (!string.IsNullOrEmpty(cacheFile) && restoredFiles.TryGetValue(cacheFile, out restoreFile))
            {
                //テンポラリにあるファイルを移動
                string copyFile = storage.CopyFromLocal(restoreFile, true);
                MyDebug.WriteLine("Cache extracted [{0}] move [{1}]", restoreFile, copyFile);
                XmlHelper.WriteElement(xmlElement, "cache", copyFile);
            }
            else
            {
                // An unmatched cache is left as is. If that file is absent when the gadget is
                // loaded, DeserializeCached returns null and the gadget is rebuilt from the shell
                // file.
                MyDebug.WriteLine("Cache [{0}] not found", cacheFile);
                //ほんとに読み込めてない場合は後の処理で捨てられる
            }

            //キャッシュのアイコンファイルも記録する
            string cacheIconFile = XmlHelper.ReadElementText(xmlElement, "cacheIcon", null);
            if (!string.IsNullOrEmpty(cacheIconFile) && restoredFiles.TryGetValue(cacheIconFile, out restoreFile))
            {
                //テンポラリにあるファイルを移動
                string copyFile = storage.CopyFromLocal(restoreFile, true);
                MyDebug.WriteLine("Cache icon extracted [{0}] move [{1}]", restoreFile, copyFile);
                XmlHelper.WriteElement(xmlElement, "cacheIcon", copyFile);
            }

            // Restore reports success for every gadget; missing files only produce log lines.
            return true;
        }

        #endregion

        #region IGadgetFactoryConverterV2 メンバ

        public void ConvertSettingForV2(XElement xmlElement, string originalXmlPath, IGadgetStorage storage)
        {
            //restoreStorageを作って相対参照の絶対化だけしっかりしておく（従来設計にはないのでこの段階で必要）
            var restoreStorageHack = new GadgetStorage(Path.GetDirectoryName(originalXmlPath), Guid.Empty);
            bool isFileRelative = false;
            string filePath;
            filePath = ReadFileFullPath(xmlElement, restoreStorageHack, ref isFileRelative);
            // A relative path is rewritten as absolute and the flag is cleared, so later loads no
            // longer depend on the old folder.
            if (isFileRelative)
            {
                XmlHelper.WriteElement(xmlElement, "relative", false);
                XmlHelper.WriteElement(xmlElement, "file", filePath);
            }

            //キャッシュファイルの存在チェック
            string cacheFile = XmlHelper.ReadElementText(xmlElement, "cache", "");
            if (!string.IsNullOrEmpty(cacheFile))
            {
                // Relative cache paths are also resolved against the old XML's folder: cache\a.png
                // beside C:\old\board.xml becomes C:\old\cache\a.png.
                if (!Path.IsPathRooted(cacheFile))
                {
                    cacheFile = Path.Combine(Path.GetDirectoryName(originalXmlPath), cacheFile);
                }
                // Only an existing file is copied into the new storage and rewritten; otherwise
                // the element keeps its old value.
                if (File.Exists(cacheFile))
                {
                    //キャッシュファイルを移動
                    string newCacheFile = storage.CopyFromLocal(cacheFile, true);
                    XmlHelper.WriteElement(xmlElement, "cache", newCacheFile);
                    MyDebug.WriteLine("Move cache [{0}] to [{1}]", cacheFile, newCacheFile);
                }
            }

            //キャッシュ画像ファイルの存在チェック
            string cacheIconFile = XmlHelper.ReadElementText(xmlElement, "cacheIcon", "");
            if (!string.IsNullOrEmpty(cacheIconFile))
            {
                // The icon cache gets the same resolution against the old folder and the same
                // copy-if-present step as the cache above.
                if (!Path.IsPathRooted(cacheIconFile))
                {
                    cacheIconFile = Path.Combine(Path.GetDirectoryName(originalXmlPath), cacheIconFile);
                }
                if (File.Exists(cacheIconFile))
                {
                    //キャッシュファイルを移動
                    string newCacheIconFile = storage.CopyFromLocal(cacheIconFile, true);
                    XmlHelper.WriteElement(xmlElement, "cacheIcon", newCacheIconFile);
                    MyDebug.WriteLine("Move icon [{0}] to [{1}]", cacheIconFile, newCacheIconFile);
                }
            }
        }

        #endregion
    }
}
