/*
 * Dialog for choosing a shared board file, filtered to *.tbs. Its OK button, taken from the dialog
 * modifier, is enabled only while the file input box holds a non-empty name. UpdateState runs once
 * at construction and again on each FileNameChanged.
 */
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
    public partial class OpenSharedBoardWindow
    {
        private Button buttonOk;

        #region Constructor

        public OpenSharedBoardWindow()
        {
            this.InitializeComponent();

            this.Owner = LocalApp.GetMainWindow();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var modifier = new BulletinBoardDialogModifier(ChildWindowButton.OkCancel, true);
            modifier.Initialize(this);
            // The modifier creates the OK button; keeping a reference lets UpdateState toggle it.
            this.buttonOk = modifier.buttonOk;

            this.fileInputBox.FileFilter = App.GetOpenFileFilter("SHARE_FILTER_LABEL", "*.tbs");

            this.fileInputBox.FileNameChanged += fileInputBox_FileNameChanged;

            this.UpdateState();
        }

        #endregion

        void fileInputBox_FileNameChanged(object sender, System.EventArgs e)
        {
            this.UpdateState();
        }

        void UpdateState()
        {
            this.buttonOk.IsEnabled = (Utility.IsNullOrEmpty(fileInputBox.FileName) == false);
        }
    }
}
