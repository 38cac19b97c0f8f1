/*
 * Lets the user choose where a board is shared. Each enabled button opens a nested child window
 * with Box.net or network-folder settings. When that inner window ends with OK, its OnOK runs and
 * its ResultStorage is copied here. This window closes itself only when a storage was produced, so
 * ResultStorage holds the choice once it has closed.
 */
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;
using BulletinBoard.BoxNet;

namespace BulletinBoard.Share
{
    /// <summary>
    /// Interaction logic for ShareThisBoardSetting.xaml
    /// </summary>
    public partial class ShareThisBoardSetting : UserControl
    {
        private IBulletinBoardChildWindowHost _host;

        public ShareThisBoardSetting(IBulletinBoardChildWindowHost host)
        {
            _host = host;
            InitializeComponent();

            // Disabled at construction, and no click handler is attached to it.
            this.buttonHomegroup.IsEnabled = false;

            this.buttonNetworkFolder.Click += new RoutedEventHandler(buttonNetworkFolder_Click);
            this.buttonBoxNet.Click += new RoutedEventHandler(buttonBoxNet_Click);
        }

        #region ** Handler

        private void buttonBoxNet_Click(object sender, RoutedEventArgs e)
        {
            // The settings window is shown through a child host obtained from this window's host;
            // only _host.CloseChildWindow closes this window.
            IBulletinBoardChildWindowHost childHost = _host.GetChildWindowHost();

            BoxNetShareSetting ctrlSetting = new BoxNetShareSetting(childHost);

            ChildWindowResult result = childHost.ShowChildWindow(
                ctrlSetting,
                App.GetResourceString("SHARE_THIS_BOARD_SETTING_TITLE"),
                ChildWindowButton.OKCancel
                );

            if (result == ChildWindowResult.OK)
            {
                // OnOK must run before ResultStorage is read, because the value is taken from the
                // control afterwards.
                ctrlSetting.OnOK();

                // A folder refused by OnOK (not empty) leaves this window open for another choice.
                this.ResultStorage = ctrlSetting.ResultStorage;
                if (this.ResultStorage != null)
                {
                    _host.CloseChildWindow(result);
                }
            }
        }

        private void buttonNetworkFolder_Click(object sender, RoutedEventArgs e)
        {
            IBulletinBoardChildWindowHost childHost = _host.GetChildWindowHost();
            ShareNetworkFolderSetting ctrlSetting = new ShareNetworkFolderSetting(childHost);
            ChildWindowResult result = childHost.ShowChildWindow(
                ctrlSetting, 
                App.GetResourceString("SHARE_THIS_BOARD_SETTING_TITLE"),
                ChildWindowButton.OKCancel
                );

            if (result == ChildWindowResult.OK)
            {
                ctrlSetting.OnOK();

                // On OK, a null result overwrites any storage chosen earlier; Cancel leaves
                // ResultStorage untouched.
                this.ResultStorage = ctrlSetting.ResultStorage;
                if (this.ResultStorage != null)
                {
                    _host.CloseChildWindow(result);
                }
            }

        }

        #endregion

        /// <summary>
        /// Null until a settings window returns a storage.
        /// </summary>
        public IBoardStorage ResultStorage { get; set; }
    }
}
