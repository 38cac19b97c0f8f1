/*
 * Settings dialog with OK and Cancel, owned by the main window. Its account, logoff, share and
 * upgrade buttons forward to the board main object passed in, and its combo box offers auto-sync
 * intervals. The stored setting preselects the matching item, and the caller reads the choice back
 * through AutoSyncInterval. While IsLoggedOn is false, all four account buttons are disabled.
 */
using System.Windows.Controls;
using BulletinBoard.Gadget;
using System.Windows;

namespace BulletinBoard.EvernoteBoard
{
    public partial class EvernoteSettingWindow
    {
        EvernoteBoardMain _main;

        internal EvernoteSettingWindow(EvernoteBoardMain main)
        {
            this.InitializeComponent();

            _main = main;

            this.Owner = LocalApp.GetMainWindow();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowInTaskbar = false;

            var modifier = new BulletinBoardDialogModifier(ChildWindowButton.OkCancel, true);
            modifier.Initialize(this);

            this.buttonAccount.Click += new RoutedEventHandler(buttonAccount_Click);
            this.buttonLogoff.Click += new RoutedEventHandler(buttonLogoff_Click);
            this.buttonShare.Click += new RoutedEventHandler(buttonShare_Click);
            this.buttonUpgrade.Click += new RoutedEventHandler(buttonUpgrade_Click);

            ComboBoxItem typeNone = new ComboBoxItem();
            typeNone.Content = App.GetResourceString("EVERNOTE_AUTO_SYNC_NONE");
            // Tags hold the interval in minutes as boxed ints, with 0 for no auto sync; the
            // preselect loop and AutoSyncInterval unbox them.
            typeNone.Tag = 0;
            this.comboAutoSync.Items.Add(typeNone);

            ComboBoxItem type15 = new ComboBoxItem();
            type15.Content = App.GetResourceString("EVERNOTE_AUTO_SYNC_15MIN");
            type15.Tag = 15;
            this.comboAutoSync.Items.Add(type15);

            ComboBoxItem type30 = new ComboBoxItem();
            type30.Content = App.GetResourceString("EVERNOTE_AUTO_SYNC_30MIN");
            type30.Tag = 30;
            this.comboAutoSync.Items.Add(type30);

            ComboBoxItem type60 = new ComboBoxItem();
            type60.Content = App.GetResourceString("EVERNOTE_AUTO_SYNC_60MIN");
            type60.Tag = 60;
            this.comboAutoSync.Items.Add(type60);

            // A stored value other than 0, 15, 30 or 60 matches no item and leaves nothing
            // selected.
            int index = EvernoteSettings.Instance.AutoSyncIntervalMin;
            foreach (ComboBoxItem item in comboAutoSync.Items)
            {
                if ((int)item.Tag == index)
                {
                    comboAutoSync.SelectedItem = item;
                    break;
                }
            }

            if (EvernoteBoardMain.IsLoggedOn == false)
            {
                this.buttonAccount.IsEnabled = false;
                this.buttonLogoff.IsEnabled = false;
                this.buttonShare.IsEnabled = false;
                this.buttonUpgrade.IsEnabled = false;
            }
        }

        void buttonUpgrade_Click(object sender, RoutedEventArgs e)
        {
            _main.Upgrade();
        }

        void buttonShare_Click(object sender, RoutedEventArgs e)
        {
            _main.ShareSetup();
        }

        /// <summary>
        /// The dialog closes right after logging off.
        /// </summary>
        void buttonLogoff_Click(object sender, RoutedEventArgs e)
        {
            _main.Logoff();
            this.Close();
        }

        void buttonAccount_Click(object sender, RoutedEventArgs e)
        {
            _main.AccountInfo();
        }

        /// <summary>
        /// Returns the Tag of the selected item, for example 30 for the 30-minute entry.
        /// </summary>
        public int AutoSyncInterval()
        {
            ComboBoxItem item = (ComboBoxItem)comboAutoSync.SelectedItem;
            int result = (int)item.Tag;

            return result;
        }
    }
}
