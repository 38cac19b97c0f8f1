/*
 * Signs a user in to Evernote through the EDAM UserStore with a username and password, then keeps
 * those credentials in an encrypted file in the cache directory so a later run can sign in without
 * asking again. Authenticate checks the protocol version, signs in, saves the credentials, logs
 * the result and hands it to the inherited InitAuth. AuthenticateFromSavedInfo reverses the save
 * and then calls Authenticate, which rewrites the file. The writer, the reader and DeleteAuthInfo
 * find the file through the same name in AuthInfoXml.
 */
using System;
using System.Text;

using Evernote.EDAM.UserStore;


namespace EvernoteLib
{
    class EvernoteAuth : AuthBase
    {
        /// <summary>
        /// This key and secret are sent with every authenticate call together with the user's own
        /// credentials.
        /// </summary>
        const string consumerKey = "YOUR_CONSUMER_KEY";
        const string consumerSecret = "YOUR_CONSUMER_SECRET";

        public EvernoteAuth(string cacheDir, string edamBaseUrl)
            : base(cacheDir, edamBaseUrl)
        {
        }

        public void Authenticate(string username, string password)
        {
            Evernote.EDAM.UserStore.UserStore.Client client = CreateUserStore();

            // バージョン確認
            bool versionOk = client.checkVersion("C# EDAMTest",
                Evernote.EDAM.UserStore.Constants.EDAM_VERSION_MAJOR,
                Evernote.EDAM.UserStore.Constants.EDAM_VERSION_MINOR);
            MyDebug.WriteLine("Is my EDAM protocol version up to date?  " + versionOk);
            // On a version mismatch the method throws without signing in or saving anything.
            if (!versionOk)
            {
                throw new InvalidOperationException("Authenticate: EDAM protocol version is out of date");
            }

            // 認証
            AuthenticationResult authResult = client.authenticate(username, password, consumerKey, consumerSecret);
            // The save below runs only after authenticate returns, so if authenticate throws, any
            // previously saved file is left as it was.
            Evernote.EDAM.Type.User user = authResult.User;

            // ユーザ情報, 認証情報を保存
            SaveAutuInfo(username, password);

            MyDebug.WriteLine("Authenticate success: Expiration [{0}] CurrentTime [{1}]",
                             EvernoteUtility.TimeToString(authResult.Expiration),
                             EvernoteUtility.TimeToString(authResult.CurrentTime));

            MyDebug.WriteLine("Username [{0}] Email [{1}] Privilege [{2}] Id [{3}]",
                             user.Name,
                             user.Email,
                             user.Privilege,
                             user.Id);

            // InitAuth runs last, after the file is written and the result logged.
            InitAuth(authResult);
        }

       
        private void SaveAutuInfo(string username, string password)
        {
            // These element names are literals, but the reader looks them up through
            // AuthInfoXml.USERNAME and PASSWORD, so both places must be changed together.
            var authXml = new System.Xml.Linq.XElement("AuthInfo",
                            new System.Xml.Linq.XElement("Username", username),
                            new System.Xml.Linq.XElement("Password", password)
                            );
            var xml = authXml.ToString();
            
            // 暗号とする
            byte[] plain = System.Text.Encoding.UTF8.GetBytes(xml);
            // CurrentUser scope means only the same Windows user account can unprotect the data,
            // and Unprotect must be given the same entropy bytes.
            byte[] encripted = System.Security.Cryptography.ProtectedData.Protect(plain,
                AuthInfoXml.AditionalEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            // Base64 turns the binary ciphertext into text for WriteAllText, which replaces any
            // earlier file.
            string base64String = System.Convert.ToBase64String(encripted);
            string path = GetCacheDirPath(AuthInfoXml.FILENAME);
            System.IO.File.WriteAllText(path, base64String);
        }

        /// <summary>
        /// The steps undo SaveAutuInfo in reverse order: base64 text, then unprotect, then UTF-8
        /// XML, then the username and password.
        /// </summary>
        public override void AuthenticateFromSavedInfo()
        {
            try
            {
                string filePath = GetCacheDirPath(AuthInfoXml.FILENAME);
                if (!System.IO.File.Exists(filePath))
                {
                    throw new System.IO.InvalidDataException(string.Format("LoadAuthInfo: file not found [{0}]", filePath));
                }

                // 暗号文字列から起こす
                string base64String = System.IO.File.ReadAllText(filePath);
                byte[] encripted = System.Convert.FromBase64String(base64String);
                
                byte[] plain = System.Security.Cryptography.ProtectedData.Unprotect(encripted, 
                    AuthInfoXml.AditionalEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                string xml = System.Text.Encoding.UTF8.GetString(plain);

                var authXml = System.Xml.Linq.XElement.Parse(xml);
                // A missing element yields the empty default. An empty username is rejected below,
                // but an empty password is passed on to Authenticate.
                string username = XmlHelper.ReadElementText(authXml, AuthInfoXml.USERNAME, "");
                string password = XmlHelper.ReadElementText(authXml, AuthInfoXml.PASSWORD, "");

                if (string.IsNullOrEmpty(username))
                {
                    throw new System.IO.InvalidDataException("TryAuthenticateFromSavedInfo : can not load username");
                }

                // 認証
                Authenticate(username, password);

                MyDebug.WriteLine("TryAuthenticateFromSavedInfo success [{0}]", username);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
                // Every failure, including the missing-file and empty-username cases above, is
                // logged and then rethrown to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Errors here are only logged, so a file that cannot be deleted does not stop the caller.
        /// </summary>
        protected override void DeleteAuthInfo()
        {
            try
            {
                string filePath = GetCacheDirPath(AuthInfoXml.FILENAME);
                if (System.IO.File.Exists(filePath))
                {
                    MyDebug.WriteLine("Delete AutyInfoXml [{0}]", filePath);
                    System.IO.File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// AditionalEntropy is shared by Protect and Unprotect, so changing it makes files that
        /// already exist unreadable.
        /// </summary>
        private class AuthInfoXml
        {
            // 暗号化用
            public static readonly byte[] AditionalEntropy = { 0x00, 0x00, 0x00, 0x00 };

            public const string FILENAME = "AuthInfo.txt";
            public const string ROOT = "AuthInfo";
            public const string USERNAME = "Username";
            public const string PASSWORD = "Password";
        }
    }
}
