/*
 * Runs the settings, backup-restart and tutorial flows of the view models against a StartedProgram
 * that each test creates and disposes. Saved values are checked by reading the app data again
 * through a fresh TestConfiguration. Message traffic is observed through the Mvx messenger, with
 * the Until and Published helpers waiting on it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.Wpf.ExecutionManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels;
using static Zalmeto.Tests.StartedProgram;

namespace Zalmeto.Tests
{
    // Settings (SettingsViewModel holds WPF types: what it calls) and the tutorials of the started program.
    [Collection("LocalDB")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Field initializer: the program starts before each test body runs, and Dispose shuts it
        /// down.
        /// </summary>
        private readonly StartedProgram _program = new StartedProgram();

        public void Dispose()
        {
            _program.Dispose();
        }

        [Fact]
        public void TheSettingsAreKeptAndTheAccountsFlagsGoToTheServer()
        {
            var zalmeto = Mvx.Resolve<IZalmetoService>();
            // A new account starts with opt-in off; UpdateOptIn and UpdateAutoBackupStatus go to
            // the server and report success.
            Assert.True(zalmeto.CreateAccount("Ann", "ann@example.com", "secret1").Succeed);
            Assert.Equal("ann@example.com", zalmeto.CurrentUser().Email);
            Assert.False(zalmeto.IsOptIn());
            Assert.True(zalmeto.UpdateOptIn(true));
            Assert.True(zalmeto.IsOptIn());
            Assert.True(zalmeto.UpdateAutoBackupStatus(true));

            var config = Mvx.Resolve<IConfiguration>();
            // Enum settings are stored as their names; the read-back below parses them
            // case-insensitively.
            config.AppAutoStartType = AppAutoStartType.AutoStart.ToString();
            config.NotificationShowType = NotificationShowType.Disable.ToString();
            config.UploadRateType = UploadRateType.LimittedTo.ToString();
            config.UploadRateLimit = "250";
            config.EmailNotification = false;

            // Read after a restart as the settings page reads them.
            var restarted = new TestConfiguration(_program.AppData, AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal(AppAutoStartType.AutoStart, (AppAutoStartType)Enum.Parse(typeof(AppAutoStartType), restarted.AppAutoStartType, true));
            Assert.Equal(NotificationShowType.Disable, (NotificationShowType)Enum.Parse(typeof(NotificationShowType), restarted.NotificationShowType, true));
            Assert.Equal(UploadRateType.LimittedTo, (UploadRateType)Enum.Parse(typeof(UploadRateType), restarted.UploadRateType, true));
            Assert.Equal("250", restarted.UploadRateLimit);
            Assert.False(restarted.EmailNotification);
        }

        [Fact]
        public void ChangedFoldersRestartARunningAutomaticBackup()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var uploads = Mvx.Resolve<IUploadRepository>();
            // The true flag turns automatic backup on; it starts in the background, hence the wait
            // on IsAutoBackup.
            messenger.Publish(new AutoUpdateConfigChangedMessage(this, true));
            Until(() => uploads.IsAutoBackup, "automatic backup did not start");

            // What the settings page does once the changed folders are saved.
            Published<AutoUploadMessage>(uploads.RestartAutoBackup, m => m.UploadState == UploadState.Finish);

            // A folder removed: the backup queued behind a running one is dropped, and the next backup runs.
            var page = Mvx.IocConstruct<PhotoJob.GalleryPage>();
            var running = new ManualResetEventSlim();
            // Occupies the execution manager until released or until 20 seconds pass, so the
            // backup pushed next waits in the queue behind it.
            Mvx.Resolve<IExecutionManager>().PushAction(ExecutionManager.CreateExecutionItem(ExecutionType.Backup, () => running.Wait(20000)));
            page.DoBackup(new Share { Photos = new List<Photo>() }, 0, (int)GalleryPages.LightBox);
            // Drops the queued LightBox backup before the second one is pushed.
            uploads.CancelBackup();
            // The running item is released only after the second backup is queued, so the first
            // NotificationMessage afterwards is the one asserted, PhotoUploaded.
            var next = Published<NotificationMessage>(() =>
            {
                page.DoBackup(new Share { Photos = new List<Photo>() }, 0, (int)GalleryPages.Photo);
                running.Set();
            });
            Assert.Equal("PhotoUploaded", next.Message);
        }

        [Fact]
        public void TheTutorialStripsShowFromTheSavedFlagsAndTheTradeOneComesBackFromTheHeadersHelp()
        {
            var config = Mvx.Resolve<IConfiguration>();
            // Registered before TradeViewModel is resolved, so the invite page's Hotmail import
            // below uses this address book.
            Mvx.RegisterSingleton<IImportContactService>(new InviteJobTests.AddressBook());
            var trade = Mvx.Resolve<TradeViewModel>();
            var collect = (CollectViewModel)trade.TradeEventsVM;

            // The friends page and the header's Back up: "Got it" keeps the strip off.
            var invite = (InviteViewModel)trade.InviteVM;
            var header = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            header.BackupCommand.Execute(null);
            Assert.True(invite.ShowContactsTutorial);
            Assert.True(header.ShowFirstBackupTutorial);
            // Setting both flags to false writes through to the saved settings, as a second
            // TestConfiguration on the same folder shows.
            invite.ShowContactsTutorial = header.ShowFirstBackupTutorial = false;
            var saved = new TestConfiguration(_program.AppData, AppDomain.CurrentDomain.BaseDirectory);
            Assert.False(saved.ShowContactsTutorial);
            Assert.False(saved.ShowBackupTutorial);

            // An import that brings contacts shows the "import done" strip until "Got it".
            var shown = new List<bool>();
            invite.PropertyChanged += (s, e) =>
            {
                // Records each value in order: shown (true) after the import brings contacts, then
                // hidden (false) by the hide command.
                if (e.PropertyName == "NeedShowInviteContactCompleteTutorial") shown.Add(invite.NeedShowInviteContactCompleteTutorial);
            };
            invite.ImportHotmailCommand.Execute(null);
            invite.HideImportContactCompleteTutorialCommand.Execute(null);
            Assert.Equal(new[] { true, false }, shown);

            // Switching to the trade-event tab brings up the trade strip, since its flag is still
            // on.
            trade.CurrentTab = TradeTabs.TradeEvent;
            Assert.True(collect.ShowTradeTutorial);
            collect.HideTradeTutorialCommand.Execute(null);
            Assert.False(new TestConfiguration(_program.AppData, AppDomain.CurrentDomain.BaseDirectory).ShowTradeTutorial);

            // The header's help turns the strip back on, both in the view model and in the shared
            // configuration.
            collect.TradeViewModel.HeaderViewModel.ShowHelpCommand.Execute(null);
            Assert.True(collect.ShowTradeTutorial);
            Assert.True(config.ShowTradeTutorial);
        }

        [Fact]
        public void TheTutorialsLinksSwitchTheMainViewsTabs()
        {
            var switches = new List<string>();
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<SwitchTabMessage>(m =>
                switches.Add(m.TabIndex + "/" + m.SubTabIndex + "/" + m.Edu), MvxReference.Strong);
            var tutorial = Mvx.Resolve<EducationTutorialViewModel>();

            // Each command publishes one SwitchTabMessage, recorded as tab/sub-tab/Edu in call
            // order.
            tutorial.NavigateMyZalmetoCommand.Execute(null);
            tutorial.FindFriendsCommand.Execute(null);
            tutorial.NavigateNotificationCommand.Execute(null);
            tutorial.NavigateOnlineBackupCommand.Execute(null);
            tutorial.NavigateSettingsCommand.Execute(null);

            // Main view tabs: 0 home, 1 My Zalmeto (GalleryView), 2 trade (TradeTabs), 3 backup (BackupTabs), 4 settings.
            Assert.Equal(new[]
            {
                "1/" + (int)GalleryView.Calendar + "/True", "2/" + (int)TradeTabs.Contacts + "/True",
                "2/" + (int)TradeTabs.TradeEvent + "/True", "3/" + (int)BackupTabs.BackupOnline + "/True", "4/0/True"
            }, switches);
            // Unsubscribes, since a strong subscription would otherwise outlive the test.
            token.Dispose();
        }
    }
}
