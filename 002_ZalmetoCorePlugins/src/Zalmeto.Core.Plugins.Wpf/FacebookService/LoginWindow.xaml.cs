/*
 * Runs a Facebook login inside an embedded browser and saves the resulting credential. The
 * constructor builds the login URL and navigates to it, and OnNavigated checks every page the
 * browser reaches for the OAuth callback. On success it reads the user's name and email with the
 * token, stores a Credential through FacebookServiceBase and closes the dialog with a true result;
 * on denial it shows a message box.
 */
using Facebook;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Wpf.FacebookService.Shared;
using System;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Zalmeto.Core.Plugins.Wpf.FacebookService
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();

            // The URL is kept in a field so OnNavigated can compare later navigations against it.
            this._loginUrl = GenerateLoginUrl();

            LoginWebBrowser.Navigate(_loginUrl);
        }

        #region Private Members

        /// <summary>
        /// This comma-separated list is passed as the OAuth scope; because it is not blank, the
        /// scope is always added.
        /// </summary>
        private const string ExtendedPermissionsNeeded = "email,offline_access,user_photos,user_friends,basic_info,public_profile";

        private bool _authorized;

        private string _loginUrl = "";
        private string _accessToken = "";

        #endregion

        

        #region Event Handlers

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            if (LoginWebBrowser.IsVisible)
            {
                //navigating to authorize page (user/admin))
                var client = new FacebookClient();
                FacebookOAuthResult oauthResult;
                // Ordinary Facebook pages do not parse as a callback, so those navigations leave
                // the token and state unchanged.
                if (client.TryParseOAuthCallbackUrl(e.Uri, out oauthResult))
                {
                    if (oauthResult.IsSuccess)
                    {
                        //sucessfuly logged in
                        this._accessToken = oauthResult.AccessToken;
                        this._authorized = true;
                    }
                    else
                    {
                        //the user denied the permission
                        this._accessToken = "";
                        this._authorized = false;
                    }

                    if (_authorized)
                    {
                        client = new FacebookClient(_accessToken);

                        // The "me" request returns the token owner's profile; name and email are
                        // read as dynamic members.
                        dynamic data = client.Get("me");

                        Credential credential = new Credential
                        {
                            Name = data.name,
                            Email = data.email,
                            Type = LoginType.Facebook,
                            Token = _accessToken
                        };

                        FacebookServiceBase.SaveFacebookCredential(credential);

                        // Setting DialogResult closes a window opened with ShowDialog and makes
                        // that call return true.
                        this.DialogResult = true;
                    }

                    else
                    {
                        MessageBox.Show("Couldn't log into Facebook!", "Login unsuccessful");
                    }

                    // Once a callback is handled, nothing else in the handler runs.
                    return;
                }
            }

            //the login page wasn't loaded (we're in facebook's site)
            if (e.Uri.AbsoluteUri.Equals(this._loginUrl))
            {
                //wait to load the login page
            }
        }

        private void OnLoginWindowClosed(object sender, EventArgs e)
        {
            //am intentionat nu am facut nimic

        }

        #endregion

        #region Private Methods

        private string GenerateLoginUrl()
        {
            dynamic parameters = new ExpandoObject();
            parameters.client_id = FacebookServiceBase.ApplicationId;
            parameters.redirect_uri = "https://www.facebook.com/connect/login_success.html";
            // The "token" response type puts the access token in the redirect URL, where
            // TryParseOAuthCallbackUrl reads it.
            parameters.response_type = "token";
            parameters.display = "popup";

            if (!string.IsNullOrWhiteSpace(LoginWindow.ExtendedPermissionsNeeded))
            {
                // add the 'scope' only if we have extendedPermissions.
                parameters.scope = LoginWindow.ExtendedPermissionsNeeded;
            }

            // generate the login url
            var fb = new FacebookClient();
            var loginUrl = fb.GetLoginUrl(parameters);

            // A string is returned so it can be compared with e.Uri.AbsoluteUri in OnNavigated.
            return loginUrl.AbsoluteUri;

            
        }

        #endregion       
    }
}
