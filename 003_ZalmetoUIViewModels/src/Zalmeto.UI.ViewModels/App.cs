/*
 * Fills the service container for the view-model layer at startup, then names the first screen.
 * Plugin loaders and services are registered before the photo-item listener is built, because
 * IocConstruct resolves that listener's constructor arguments straight away. Most services are
 * lazy singletons, so their construction waits until first use. The listener's collection is
 * handed to the photo and upload repositories when each is first resolved. After that, every
 * concrete view model is registered, a login message reporting failure closes the program, and
 * update polling starts before the splash screen is set as the start.
 */
using System;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.PhotoItemListener;
using Zalmeto.Core.Plugins.ThumbnailCache;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Utility.Cryptography;

namespace Zalmeto.UI.ViewModels
{
    public class App : MvxApplication
    {
        /// <summary>
        /// Token of the login subscription. Disposing it would stop the close-on-failed-login
        /// handling.
        /// </summary>
        private MvxSubscriptionToken _loginToken;

        public override void Initialize()
        {
            // Each EnsureLoaded runs the desktop plugin that Setup mapped to this loader, and that
            // plugin registers the platform service. For example, the PhotoUtilities loader
            // registers WpfPhotoUtilities.
            Zalmeto.Core.Plugins.Logging.PluginLoader.Instance.EnsureLoaded();
            Zalmeto.Core.Plugins.Configuration.PluginLoader.Instance.EnsureLoaded();
            Zalmeto.Core.Plugins.LocalDB.PluginLoader.Instance.EnsureLoaded();
            Mvx.LazyConstructAndRegisterSingleton<ICryptUtility, CryptUtility>();
            Zalmeto.Core.Plugins.PhotoUtilities.PluginLoader.Instance.EnsureLoaded();
            Mvx.LazyConstructAndRegisterSingleton<IAWSService, AWSService>();
            Mvx.LazyConstructAndRegisterSingleton<IZalmetoService, ZalmetoService>();
            Mvx.LazyConstructAndRegisterSingleton<IAnalyticsService, AnalyticsService>();
            Zalmeto.Core.Plugins.UIDialogService.PluginLoader.Instance.EnsureLoaded();
            Mvx.LazyConstructAndRegisterSingleton<IUpdateManager, UpdateManager>();
            Mvx.LazyConstructAndRegisterSingleton<IExecutionManager, Zalmeto.Core.Plugins.Wpf.ExecutionManager.ExecutionManager>();
            Mvx.LazyConstructAndRegisterSingleton<IThumbnailCache, ThumbnailCache>();
            Zalmeto.Core.Plugins.LocalFileSystemMonitor.PluginLoader.Instance.EnsureLoaded();
            Zalmeto.Core.Plugins.PhotoScanner.PluginLoader.Instance.EnsureLoaded();

            // The photo-item listener's one queue is handed to both repositories that fill it.
            var listener = Mvx.IocConstruct<PhotoItemListener>();
            Mvx.LazyConstructAndRegisterSingleton<IAuthenticateRepository, AuthenticateRepository>();
            // A factory is registered rather than a type, so the shared collection is set on the
            // repository before anyone receives it. The factory runs once, at first resolve.
            Mvx.RegisterSingleton<IPhotoRepository>(() =>
            {
                var photos = Mvx.IocConstruct<PhotoRepository>();
                photos.UpdateItemCollection = listener.Collection;
                return photos;
            });
            Mvx.RegisterSingleton<IUploadRepository>(() =>
            {
                var uploads = Mvx.IocConstruct<UploadRepository>();
                uploads.UpdateItemCollection = listener.Collection;
                return uploads;
            });
            Mvx.LazyConstructAndRegisterSingleton<INotificationRepository, NotificationRepository>();
            Mvx.LazyConstructAndRegisterSingleton<ITradeRepository, TradeRepository>();
            Mvx.LazyConstructAndRegisterSingleton<IContactRepository, ContactRepository>();
            // The same instance the repositories were given, so resolving IPhotoItemListener
            // yields the queue they fill.
            Mvx.RegisterSingleton<IPhotoItemListener>(listener);

            Type[] types;
            try
            {
                types = GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Where WPF does not run, the view models that hold WPF types do not load.
                types = e.Types.Where(t => t != null).ToArray();
            }
            // Each concrete MvxViewModel subclass is registered under its own type, so each
            // resolve by that type builds a new instance. Abstract bases are skipped because they
            // cannot be built.
            foreach (var viewModel in types.Where(t => t.IsSubclassOf(typeof(MvxViewModel)) && !t.IsAbstract))
                Mvx.RegisterType(viewModel, viewModel);

            // A declined critical update signs nobody in: the program closes.
            _loginToken = Mvx.Resolve<IMvxMessenger>().Subscribe<LoginMessage>(m =>
            {
                // Runs on the publisher's thread, since this uses Subscribe and not
                // SubscribeOnMainThread.
                if (!m.IsLogined)
                    Mvx.Resolve<IUiDialogService>().ExitApp();
            }, MvxReference.Strong);

            // The start view model is only registered here. The start itself happens later, when
            // the WPF host calls IMvxAppStart.Start.
            Mvx.Resolve<IUpdateManager>().StartPolling();
            RegisterAppStart<SplashViewModel>();
        }
    }
}
