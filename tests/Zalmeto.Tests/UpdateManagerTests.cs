using System;
using System.IO;
using System.Net;
using Cirrious.CrossCore;
using Xunit;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels;

namespace Zalmeto.Tests
{
    // MainViewModel's CheckUpdateCommand (MainViewModel holds WPF types): the update manager it calls. "Update now"
    // (NewVersionNotifyViewModel's Close runs WPF's Application) downloads the installer to the path it computes.
    [Collection("LocalDB")]
    public class UpdateManagerTests : IDisposable
    {
        // The shipped settings say AppVer 1.0.0.
        private readonly StartedProgram _program = new StartedProgram("1.2.0");

        public void Dispose()
        {
            _program.Dispose();
        }

        [Fact]
        public void ANewerVersionOnTheServerIsAMinorUpdateAndIsPublished()
        {
            var manager = Mvx.Resolve<IUpdateManager>();
            var info = manager.CheckUpdate();
            // 1.0.0 to 1.2.0 differs in the second number, and that is reported as Minor.
            Assert.Equal(UpdateType.Minor, info.Type);
            Assert.Contains("1.2.0", info.Message);

            // CheckUpdateNow runs as the action, after the subscription to UpdateMessage is in
            // place.
            var published = StartedProgram.Published<UpdateMessage>(manager.CheckUpdateNow);
            Assert.Equal(UpdateType.Minor, published.UpdateInfo.Type);

            var notify = new NewVersionNotifyViewModel { UpdateInfo = info };
            // Url and LocalPath are both derived from UpdateInfo, as in the "Update now" path.
            Assert.True(Mvx.Resolve<IZalmetoService>().DownloadFile(notify.Url, notify.LocalPath));
            // Compared byte for byte with a direct download of the same link.
            Assert.Equal(new WebClient().DownloadData(info.Link), File.ReadAllBytes(notify.LocalPath));
            File.Delete(notify.LocalPath);
        }
    }
}
