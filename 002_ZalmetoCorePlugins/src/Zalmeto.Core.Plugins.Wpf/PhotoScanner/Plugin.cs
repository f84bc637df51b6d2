/*
 * Registers WpfPhotoScanner as the single IPhotoScanner, constructed with its dependencies on
 * first resolve.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Zalmeto.Core.Plugins.PhotoScanner;

namespace Zalmeto.Core.Plugins.Wpf.PhotoScanner
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.LazyConstructAndRegisterSingleton<IPhotoScanner, WpfPhotoScanner>();
        }
    }
}
