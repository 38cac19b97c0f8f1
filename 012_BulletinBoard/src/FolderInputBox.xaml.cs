/*
 * A WPF control that pairs a text box with a browse button to choose a folder path. The path lives
 * only in the text box, so typing, setting FolderName, or picking a folder in the dialog all raise
 * FolderNameChanged. Dialog errors are shown to the user instead of being thrown.
 */
namespace BulletinBoard
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    /// <summary>
    /// Interaction logic for FolderInputBox.xaml
    /// </summary>
    public partial class FolderInputBox : System.Windows.Controls.UserControl
    {
        public bool IsSaveFile { get; set; }

        public string FolderName
        {
            get { return this.textBox.Text; }
            set { this.textBox.Text = value; }
        } 
        
        public string FileFilter { get; set; }

        public bool IsReadOnly
        {
            get { return this.textBox.IsReadOnly; }
            set { this.textBox.IsReadOnly = value; }
        }

        public event EventHandler<EventArgs> FolderNameChanged;
        
        public FolderInputBox()
        {
            InitializeComponent();

            this.textBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(textBox_TextChanged);
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Marking the routed event handled stops it bubbling to parent elements; outside
            // listeners use FolderNameChanged instead.
            e.Handled = true;

            if (this.FolderNameChanged != null)
            {
                this.FolderNameChanged(this, EventArgs.Empty);
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                try
                {
                    // Only OK changes the path; cancelling leaves the current text as it was.
                    if (folderBrowserDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Writing through the property edits the text box, which in turn raises
                        // FolderNameChanged.
                        FolderName = folderBrowserDlg.SelectedPath;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage.ShowErrorMessage("ERROR_OPEN_FOLDER", ErrorCode.FolderInputBox, ex);
                }
            }
        }
    }
}
