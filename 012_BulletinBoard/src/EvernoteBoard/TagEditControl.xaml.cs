/*
 * One tag row in an editor: the combo lists every cached tag with its name as text and its
 * CacheGuid in Tag, preselecting the one matching current, and the delete button removes the row
 * from its parent panel and then raises Deleted.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// TagEditControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TagEditControl : UserControl
    {
        public TagEditControl(EvernoteCache cache, TagCache current)
        {
            InitializeComponent();

            this.buttonDelete.Click += new RoutedEventHandler(buttonDelete_Click);

            foreach (TagCache tag in cache.Tags)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = tag.Tag.Name;
                item.Tag = tag.CacheGuid;
                this.comboTag.Items.Add(item);

                // A null current leaves nothing preselected.
                if (current != null && current.CacheGuid == tag.CacheGuid)
                {
                    this.comboTag.SelectedItem = item;
                }
            }
        }

        Panel ParentPanel
        {
            get
            {
                // The control must sit directly inside a Panel; any other parent makes this cast
                // throw.
                return (Panel)this.Parent;
            }
        }

        void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // The row is detached before Deleted fires, so handlers already see it gone from the
            // panel.
            this.ParentPanel.Children.Remove(this);
            if(Deleted != null){
                Deleted(this, e);
            }
        }

        public string GetSelectedTagGuid(){
            // Returns null when nothing is selected or the selected item's Tag is not a string.
            ComboBoxItem item = this.comboTag.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                if (item.Tag is string)
                {
                    return (string)item.Tag;
                }
            }
            return null;
        }

        /// <summary>
        /// The result can be a name that matches no listed tag, so a caller cannot assume a GUID
        /// exists for it.
        /// </summary>
        public string GetSelectedTagName()
        {
            // editable なので、テキストボックスから得る
            return this.comboTag.Text;
        }

        public event RoutedEventHandler Deleted;
    }
}
