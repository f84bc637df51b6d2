/*
 * Row view model for one friend in a list. It exposes the Contact and display Name for binding,
 * and its click command only reports an analytics page action. All three services are resolved
 * from the MvvmCross IoC container in the constructor, so they must be registered before a row is
 * created.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Repositories;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels.DisplayItems
{
    public class DisplayFriends : MvxNotifyPropertyChanged
    {
        private IContactRepository _contactRepository;
        private IAnalyticsService _analyticsService;
        private readonly ILogger _logger;
        private MvxCommand _contactClickCommand;

        public Contact MyContact
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
        public DisplayFriends()
        {
            _contactRepository = Cirrious.CrossCore.Mvx.Resolve<IContactRepository>();
            _analyticsService = Cirrious.CrossCore.Mvx.Resolve<IAnalyticsService>();
            _logger = Cirrious.CrossCore.Mvx.Resolve<ILogger>();
        }

        public ICommand ContactClickCommand
        {
            get
            {
                // Created on first access and reused, so every binding gets the same command
                // instance.
                _contactClickCommand = _contactClickCommand ?? new MvxCommand(ContactClicked);
                return _contactClickCommand;
            }
        }
        private void ContactClicked()
        {
            //Fire Analytics Event
            _analyticsService.FirePageAction("My-Friends/Friends-Name-Click[Event]");
        }
    }
}
