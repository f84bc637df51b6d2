using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Xunit;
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
    [Collection("LocalDB")]
    public class StartTests : IDisposable
    {
        private readonly StartedProgram _program = new StartedProgram();

        public void Dispose()
        {
            _program.Dispose();
        }

        // Where WPF does not run, the view models that hold WPF types (or such view models) do not load.
        private static bool NeedsWpf(Exception e)
        {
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
                typeof(IAWSService), typeof(IZalmetoService), typeof(IAnalyticsService), typeof(IGaAnalyticsService),
                typeof(IUiDialogService), typeof(IUpdateManager), typeof(IExecutionManager), typeof(IThumbnailCache),
                typeof(ILocalFileSystemMonitor), typeof(IPhotoScanner), typeof(IImportContactService), typeof(IUiService),
                typeof(IFacebookService), typeof(IAuthenticateRepository), typeof(IPhotoRepository), typeof(IUploadRepository),
                typeof(INotificationRepository), typeof(ITradeRepository), typeof(IContactRepository), typeof(IPhotoItemListener)
            };
            foreach (var service in services)
                Assert.NotNull(Mvx.Resolve(service));
            Assert.Same(Mvx.Resolve<IAnalyticsService>(), Mvx.Resolve<IGaAnalyticsService>());
            var queue = ((PhotoItemListener)Mvx.Resolve<IPhotoItemListener>()).Collection;
            Assert.Same(queue, Mvx.Resolve<IPhotoRepository>().UpdateItemCollection);
            Assert.Same(queue, Mvx.Resolve<IUploadRepository>().UpdateItemCollection);

            Type[] types;
            try
            {
                types = typeof(SplashViewModel).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var resolved = 0;
            foreach (var viewModel in types.Where(t => t.IsSubclassOf(typeof(MvxViewModel)) && !t.IsAbstract))
            {
                try
                {
                    Assert.IsAssignableFrom(viewModel, Mvx.Resolve(viewModel));
                    resolved++;
                }
                catch (Exception e) when (NeedsWpf(e))
                {
                }
            }
            Assert.True(resolved > 20, resolved + " view models resolved");
        }
    }
}
