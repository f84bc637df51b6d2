/*
 * Registers the Siaqodb-backed provider as the lazily created ILocalDB singleton when MvvmCross
 * loads this plugin.
 */
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.Wpf.LocalDB.Shared;

namespace Zalmeto.Core.Plugins.Wpf.LocalDB
{
    public class Plugin : Cirrious.CrossCore.Plugins.IMvxPlugin
    {
        public void Load()
        {
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<ILocalDB, SiaqodbProvider>();
        }
    }
}
