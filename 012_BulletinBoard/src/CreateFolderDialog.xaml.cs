/*
 * Lets the user type a folder name in a child window of an IBulletinBoardChildWindowHost. OK and
 * Cancel hand the close to the host with the matching ChildWindowResult, and the caller then reads
 * FolderName.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
    /// <summary>
    /// CreateFolderDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateFolderDialog : UserControl
    {
        public CreateFolderDialog(IBulletinBoardChildWindowHost host)
        {
            this.InitializeComponent();

            this.textBox.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
            this.buttonOk.Click += (sender, e) => { host.CloseChildWindow(ChildWindowResult.OK); };
            this.buttonCancel.Click += (sender, e) => { host.CloseChildWindow(ChildWindowResult.Cancel); };
        }

        public string FolderName
        {
            get { return textBox.Text; }
        }

        /// <summary>
        /// Runs on every edit, so clearing the box disables OK again; text made only of spaces
        /// still counts as a name.
        /// </summary>
        void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.textBox.Text))
            {
                buttonOk.IsEnabled = true;
            }
            else
            {
                buttonOk.IsEnabled = false;
            }
        }
    }
}
