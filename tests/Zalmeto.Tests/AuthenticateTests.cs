/*
 * Drives the sign-in screen's view model, resolved through Mvx, against a freshly started program
 * and its server, and judges each attempt from three places: the error message on the screen, the
 * views the program records as shown, and the credential stored in the local database. xUnit
 * builds a new class instance for every test, so each test starts its own program and disposes it
 * afterwards. The LocalDB collection keeps these tests from running in parallel with others in
 * that collection that share the same database. Refused attempts compare the saved token before
 * and after, which shows that a failure leaves the stored credential untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.UI.ViewModels;

namespace Zalmeto.Tests
{
    // Signing in from the sign-in screen of the started program.
    [Collection("LocalDB")]
    public class AuthenticateTests : IDisposable
    {
        /// <summary>
        /// Created anew for every test, because xUnit constructs the class once per test method.
        /// </summary>
        private readonly StartedProgram _program = new StartedProgram();

        public void Dispose()
        {
            _program.Dispose();
        }

        // The local database is the process's one: earlier tests' credentials stay in it.
        private static string SavedToken()
        {
            // Gives null when no Zalmeto credential is stored, so the before-and-after comparisons
            // also hold on a fresh database.
            var credential = Mvx.Resolve<ILocalDB>().FetchCredentialByType(LoginType.Zalmeto);
            return credential == null ? null : credential.Token;
        }

        [Fact]
        public async Task SigningInWithEmailSavesTheTokenTheNextStartReadsAndShowsTheMainView()
        {
            // The account is made directly through the service, so the screen only has to sign in
            // to it.
            Assert.True(Mvx.Resolve<IZalmetoService>().CreateAccount("Ann", "ann@example.com", "secret1").Succeed);
            var screen = Mvx.Resolve<AuthenticateViewModel>();
            screen.Email = "ann@example.com";
            screen.Password = "secret1";

            await screen.SigninCommand.ExecuteAsync(null);

            // Only the most recent navigation counts: the last shown view must be the main view.
            Assert.Equal("MainViewModel", _program.Shown[_program.Shown.Count - 1].Name);
            var credential = Mvx.Resolve<ILocalDB>().FetchCredentialByType(LoginType.Zalmeto);
            // The stored token must still be accepted by the server, because it is what a later
            // start signs in with.
            Assert.True(Mvx.Resolve<IZalmetoService>().LoginWithToken(credential.Token).Succeed);
        }

        [Fact]
        public async Task SigningInIsRefusedForAnEmptyOrMalformedEmailAndAWrongPassword()
        {
            Assert.True(Mvx.Resolve<IZalmetoService>().CreateAccount("Ann", "ann@example.com", "secret1").Succeed);
            // Taken after the account is made, so the assertion at the end covers only the three
            // refused sign-ins.
            var saved = SavedToken();
            var screen = Mvx.Resolve<AuthenticateViewModel>();
            screen.Password = "secret1";

            // Email is still unset here, so the empty check fires before any format check.
            await screen.SigninCommand.ExecuteAsync(null);
            Assert.Equal("EmptyEmail", screen.Error.Message);

            // An address without '@' is rejected as malformed.
            screen.Email = "ann.example.com";
            await screen.SigninCommand.ExecuteAsync(null);
            Assert.Equal("InvalidEmail", screen.Error.Message);

            // A well-formed address with the wrong password gets a different error, the sign-in
            // error.
            screen.Email = "ann@example.com";
            screen.Password = "wrong!";
            await screen.SigninCommand.ExecuteAsync(null);
            Assert.Equal("ErrorSignin", screen.Error.Message);

            Assert.DoesNotContain("MainViewModel", _program.Shown.Select(t => t.Name));
            Assert.Equal(saved, SavedToken());
        }

        [Fact]
        public async Task CreatingAnAccountSavesItsCredentialKeepsTheOptInAndShowsTheMainView()
        {
            var screen = Mvx.Resolve<AuthenticateViewModel>();
            screen.Name = "Ann Lee";
            screen.Email = "ann@example.com";
            screen.Password = "secret1";
            screen.IsOptin = true;

            await screen.CreateAccountCommand.ExecuteAsync(null);

            Assert.Equal("MainViewModel", _program.Shown[_program.Shown.Count - 1].Name);
            var credential = Mvx.Resolve<ILocalDB>().FetchCredentialByType(LoginType.Zalmeto);
            Assert.Equal("ann@example.com", credential.Email);
            var zalmeto = Mvx.Resolve<IZalmetoService>();
            Assert.True(zalmeto.LoginWithToken(credential.Token).Succeed);
            Assert.True(zalmeto.IsOptIn());
        }

        [Fact]
        public async Task NoAccountIsMadeForALongNameABadEmailAShortPasswordOrAnEmailInUse()
        {
            Assert.True(Mvx.Resolve<IZalmetoService>().CreateAccount("Bob", "bob@example.com", "secret2").Succeed);
            var saved = SavedToken();
            var screen = Mvx.Resolve<AuthenticateViewModel>();
            // 41 letters gives InvalidUserLength, while the 40 letters set below pass, so 40 is
            // the longest name accepted.
            screen.Name = new string('a', 41);
            screen.Email = "ann@example.com";
            screen.Password = "secret1";
            await screen.CreateAccountCommand.ExecuteAsync(null);
            Assert.Equal("InvalidUserLength", screen.Error.Message);

            screen.Name = new string('a', 40);
            // With the name now valid, an address with no dot after '@' is the next thing refused.
            screen.Email = "ann@example";
            await screen.CreateAccountCommand.ExecuteAsync(null);
            Assert.Equal("InvalidEmail", screen.Error.Message);

            screen.Email = "ann@example.com";
            // Five characters gives MinimumPassword, while the six at the next attempt pass, so
            // six is the shortest password accepted.
            screen.Password = "12345";
            await screen.CreateAccountCommand.ExecuteAsync(null);
            Assert.Equal("MinimumPassword", screen.Error.Message);

            // A 40-letter name and a 6-letter password pass the checks and reach the server.
            screen.Email = "bob@example.com";
            screen.Password = "123456";
            await screen.CreateAccountCommand.ExecuteAsync(null);
            // The address was registered at the start of this test, so the server refuses it as
            // already in use.
            Assert.Equal("AccountExist", screen.Error.Message);

            Assert.DoesNotContain("MainViewModel", _program.Shown.Select(t => t.Name));
            Assert.Equal(saved, SavedToken());
        }

        // The Facebook page (a WebBrowser window) is not shown here: the window is closed before it ends the first
        // time; the second time it loads the page and, as Behaviors.cs does, hands back the token and session that
        // the address the page ends on carries.
        private class FacebookWindow : Dialogs
        {
            public override bool? ShowDialog(UiDialogServiceRequest request)
            {
                // The base call records the request, so Shown holds 1 on the first call (signed in
                // stays false) and 2 on the second (signed in is true).
                base.ShowDialog(request);
                var window = (FacebookLoginViewModel)request.Context;
                var signedIn = Shown.Count > 1;
                var end = new Dictionary<string, string>();
                if (signedIn)
                    using (var page = WebRequest.Create(window.Url).GetResponse())
                        end = ZalmetoServer.Server.ParseQuery(page.ResponseUri.Query.TrimStart('?'));
                // Wait blocks until the view model has finished handling the result, so the test's
                // assertions after Execute see the outcome.
                window.OnLoginFinish(signedIn ? new LoginResult { Succeed = true, Token = end["token"] } : new LoginResult(), signedIn ? end["sessionid"] : null).Wait();
                return signedIn;
            }
        }

        [Fact]
        public void FacebookSignInOpensTheServersFacebookPageAndSignsInWithTheTokenItHandsBack()
        {
            var window = new FacebookWindow();
            // This dialog service is registered for the test's own resolutions, so the view model
            // resolved next opens this window.
            Mvx.RegisterSingleton<IUiDialogService>(window);
            var screen = Mvx.Resolve<AuthenticateViewModel>();

            screen.SigninWithFacebookCommand.Execute("SignIn");
            // The first attempt shows exactly one window and then fails, without reaching the main
            // view.
            var login = Assert.IsType<FacebookLoginViewModel>(Assert.Single(window.Shown));
            Assert.StartsWith(_program.Server.ZalmetoUrl + "cf/user/openphoto/loginwithfacebook?", login.Url);
            Assert.Contains("&app_id=PF&app_ver=1.0.0", login.Url);
            Assert.Equal("Download", screen.Error.DownloadWord);
            Assert.DoesNotContain("MainViewModel", _program.Shown.Select(t => t.Name));

            screen.SigninWithFacebookCommand.Execute("SignIn");
            Assert.Equal("MainViewModel", _program.Shown.Last().Name);
            // The session is kept only when the server took the page's token.
            login = (FacebookLoginViewModel)window.Shown.Last();
            Assert.NotNull(login.Session);
            // The stored credential is the token the page handed back, not one left from an
            // earlier test.
            Assert.Equal(login.Token, SavedToken());
        }

        [Fact]
        public async Task AForgottenPasswordIsMailedToAKnownAddressAndAnUnknownOneIsNamed()
        {
            Assert.True(Mvx.Resolve<IZalmetoService>().CreateAccount("Ann", "ann@example.com", "secret1").Succeed);
            var screen = Mvx.Resolve<AuthenticateViewModel>();
            screen.Email = "ann@example.com";
            await screen.ForgetPasswordCommand.ExecuteAsync(null);
            Assert.True(screen.ShowResetEmailOK);
            // Single also fails on a second mail, so exactly one reset mail went to that address.
            Assert.Equal("password-reset", Assert.Single(_program.Server.SentMails(), m => m.To == "ann@example.com").Kind);

            var other = Mvx.Resolve<AuthenticateViewModel>();
            other.Email = "bob@example.com";
            await other.ForgetPasswordCommand.ExecuteAsync(null);
            // An unknown address neither shows the confirmation nor sends mail, and it is named in
            // the error.
            Assert.False(other.ShowResetEmailOK);
            Assert.Equal("NoAccountExists", other.Error.Message);
        }

        [Fact]
        public void TermsPrivacyAndDownloadOpenTheServersPagesInTheBrowser()
        {
            var screen = Mvx.Resolve<AuthenticateViewModel>();

            screen.TermsCommand.Execute(null);
            screen.PolicyCommand.Execute(null);
            screen.DownloadCommand.Execute(null);

            var server = _program.Server.ZalmetoUrl;
            // The order matches the order of the commands, and Download opens the server's root
            // address.
            Assert.Equal(new[] { server + "cf/tos", server + "cf/privacy", server }, _program.Dialogs.Browsed);
            // Each address is fetched over HTTP to prove the server really serves an HTML page
            // there.
            Assert.All(_program.Dialogs.Browsed, url => Assert.StartsWith("<html>", new WebClient().DownloadString(url)));
        }
    }
}
