/*
 * Lets the user sign in to Box.net, finds every .tbbs board file in the account folder tree, and
 * shows each one as a thumbnail image in a list inside a child window whose OK button this control
 * drives. Once the logon control reports success, UpdateTree fetches the tree and ShowAccountThree
 * clears the list. SearchFolder then walks the folders recursively, downloading each .tbbs file
 * and handing it to AddBoard, which downloads the matching thumbnail. Each Image keeps its file
 * XML element in Tag, and OnOK reads it back to build the result from the containing folder id and
 * the file name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using BulletinBoard.Gadget;

namespace BulletinBoard.BoxNet
{
    /// <summary>
    /// Interaction logic for BoxNetOpenSetting.xaml
    /// </summary>
    public partial class BoxNetOpenSetting : UserControl
    {
        /// <summary>
        /// Window hosting this control, used to toggle its OK button and to create the child window
        /// the logon control needs.
        /// </summary>
        private IBulletinBoardChildWindowHost _host;

        /// <summary>
        /// Set by OnOK when the selected board has a folder id, and left unchanged otherwise, so
        /// callers read it after the dialog closes.
        /// </summary>
        internal Share.OpenSharedBoardResult OpenSharedBoardResult { get; set; }

        public BoxNetOpenSetting(IBulletinBoardChildWindowHost host)
        {
            this._host = host;
            InitializeComponent();
            // OK starts disabled and is only enabled by listBoards_SelectionChanged once an Image
            // item is selected.
            _host.EnableButton(ChildWindowResult.OK, false);
            listBoards.SelectionChanged += new SelectionChangedEventHandler(listBoards_SelectionChanged);
            // Reuses the token held by BoxNetStorageFactory, so an earlier logon can carry over to
            // this control.
            logonControl.BoxNetHelper.AuthToken = BoxNetStorageFactory.AuthToken;
            logonControl.LoggedOn += new System.Action(logonControl_LoggedOn);
            // Logon initialization waits for the host's Loaded event because it asks the host to
            // create a child window.
            host.Loaded += new RoutedEventHandler(host_Loaded);
        }

        private void logonControl_LoggedOn()
        {
            UpdateTree();
        }

        private void listBoards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // Only board entries are Image items, so the placeholder TextBlock shown when no board
            // exists keeps OK disabled.
            Image image = listBoards.SelectedItem as Image;
            if (image != null)
            {
                _host.EnableButton(ChildWindowResult.OK, true);
            }
            else
            {
                _host.EnableButton(ChildWindowResult.OK, false);
            }
        }

        void host_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                logonControl.Initialize(_host.GetChildWindowHost());
            }
            catch (System.Exception ex)
            {
                ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, ex, "GetTicket");
            }
        }

        public void OnOK()
        {                        
            Image image = listBoards.SelectedItem as Image;
            if (image != null)
            {                
                // Tag holds the file element from the account tree. Its grandparent, reached
                // through the files element, is the folder element whose id locates the board's
                // storage.
                var fileElement = (System.Xml.Linq.XElement)image.Tag;

                string fileName = XmlHelper.GetAttribute(fileElement, "file_name");
                var filesElement = fileElement.Parent;
                var folderElement = filesElement.Parent;
                string folderId = XmlHelper.GetAttribute(folderElement, "id");

                MyDebug.WriteLine("Folder id {0}", folderId);

                // An empty folder id leaves OpenSharedBoardResult as it was.
                if (!string.IsNullOrEmpty(folderId))
                {
                    OpenSharedBoardResult = new Share.OpenSharedBoardResult(new BoxNetStorage(logonControl.BoxNetHelper.AuthToken, folderId), fileName);
                }
            }
        }

        private bool UpdateTree()
        {
            try
            {
                // Requests the whole tree from root folder id 0 with nozip as a parameter, and
                // returns true only when the response has a tree element.
                var req = logonControl.BoxNetHelper.RestRequest("get_account_tree", true, new BoxNetHelper.RestParam("folder_id", "0"), new BoxNetHelper.RestParam("params[]", "nozip"));
                var tree = XmlHelper.SelectSingleNode(req, "tree");
                if (tree != null)
                {
                    ShowAccountThree(tree);
                    return true;                    
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, ex, "UpdateTree");
                return false;
            }
        }

        private void ShowAccountThree(System.Xml.Linq.XElement element)
        {
            try
            {
                // The list is rebuilt from scratch on every logon, so entries from earlier logons
                // never stack up.
                listBoards.Items.Clear();

                var folder = XmlHelper.SelectSingleNode(element, "folder");
                SearchFolder(folder);
                // When the recursive search adds nothing, a text item is shown instead; it is not
                // an Image, so it cannot be chosen.
                if (listBoards.Items.Count == 0)
                {
                    var noBoard = new TextBlock();
                    noBoard.Text = App.GetResourceString("BOX_NET_DOES_NOT_INDCLUDE_BOARD");
                    listBoards.Items.Add(noBoard);                    
                }
            }
            catch (System.Exception ex)
            {
                ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, ex, null);
            }
        }

        /// <summary>
        /// Depth-first walk: boards among this folder's files are added before those in its
        /// subfolders, which sets the list order.
        /// </summary>
        private void SearchFolder(System.Xml.Linq.XElement folder)
        {
            // Search board in folder 
            var files = XmlHelper.SelectSingleNode(folder, "files");
            if (files != null)
            {
                var fileNodes = XmlHelper.SelectNodes(files, "file");
                foreach (var fileNode in fileNodes)
                {
                    // Each file is handled inside its own try. A failing download or parse,
                    // including anything thrown by AddBoard, is logged and the search moves on to
                    // the next file.
                    try
                    {
                        string fileName = XmlHelper.GetAttribute(fileNode, "file_name");
                        MyDebug.WriteLine("FileName {0}", fileName);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            string ext = System.IO.Path.GetExtension(fileName);
                            // The extension test is case-sensitive, so a name ending in .TBBS is
                            // skipped.
                            if (ext == ".tbbs")
                            {
                                string file_id = XmlHelper.GetAttribute(fileNode, "id");
                                using (var stream = logonControl.BoxNetHelper.DownloadFile(file_id))
                                {
                                    var sr = new System.IO.StreamReader(stream);
                                    var xd = System.Xml.Linq.XDocument.Load(sr);
                                    AddBoard(xd, fileNode, folder);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }
                }
            }
            // Search sub folder
            {
                var folders = XmlHelper.SelectSingleNode(folder, "folders");
                if (folders != null)
                {
                    var childFolders = XmlHelper.SelectNodes(folders, "folder");
                    foreach (var childFolder in childFolders)
                    {
                        SearchFolder(childFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the board's label and thumbnail name from the BoardShare element of the downloaded
        /// file. It finds the thumbnail by exact name among the same folder's files, downloads it
        /// as a bitmap and adds an Image for it.
        /// </summary>
        private void AddBoard(System.Xml.Linq.XDocument doc, System.Xml.Linq.XElement tbbsFile, System.Xml.Linq.XElement folder)
        {
            var boardElement = XmlHelper.SelectSingleNode(doc, "BoardShare");
            
            string label = XmlHelper.ReadElementText(boardElement, "Label", null);
            string thumbnail = XmlHelper.ReadElementText(boardElement, "Thumbnail", null);
            if (string.IsNullOrEmpty(thumbnail))
            {
                MyDebug.WriteLine("Thumbnail is empty");
            }

            // Search thumbnail file
            string thumbFileId = null;
            var files = XmlHelper.SelectSingleNode(folder, "files");
            if (files != null)
            {
                var fileNodes = XmlHelper.SelectNodes(files, "file");
                // The first file whose name equals the thumbnail name wins.
                foreach (var fileNode in fileNodes)
                {
                    string fileName = XmlHelper.GetAttribute(fileNode, "file_name");
                    if (fileName == thumbnail)
                    {
                        thumbFileId = XmlHelper.GetAttribute(fileNode, "id");
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(thumbFileId))
            {
                MyDebug.WriteLine("Thumbnail file not found [{0}]", thumbFileId);
            }

            BitmapSource bmp = null;
            using (var stream = logonControl.BoxNetHelper.DownloadFile(thumbFileId))
            {
                bmp = WpfUtility.CreateBitmapSoruceFromStream(stream);
            }

            // The label becomes a tooltip only when present.
            var image = new Image();
            image.Source = bmp;
            if (!string.IsNullOrEmpty(label))
            {
                image.ToolTip = label;
            }
            image.Margin = new System.Windows.Thickness(3);
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            image.Tag = tbbsFile; // save element.
            listBoards.Items.Add(image);

            MyDebug.WriteLine("AddFile label [{0}] thumbnail [{1}]", label, thumbnail);
        }
    }
}
