/*
 * Holds one contact provider's display data for binding. Only IsImported raises a change
 * notification, so the name, image and provider are expected to be set once, as the constructor
 * does.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels.DisplayItems
{
    public class ContactService : MvxNotifyPropertyChanged
    {
        public string ProviderName
        {
            get;
            set;
        }
        public string ImageSource
        {
            get;
            set;
        }

        bool _isImported;
        public bool IsImported
        {
            get { return _isImported; }
            set
            {
                _isImported = value;
                RaisePropertyChanged(() => IsImported);
            }
        }
        public ContactProvider Provider
        {
            get;
            set;
        }
        public ContactService(ContactProvider provider, string name, string image, bool imported)
        {
            ProviderName = name;
            ImageSource = image;
            Provider = provider;
            // Set through the property, so the constructor also raises the IsImported
            // notification.
            IsImported = imported;
        }
    }
}
