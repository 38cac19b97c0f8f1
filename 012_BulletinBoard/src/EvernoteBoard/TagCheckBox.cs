/*
 * Wraps a text element and a check element in one control, exposing the text as TagName and the
 * check state as a plain bool.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// TagCheckBox.xaml の相互作用ロジック
    /// </summary>
    public partial class TagCheckBox : UserControl
    {
        public TagCheckBox()
        {
            InitializeComponent();
        }

        public string TagName
        {
            get { return tagName.Text; }
            set { tagName.Text = value; }
        }

        public bool IsChecked
        {
            // Comparing with true turns the nullable state into a bool, so both null
            // (indeterminate) and false read as false.
            get { return check.IsChecked == true; }
            set {check.IsChecked = value;}
        }
    }
}
