/*
 * Dialog that restores a board from an archive file into a chosen folder. Restore(main) is the
 * entry point: it stores the main window, and only if the main window allows another board does it
 * set the owner, add the two buttons and show the dialog modally. The restore button is enabled
 * once both the archive name and the folder name are non-empty. On click, a new board is created
 * and filled by ArchiveReader, and it is added and made current only when the reader reports
 * success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.IO;

using BulletinBoard.Archive;

namespace BulletinBoard
{
    public partial class RestoreBoardWindow : BulletinBoardDialog
    {
        private BulletinBoardMain _main;

        public RestoreBoardWindow()
        {
            InitializeComponent();
            cancelButton.Click += new RoutedEventHandler(cancelButton_Click);
            restoreButton.Click += new RoutedEventHandler(restoreButton_Click);
            // The button starts disabled; the two change handlers below enable it once both names
            // are filled in.
            restoreButton.IsEnabled = false;

            // Archive File
            fileInputBox.FileNameChanged += new EventHandler<EventArgs>(fileInputBox_FileNameChanged);
            fileInputBox.FileFilter = App.GetArchiveFileFilter();

            // Temp folder path
            folderInputBox.FolderNameChanged += new EventHandler<EventArgs>(folderInputBox_FolderNameChanged);
        }

        void folderInputBox_FolderNameChanged(object sender, EventArgs e)
        {
            UpdatgeRestoreButtonState();
        }

        void fileInputBox_FileNameChanged(object sender, EventArgs e)
        {
            UpdatgeRestoreButtonState();
        }

        private void UpdatgeRestoreButtonState()
        {
            bool fileValid = false;
            bool folderValid = false;

            // Only emptiness is checked here; whether the file and the folder actually exist is
            // checked on click.
            if (0 < fileInputBox.FileName.Length)
            {
                fileValid = true;
            }
            if (0 < folderInputBox.FolderName.Length)
            {
                folderValid = true;
            }

            restoreButton.IsEnabled = (fileValid && folderValid) ? true : false;
        }

        private void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Board board = _main.CreateNewBoard();

                ArchiveReader reader = new ArchiveReader();
                reader.InitializeProgressBar(this.Window);

                if (File.Exists(fileInputBox.FileName) == false ||
                    Directory.Exists(folderInputBox.FolderName) == false)
                {
                    ErrorMessage.ShowErrorMessage("READ_ARCHIVE_ERROR", ErrorCode.RestoreInvalidPath, null, fileInputBox.FileName + " : " + folderInputBox.FolderName);
                    return;
                }

                reader.Restore(_main, board, fileInputBox.FileName, folderInputBox.FolderName);

                // The board is added and made current only on success; after a failed read it is
                // not added.
                if (reader.IsSucceeded)
                {
                    _main.AddBoard(board);
                    _main.SetCurrentBoard(board);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.ShowErrorMessage("READ_ARCHIVE_ERROR", ErrorCode.Restore, ex, fileInputBox.FileName + " : " + folderInputBox.FolderName);
            }
            // Reached after a success, after a failed read and after a caught exception. In each
            // of those cases the tool list is hidden and the dialog closed.
            _main.HideToolList();
            this.Close();
        }

        void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Restore(BulletinBoardMain main)
        {
            // _main is set before ShowDialog, so it is in place when the button handlers fire
            // while the modal dialog is open.
            _main = main;

            if (_main.CheckAddBoard())
            {
                Owner = LocalApp.GetMainWindow();
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ShowInTaskbar = false;
                AddAdditionalButton(restoreButton);
                AddAdditionalButton(cancelButton);
                this.ShowDialog();
            }
        }
    }
}
