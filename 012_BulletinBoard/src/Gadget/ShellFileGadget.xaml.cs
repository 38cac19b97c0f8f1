/*
 * Three IShellFile implementations let a gadget name, describe, thumbnail, launch and save an
 * item, whatever form the item was added in. ShellFilePath wraps an ordinary file or folder path.
 * ShellFileLink keeps a copy of a shortcut inside gadget storage and remembers the shortcut's
 * target and description. ShellFileItemIdList wraps a binary shell item ID list that has no file
 * system path. Each class writes its own XML elements in Serialize; the link and ID list kinds
 * read them back with a static Deserialize that returns null when required elements are missing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using BulletinBoard;
using BulletinBoard.Preview;
using BulletinBoard.Share;
using System.Windows.Interop;
using System.Xml.Linq;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard.Gadget
{
    /// <summary>
    /// Plain path: every path property returns the string given to the constructor.
    /// </summary>
    class ShellFilePath : IShellFile
    {
        string _path;
        
        public ShellFilePath(string path)
        {
            _path = path;
        }

        #region IShellFile メンバ

        public string FileName
        {
            // Only the last path segment; GetShellItemInfo gives the shell's display name instead.
            get { return System.IO.Path.GetFileName(_path); }
        }

        public string FilePath
        {
            get { return _path; }
        }

        public string PreviewPath
        {
            get { return FilePath; }
        }

        public string ToolTipDescription
        {
            get
            {
                return FilePath;
            }
        }

        public bool IsFilePath
        {
            get { return true; }
        }

        public string TargetPath
        {
            get { return FilePath; }
        }

        /// <summary>
        /// The display name comes from the shell and the folder flag from Directory.Exists, which
        /// is false for a missing path.
        /// </summary>
        public void GetShellItemInfo(out string displayName, out bool isFolder)
        {
            using (var shellItem = BulletinBoard.ApiAccessor.ShellItem.FromPath(_path))
            {
                displayName = shellItem.GetDisplayName();
                isFolder = Directory.Exists(_path);
            }
        }

        /// <summary>
        /// Returns null when no image factory can be created for the path; otherwise it returns the
        /// builder with its factory already created.
        /// </summary>
        public ThumbnailBuilder CreateThumbnailBuilder()
        {
            var builder = new ThumbnailBuilder();
            if (builder.CreateImageFactory(this.FilePath))
            {
                return builder;
            }
            return null;
        }

        public BulletinBoard.ApiAccessor.ShellItem CreateShellItem()
        {
            return BulletinBoard.ApiAccessor.ShellItem.FromPath(_path);
        }

        public void Execute()
        {
            ApiHelper.ShellExecuteFile(_path, null);
        }

        /// <summary>
        /// Runs the given path, not this object's own path.
        /// </summary>
        public void ExecuteCopy(string path)
        {
            ApiHelper.ShellExecuteFile(path, null);
        }

        public override string ToString()
        {
            return FilePath;
        }

        /// <summary>
        /// The relative form stores only the file name plus a relative flag, so the directory is
        /// dropped; a path ending in report.docx is saved as report.docx. The absolute form stores
        /// the whole path, encoded for special folders while App.IsEditting is set.
        /// </summary>
        public void Serialize(System.Xml.Linq.XElement xmlElement, bool isRelative)
        {
            if (isRelative)
            {
                XmlHelper.AppendElement(xmlElement,
                    "file", System.IO.Path.GetFileName(this.FilePath));
                XmlHelper.AppendElement(xmlElement,
                    "relative", true);
            }
            else
            {
                string target = this.FilePath;
                if (App.IsEditting)
                {
                    target = StringUtility.EncodeSpecialFolder(target);
                }
                XmlHelper.AppendElement(xmlElement,
                    "file", target);
            }
        }

        /// <summary>
        /// Any exception from the check yields false.
        /// </summary>
        public bool IsExecutable
        {
            get
            {
                try
                {
                    return Utility.IsExecutable(_path);
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Shortcut kept as a copy in gadget storage. FilePath and TargetPath point at the copy and
    /// PreviewPath at the shortcut's target, so a preview shows the target while Execute opens the
    /// copy.
    /// </summary>
    class ShellFileLink : IShellFile
    {
        string _originalPath;
        
        /// <summary>
        /// Copies the shortcut into storage first, then reads the target and description from the
        /// original. The storage must be a GadgetStorage, because the cast to it throws otherwise.
        /// </summary>
        public ShellFileLink(ShellFilePath shellFilePath, IGadgetStorage storage)
        {
            _originalPath = shellFilePath.FilePath;
            string copyName = storage.CopyFromLocal(_originalPath, false);
            using (var shellLink = ApiAccessor.ShellLink.FromPath(shellFilePath.FilePath))
            {
                this.LinkTargetPath = shellLink.GetLinkTarget();
                this.Description = shellLink.GetDescription();
                if (string.IsNullOrEmpty(this.Description))
                {
                    this.Description = this.FilePath;
                }
            }
            this.LinkCopyName = copyName;
            this.LinkCopyPath = ((GadgetStorage)storage).GetPath(copyName);
            MyDebug.WriteLine("ShellFileLink [{0}] copy[{1}] description [{2}]",
                _originalPath, this.LinkCopyPath, this.Description);
        }

        /// <summary>
        /// Used by Deserialize, whose object initializer sets the private setters; _originalPath
        /// stays null.
        /// </summary>
        public ShellFileLink()
        {
        }

        #region IShellFile メンバ

        public string FileName
        {
            get 
            {
                return System.IO.Path.GetFileName(this.FilePath);
            }
        }

        public string FilePath
        {
            get { return this.LinkCopyPath; }
        }

        public string PreviewPath
        {
            get { return this.LinkTargetPath; }
        }

        public string TargetPath
        {
            get { return this.FilePath; }
        }

        public string ToolTipDescription
        {
            get
            {
                // Falls back to the target path when no description was stored.
                if (!string.IsNullOrEmpty(this.Description))
                {
                    return this.Description;
                }
                else
                {
                    return this.LinkTargetPath;
                }
            }
        }

        public bool IsFilePath
        {
            get { return true; }
        }

        public void GetShellItemInfo(out string displayName, out bool isFolder)
        {
            // Objects built by Deserialize have no original path, so the shell is asked about the
            // copy instead.
            using (var shellItem = ApiAccessor.ShellItem.FromPath(_originalPath ?? this.LinkCopyPath))
            {
                displayName = shellItem.GetDisplayName();
            }
            // Folder status is taken from the copy, not from the target.
            isFolder = Directory.Exists(this.LinkCopyPath);
        }

        public ThumbnailBuilder CreateThumbnailBuilder()
        {
            var builder = new ThumbnailBuilder();
            if (builder.CreateImageFactory(this.FilePath))
            {
                return builder;
            }
            return null;
        }

        public ApiAccessor.ShellItem CreateShellItem()
        {
            return BulletinBoard.ApiAccessor.ShellItem.FromPath(FilePath);
        }

        public void Execute()
        {
            ApiHelper.ShellExecuteFile(this.LinkCopyPath, null);
        }

        public void ExecuteCopy(string path)
        {
            ApiHelper.ShellExecuteFile(path, null);
        }

        public override string ToString()
        {
            return FilePath;
        }

        /// <summary>
        /// Always writes the relative form, whatever isRelative says: the copy's name, the
        /// description, the target and a relative flag.
        /// </summary>
        public void Serialize(System.Xml.Linq.XElement xmlElement, bool isRelative)
        {
            XmlHelper.AppendElement(xmlElement,
                "file", this.LinkCopyName);
            XmlHelper.AppendElement(xmlElement,
                "description", this.Description);
            XmlHelper.AppendElement(xmlElement,
                "linkTargetPath", this.LinkTargetPath);
            XmlHelper.AppendElement(xmlElement,
                "relative", true);
        }

        /// <summary>
        /// Returns null unless both the file name and the target were stored and storage is a
        /// GadgetStorage; a missing description stays null.
        /// </summary>
        public static ShellFileLink Deserialize(XElement xmlElement, IGadgetStorage storage)
        {
            string name = XmlHelper.ReadElementText(xmlElement,
                "file", null);
            string targetPath = XmlHelper.ReadElementText(xmlElement,
                "linkTargetPath", null);
            string description = XmlHelper.ReadElementText(xmlElement,
                "description", null);
            if (storage is GadgetStorage && name != null && targetPath != null)
            {
                return new ShellFileLink()
                {
                    LinkTargetPath = targetPath,
                    Description = description,
                    LinkCopyName = name,
                    LinkCopyPath = ((GadgetStorage)storage).GetPath(name)
                };
            }
            return null;
        }

        public bool IsExecutable
        {
            get
            {
                try
                {
                    // Checks the target, not the copy.
                    return Utility.IsExecutable(this.LinkTargetPath);
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Set only by the constructor or by Deserialize.
        /// </summary>
        public string LinkTargetPath
        {
            get;
            private set;
        }

        public string LinkCopyPath
        {
            get;
            private set;
        }

        public string LinkCopyName
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Shell item given by a binary item ID list. It has no file system path, so the path
    /// properties return empty strings and IsFilePath is false.
    /// </summary>
    class ShellFileItemIdList : IShellFile
    {
        byte[] _itemIdList;
        string _displayName;
        
        public ShellFileItemIdList(byte[] itemIdList)
        {
            this._itemIdList = itemIdList;
        }

        public ShellFileItemIdList(string itemIdList)
        {
            // Takes the text form that Serialize writes.
            this._itemIdList = Utility.DecodeBinary(itemIdList);
        }

        #region IShellFile メンバ

        public string FileName
        {
            get
            {
                // The display name is looked up once and cached; GetShellItemInfo also fills the
                // cache.
                if (string.IsNullOrEmpty(_displayName))
                {
                    // Each shell call gets a fresh List copy of the bytes.
                    using (var shellItem = ApiAccessor.ShellItem.FromItemIdList(new List<byte>(_itemIdList)))
                    {
                        _displayName = shellItem.GetDisplayName();
                    }
                }
                return _displayName;
            }
        }

        public string FilePath
        {
            get { return ""; }
        }

        public bool IsFilePath
        {
            get { return false; }
        }

        public string PreviewPath
        {
            get { return ""; }
        }

        public string ToolTipDescription
        {
            get { return ""; }
        }

        public string TargetPath
        {
            get { return ""; }
        }
        
        public ThumbnailBuilder CreateThumbnailBuilder()
        {
            var builder = new ThumbnailBuilder();
            if (builder.CreateImageFactory(new List<byte>(this._itemIdList)))
            {
                return builder;
            }
            return null;
        }

        public ApiAccessor.ShellItem CreateShellItem()
        {
            return ApiAccessor.ShellItem.FromItemIdList(new List<byte>(_itemIdList));
        }

        public void Execute()
        {
            ApiHelper.ShellExecuteItemIdList(new List<byte>(this._itemIdList));
        }

        /// <summary>
        /// The path argument is ignored and the item itself is run.
        /// </summary>
        public void ExecuteCopy(string path)
        {
            this.Execute();
        }

        public void GetShellItemInfo(out string displayName, out bool isFolder)
        {
            using (var shellItem = ApiAccessor.ShellItem.FromItemIdList(new List<byte>(_itemIdList)))
            {
                displayName = shellItem.GetDisplayName();
                _displayName = displayName;
                isFolder = shellItem.IsFolder();
            }
        }

        public void Serialize(System.Xml.Linq.XElement xmlElement, bool isRelative)
        {
            string dataText = Utility.EncodeBinary(this._itemIdList);
            XmlHelper.AppendElement(xmlElement,
                "itemIdList", dataText);
        }

        /// <summary>
        /// Returns null when no itemIdList element exists.
        /// </summary>
        public static ShellFileItemIdList Deserialize(System.Xml.Linq.XElement xmlElement)
        {
            string dataText = XmlHelper.ReadElementText(xmlElement,
                "itemIdList", null);
            if (dataText != null)
            {
                var obj = new ShellFileItemIdList(dataText);
                return obj;
            }
            else
            {
                return null;
            }
        }

        public bool IsExecutable
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
