using System;
using Cirrious.CrossCore;
using Xunit;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Tests
{
    // MainViewModel's CheckUpdateCommand (MainViewModel holds WPF types): the update manager it calls.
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
            Assert.Equal(UpdateType.Minor, info.Type);
            Assert.Contains("1.2.0", info.Message);

            var published = StartedProgram.Published<UpdateMessage>(manager.CheckUpdateNow);
            Assert.Equal(UpdateType.Minor, published.UpdateInfo.Type);
        }
    }
}
