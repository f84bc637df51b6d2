using System;
using System.IO;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.Tests
{
    // Sign-in, account creation and password reset through the real ZalmetoService against the server stand-in.
    public class AccountTests : IDisposable
    {
        private readonly ZalmetoServer.Server _server = new ZalmetoServer.Server(ZalmetoServer.Server.FindFreePort());
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "zalmeto-account-" + Guid.NewGuid().ToString("N"));
        private readonly ZalmetoService _zalmeto;

        public AccountTests()
        {
            _server.Start();
            var config = new TestConfiguration(_appData, _server.ZalmetoUrl, _server.ZeusUrl);
            _zalmeto = new ZalmetoService(config, new MvxFileStore(), null, null, new TestLogger(), new MvxMessengerHub(), null);
        }

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_appData))
                Directory.Delete(_appData, true);
        }

        [Fact]
        public void AnAccountSignsInWithItsPasswordAndItsTokenButNotWithAWrongPassword()
        {
            var created = _zalmeto.CreateAccount("Ann", "Ann@example.com", "secret1");
            Assert.True(created.Succeed);

            var wrong = _zalmeto.Login("ann@example.com", "wrong!", "PF", "1.0.0");
            Assert.False(wrong.Succeed);
            Assert.Equal(LoginFailType.SIGNIN_FAIL_CREDENTIAL, wrong.FailType);

            var login = _zalmeto.Login("ann@example.com", "secret1", "PF", "1.0.0");
            Assert.True(login.Succeed);
            Assert.True(_zalmeto.LoginWithToken(login.Token).Succeed);
            Assert.False(_zalmeto.LoginWithToken("no-such-token").Succeed);
        }

        [Fact]
        public void AnEmailThatHasAnAccountCannotMakeASecond()
        {
            Assert.True(_zalmeto.CreateAccount("Ann", "ann@example.com", "secret1").Succeed);

            var again = _zalmeto.CreateAccount("Other Ann", "ANN@example.com", "secret2");
            Assert.False(again.Succeed);
            Assert.Equal(LoginFailType.SIGNUP_FAIL_FORBID, again.FailType);
        }

        [Fact]
        public void APasswordResetIsSentOnlyForAKnownEmail()
        {
            _zalmeto.CreateAccount("Ann", "ann@example.com", "secret1");

            var known = _zalmeto.ResetPassword("ann@example.com");
            Assert.Equal(200, known.code);
            Assert.True(known.result);

            var unknown = _zalmeto.ResetPassword("bob@example.com");
            Assert.False(unknown.result);
            Assert.Equal("The email address provided does not match the registered email for this site.", unknown.message);
        }
    }
}
