/*
 * Receives the outcome of a Facebook login dialog, signs in to the Zalmeto service with the
 * Facebook token, and tells the dialog host to close through RequestCloseDialog.
 */
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.UIDialogService;
using System;
using System.Threading.Tasks;

namespace Zalmeto.UI.ViewModels
{
    public class FacebookLoginViewModel : MvxViewModel, IDialogResultNotify
    {
        private readonly IZalmetoService _zalmetoService;

        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;

        public FacebookLoginViewModel(IZalmetoService zalmeto)
        {
            _zalmetoService = zalmeto;
        }

        /// <summary>
        /// MvvmCross calls Init with the navigation parameter, here the url string.
        /// </summary>
        public void Init(string url)
        {
            Url = url;
        }

        public async Task OnLoginFinish(LoginResult fbloLoginResult, string sessionId)
        {
            FbLoginResult = fbloLoginResult;

            if (FbLoginResult.Succeed)
            {
                // Runs the blocking service login on a separate task so the calling thread is not
                // held while it runs; "PC" is passed as given.
                LoginResult loginResult = await Task.Factory.StartNew(() => this._zalmetoService.LoginWithToken(fbloLoginResult.Token, "PC"));

                if (loginResult.Succeed)
                {
                    _zalmetoService.AcceptAll();

                    Token = fbloLoginResult.Token;
                    Session = sessionId;
                }
            }
            // The dialog result is true whenever both the Facebook token and sessionId are
            // non-empty, even if the service login failed; Token and Session are set only when
            // both logins succeed.
            if(this.RequestCloseDialog != null)
                this.RequestCloseDialog(this, new DialogResultEventArgs(!string.IsNullOrEmpty(fbloLoginResult.Token) && !string.IsNullOrEmpty(sessionId)));
        }

        public string Url { get; set; }

        public string Token { get; set; }

        public string Session { get; set; }


        public LoginResult FbLoginResult { get; set; }

    }
}
