using System;
using System.IO;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Tests
{
    public class UpdateManagerTests : IDisposable
    {
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "zalmeto-update-" + Guid.NewGuid().ToString("N"));
        private readonly MvxMessengerHub _messenger = new MvxMessengerHub();
        private ZalmetoServer.Server _server;

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_appData))
                Directory.Delete(_appData, true);
        }

        // The shipped settings say AppVer 1.0.0.
        private UpdateManager Start(string latestVersion)
        {
            _server = new ZalmetoServer.Server(ZalmetoServer.Server.FindFreePort(), latestVersion);
            _server.Start();
            var config = new TestConfiguration(_appData, _server.ZalmetoUrl, _server.ZeusUrl);
            var logger = new TestLogger();
            var zalmeto = new ZalmetoService(config, new MvxFileStore(), null, null, logger, _messenger, null);
            return new UpdateManager(zalmeto, config, _messenger, logger);
        }

        [Fact]
        public void ANewerVersionOnTheServerIsAMinorUpdateAndIsPublished()
        {
            var manager = Start("1.2.0");
            var info = manager.CheckUpdate();
            Assert.NotNull(info);
            Assert.Equal(UpdateType.Minor, info.Type);
            Assert.Contains("1.2.0", info.Message);

            UpdateMessage published = null;
            var token = _messenger.Subscribe<UpdateMessage>(m => published = m);
            manager.CheckUpdateNow();
            Assert.NotNull(published);
            Assert.Equal(UpdateType.Minor, published.UpdateInfo.Type);
        }

        [Fact]
        public void NoNewerVersionMeansNoUpdate()
        {
            var manager = Start("1.0.0");
            Assert.Null(manager.CheckUpdate());
        }
    }
}
