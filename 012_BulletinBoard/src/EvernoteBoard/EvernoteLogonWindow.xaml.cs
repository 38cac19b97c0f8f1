/*
 * Logon dialog that collects an account name and password, with two clickable texts that open
 * RegisterUrl or IntroductionUrl. ShowWindow adds OK/Cancel buttons through
 * BulletinBoardDialogModifier and keeps the OK button. UpdateButtonState enables that button only
 * while both fields are non-empty. Callers read Username and Password after ShowWindow returns
 * true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// Interaction logic for EvernoteLogonWindow.xaml
    /// </summary>
    public partial class EvernoteLogonWindow : Window
    {
        /// <summary>
        /// Assigned in ShowWindow before the dialog appears, so it is set before any typing can
        /// fire the change handlers that read it.
        /// </summary>
        Button buttonOK;

        public string RegisterUrl { get; set; }
        public string IntroductionUrl { get; set; }

        public EvernoteLogonWindow()
        {
            InitializeComponent();

            textUser.TextChanged += (s, e) => UpdateButtonState();
            textPassword.PasswordChanged += (s, e) => UpdateButtonState();

            textCreateAccount.Cursor = Cursors.Hand;
            textCreateAccount.MouseLeftButtonDown += 
                new System.Windows.Input.MouseButtonEventHandler(textCreateAccount_MouseLeftButtonDown);

            textGoToEvernote.Cursor = Cursors.Hand;
            textGoToEvernote.MouseLeftButtonDown +=
                new System.Windows.Input.MouseButtonEventHandler(textGoToEvernote_MouseLeftButtonDown);
        }

        void textCreateAccount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(RegisterUrl);
        }

        void textGoToEvernote_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(IntroductionUrl);
        }

        /// <summary>
        /// Blocks in ShowDialog until the window closes. Returns true only when DialogResult is
        /// true, so closing without a result (null) or cancelling (false) both give false.
        /// </summary>
        public bool ShowWindow()
        {
            this.Owner = LocalApp.GetMainWindow();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowInTaskbar = false;

            BulletinBoardDialogModifier modifier = new BulletinBoardDialogModifier(ChildWindowButton.OkCancel, true);
            modifier.Initialize(this);
            buttonOK = modifier.buttonOk;

            UpdateButtonState();

            // Registered before ShowDialog because ShowDialog does not return until the window
            // closes. Focus moves to the user box once the window has loaded.
            Loaded += (s, e) => { Keyboard.Focus(this.textUser); };
            ShowDialog();

            var dialogResult = this.DialogResult;
            return (dialogResult.GetValueOrDefault() && dialogResult.HasValue);
        }

        void UpdateButtonState()
        {
            // For example, user "a" with an empty password leaves OK disabled until a password
            // character is typed.
            buttonOK.IsEnabled =
                !string.IsNullOrEmpty(textUser.Text) &&
                !string.IsNullOrEmpty(textPassword.Password);
        }

        public string Username
        {
            get { return textUser.Text; }
        }
        public string Password
        {
            get { return textPassword.Password; }
        }
    }
}
