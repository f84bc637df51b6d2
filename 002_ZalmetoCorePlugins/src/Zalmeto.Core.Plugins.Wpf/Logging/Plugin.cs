/*
 * Registers WpfLogger as the single ILogger, created on first resolve rather than at plugin load.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.Wpf.Logging
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.LazyConstructAndRegisterSingleton<ILogger, WpfLogger>();
        }
    }
}
