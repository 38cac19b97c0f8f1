/*
 * A dialog centred on the main window that shows an introduction, a disclaimer and trademark text.
 * Its OK button is enabled only while the agree check box is checked.
 */
using BulletinBoard.Gadget;
using EvernoteLib;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// 免責条項ダイアログ
    /// </summary>
    public partial class DisclaimerDialog : Window
    {
        Button _buttonOk;

        public DisclaimerDialog(string disclaimer, string trademark)
        {
            InitializeComponent();

            this.Owner = App.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var modifier = new BulletinBoardDialogModifier(ChildWindowButton.Ok, true);
            // Keep the OK button the modifier creates so UpdateState can toggle it; the first
            // UpdateState call disables it before the user does anything.
            _buttonOk = modifier.buttonOk;
            modifier.Initialize(this);

            checkAgree.Checked += (e, s) => { UpdateState(); };
            checkAgree.Unchecked += (e, s) => { UpdateState(); };
            UpdateState();

            var helpMessage = App.GetResourceString("DISCLAIMER_INTRODUCTION") +
                "\n\n" + disclaimer + "\n\n" + trademark;
            textDisclaimer.Text = helpMessage;
        }

        private void UpdateState()
        {
            // IsChecked is a nullable bool, so the indeterminate null state also counts as not
            // agreed.
            _buttonOk.IsEnabled = checkAgree.IsChecked == true;
        }
    }
}
