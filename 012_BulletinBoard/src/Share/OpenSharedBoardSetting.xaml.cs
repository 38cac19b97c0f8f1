/*
 * Asks the user which kind of shared board to open. The Box.net button and the network-folder
 * button each open their own settings panel in a nested child window. On OK, the panel's OnOK
 * runs, its OpenSharedBoardResult is copied here, and this window closes with OK so that its
 * caller can read the result. On Cancel, nothing changes and this window stays open.
 */
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;
using BulletinBoard.BoxNet;

namespace BulletinBoard.Share
{
    /// <summary>
    /// OpenSharedBoardSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenSharedBoardSetting : UserControl
    {
        /// <summary>
        /// Host that shows this control; it supplies the nested host and is closed with OK once a
        /// choice has been made.
        /// </summary>
        private IBulletinBoardChildWindowHost _host;
        internal OpenSharedBoardResult OpenSharedBoardResult { get; set; }

        public OpenSharedBoardSetting(IBulletinBoardChildWindowHost host)
        {
            _host = host;
            this.InitializeComponent();
            // The homegroup option is always disabled here.
            buttonHomegroup.IsEnabled = false;
            buttonNetworkFolder.Click += new RoutedEventHandler(buttonNetworkFolder_Click);
            buttonBoxNet.Click += new RoutedEventHandler(buttonBoxNet_Click);
        }

        private void buttonBoxNet_Click(object sender, RoutedEventArgs e)
        {
            // A separate child host, so the Box.net settings open on top of this window rather
            // than in place of it.
            IBulletinBoardChildWindowHost newHost = _host.GetChildWindowHost();
            BoxNetOpenSetting setting = new BoxNetOpenSetting(newHost);
            var result = newHost.ShowChildWindow(setting, App.GetResourceString("OPEN_SHARED_BOARD_SETTING_TITLE"), ChildWindowButton.OKCancel);
            if (result == ChildWindowResult.OK)
            {
                // OnOK has to run before the result is read, because it is the call that fills the
                // panel's OpenSharedBoardResult.
                setting.OnOK();
                this.OpenSharedBoardResult = setting.OpenSharedBoardResult;
                _host.CloseChildWindow(ChildWindowResult.OK);
            }
        }

        private void buttonNetworkFolder_Click(object sender, RoutedEventArgs e)
        {
            IBulletinBoardChildWindowHost newHost = _host.GetChildWindowHost();
            // Same flow as the Box.net button, using the network-folder settings panel.
            OpenNetworkFolderBoardSetting setting = new OpenNetworkFolderBoardSetting(newHost);
            var result = newHost.ShowChildWindow(setting, App.GetResourceString("OPEN_SHARED_BOARD_SETTING_TITLE"), ChildWindowButton.OKCancel);
            if (result == ChildWindowResult.OK)
            {
                setting.OnOK();
                this.OpenSharedBoardResult = setting.OpenSharedBoardResult;
                _host.CloseChildWindow(ChildWindowResult.OK);
            }
        }
    }
}
