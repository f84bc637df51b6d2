/*
 * Exposes one shared loader whose EnsureLoaded resolves the MvvmCross plugin manager and has it
 * load this plugin's platform adaptation.
 */
using Cirrious.CrossCore.Plugins;

namespace Zalmeto.Core.Plugins.PhotoUtilities
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Cirrious.CrossCore.Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
