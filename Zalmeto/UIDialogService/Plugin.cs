/*
 * Registers WpfUiDialogService as the single IUiDialogService, built lazily, when Setup's mapped
 * loader loads it.
 */
using Zalmeto.Core.Plugins.UIDialogService;

namespace Zalmeto.Core.Plugins.Wpf.UIDialogService
{
    public class Plugin : Cirrious.CrossCore.Plugins.IMvxPlugin
    {
        public void Load()
        {
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<IUiDialogService, WpfUiDialogService>();
        }
    }
}
