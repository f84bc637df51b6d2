/*
 * Hosts an invite view model and a trade-events view model, both resolved from the MvvmCross
 * container, and tracks which of two tabs is selected. Changing CurrentTab first adjusts the
 * tutorial flags, then notifies the tab and both derived flags. Refresh and UpdateGA act according
 * to the current tab.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.UI.ViewModels.ViewModels;

namespace Zalmeto.UI.ViewModels
{
    public class TradeViewModel : MvxViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Starts as Contacts, the enum's zero value, so IsContacts is true and no tutorial setup
        /// runs until the tab changes.
        /// </summary>
        private TradeTabs _currentTab;
        public TradeViewModel(IAnalyticsService analysts)
        {
            InitViewModel();
            _analyticsService = analysts;           
        }

        public void InitViewModel()
        {
            InviteVM = Mvx.Resolve<InviteViewModel>();
            TradeEventsVM = Mvx.Resolve<CollectViewModel>();
        }

        public MvxViewModel TradeEventsVM { get; set; }
        public MvxViewModel InviteVM { get; set; }

        public TradeTabs CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (value == _currentTab) return;
                _currentTab = value;
                // Runs before the notifications, so views reacting to the tab change already see
                // the updated tutorial flags.
                SetTutorial();
                RaisePropertyChanged(() => CurrentTab);
                RaisePropertyChanged(() => IsContacts);
                RaisePropertyChanged(() => IsTradeEvent);
            }
        }

        public void UpdateGA()
        {
            if (_currentTab == TradeTabs.Contacts)
            {
                _analyticsService.FirePageAction("Received-Requests[Page]");
            }
        }

        /// <summary>
        /// The Contacts tab refreshes the invite view model and the other tab reloads the trade
        /// events. The null-conditional casts do nothing when a child is not of the expected type.
        /// </summary>
        public void Refresh()
        {
            if (_currentTab == TradeTabs.Contacts)
            {
                RefreshContacts();
            }
            else
            {
                (TradeEventsVM as CollectViewModel)?.InitData();
            }
        }

        private void RefreshContacts()
        {
            (InviteVM as InviteViewModel)?.Refresh();
        }

        private void SetTutorial() 
        {
            var conf = Mvx.Resolve<IConfiguration>();

            // Only a switch to TradeEvent changes tutorials: the trade tutorial turns on when
            // configured, and the contacts tutorial is turned off if it is showing.
            if (_currentTab == TradeTabs.TradeEvent)
            {
                if (conf.ShowTradeTutorial)
                    (TradeEventsVM as CollectViewModel).ShowTradeTutorial = true;
                if ((InviteVM as InviteViewModel)?.ShowContactsTutorial == true)
                    ((InviteViewModel) InviteVM).ShowContactsTutorial = false;
            }                      
        }

        public bool IsContacts
        {
            get { return CurrentTab == TradeTabs.Contacts; }
        }

        public bool IsTradeEvent
        {
            get { return CurrentTab == TradeTabs.TradeEvent; }
        }
    }
    

    public enum TradeTabs
    { Contacts,TradeEvent}
}
