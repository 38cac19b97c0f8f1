/*
 * Runs a two-step ticket sign-in against the BoxNet helper. The Logon button fetches a ticket,
 * opens its authentication URL in the browser and enables Connect. Connect exchanges that stored
 * ticket for a token and enables the host's OK button only on the status get_auth_token_ok. OnOk
 * then copies the helper's token into BoxNetStorageFactory, saves the storage settings and exposes
 * the token through AuthToken, so the expected order is Logon, Connect, then OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using BulletinBoard.Share;

namespace BulletinBoard.BoxNet
{
    /// <summary>
    /// Interaction logic for BoxNetLogonDialog.xaml
    /// </summary>
    public partial class BoxNetLogonDialog : UserControl
    {
        private IBulletinBoardChildWindowHost _host;
        private BoxNetHelper _boxNet = new BoxNetHelper();
        private string _ticket;

        public BoxNetLogonDialog(IBulletinBoardChildWindowHost host)
        {
            InitializeComponent();
            _host = host;
            // OK starts disabled and is turned on only by a successful Connect, so the user cannot
            // confirm the dialog before a token has been fetched.
            _host.EnableButton(ChildWindowResult.OK, false);
            buttonLogon.Click += new RoutedEventHandler(buttonLogon_Click);
            buttonConnect.Click += new RoutedEventHandler(buttonConnect_Click);
        }

        public void OnOk()
        {
            try
            {
                // The factory token is set before SaveStorageSettings runs, and the public
                // AuthToken is assigned last, so it stays unset if saving throws.
                BoxNetStorageFactory.AuthToken = _boxNet.AuthToken;
                BoxNetStorageFactory.SaveStorageSettings();
                AuthToken = _boxNet.AuthToken;
            }
            catch (Exception e)
            {
                ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, e);
            }
        }

        /// <summary>
        /// Stays null until OnOk completes without an exception.
        /// </summary>
        public string AuthToken { get; private set; }

        void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If authentication is incomplete, user hasn't copied/pasted ticket_id into Ticket Authentication form, will return not_logged_in
                // If authentication is confirmed, will return get_auth_token_ok
                XElement xml = _boxNet.GetToken(_ticket);
                // Three outcomes: success enables OK, not_logged_in means the browser step is
                // unfinished and only shows an information box, and any other status is reported
                // with its text.
                string status = BoxNetHelper.GetResponseStatus(xml);
                if (status == "get_auth_token_ok")
                {
                    _host.EnableButton(ChildWindowResult.OK, true);
                    // The inner try lets a missing user or login element leave the name box
                    // unchanged while OK stays enabled.
                    try
                    {
                        XElement user = XmlHelper.SelectSingleNode(xml, "user");
                        string login = XmlHelper.ReadElementText(user, "login", "");
                        textUserName.Text = login;
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }
                }
                else if (status == "not_logged_in")
                {
                    AppMessage.AppMessageBox("BOX_NET_NOT_LOGGED_IN", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, null, "GetToken status [" + status + "]");
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, ex);
            }
        }

        void buttonLogon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The ticket is kept in _ticket for buttonConnect_Click, and each Logon click
                // replaces it with a new one.
                _ticket = _boxNet.GetTicket();
                if (!string.IsNullOrEmpty(_ticket))
                {
                    string url = _boxNet.GetTicketAuthenticateUrl(_ticket);
                    // The URL also goes into textLogonUrl, which is only reached if Process.Start
                    // does not throw.
                    System.Diagnostics.Process.Start(url);
                    textLogonUrl.Text = url;
                    // Connect becomes usable only after a non-empty ticket exists, because
                    // GetToken needs it.
                    buttonConnect.IsEnabled = true;
                }
                else
                {
                    ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, null, "ticket is null");
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, ex, "GetTicket");
            }
        }
    }
}
