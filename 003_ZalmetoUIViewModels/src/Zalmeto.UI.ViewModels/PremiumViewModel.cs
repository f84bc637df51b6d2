using Cirrious.MvvmCross.ViewModels;

namespace Zalmeto.UI.ViewModels
{
    // The Upgrade tab of BackupViewModel.
    public class PremiumViewModel : MvxViewModel
    {
    }
}
