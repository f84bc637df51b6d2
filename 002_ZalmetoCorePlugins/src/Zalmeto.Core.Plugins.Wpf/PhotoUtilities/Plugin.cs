/*
 * Registers WpfPhotoUtilities as the single IPhotoUtilities, built lazily, when MvvmCross loads
 * this plugin.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Zalmeto.Core.Plugins.PhotoUtilities;

namespace Zalmeto.Core.Plugins.Wpf.PhotoUtilities
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.LazyConstructAndRegisterSingleton<IPhotoUtilities, WpfPhotoUtilities>();
        }
    }
}
