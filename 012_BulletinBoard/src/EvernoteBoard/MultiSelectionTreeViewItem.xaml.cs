/*
 * A tree item whose SelectButton check box acts as a single selection among its parent's
 * descendants. When it is checked, it clears every other MultiSelectionTreeViewItem found
 * recursively under its parent TreeViewItem. That clearing is skipped only while IsUnCheckAll is
 * false and Ctrl is held, which allows several items to be checked together.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// Interaction logic for MultiSelectionTreeViewItem.xaml
    /// </summary>
    public partial class MultiSelectionTreeViewItem : TreeViewItem
    {
        public MultiSelectionTreeViewItem()
        {
            InitializeComponent();
            SelectButton.Checked += new RoutedEventHandler(SelectButton_Checked);
        }

        void SelectButton_Checked(object sender, RoutedEventArgs e)
        {
            // With IsUnCheckAll at its default of true, Ctrl is ignored and checking always clears
            // the others.
            if (isUncheckAllFlag || !WpfUtility.IsCtrlKeyDown())
            {
                UncheckOthers();
            }
        }

        private void textHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        void UncheckOthers()
        {
            var parent = this.Parent as TreeViewItem;
            // Items whose parent is not a TreeViewItem, such as items placed directly in a
            // TreeView, clear nothing.
            if (parent == null)
            {
                return;
            }
            UncheckChildren(parent, this);
        }

        void UncheckChildren(TreeViewItem item, MultiSelectionTreeViewItem except)
        {
            foreach (var o in item.Items)
            {
                var child = o as TreeViewItem;
                if (child != null)
                {
                    // The recursion also walks through plain TreeViewItems, but only instances of
                    // this class are unchecked, and the checked item itself is skipped by
                    // reference.
                    if (child is MultiSelectionTreeViewItem && child != except)
                    {
                        ((MultiSelectionTreeViewItem)child).IsChecked = false;
                    }
                    UncheckChildren(child, except);
                }
            }
        }

        public string Text
        {
            get { return SelectButton.Content.ToString(); }
            set { SelectButton.Content = value; }
        }

        public bool? IsChecked
        {
            get { return SelectButton.IsChecked; }
            set { SelectButton.IsChecked = value; }
        }

        /// <summary>
        /// Defaults to true, so multi-selection has to be turned on explicitly.
        /// </summary>
        private bool isUncheckAllFlag = true;

        public bool IsUnCheckAll
        {
            get { return isUncheckAllFlag; }
            set { isUncheckAllFlag = value; }
        }
    }
}
