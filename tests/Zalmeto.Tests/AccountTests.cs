using System;
using System.IO;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.Tests
{
    // Signing in with a saved token through the real ZalmetoService against the server stand-in.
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

        // A saved token the server no longer knows signs nobody in at start (the sign-in screen is shown instead).
        [Fact]
        public void OnlyATokenTheServerGaveSignsIn()
        {
            var created = _zalmeto.CreateAccount("Ann", "ann@example.com", "secret1");

            Assert.True(_zalmeto.LoginWithToken(created.Token).Succeed);
            var unknown = _zalmeto.LoginWithToken("no-such-token");
            Assert.False(unknown.Succeed);
            Assert.Equal(LoginFailType.SIGNIN_FAIL_CREDENTIAL, unknown.FailType);
        }
    }
}
