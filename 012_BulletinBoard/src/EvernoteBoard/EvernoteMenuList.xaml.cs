/*
 * A popup menu of Evernote actions. Each button first hides the board's tool list and then hands
 * the action to the owning EvernoteBoardMain. UpdateState lets that owner show, hide or disable
 * the buttons to match logon and sync state.
 */
using System.Collections.Generic;
using BulletinBoard.Gadget;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// EvernoteMenuList.xaml の相互作用ロジック
	/// </summary>
	public partial class EvernoteMenuList : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// The owner passed in by the constructor. Every handler reaches the board and the Evernote
        /// operations through it.
        /// </summary>
        private EvernoteBoardMain _main;
        /// <summary>
        /// Constructor
        /// </summary>
        internal EvernoteMenuList(EvernoteBoardMain main)
        {
            this.InitializeComponent();
            _main = main;


            // These lines run after InitializeComponent, which creates the named buttons that
            // these handlers attach to.
            buttonLogon.Click += new RoutedEventHandler(buttonLogon_Click);
            buttonSync.Click += new RoutedEventHandler(buttonSync_Click);
            buttonShare.Click += new RoutedEventHandler(buttonShare_Click);
            buttonOpen.Click += new RoutedEventHandler(buttonOpen_Click);


            buttonSettings.Click += new RoutedEventHandler(buttonSettings_Click);
        }

        void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            _main.BulletinBoardMain.HideToolList();

            var window = new EvernoteSettingWindow(_main);

            // ShowDialog returns null or false when the dialog is dismissed, and GetValueOrDefault
            // turns both into false, so the settings change only when the dialog is accepted.
            if(window.ShowDialog().GetValueOrDefault())
            {
                int newInterval = window.AutoSyncInterval();
                MyDebug.WriteLine("AutoSyncInterval [{0}] -> [{1}]", EvernoteSettings.Instance.AutoSyncIntervalMin, newInterval);
                // The setting is assigned only when the value differs: an unchanged 15 is left
                // alone, and only a new value such as 30 is written.
                if (newInterval != EvernoteSettings.Instance.AutoSyncIntervalMin)
                {
                    EvernoteSettings.Instance.AutoSyncIntervalMin = newInterval;
                }
            }
        }

        void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            _main.BulletinBoardMain.HideToolList();
            _main.OpenSharedBoard();
        }

        void buttonShare_Click(object sender, RoutedEventArgs e)
        {
            _main.BulletinBoardMain.HideToolList();
            _main.ShareThisBoard();
        }

        void buttonSync_Click(object sender, RoutedEventArgs e)
        {
            _main.BulletinBoardMain.HideToolList();
            _main.Sync(false);
        }

        void buttonLogon_Click(object sender, RoutedEventArgs e)
        {
            _main.BulletinBoardMain.HideToolList();
            _main.LogonEvernote();
        }


        /// <summary>
        /// Logon disappears once the user is logged on. Share and Open are always shown, but like
        /// Sync they are enabled only by isSyncEnable, while isSyncVisible controls only whether
        /// Sync is shown.
        /// </summary>
        public void UpdateState(bool isLoggedOn, bool isSyncVisible, bool isSyncEnable, bool isSettingEnable)
        {
            buttonLogon.Visibility = isLoggedOn ? Visibility.Collapsed : Visibility.Visible; 
            buttonSettings.Visibility = isSettingEnable ? Visibility.Visible : Visibility.Collapsed;
            buttonSync.Visibility = isSyncVisible ? Visibility.Visible : Visibility.Collapsed;
            buttonSync.IsEnabled = isSyncEnable;
            buttonShare.Visibility = Visibility.Visible;
            buttonOpen.Visibility = Visibility.Visible;

            buttonShare.IsEnabled = isSyncEnable;
            buttonOpen.IsEnabled = isSyncEnable;
        }
}
}
