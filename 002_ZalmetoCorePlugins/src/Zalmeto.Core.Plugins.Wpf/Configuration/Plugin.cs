using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Plugins.Configuration;

namespace Zalmeto.Core.Plugins.Wpf.Configuration
{
    public class Plugin : IMvxPlugin
    {
        // The settings live under the user's application data folder; the shipped Configuration.xml next to the program.
        public void Load()
        {
            Mvx.RegisterSingleton<IConfiguration>(() => new WpfConfiguration(
                Mvx.Resolve<IMvxFileStore>(),
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                AppDomain.CurrentDomain.BaseDirectory));
        }
    }
}
