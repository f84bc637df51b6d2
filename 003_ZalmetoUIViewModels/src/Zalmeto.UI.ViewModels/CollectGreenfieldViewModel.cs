/*
 * Empty view model with a parameterless constructor, giving a view a binding target.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Zalmeto.UI.ViewModels
{
    public class CollectGreenfieldViewModel : MvxViewModel
    {
        public CollectGreenfieldViewModel()
        {
        }
    }
}
