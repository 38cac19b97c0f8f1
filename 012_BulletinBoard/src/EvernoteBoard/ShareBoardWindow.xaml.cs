/*
 * Dialog for sharing a board by e-mail: OK is enabled only while the address passes a simple
 * check, and radio buttons choose view or modify rights, with modify open only to premium users.
 * Callers read the choices through IsModifiable and RequireLogon.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.EvernoteBoard
{
    public partial class ShareBoardWindow : Window
    {
        Button buttonOK;

        public ShareBoardWindow(bool isPremium)
        {
            InitializeComponent();
            Owner = LocalApp.GetMainWindow();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var dialogModifier = new BulletinBoardDialogModifier(Gadget.ChildWindowButton.OK_Cancel, true);
            dialogModifier.Initialize(this);
            // buttonOK exists only after the dialog modifier has built the buttons, so UpdateState
            // must come after Initialize.
            buttonOK = dialogModifier.buttonOk;
            UpdateState();
            if (isPremium)
            {
                radioModify.IsChecked = true;
            }
            else
            {
                radioView.IsChecked = true;
                radioModify.IsEnabled = false;
            }
            this.Loaded += (e, s) =>
            {
                textEmail.Focus();
            };

            textEmail.TextChanged += (e, s) =>
            {
                UpdateState();
            };
        }

        bool IsValidEmail(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            int atmarkPos;
            atmarkPos = address.IndexOf('@');
            if (atmarkPos <= 0)
            {
                return false;
            }
            if (address.Length - 1 <= atmarkPos)
            {
                return false;
            }
            return true;
        }

        void UpdateState()
        {
            if (IsValidEmail(textEmail.Text))
            {
                buttonOK.IsEnabled = true;
            }
            else
            {
                buttonOK.IsEnabled = false;
            }
        }

        public bool IsModifiable
        {
            get
            {
                // IsChecked is a nullable bool, so comparing it with true maps null to false.
                return (bool)(this.radioModify.IsChecked == true);
            }
        }

        public bool RequireLogon
        {
            get
            {
                return (bool)(this.checkLogon.IsChecked == true);
            }
        }
    }
}
