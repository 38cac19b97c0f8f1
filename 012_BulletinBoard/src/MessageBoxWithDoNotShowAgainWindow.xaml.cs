/*
 * Shows a localized message with a "do not show again" check box and remembers that choice per
 * settingId in an XML file at SettingPath, under a DoNotShowThisMessage root. ShowMessageBox loads
 * the file and returns defaultResult at once if the flag for settingId is set; otherwise it shows
 * the window modally with only the requested buttons. Each button handler stores its
 * MessageBoxResult and closes the window, and a checked box is written back and saved after the
 * window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
    /// <summary>
    /// MessageBoxWithDoNotShowAgainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageBoxWithDoNotShowAgainWindow : Window
    {
        private const string SETTING_ROOT = "DoNotShowThisMessage";

        public const string FILE_NAME = "MessageShow.xml";

        /// <summary>
        /// Static and shared by every call; File.Exists returns false for a null path, so an unset
        /// path behaves like a missing file.
        /// </summary>
        public static string SettingPath { get; set; }

        public MessageBoxWithDoNotShowAgainWindow(bool bulletinBoardDialog)
        {
            this.InitializeComponent();

            // initialize
            buttonOk.Click += new RoutedEventHandler(buttonOk_Click);
            buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
            buttonYes.Click += new RoutedEventHandler(buttonYes_Click);
            buttonNo.Click += new RoutedEventHandler(buttonNo_Click);

            if (bulletinBoardDialog)
            {
                BulletinBoardDialogModifier modifier = new BulletinBoardDialogModifier(ChildWindowButton.None, true);
                modifier.AddAdditionalButton(buttonOk);
                modifier.AddAdditionalButton(buttonCancel);
                modifier.AddAdditionalButton(buttonYes);
                modifier.AddAdditionalButton(buttonNo);

                modifier.Initialize(this);
            }
        }

        void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.No;
            this.Close();
        }

        void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            this.Close();
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Cancel;
            this.Close();
        }

        void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.OK;
            this.Close();
        }
        /// <summary>
        /// Closing the window without a button, for example from the title bar, leaves Cancel as
        /// the result.
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.Cancel;

        public static MessageBoxResult ShowMessageBox(
            string textId,
            string settingId,
            MessageBoxButton button,
            MessageBoxResult defaultResult,
            Window owner,
            bool bulletinBoardDialog = true)
        {
            XDocument setting = null;
            XElement root = null;
            // A missing, unreadable or rootless file all fall through to a fresh document with an
            // empty root, so no flag is found and the message is shown.
            if (File.Exists(SettingPath))
            {
                try
                {
                    setting = XDocument.Load(SettingPath);
                    root = setting.SelectSingleNode(SETTING_ROOT);
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }
            if (setting == null || root == null)
            {
                setting = new XDocument();
                root = new XElement(SETTING_ROOT);
                setting.Add(root);
            }

            // False is passed as the fallback for a settingId with no stored flag.
            bool val = root.ReadElementBool(settingId, false);

            if (val)
            {
                MyDebug.WriteLine("Do not show message [{0}]", textId);
                // A suppressed message returns defaultResult, standing in for the click the user
                // would have made.
                return defaultResult;
            }

            var w = new MessageBoxWithDoNotShowAgainWindow(bulletinBoardDialog);
            w.text.Text = App.GetResourceString(textId);

            // 初期化
            w.buttonOk.Visibility = Visibility.Hidden;
            w.buttonCancel.Visibility = Visibility.Hidden;
            w.buttonYes.Visibility = Visibility.Hidden;
            w.buttonNo.Visibility = Visibility.Hidden;

            // どのボタンの組合せ化
            switch (button)
            {
                // All four buttons were hidden above, so only those named here become visible;
                // Hidden keeps the layout space of the others.
                case MessageBoxButton.OK:
                    w.buttonOk.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    w.buttonOk.Visibility = Visibility.Visible;
                    w.buttonCancel.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    w.buttonYes.Visibility = Visibility.Visible;
                    w.buttonNo.Visibility = Visibility.Visible;
                    break;
            }

            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            w.Owner = owner;

            // ShowDialog blocks until a button handler or the window's own close ends it, so
            // _result and the check box are final below.
            w.ShowDialog();
            // The flag is saved whichever button closed the window, Cancel included, and later
            // calls for this settingId return defaultResult.
            if (w.check.IsChecked == true)
            {
                root.WriteElement(settingId, true);
                // Writes the whole document, so a file that was missing before is created here
                // holding just this flag.
                setting.Save(SettingPath);

                MyDebug.WriteLine("Setting changed [{0}]", root.SaveToStringFormat());
            }

            return w._result;
        }
    }
}
