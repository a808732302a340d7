/*
 * Signs the user in to the collage gallery with an asynchronous GET that carries the user name and
 * password in its query. Only a reply body of exactly "success" counts: the credentials then go to
 * Data.txt in isolated storage and _bIsNeedResetLogin becomes false, while any other body or a
 * failed request keeps it true. strValue gets the matching message, and MessageBoxChange is raised
 * before DialogResult is set, so listeners run while the window is still open.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;

namespace GifCollage
{
    public partial class Login : ChildWindow
    {
        public event EventHandler<EventArgs> MessageBoxChange;

        /// <summary>
        /// true while the user still has to sign in
        /// </summary>
        public bool _bIsNeedResetLogin = true;

        /// <summary>
        /// the message that tells how the sign-in went
        /// </summary>
        public string strValue = "";

        public Login()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // EscapeDataString keeps an & or = typed in a field from splitting the query, so "a&b"
            // is sent as "a%26b".
            string strQuery = string.Format("?username={0}&password={1}", Uri.EscapeDataString(txtUserName.Text), Uri.EscapeDataString(txtPassword.Password));
            string strUrlLogin = "http://www.collage-gallery.example/social-galleries/index.php/login2/" + strQuery;

            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri(strUrlLogin, UriKind.Absolute));
        }

        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            String textContent = "";
            // Result is read only when there is no error, because reading it after a failed
            // request throws; textContent then stays empty and counts as a failure.
            if (e.Error == null)
            {
                StreamReader strmReader = new StreamReader(e.Result);
                textContent = strmReader.ReadToEnd();
                strmReader.Close();
            }
            if (textContent == "success")
            {
                //save the login data to Data.txt, as MainPage.Loading reads it
                using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create replaces any earlier Data.txt, so only the last successful
                    // sign-in is kept.
                    using (StreamWriter strmWriter = new StreamWriter(new IsolatedStorageFileStream("Data.txt", FileMode.Create, isFile)))
                    {
                        strmWriter.Write("UserName=" + txtUserName.Text + ";Password=" + txtPassword.Password + ";");
                    }
                }
                strValue = (System.Windows.Application.Current as App)._ResourcesStrins.strLoginSuccess;
                _bIsNeedResetLogin = false;
            }
            else
            {
                strValue = (System.Windows.Application.Current as App)._ResourcesStrins.strLoginFailed;
                _bIsNeedResetLogin = true;
            }
            if (MessageBoxChange != null)
            {
                MessageBoxChange(this, EventArgs.Empty);
            }
            // Setting DialogResult closes the window in both cases, and the caller tells success
            // from failure by its value.
            this.DialogResult = !_bIsNeedResetLogin;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
