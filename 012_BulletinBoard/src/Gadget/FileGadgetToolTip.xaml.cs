/*
 * Tooltip content for a file gadget that shows an image, a file name and an optional path line.
 * The path line starts collapsed and becomes visible only when a non-empty path is assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Gadget
{
    public partial class FileGadgetToolTip : UserControl
    {
        public FileGadgetToolTip()
        {
            InitializeComponent();
            filePathText.Visibility = Visibility.Collapsed; 
        }

        public void SetImageSource(System.Windows.Media.ImageSource soruce)
        {
            fileImage.Source = soruce;
        }

        public string FileName
        {
            set
            {
                fileNameText.Text = value;
            }

            get
            {
                return fileNameText.Text;
            }
        }

        public string FilePath
        {
            set
            {
                filePathText.Text = value;
                // Visibility only ever switches to Visible here. Assigning an empty path after a
                // real one clears the text but leaves the line shown.
                if (!string.IsNullOrEmpty(value))
                {
                    filePathText.Visibility = Visibility.Visible;
                }
            }
            get
            {
                return filePathText.Text;
            }
        }
    }
}
