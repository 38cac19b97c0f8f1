/*
 * A sign-in control for the Box storage service hosted in a gadget child window. Initialize must
 * be called first to supply the host; it also decides between reusing an existing token and
 * prompting. A successful sign-in switches the visible panel to the user name and raises LoggedOn.
 * Handlers should be attached before Initialize to hear a sign-in that happens there. The
 * BoxNetHelper that holds the token is exposed to the rest of the assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.BoxNet
{
    /// <summary>
    /// BoxNetLogonControl.xaml の相互作用ロジック
    /// </summary>
    public partial class BoxNetLogonControl : UserControl
    {
        event Action _loggedOn;
        BulletinBoard.Gadget.IBulletinBoardChildWindowHost _host;
        BoxNetHelper _boxNet = new BoxNetHelper();

        public BoxNetLogonControl()
        {
            InitializeComponent();
            buttonLogon.Click += new RoutedEventHandler( buttonLogon_Click );
        }

        void buttonLogon_Click( object sender, RoutedEventArgs e ) {
            ShowLogonDialog();
        }

        public event Action LoggedOn {
            add { _loggedOn += value; }
            remove { _loggedOn -= value; }
        }

        /// <summary>
        /// If BoxNetStorageFactory already has a token and the helper can return a user name for
        /// it, the control shows that name without prompting. Otherwise it shows the not-signed-in
        /// text and opens the dialog at once. Any exception, including one from the dialog, is
        /// reported as a fatal BoxNet error.
        /// </summary>
        public void Initialize( BulletinBoard.Gadget.IBulletinBoardChildWindowHost host ) {
            _host = host;
            try {
                if ( !String.IsNullOrEmpty(BoxNetStorageFactory.AuthToken) ) {
                    var name = this._boxNet.GetUserName();
                    if ( !String.IsNullOrEmpty(name) ) {
                        textUserName.Text = name;
                        this.textNotLoggedIn.Visibility = Visibility.Hidden;
                        this.panelLoggedIn.Visibility = Visibility.Visible;
                        if ( this._loggedOn != null ) {
                            this._loggedOn();
                        }
                        return;
                    }
                }
                this.textNotLoggedIn.Visibility = Visibility.Visible;
                this.panelLoggedIn.Visibility = Visibility.Hidden;
                ShowLogonDialog();
            }
            catch( Exception e ) {
                ErrorMessage.ShowFatalErrorMessage( ErrorCode.BoxNet, e, "GetTicket" );
            }
        }

        /// <summary>
        /// Shows the dialog modally through the host. On OK, prompt.OnOk runs before the token and
        /// user name are read from the dialog. On Cancel, nothing changes.
        /// </summary>
        private void ShowLogonDialog() {
            var prompt = new BoxNetLogonDialog( _host );
            var result = _host.ShowChildWindow(
                prompt,
                App.GetResourceString( "LOGIN_DIALOG_TITLE" ),
                BulletinBoard.Gadget.ChildWindowButton.OkCancel
                );
            if ( BulletinBoard.Gadget.ChildWindowResult.OK == result ) {
                prompt.OnOk();
                _boxNet.AuthToken = prompt.AuthToken;
                this.textUserName.Text = prompt.textUserName.Text;
                this.textNotLoggedIn.Visibility = Visibility.Hidden;
                this.panelLoggedIn.Visibility = Visibility.Visible;
                if ( this._loggedOn != null ) {
                    this._loggedOn();
                }
            }
        }

        /// <summary>
        /// True only when the helper holds a non-empty token.
        /// </summary>
        public bool IsLoggedon {
            get { return !String.IsNullOrEmpty( this._boxNet.AuthToken ); }
        }

        internal BoxNetHelper BoxNetHelper
        {
            get {
                return _boxNet;
            }
        }

    }
}
