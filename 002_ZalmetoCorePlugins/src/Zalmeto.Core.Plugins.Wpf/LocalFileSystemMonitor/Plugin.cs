/*
 * When MvvmCross loads this plugin, WpfLocalFileSystemMonitor is registered as the lazily built
 * singleton for ILocalFileSystemMonitor, created on first resolve.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Zalmeto.Core.Plugins.LocalFileSystemMonitor;

namespace Zalmeto.Core.Plugins.Wpf.LocalFileSystemMonitor
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.LazyConstructAndRegisterSingleton<ILocalFileSystemMonitor, WpfLocalFileSystemMonitor>();
        }
    }
}
