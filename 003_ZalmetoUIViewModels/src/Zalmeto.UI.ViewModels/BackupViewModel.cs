/*
 * Hosts two child view models resolved from the MvvmCross container and tracks which of two backup
 * tabs is selected. Changing CurrentTab raises notifications for the tab and for both derived
 * flags, so views bound to IsAlbums or IsUpgrade refresh together.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.ViewModels;

namespace Zalmeto.UI.ViewModels
{
    public class BackupViewModel : MvxViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Starts as BackupOnline, the enum's zero value, so IsAlbums is true before any tab is
        /// set.
        /// </summary>
        private BackupTabs _currentTab;

        public BackupViewModel(IAnalyticsService analysts)
        {
            // The children are resolved before the analytics service is stored, and InitViewModel
            // does not use it.
            InitViewModel();
            _analyticsService = analysts;
        }

        public void InitViewModel()
        {
            BackupAlbumsVM = Mvx.Resolve<BackupAlbumPage>();
            PremiumVM = Mvx.Resolve<PremiumViewModel>();
        }

        public MvxViewModel BackupAlbumsVM { get; set; }
        public MvxViewModel PremiumVM { get; set; }

        public BackupTabs CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (value == _currentTab) return;
                _currentTab = value;
                RaisePropertyChanged(() => CurrentTab);
                RaisePropertyChanged(() => IsUpgrade);
                RaisePropertyChanged(() => IsAlbums);
            }
        }

        public bool IsUpgrade
        {
            get { return CurrentTab == BackupTabs.Upgrade; }
        }

        public bool IsAlbums
        {
            get { return CurrentTab == BackupTabs.BackupOnline; }
        }

        
    }

    public enum BackupTabs
    { BackupOnline, Upgrade }
}
