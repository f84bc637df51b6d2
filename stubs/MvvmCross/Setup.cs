// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Platform): the setup that fills the container and creates the app.
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Platform
{
    public abstract class MvxSetup
    {
        // Starts from an empty container each time, so the program can be started more than once in a process.
        public void Initialize()
        {
            Mvx.ClearAll();
            var pluginManager = new MvxPluginManager();
            Mvx.RegisterSingleton<IMvxPluginManager>(pluginManager);
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
            InitializePlatformServices();
            InitializePlugins(pluginManager);
            var app = CreateApp();
            app.Initialize();
            Mvx.RegisterSingleton<IMvxApplication>(app);
        }

        protected virtual void InitializePlatformServices()
        {
        }

        // The platform maps each plugin loader to its plugin here (pluginManager.AddPlatformPlugin<TLoader, TPlugin>()).
        protected virtual void InitializePlugins(MvxPluginManager pluginManager)
        {
        }

        protected abstract IMvxApplication CreateApp();
    }
}
