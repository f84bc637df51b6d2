/*
 * MvvmCross startup for the desktop. It gives the framework the view-model App, tells the plugin
 * manager which desktop plugin backs each core plugin loader, and registers desktop services that
 * have no loader. The mapping must be in place before the App's Initialize calls EnsureLoaded on
 * these loaders, since it decides which Plugin.Load runs then. Each of the seven loaders the App
 * ensures has a mapping here.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Platform;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.FacebookService;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.Wpf.FacebookService;
using Zalmeto.Core.Plugins.Wpf.FacebookService.Shared;
using Zalmeto.Core.Plugins.Wpf.ImportContacts;

namespace Zalmeto
{
    // The platform start: creates the view models' App, maps each core plugin loader to its platform plugin and
    // registers the services that open windows. It holds no WPF type, so it also loads where WPF does not run.
    public class Setup : MvxSetup
    {
        /// <summary>
        /// The view-model layer's App, whose Initialize registers the core services and sets the
        /// start view model.
        /// </summary>
        protected override IMvxApplication CreateApp()
        {
            return new Zalmeto.UI.ViewModels.App();
        }

        protected override void InitializePlugins(MvxPluginManager pluginManager)
        {
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.Logging.PluginLoader, Zalmeto.Core.Plugins.Wpf.Logging.Plugin>();
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.Configuration.PluginLoader, Zalmeto.Core.Plugins.Wpf.Configuration.Plugin>();
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.LocalDB.PluginLoader, Zalmeto.Core.Plugins.Wpf.LocalDB.Plugin>();
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.PhotoUtilities.PluginLoader, Zalmeto.Core.Plugins.Wpf.PhotoUtilities.Plugin>();
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.UIDialogService.PluginLoader, Zalmeto.Core.Plugins.Wpf.UIDialogService.Plugin>();
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.LocalFileSystemMonitor.PluginLoader, Zalmeto.Core.Plugins.Wpf.LocalFileSystemMonitor.Plugin>();
            pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.PhotoScanner.PluginLoader, Zalmeto.Core.Plugins.Wpf.PhotoScanner.Plugin>();
        }

        /// <summary>
        /// Registered lazily, so these desktop classes are built only when first resolved.
        /// </summary>
        protected override void InitializePlatformServices()
        {
            Mvx.LazyConstructAndRegisterSingleton<IImportContactService, WpfImportContactService>();
            Mvx.LazyConstructAndRegisterSingleton<IUiService, WpfService>();
            Mvx.LazyConstructAndRegisterSingleton<IFacebookService, WpfFacebookService>();
        }
    }
}
