/*
 * Lets the user pick a shared board file, filtered to *.tbbs, and on OK turns the chosen path into
 * a network folder storage plus a file name. The host's OK button starts disabled and is switched
 * on or off each time the picked file name changes. As a result it stays disabled while no name is
 * entered.
 */
namespace BulletinBoard.Share
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using BulletinBoard.Gadget;
    using System.IO;


    /// <summary>
    /// OpenNetworkFolderBoardSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenNetworkFolderBoardSetting : UserControl
    {
        private IBulletinBoardChildWindowHost _host;
        public OpenNetworkFolderBoardSetting(IBulletinBoardChildWindowHost host)
        {
            _host = host;

            InitializeComponent();
            this.fileInputBox.FileFilter = App.GetOpenFileFilter("SARED_BOARD_FILTER_LABEL", "*.tbbs");
            this.fileInputBox.FileNameChanged+=new EventHandler<EventArgs>(fileInputBox_FileNameChanged);

            // Disabled at the start because no file is picked yet; fileInputBox_FileNameChanged
            // enables it later.
            host.EnableButton(ChildWindowResult.OK, false);
        }

        public void OnOK()
        {
            string filePath = this.fileInputBox.FileName;
            // For example, C:\boards\a.tbbs gives directory C:\boards, where the storage is
            // rooted, and file name a.tbbs.
            string directory = System.IO.Path.GetDirectoryName(filePath);
            string fileName = System.IO.Path.GetFileName(filePath);
            var nets = new NetworkFolderStorage(directory);
            this.OpenSharedBoardResult = new OpenSharedBoardResult(nets,fileName);
        }

        void fileInputBox_FileNameChanged(object sender, EventArgs e)
        {
            // A null or empty name disables OK again, such as after the user clears the box.
            _host.EnableButton(ChildWindowResult.OK, !string.IsNullOrEmpty(this.fileInputBox.FileName));
        }


        /// <summary>取得または設定します。</summary>
        internal OpenSharedBoardResult OpenSharedBoardResult { get; set; }
    }
}
