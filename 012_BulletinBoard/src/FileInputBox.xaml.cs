/*
 * A text box holding a file path, with a browse button that opens a Windows Forms open or save
 * dialog filled in with the current path; any change to the text, typed or chosen, raises
 * FileNameChanged.
 */
namespace BulletinBoard
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    /// <summary>
    /// Interaction logic for FileInputBox.xaml: a path box with a browse button, the file
    /// counterpart of FolderInputBox.
    /// </summary>
    public partial class FileInputBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Picks SaveFileDialog over OpenFileDialog when the browse button is clicked.
        /// </summary>
        public bool IsSaveFile { get; set; }

        public string FileName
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

        public event EventHandler<EventArgs> FileNameChanged;

        public FileInputBox()
        {
            InitializeComponent();

            this.textBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(textBox_TextChanged);
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Marks the routed TextChanged handled so it stops bubbling to parent elements;
            // FileNameChanged reports the change instead.
            e.Handled = true;

            if (this.FileNameChanged != null)
            {
                this.FileNameChanged(this, EventArgs.Empty);
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            using (FileDialog fileDlg = IsSaveFile ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                try
                {
                    // A null or empty filter leaves the dialog's default filter.
                    if (!string.IsNullOrEmpty(FileFilter))
                    {
                        fileDlg.Filter = FileFilter;
                    }
                    fileDlg.FileName = FileName;
                    // Cancel leaves the text, and so FileNameChanged, untouched.
                    if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Raises FileNameChanged through the TextBox.
                        FileName = fileDlg.FileName;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a malformed filter string, is shown as an error message
                    // instead of leaving the click handler.
                    ErrorMessage.ShowErrorMessage("ERROR_OPEN_FILE", ErrorCode.FileInputBox, ex);
                }
            }
        }
    }
}
