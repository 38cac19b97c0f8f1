/*
 * Settings panel, hosted in a child window, for choosing a network folder to share a board in. The
 * host's OK button stays disabled until a folder name is entered. OnOK then accepts only an
 * existing, completely empty folder, stores a NetworkFolderStorage for it in ResultStorage and
 * closes the host with OK.
 */
using System.Windows;
using BulletinBoard.Gadget;
using System.IO;
using System;
using System.Windows.Interop;
using System.Windows.Controls;
using BulletinBoard.Share;

namespace BulletinBoard.Share
{
    public partial class ShareNetworkFolderSetting : UserControl
    {
        public ShareNetworkFolderSetting(IBulletinBoardChildWindowHost host)
        {
            _host = host;

            InitializeComponent();

            _host.EnableButton(ChildWindowResult.OK, false);

            folderInputBox.FolderNameChanged += new EventHandler<EventArgs>(folderInputBox_FolderNameChanged);
        }

        void folderInputBox_FolderNameChanged(object sender, EventArgs e)
        {
            _host.EnableButton(ChildWindowResult.OK, !String.IsNullOrEmpty(folderInputBox.FolderName));
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            _host.CloseChildWindow(ChildWindowResult.Cancel);
        }

        public void OnOK()
        {
            string filePath = folderInputBox.FolderName;

            // For a missing folder, and below for a non-empty one, OnOK shows a message and
            // returns without closing, so the user can pick again.
            if (System.IO.Directory.Exists(filePath) == false)
            {
                AppMessage.AppMessageBox("SHARE_FOLDER_INVALID", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string[] fileEntries = Directory.GetFiles(filePath);
            string[] subFolderEntries = Directory.GetDirectories(filePath);
            // Empty means no files and no subfolders directly inside; a folder holding only an
            // empty subfolder is rejected.
            bool isEmpty = fileEntries.Length == 0 && 0 == subFolderEntries.Length;

            if(isEmpty == false)
            {
                AppMessage.AppMessageBox("SHARE_FOLDER_NOT_EMPTY", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            ResultStorage = new NetworkFolderStorage(filePath);
            _host.CloseChildWindow(ChildWindowResult.OK);
        }

        private IBulletinBoardChildWindowHost _host;
        /// <summary>
        /// Assigned only on a successful OK, so after Cancel it keeps its earlier value, which is
        /// null for a fresh instance.
        /// </summary>
        public IBoardStorage ResultStorage { get; set; }
    }
}
