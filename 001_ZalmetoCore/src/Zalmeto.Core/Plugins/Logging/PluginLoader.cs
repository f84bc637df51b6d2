/*
 * Plugin loader for logging. It resolves the plugin manager and has it load the platform-specific
 * adaptation keyed on this class.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Zalmeto.Core.Plugins.Logging
{
    public class PluginLoader
        : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
