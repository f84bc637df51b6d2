/*
 * Drives a login screen with three mutually exclusive panels (create account, sign in, forgot
 * password), checking the entered name, email and password before calling the service and sending
 * analytics page views at each step. The view binds to commands that are created lazily; the
 * asynchronous ones set CanAcceptUserInput to false while a service call runs on a background task
 * and set it back afterwards. Failures are reported by writing a message key or server text into
 * the shared Error object, and a failed login can leave a link that DownloadCommand opens later.
 * Each successful login or account creation saves a credential through the repository, raises
 * RequestCloseDialog and navigates on through ShowMainView.
 */
namespace Zalmeto.UI.ViewModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.NetworkInformation;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Cirrious.CrossCore;
    using Cirrious.MvvmCross.ViewModels;
    using Zalmeto.Core.Models;
    using Zalmeto.Core.Plugins.Analytics;
    using Zalmeto.Core.Plugins.Configuration;
    using Zalmeto.Core.Plugins.ZalmetoServiceCore;
    using Zalmeto.Core.Plugins.UIDialogService;
    using Zalmeto.Core.Repositories;
    using Zalmeto.Core.ViewModels;
    using Cirrious.MvvmCross.Plugins.Messenger;

    public class AuthenticateViewModel : MvxViewModel, IDialogResultNotify
    {
        private readonly IZalmetoService _zalmetoService;
        private readonly IUiDialogService _dialogService;
        private readonly IAuthenticateRepository _authenticateRepository;
        /// <summary>
        /// The constructor assigns the same instance to both _config and _configuration, so a write
        /// through either field changes the other.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IAnalyticsService _analyticsService;

        private IConfiguration _configuration;
        /// <summary>
        /// Starts true so the form is editable; the async commands set it to false for the length
        /// of a request.
        /// </summary>
        private bool _canInput = true;
        private bool _isOptin;
        public bool _showResetEmailOK ;
        /// <summary>
        /// True only until the first time the sign-in or create-account panel opens: that first
        /// opening sends just the [Page] view and clears the flag, and later openings also send the
        /// [Event] view.
        /// </summary>
        private bool _gaInitStatus = true;

        public AuthenticateViewModel(IZalmetoService zalmeto, IAuthenticateRepository authRepo, IUiDialogService dialog, IConfiguration config, IAnalyticsService analysts)
        {
            this._zalmetoService = zalmeto;
            this._dialogService = dialog;
            this._authenticateRepository = authRepo;
            this._config = config;
            this._analyticsService = analysts;
            _configuration = config;
            this.Error = new AuthenticateError();
            // The create-account panel starts open; because _gaInitStatus is still true, this
            // sends only the Create-Account page view and clears the flag.
            this.CreateAccountExpander = true;
            // The backing field is already false, so this assignment raises no notification.
            ShowResetEmailOK = false;
        }

        /// <summary>
        /// Holds the current message key or server text and the per-field error flags; each
        /// operation writes into this one object instead of replacing it.
        /// </summary>
        public AuthenticateError Error { get; private set; }

        public bool IsOptin
        {
            get
            {
                return this._isOptin;
            }
            set
            {
                if (value != this._isOptin)
                {
                    this._isOptin = value;

                    this.RaisePropertyChanged(() => this.IsOptin);
                }
            }
        }

        /// <summary>
        /// Bound by the view to enable or disable input; the setter notifies only when the value
        /// actually changes.
        /// </summary>
        public bool CanAcceptUserInput
        {
            get
            {
                return this._canInput;
            }
            set
            {
                if (value != this._canInput)
                {
                    this._canInput = value;
                    this.RaisePropertyChanged("CanAcceptUserInput");
                }
            }
        }

        public bool ShowResetEmailOK
        {
            get
            {
                return this._showResetEmailOK;
            }
            set
            {
                if (value != this._showResetEmailOK)
                {
                    this._showResetEmailOK = value;
                    this.RaisePropertyChanged("ShowResetEmailOK");
                }
            }
        }

        #region Commands

        private MvxCommand _closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                // Each command property builds its command on first read and caches it in the
                // field, so every later read returns the same instance.
                this._closeCommand = this._closeCommand ?? new MvxCommand(() => this.Close());
                return this._closeCommand;
            }
        }

        /// <summary>
        /// Hides the reset-email confirmation and returns to the sign-in panel, which in turn
        /// closes the other two panels.
        /// </summary>
        private void Close()
        {
            this.ShowResetEmailOK = false;
            this.SingninExpander = true; 
        }

        #region Switching

        private AuthenticateMode _mode;
        public AuthenticateMode AuthenticateMode
        {
            get
            {
                return this._mode;
            }
            set
            {
                if (this._mode != value)
                {
                    this._mode = value;
                    this.RaisePropertyChanged("AuthenticateMode");
                }
            }
        }

        private bool _CreateAccountExpander;
        /// <summary>
        /// The three expander setters keep at most one panel open: setting one to true first sets
        /// the other two to false. Setting one to false does not cascade, so the mutual calls
        /// cannot recurse.
        /// </summary>
        public bool CreateAccountExpander
        {
            get { return this._CreateAccountExpander; }
            set
            {
                if (this._CreateAccountExpander != value)
                {
                    if (value)
                    {
                        this.SingninExpander = false;
                        this.ForgatPasswordExpander = false;
                        // The initial create-account opening from the constructor skips the
                        // [Event] view; each later opening sends both the [Event] and [Page]
                        // views.
                        if (!_gaInitStatus)
                        {
                            ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account[Event]");
                        }
                        else
                        {
                            _gaInitStatus = false;
                        }
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account[Page]");
                    }
                    // The field is written after the other panels are closed, so their setters
                    // still see this panel's old value while they run.
                    this._CreateAccountExpander = value;
                   
                }
                // Runs even when the value did not change, so every assignment refreshes all
                // bindings, including the other expanders changed above.
                this.RaiseAllPropertiesChanged();
            } 
        }

        private bool _SingninExpander;
        public bool SingninExpander
        {
            get { return _SingninExpander; }
            set
            {
                // Mirrors CreateAccountExpander: opening this panel closes the other two and uses
                // the same first-opening rule for the [Event] view.
                if (this._SingninExpander != value)
                {
                    if (value)
                    {
                        this.CreateAccountExpander = false;
                        this.ForgatPasswordExpander = false;
                        if (!_gaInitStatus)
                        {
                            ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In[Event]");
                        }
                        else
                        {
                            _gaInitStatus = false;
                        }
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In[Page]");

                    }
                    this._SingninExpander = value;
                }
                this.RaiseAllPropertiesChanged();
            } 
        }


        private bool _ForgatPasswordExpander;
        public bool ForgatPasswordExpander
        {
            get { return _ForgatPasswordExpander; }
            set
            {
                if (this._ForgatPasswordExpander != value)
                {
                    // Unlike the other two panels, this one neither reads nor clears
                    // _gaInitStatus, so both page views are sent every time it opens.
                    if (value)
                    {
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password[Event]");
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password[Page]");
                        this.SingninExpander = false;
                        this.CreateAccountExpander = false;
                       
                    }
                    this._ForgatPasswordExpander = value;
                }
                this.RaiseAllPropertiesChanged();
            } 
        }

        #endregion

        #region Signin
        /// <summary>
        /// Email, Password and Name are plain auto-properties that raise no change notifications;
        /// ResetError refreshes them through RaiseAllPropertiesChanged.
        /// </summary>
        public string Email { get; set; }

        public string Password { get; set; }

        #endregion

        #region Create Account

        public string Name { get; set; }

        #endregion
        public bool RememberMe { get; set; }

        private AwaitableDelegateCommand _signinCommand;

        public IAsyncCommand SigninCommand
        {
            get
            {
                this._signinCommand = this._signinCommand ?? new AwaitableDelegateCommand(() => this.Signin());
                return this._signinCommand;
            }
        }

        private MvxCommand<string> _signinWithFacebookCommand;

        public ICommand SigninWithFacebookCommand
        {
            get
            {
                // The command parameter is passed through as the action string; SigninWithFacebook
                // compares it with "SignUp" to choose which analytics events to send.
                this._signinWithFacebookCommand = this._signinWithFacebookCommand ?? new MvxCommand<string>(Action => this.SigninWithFacebook(Action));
                return this._signinWithFacebookCommand;
            }
        }

        private AwaitableDelegateCommand _forgetPasswordCommand;

        public IAsyncCommand ForgetPasswordCommand
        {
            get
            {
                _forgetPasswordCommand = _forgetPasswordCommand ?? new AwaitableDelegateCommand(() => this.ForgetPassword());
                return _forgetPasswordCommand;
            }
        }

        private AwaitableDelegateCommand _createAccountCommand;

        public IAsyncCommand CreateAccountCommand
        {
            get
            {
                this._createAccountCommand = this._createAccountCommand ?? new AwaitableDelegateCommand(() => this.CreateAccount());
                return this._createAccountCommand;
            }
        }

        private MvxCommand _switchModeCommand;

        public ICommand SwitchModeCommand
        {
            get
            {
                this._switchModeCommand = this._switchModeCommand ?? new MvxCommand(() => this.SwitchMode());
                return this._switchModeCommand;
            }
        }

        private MvxCommand _termsCommand;

        public ICommand TermsCommand
        {
            get
            {
                this._termsCommand = this._termsCommand ?? new MvxCommand(() => this.Terms());
                return this._termsCommand;
            }
        }

        private MvxCommand _policyCommand;

        public ICommand PolicyCommand
        {
            get
            {
                this._policyCommand = this._policyCommand ?? new MvxCommand(() => this.Policy());
                return this._policyCommand;
            }
        }

        private MvxCommand _downloadCommand;

        public ICommand DownloadCommand
        {
            get
            {
                this._downloadCommand = this._downloadCommand ?? new MvxCommand(() => this.Download());
                return this._downloadCommand;
            }
        }

        /// <summary>
        /// Set from the DownloadLink of a failed sign-in, Facebook login or account creation, and
        /// read by Download.
        /// </summary>
        private string _downloadNewVersionUrl;


        private MvxCommand _zalmetoCommand;

        public ICommand KoobMoreInfoCommand
        {
            get
            {
                this._zalmetoCommand = this._zalmetoCommand ?? new MvxCommand(() => this.MoreInfo());
                return this._zalmetoCommand;
            }
        }


        /// <summary>
        /// Calls AcceptAll on the service before navigating to MainViewModel with an empty
        /// parameter object.
        /// </summary>
        private void ShowMainView()
        {
            this._zalmetoService.AcceptAll();
            this.ShowViewModel < MainViewModel>(new { });
        }

        /// <summary>
        /// Checks the fields in a fixed order (email present, email format, password present) and
        /// returns at the first failure, so only one message is shown. A return inside the try
        /// still runs finally, which turns input back on.
        /// </summary>
        private async Task Signin()
        {
            LoginResult result = null;

            Func<LoginResult> signin = this.Login;

            this.CanAcceptUserInput = false;
            try
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/Attempt[Event]");

                // Empty-email, invalid-email and empty-password failures set only the message and
                // do not call ShowAllError.
                if (string.IsNullOrEmpty(this.Email))
                {
                    this.Error.Message = "EmptyEmail";
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/Error[Event]");
                    return;
                }

                if (!IsValidEmailAddress(this.Email))
                {
                    this.Error.Message = "InvalidEmail";
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/Error[Event]");
                    return;
                }

                if (string.IsNullOrEmpty(this.Password))
                {
                    this.Error.Message = "EmptyPassword";
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/Error[Event]");
                    return;
                }

                // Login runs on a thread-pool task and reads Email and Password at that moment;
                // the await resumes this method afterwards.
                result = await Task.Factory.StartNew<LoginResult>(signin);

                // If the service returns a null result, this member access throws and the catch
                // below shows the exception's message.
                if (result.Succeed)
                {
                    this._authenticateRepository.SaveCredential(new Credential { Type = LoginType.Cloud, Token = result.Token ,Email = this.Email});
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/Successful[Event]");

                    // Listeners are told the dialog can close before navigation starts; the null
                    // check skips this when nothing is subscribed.
                    if (this.RequestCloseDialog != null)
                        RequestCloseDialog(this, new DialogResultEventArgs(true));

         
                    //show main window
                    this._config.ShowFirstTimeSetupDialog = true;
                    this.ShowMainView();
                    // Set on the shared configuration object after navigation has been requested.
                    this._configuration.UsedTokenLoginSuccess = false;
                }
                else
                {
                    // The connection state is checked before the failure type, so a server that
                    // cannot be reached always gives the network-down message, whatever FailType
                    // says.
                    if (!this._zalmetoService.CanConnectServer)
                    {
                        this.Error.Message = "ErrorSigninNetworkDown";
                        this.Error.ShowAllError(true);
                    }
                    else if (result.FailType == LoginFailType.BadPathType)
                    {
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/OldAccount[Event]");
                        // For an old-account failure the download link from the result is kept so
                        // DownloadCommand can open it.
                        this.Error.DownloadWord = "Download";
                        this._downloadNewVersionUrl = result.DownloadLink;
                        this.Error.Message = "ErrorSigninWithOldAccount";
                    }
                    else
                    {
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-In/Error[Event]");
                        this._downloadNewVersionUrl = result.DownloadLink;
                        // Uses the server's prompt text when there is one, otherwise the generic
                        // ErrorSignin key.
                        this.Error.Message = (result.PromptMsg == null) ? "ErrorSignin" : result.PromptMsg;
                        this.Error.ShowAllError(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the result handling is shown through its raw
                // message rather than a message key.
                this.Error.Message = ex.Message;
            }
            finally
            {
                this.CanAcceptUserInput = true;
            }
        }

        private static readonly Regex Regex = new Regex(
                                        "^(?(\")(\"[^\"]+?\"@)|" +
                                            "(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)" +
                                                "(?<=[0-9a-z])@)){1}" +
                                        "(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|" +
                                            "(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9]{2,24}))$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Callers check for null or empty before calling, because Regex.Match throws on a null
        /// input.
        /// </summary>
        private static bool IsValidEmailAddress(string email)
        {
            return Regex.Match(email).Success;
        }

        /// <summary>
        /// Runs on a background task, passing the configured app id and version together with the
        /// literal "PC".
        /// </summary>
        private LoginResult Login()
        {
            string appId = this._config.AppId;
            string appVer = this._config.AppVer;

            return this._zalmetoService.Login(this.Email, this.Password, appId, appVer, "PC");
        }

        /// <summary>
        /// The action string chooses between the sign-up and sign-in attempt events; any value
        /// other than "SignUp" counts as sign-in.
        /// </summary>
        private void SigninWithFacebook(string Action)
        {
            if (Action == "SignUp")
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account/Facebook-Attempt[Event]");
            }
            else
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-in/Facebook-Attempt[Event]");
            }
            
            // The child view model is resolved from the Mvx container and given the login URL from
            // the repository before it is shown in a 750 by 580 dialog.
            FacebookLoginViewModel vm = Mvx.Resolve<FacebookLoginViewModel>();

            var _url = _authenticateRepository.GetFacebookLoginUrl();
            vm.Init(_url);
            var request = new UiDialogServiceRequest(vm)
            {
                Title = "Facebook Login",
                Width = 750,
                Height = 580
            };

            var result = this._dialogService.ShowDialog(request);

            string response;
            FacebookLoginResponse fbLoginResult;
            try
            {
                // Reads the outcome that the Facebook view model holds after ShowDialog returns.
                if (vm.FbLoginResult.Succeed)
                {
                    // The token is Base64 text wrapping UTF-8 JSON; it is decoded here only to
                    // read the new-account marker, while the credential below stores the token
                    // still encoded.
                    response = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(vm.Token));
                    fbLoginResult = Newtonsoft.Json.JsonConvert.DeserializeObject<FacebookLoginResponse>(response);

                    // An empty or missing newaccount value marks the service as not dealing with a
                    // new account; a non-empty value leaves NewAccount as it was.
                    if (String.IsNullOrEmpty(fbLoginResult.token.token_user.newaccount))
                        this._zalmetoService.NewAccount = false;


                    this.Error.DownloadWord = "";
                    // Unlike the email sign-in, this credential carries no email address, only the
                    // type and token.
                    this._authenticateRepository.SaveCredential(new Credential()
                                                                    {
                                                                        Type = LoginType.Cloud,
                                                                        Token = vm.Token
                                                                    });

                    if (this.RequestCloseDialog != null)
                        RequestCloseDialog(this, new DialogResultEventArgs(true));

                    this._config.ShowFirstTimeSetupDialog = true;
                    this.ShowMainView();
                    this._configuration.UsedTokenLoginSuccess = false;

                    // The success event is sent only for sign-in; the sign-up path sends no
                    // success event here.
                    if (Action != "SignUp")
                    {
                        ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Sign-in/Facebook-Attempt-Successful[Event]");
                    }
                }
                else
                {
                    // On failure the link and prompt text come from the Facebook view model's
                    // result instead of a service call.
                    this.Error.DownloadWord = "Download";
                    this._downloadNewVersionUrl = vm.FbLoginResult.DownloadLink;
                    this.Error.Message = vm.FbLoginResult.PromptMsg;
                }

            }
            catch (Newtonsoft.Json.JsonException)
            {
                // Only JSON parse failures are caught here and shown as ErrorSignin; any other
                // exception leaves this method.
                this.Error.Message = "ErrorSignin";
            }
                   
    }


        /// <summary>
        /// Runs in two stages: validation inside try/finally, then the reset request. The returns
        /// inside try still run finally and leave the method, so the request is made only after
        /// both checks pass.
        /// </summary>
        private async Task ForgetPassword()
        {
            // Clears any earlier error so the non-empty check at the end reflects only this
            // attempt.
            this.Error.Message = string.Empty;
            this.Error.ShowAllError(false);
            this.CanAcceptUserInput = false;
            try
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password/Attempt[Event]");

                if (string.IsNullOrEmpty(this.Email))
                {
                    this.Error.Message = "EmptyEmail";
                    
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password/Error[Event]");
                    return;
                }

                if (!IsValidEmailAddress(this.Email))
                {
                    this.Error.Message = "InvalidEmail";
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password/Error[Event]");
                    return;
                }
            }
            catch (Exception ex)
            {
                this.Error.Message = ex.Message;
            }
            finally
            {
                this.CanAcceptUserInput = true;
            }

            // Input is turned off again for the request stage, because the finally above has just
            // turned it back on.
            this.CanAcceptUserInput = false;
            var result = await Task.Factory.StartNew<PasswordResetResponse>(ReqResetPassword);
            this.CanAcceptUserInput = true;
            // A null response is treated as the server being unreachable.
            if (null == result)
            {
                this.Error.Message = "ErrorSigninNetworkDown";
                this.Error.ShowAllError(true);
            }
            else if (200 == result.code && result.result)
            {
                // Success needs both a 200 code and a true result flag; a 200 with a false flag
                // falls through to the message comparison.
                this.ShowResetEmailOK = true;
            }
            else if (result.message.Equals("The email address provided does not match the registered email for this site."))
            {
                // Only this exact server sentence becomes NoAccountExists; any other failure text
                // leaves Error.Message empty, so no error event is sent below.
                this.Error.Message = "NoAccountExists";
            }

            // Validation failures returned earlier and already sent their own error event, so this
            // sends one event only for request-stage errors.
            if (!string.IsNullOrEmpty(this.Error.Message))
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password/Error[Event]");
            }
        }
        /// <summary>
        /// Runs on the background task, so the success event is sent from that thread before the
        /// result goes back to ForgetPassword.
        /// </summary>
        private PasswordResetResponse ReqResetPassword()
        {
            PasswordResetResponse result = this._zalmetoService.ResetPassword(this.Email);

            if (result != null && result.result)
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Forgot_Password/Successful[Event]");
            }
            return result;
        }


        /// <summary>
        /// Clears earlier errors, validates, then creates the account on a background task; finally
        /// turns input back on after every outcome, including validation failure.
        /// </summary>
        private async Task CreateAccount()
        {
            this.Error.Message = string.Empty;
            this.Error.ShowAllError(false);

            LoginResult result = null;
            Func<LoginResult> create = this.Create;

            this.CanAcceptUserInput = false;
            try
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account/Attempt[Event]");

                if (!this.ValidateCreateAccount())
                {
                    return;
                }

                // Create reads Name, Email, Password and IsOptin when the task runs.
                result = await Task.Factory.StartNew<LoginResult>(create);

                // The connection check comes before the result check, so an unreachable server
                // wins even over a successful result.
                if (!this._zalmetoService.CanConnectServer)
                {
                    this.Error.Message = "ErrorSigninNetworkDown";
                    this.Error.ShowAllError(true);
                }
                else if (result.Succeed)
                {
                    this._authenticateRepository.SaveCredential(new Credential { Type = LoginType.Cloud, Token = result.Token, Email = this.Email });

                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account/Successful[Event]");

                   
                    if (this.RequestCloseDialog != null)
                        RequestCloseDialog(this, new DialogResultEventArgs(true));

                    this._config.ShowFirstTimeSetupDialog = true;
                    this.ShowMainView();
                }
                else
                {
                    ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account/Error[Event]");
                    // When the server sends no prompt text, an empty message is taken to mean the
                    // account already exists.
                    this.Error.DownloadWord = "Download";
                    this._downloadNewVersionUrl = result.DownloadLink;
                    if (string.IsNullOrEmpty(result.PromptMsg))
                        this.Error.Message = "AccountExist";
                    else
                        this.Error.Message = result.PromptMsg;
                    this.Error.ShowAllError(true);
                }
            }
            catch (Exception ex)
            {
                this.Error.Message = ex.Message;
            }
            finally
            {
                this.CanAcceptUserInput = true;
            }
        }

        /// <summary>
        /// Only the first failing rule sets its message and field flag, so the checks run in order:
        /// name present, name at most 40 characters, email present, email format, password at least
        /// 6 characters. For example, a 41-character name gives InvalidUserLength even if the email
        /// is also empty, and a password of 5 characters fails while one of 6 passes.
        /// </summary>
        private bool ValidateCreateAccount()
        {
            bool r = false;
            if (string.IsNullOrEmpty(this.Name))
            {
                this.Error.Message = "EmptyUserName";
                this.Error.HasUserError = true;
            }
            else if (this.Name.Length > 40)
            {
                this.Error.Message = "InvalidUserLength";
                this.Error.HasUserError = true;
            }
            else if (string.IsNullOrEmpty(this.Email))
            {
                this.Error.Message = "EmptyEmail";
                this.Error.HasUserEmailError = true;
            }
            else if (!IsValidEmailAddress(this.Email))
            {
                this.Error.Message = "InvalidEmail";
                this.Error.HasUserEmailError = true;
            }
            else if (string.IsNullOrEmpty(this.Password) || this.Password.Length < 6)
            {
                this.Error.Message = "MinimumPassword";
                this.Error.HasPasswordError = true;
            }
            else
                r =  true;

            // One error event is sent for any validation failure, whichever rule failed.
            if (!r)
            {
                ((IGaAnalyticsService)(this._analyticsService)).SendPageviewAnalyticsRequest("[Desktop-PC]/Splash/Create-Account/Error[Event]");
                return false;
            }
            else
                return true;
        }


        /// <summary>
        /// Passes the entered fields and the opt-in flag together with fixed literal arguments to
        /// the service.
        /// </summary>
        private LoginResult Create()
        {
            return this._zalmetoService.CreateAccount(Name, Email, Password, this.IsOptin, "PC", "free_account", "PF");
        }

        /// <summary>
        /// Signin becomes Create, and any other mode, Create included, becomes Signin.
        /// </summary>
        private void SwitchMode()
        {
            this.AuthenticateMode = this.AuthenticateMode == AuthenticateMode.Signin ? AuthenticateMode.Create : AuthenticateMode.Signin;
        }

        private MvxCommand _resetErrorCommand;

        public ICommand ResetErrorCommand
        {
            get
            {
                this._resetErrorCommand = this._resetErrorCommand ?? new MvxCommand(() => this.ResetError());
                return this._resetErrorCommand;
            }
        }

        /// <summary>
        /// Because the cleared fields are plain auto-properties, RaiseAllPropertiesChanged is what
        /// makes the bound inputs show the empty values.
        /// </summary>
        private void ResetError()
        {
            this.Error.Message = string.Empty;
            this.Email = string.Empty;
            this.Password = string.Empty;
            this.Name = string.Empty;
            this.RaiseAllPropertiesChanged();
        }



        /// <summary>
        /// The relative path is appended to ZalmetoServerUrl by plain string concatenation, with no
        /// separator added.
        /// </summary>
        private void Terms()
        {
            this._dialogService.ShowBrowser(_config.ZalmetoServerUrl + "cf/tos");
        }

        private void Policy()
        {
            this._dialogService.ShowBrowser(_config.ZalmetoServerUrl + "cf/privacy");
        }

        private void Download()
        {
            // When no link came from a failed login, the server URL is stored in the field and
            // reused by later clicks until a new failure replaces it.
            if (string.IsNullOrEmpty(this._downloadNewVersionUrl))
                this._downloadNewVersionUrl = _config.ZalmetoServerUrl;

            this._dialogService.ShowBrowser(this._downloadNewVersionUrl);
        }

        private void MoreInfo()
        {
            this._dialogService.ShowBrowser(_config.ZalmetoServerUrl);
        }

        /// <summary>
        /// Raised with a true result after a successful sign-in, Facebook login or account
        /// creation, just before navigating to the main view.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
        #endregion
    }
}
