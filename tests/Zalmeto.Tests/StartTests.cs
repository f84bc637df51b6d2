/*
 * Starts the program once for each test, through a StartedProgram that runs it against a local
 * server in its own temporary app-data folder and records every view model it is asked to show.
 * One test checks that startup shows only the splash, that every service and concrete view model
 * resolves from the shared Mvx container, and that three services share one update queue. The
 * other drives the splash past its desktop-shortcut step, once with a token the server refuses and
 * once with a valid one, and checks which view model it shows last.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.FacebookService;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.LocalFileSystemMonitor;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.PhotoItemListener;
using Zalmeto.Core.Plugins.PhotoScanner;
using Zalmeto.Core.Plugins.PhotoUtilities;
using Zalmeto.Core.Plugins.ThumbnailCache;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Plugins.Wpf.FacebookService.Shared;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Utility.Cryptography;
using Zalmeto.UI.ViewModels;

namespace Zalmeto.Tests
{
    /// <summary>
    /// Tests in the "LocalDB" collection never run in parallel with each other, because they share
    /// the static Mvx container.
    /// </summary>
    [Collection("LocalDB")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own server, app-data
        /// folder and container registrations.
        /// </summary>
        private readonly StartedProgram _program = new StartedProgram();

        public void Dispose()
        {
            // Stops the server and restores XDG_CONFIG_HOME, which the StartedProgram constructor
            // changed.
            _program.Dispose();
        }

        // Where WPF does not run, the view models that hold WPF types (or such view models) do not load.
        private static bool NeedsWpf(Exception e)
        {
            // Walks the whole InnerException chain. && binds tighter than ||, so any
            // TypeLoadException matches, but a FileNotFoundException matches only if its message
            // contains "Presentation".
            for (; e != null; e = e.InnerException)
                if (e is TypeLoadException || e is FileNotFoundException && e.Message.Contains("Presentation"))
                    return true;
            return false;
        }

        [Fact]
        public void TheStartShowsTheSplashAndEveryServiceAndViewModelResolves()
        {
            Assert.Equal(new[] { typeof(SplashViewModel) }, _program.Shown);

            var services = new[]
            {
                typeof(ILogger), typeof(IConfiguration), typeof(ILocalDB), typeof(ICryptUtility), typeof(IPhotoUtilities),
                typeof(IAWSService), typeof(IZalmetoService), typeof(IAnalyticsService),
                typeof(IUiDialogService), typeof(IUpdateManager), typeof(IExecutionManager), typeof(IThumbnailCache),
                typeof(ILocalFileSystemMonitor), typeof(IPhotoScanner), typeof(IImportContactService), typeof(IUiService),
                typeof(IFacebookService), typeof(IAuthenticateRepository), typeof(IPhotoRepository), typeof(IUploadRepository),
                typeof(INotificationRepository), typeof(ITradeRepository), typeof(IContactRepository), typeof(IPhotoItemListener)
            };
            foreach (var service in services)
                Assert.NotNull(Mvx.Resolve(service));
            Assert.IsAssignableFrom<IGaAnalyticsService>(Mvx.Resolve<IAnalyticsService>());
            // The cast throws if another IPhotoItemListener implementation is registered; the
            // assertions below require the photo and upload repositories to hold this same
            // collection instance.
            var queue = ((PhotoItemListener)Mvx.Resolve<IPhotoItemListener>()).Collection;
            Assert.Same(queue, Mvx.Resolve<IPhotoRepository>().UpdateItemCollection);
            Assert.Same(queue, Mvx.Resolve<IUploadRepository>().UpdateItemCollection);

            Type[] types;
            try
            {
                // GetTypes throws ReflectionTypeLoadException when some types in the assembly
                // cannot load.
                types = typeof(SplashViewModel).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The exception's Types array has null entries for the types that failed to load,
                // so these are dropped and the rest are still checked.
                types = e.Types.Where(t => t != null).ToArray();
            }
            var resolved = 0;
            foreach (var viewModel in types.Where(t => t.IsSubclassOf(typeof(MvxViewModel)) && !t.IsAbstract))
            {
                try
                {
                    // Only failures that NeedsWpf recognises are skipped; any other resolve error
                    // propagates and fails the test.
                    Assert.IsAssignableFrom(viewModel, Mvx.Resolve(viewModel));
                    resolved++;
                }
                catch (Exception e) when (NeedsWpf(e))
                {
                }
            }
            // A lower bound on resolved view models, so the test cannot pass if skipped WPF
            // failures leave almost nothing checked.
            Assert.True(resolved > 20, resolved + " view models resolved");
        }
    
        // SplashViewModel.LoadedCommand first makes desktop shortcuts through Windows COM; this runs the rest of it,
        // its own update check and connection, as it does.
        private static void LoadedAfterTheShortcuts(SplashViewModel splash)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Both private methods are found by name; if one is renamed, GetMethod returns null
            // and Invoke throws. Result and Wait block until each task finishes, and by default
            // the server offers no update version.
            Assert.True(((Task<bool>)typeof(SplashViewModel).GetMethod("CheckUpdate", flags).Invoke(splash, null)).Result);
            ((Task)typeof(SplashViewModel).GetMethod("Connect", flags).Invoke(splash, null)).Wait();
        }

        [Fact]
        public void TheSplashSignsInWithTheSavedTokenAndShowsTheSignInForATokenTheServerRefuses()
        {
            var credentials = Mvx.Resolve<IAuthenticateRepository>();
            var token = Mvx.Resolve<IZalmetoService>().CreateAccount("Ann", "ann@example.com", "secret1").Token;
            // The saved token is overwritten with one the server does not accept.
            credentials.SaveCredential(new Credential { Type = LoginType.Cloud, Token = "not-a-token" });

            LoadedAfterTheShortcuts(Mvx.Resolve<SplashViewModel>());
            // Shown records requests in order, so Last is the most recent navigation.
            Assert.Equal(typeof(AuthenticateViewModel), _program.Shown.Last());

            // Signing in saves the credential as LoginType.Cloud; the splash reads LoginType.Zalmeto.
            credentials.SaveCredential(new Credential { Type = LoginType.Cloud, Token = token });
            // A newly resolved splash is used so the second run reads the credential saved just
            // above.
            var splash = Mvx.Resolve<SplashViewModel>();
            LoadedAfterTheShortcuts(splash);

            Assert.Equal("MainViewModel", _program.Shown.Last().Name);
            Assert.False(splash.Show);
            // After signing in with a valid token, the splash hides itself and the first-time
            // setup dialog flag is off.
            Assert.False(Mvx.Resolve<IConfiguration>().ShowFirstTimeSetupDialog);
        }
    }
}
