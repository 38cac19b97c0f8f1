/*
 * Shows a progress bar and status line inside the child window that BulletinBoardDialog builds
 * when the dialog is shown. The constructor registers the cancel button as an extra footer button.
 * Callers set the range, progress and status through the public methods, and read IsCanceled to
 * see whether the user pressed cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Archive
{
    /// <summary>
    /// ProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindow : BulletinBoardDialog
    {
        public ProgressWindow()
        {
            InitializeComponent();
            // Registering the button here puts it in the list that ShowInternal passes to the
            // child window's footer when the dialog is shown.
            cancelButton.Click += new RoutedEventHandler(cancelButton_Click);
            AddAdditionalButton(cancelButton);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
            // This resolves to BulletinBoardDialog.Close, so it closes the child window that holds
            // the content.
            Close();
        }

        public ProgressBar ProgressBar
        {
            get { return progressBar; }
        }

        public string StatusText
        {
            get { return statusText.Text; }
            set { statusText.Text = value; }
        }

        public bool IsCanceled { get; set; }

        public void SetMaximum(double maximum)
        {
            progressBar.Maximum = maximum;
            // Setting a real range switches the bar from indeterminate to determinate.
            progressBar.IsIndeterminate = false;
        }

        public void SetProgress(double progress)
        {
            progressBar.Value = progress;
        }

        public void SetStatus(string status)
        {
            StatusText = status;
        }

        /// <summary>
        /// The argument is ignored.
        /// </summary>
        public void Done(object dummy)
        {
            Close();
        }

        /// <summary>
        /// Requires the dialog to have been shown, because _childWindow is null before
        /// Show/ShowDialog and after the window closes.
        /// </summary>
        public void DisableClose()
        {
            cancelButton.IsEnabled = false;
            _childWindow.buttonClose.IsEnabled = false;
        }
    }
}
