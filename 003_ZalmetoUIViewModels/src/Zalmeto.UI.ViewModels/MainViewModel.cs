/*
 * Drives the main window of a desktop photo application. It tracks the selected top-level tab
 * (indexes 0 to 4) and the sub-tab of the gallery, trade and backup tabs, and it runs a first-run
 * welcome flow for picking photo folders and a backup mode. It also keeps badge counts for trade
 * and friend requests, shows update notices, and reports analytics page views. The constructor
 * runs in a fixed order: it resolves the child view models, loads folders from configuration,
 * chooses the starting page, and then subscribes to messenger messages on the main thread. Those
 * messages, together with bound commands, change tab, count and popup state through property
 * setters, which raise change notifications for the view. Tab setters close open popups, push the
 * choice into the child view model and call UpdateCurrrentGAPageBase; that call reports a page
 * only once InitiateSystem has set _afterInitiateSystem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;


namespace Zalmeto.UI.ViewModels
{
    /// <summary>
    /// The view binds to the public properties and commands here, and the state changes arrive as
    /// messages on the main thread.
    /// </summary>
    public class MainViewModel : MvxViewModel
    {
        /// <summary>
        /// Used only in InitiateSystem, to start file-system monitoring and load clusters, and in
        /// ShowNext, to reset clusters after the welcome setup is saved.
        /// </summary>
        private readonly IPhotoRepository _photoRepository;

        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// MvxMessenger subscriptions are weak by default, so each token is kept in a field to hold
        /// its subscription alive for the life of the view model; if a token were dropped, its
        /// handler could be collected and would stop getting messages.
        /// </summary>
        private MvxSubscriptionToken _notificationToken;
        private MvxSubscriptionToken _tokenUpdate;

        private readonly IConfiguration _configuration;

        private readonly IUiDialogService _dialogService;

        private MvxSubscriptionToken _tokenSwitchTab;
        private MvxSubscriptionToken _tokenFullView;
        private MvxSubscriptionToken _tokenSwitchPopup;
        private MvxSubscriptionToken _tokenNewTrades;
        private MvxSubscriptionToken _tokenDelayUpdate;
        private MvxSubscriptionToken _tokenScan;
        private MvxSubscriptionToken _tokenFriendRequest;
        private MvxSubscriptionToken _tokenTradeRequest;
        private MvxSubscriptionToken _tokenProcessTradeRequest;

        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Taken once in the constructor and read by IsRemovableFolder, so a drive attached after
        /// start-up matches no entry and its folders are treated as removable.
        /// </summary>
        private DriveInfo[] _allDrives;

        /// <summary>
        /// InitChildViewModel must run before SetWelComePage, because SetWelComePage can set
        /// SelectIndex to 1, which casts MyZalmetoVM and calls Refresh on it. LoadPhotoFolders must
        /// also run before any command touches PhotoFolders.
        /// </summary>
        public MainViewModel(IPhotoRepository photo, IUiDialogService dialog, IMvxMessenger messenger, IConfiguration config, IAnalyticsService analysts)
        {
            _configuration = config;
            _dialogService = dialog;
            _messenger = messenger;
            // Disables the main window while the dialog service reports a dialog shown; see
            // OnDialogDisplayEvent.
            dialog.OnDialogDisplayEvent += OnDialogDisplayEvent;

            _photoRepository = photo;

            _analyticsService = analysts;

            /*IMPORANT:
             * For lazy initialised child viewmodel in this class, they would not be able to
             * receive the message from clr event object listener. Need use the messenger channel listener.
             */

            ErrorMsgExStorageVisibility = Visibility.Collapsed;
            // Both folder error labels start hidden and are shown only by AddFolder.
            ErrorMsgUnaccessVisibility = Visibility.Collapsed;
            
            _allDrives = DriveInfo.GetDrives();

            InitChildViewModel();
            LoadPhotoFolders();
            SetWelComePage();
            // The setter raises a change only when the value differs from the field's default of
            // false.
            IsUpdateAvailableVisible = _configuration.DelayUpdate;

            // SubscribeOnMainThread delivers each handler on the UI thread, so the property change
            // notifications raised in the handlers reach bound views on that thread.
            _notificationToken  = messenger.SubscribeOnMainThread<NotificationMessage>(OnNotificationMessage);
            _tokenFullView      = messenger.SubscribeOnMainThread<SwitchFullViewMessage>(OnFullView);
            _tokenSwitchTab     = messenger.SubscribeOnMainThread<SwitchTabMessage>(OnSwitchTab);
            _tokenSwitchPopup   = messenger.SubscribeOnMainThread<SwitchtoModalMessage>(OnModalDlg);
            _tokenNewTrades     = messenger.SubscribeOnMainThread<NewTradesMessage>(OnNewTradesMessage);
            _tokenDelayUpdate   = messenger.SubscribeOnMainThread<DelayUpdateMessage>(OnDelayUpdateMessage);
            _tokenScan = messenger.SubscribeOnMainThread<InitClusterProgressMessage>(OnScanInProcess);
            _tokenFriendRequest = messenger.SubscribeOnMainThread<NewFriendRequestMessage>(OnNewFriendRequest);
            _tokenTradeRequest = messenger.SubscribeOnMainThread<NewTradeRequestMessage>(OnNewTradeRequest);
            _tokenProcessTradeRequest = messenger.SubscribeOnMainThread<ProcessTradesMessage>(OnProcessTradeRequest);

            _tokenUpdate = messenger.SubscribeOnMainThread<UpdateMessage>(OnUpdateMessage);
        }

        /// <summary>
        /// Other members cast these properties to MyZalmetoViewModel, TradeViewModel and
        /// BackupViewModel, so an override must resolve those concrete types, or the casts throw
        /// InvalidCastException.
        /// </summary>
        public virtual void InitChildViewModel()
        {
            MyZalmetoVM = Mvx.Resolve<MyZalmetoViewModel>();
            SettingsVM = Mvx.Resolve<SettingsViewModel>();
            BackupVM = Mvx.Resolve<BackupViewModel>();
            TradeVM = Mvx.Resolve<TradeViewModel>();

            StatusViewModel = Mvx.Resolve<StatusWidgetViewModel>();
            EducationMsgViewModel = Mvx.Resolve<EducationTutorialViewModel>();
            // The flag is set before the raise-all, so the bound view re-reads every tutorial
            // property with IsMain already true.
            EducationMsgViewModel.IsMain = true;

            EducationMsgViewModel.RaiseAllPropertiesChanged();
        }

	    /// <summary>
	    /// A dialog closed with true publishes LaterUpdateMessage with false; false or null
	    /// publishes it with true. CheckUpdate follows the same mapping.
	    /// </summary>
	    private void OnUpdateMessage(UpdateMessage message)
	    {
		    var info = message.UpdateInfo;
		    if (!ShowUpdateNotifyWindow(info))
		    {
				_messenger.Publish(new LaterUpdateMessage(this, true));
		    }
		    else
		    {
				_messenger.Publish(new LaterUpdateMessage(this, false));
		    }
	    }

	    /// <summary>
	    /// Shows a borderless, fixed-size 530 by 260 modal dialog for the resolved notify view
	    /// model. It returns true only when the dialog result is a nullable bool holding true; a
	    /// null or false result counts as declined.
	    /// </summary>
	    private bool ShowUpdateNotifyWindow(UpdateInfo info)
	    {
			var viewModel = Mvx.Resolve<NewVersionNotifyViewModel>();
		    viewModel.UpdateInfo = info;

		    var request = new UiDialogServiceRequest(viewModel)
		    {
			    HasBorder = false,
			    CanResize = false,
			    Title = "Zalmeto Photo Finder",
			    Width = 530,
			    Height = 260
		    };
		    var result = _dialogService.ShowDialog(request);
		    return result != null && result.HasValue && result.Value;
	    }

	    /// <summary>
	    /// Holds the status widget resolved in InitChildViewModel and is set only there.
	    /// </summary>
	    private MvxViewModel statusViewModel;

	    public MvxViewModel StatusViewModel
	    {
		    get { return statusViewModel; }
		    private set { statusViewModel = value; }
	    }

        /// <summary>
        /// Raw counts with no upper bound; the public getters clamp them to 99 for badge display.
        /// </summary>
        private int _tradeCount = 0;
        private int _inviteCount = 0;

        /// <summary>
        /// A message with the current count returns early with no notifications. A negative count
        /// is stored as 0: a count of -3 sets _inviteCount to 0. Each property that depends on the
        /// invite count is then raised.
        /// </summary>
        private void OnNewFriendRequest(NewFriendRequestMessage message)
        {
            if (_inviteCount == message.Count) return;
            _inviteCount = message.Count < 0 ? 0 : message.Count;
            RaisePropertyChanged(() => InviteCount);
            RaisePropertyChanged(() => IsInviteCountVisible);
            RaisePropertyChanged(() => TotalTradeCount);
            RaisePropertyChanged(() => IsTabTradeVisible);
        }

        /// <summary>
        /// Each processed trade lowers the count by one and never below zero; the notifications are
        /// raised even when the count was already zero.
        /// </summary>
        private void OnProcessTradeRequest(ProcessTradesMessage obj)
        {
            if(_tradeCount > 0)_tradeCount--;
            RaisePropertyChanged(() => TradeCount);
            RaisePropertyChanged(() => IsTradeCountVisible);
            RaisePropertyChanged(() => TotalTradeCount);
            RaisePropertyChanged(() => IsTabTradeVisible);
        }

        /// <summary>
        /// Mirrors OnNewFriendRequest for trades: an unchanged count returns early, and a negative
        /// count is stored as 0.
        /// </summary>
        private void OnNewTradeRequest(NewTradeRequestMessage message)
        {
            if (_tradeCount == message.Count) return;
            _tradeCount = message.Count < 0 ? 0 : message.Count;
            RaisePropertyChanged(() => TradeCount);
            RaisePropertyChanged(() => IsTradeCountVisible);
            RaisePropertyChanged(() => TotalTradeCount);
            RaisePropertyChanged(() => IsTabTradeVisible);
        }

        /// <summary>
        /// The sum of both raw counts, capped for the badge: 60 trades plus 50 invites gives 110,
        /// shown as 99.
        /// </summary>
        public int TotalTradeCount
        {
            get
            {
                var c = _tradeCount + _inviteCount;
                return c > 99 ? 99 : c;
            }
        }

        public bool IsTotalCountVisible
        {
            get
            {
                return TotalTradeCount > 0;
            }
        }

        /// <summary>
        /// Capped separately from the total, so 150 invites shows 99 here and 99 in
        /// TotalTradeCount.
        /// </summary>
        public int InviteCount
        {
            get { return _inviteCount > 99 ? 99 : _inviteCount; }
        }

        public bool IsInviteCountVisible
        {
            get { return InviteCount > 0; }
        }

        
        /// <summary>
        /// Set only by OnScanInProcess; the setter is private and raises nothing, so that handler
        /// raises ScanMessage itself.
        /// </summary>
        public string ScanMessage { get; private set; }

        /// <summary>
        /// A plain auto-property that raises no change. SetWelComePage fills it from configuration,
        /// ShowNext branches on it, and Save writes it back as a string.
        /// </summary>
        public AutoUploadType AutoUpload { get; set; }

        /// <summary>
        /// This setter and the three visibility setters below raise a change on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public Visibility AutoBackupVisibility
        {
            get { return _autoBackupVisibility; }
            set
            {
                _autoBackupVisibility = value;
                RaisePropertyChanged(new PropertyChangedEventArgs("AutoBackupVisibility"));
            }
        }

        public Visibility ManualBackupVisibility
        {
            get { return _manualBackupVisibility; }
            set
            {
                _manualBackupVisibility = value;
                RaisePropertyChanged(new PropertyChangedEventArgs("ManualBackupVisibility"));
            }
        }

        /// <summary>
        /// Shown by AddFolder when the chosen folder is not on a fixed drive;
        /// ErrorMsgUnaccessVisibility below is shown when the access-rule check fails.
        /// </summary>
        public Visibility ErrorMsgExStorageVisibility
        {
            get { return _ErrorMsgExStorageVisibility; }
            set
            {
                _ErrorMsgExStorageVisibility = value;
                RaisePropertyChanged(new PropertyChangedEventArgs("ErrorMsgExStorageVisibility"));
            }
        }

        public Visibility ErrorMsgUnaccessVisibility
        {
            get { return _ErrorMsgUnaccessVisibility; }
            set
            {
                _ErrorMsgUnaccessVisibility = value;
                RaisePropertyChanged(new PropertyChangedEventArgs("ErrorMsgUnaccessVisibility"));
            }
        }

        public int TradeCount
        {
            get
            {
                return _tradeCount > 99 ? 99: _tradeCount;
            }
        }

        public bool IsLoading { get; private set; }

        public bool IsTradeCountVisible
        {
            get { return TradeCount > 0; }
        }

        /// <summary>
        /// The trade badge on the tab header hides while the trade tab (index 2) is selected. The
        /// SelectIndex setter raises this property, so the badge updates when the tab changes.
        /// </summary>
        public bool IsTabTradeVisible
        {
            get
            {
                return SelectIndex != 2 && TotalTradeCount > 0;
            }
        }

        private bool _isUpdateAvailableVisible;
        /// <summary>
        /// In full view this reads false whatever the stored flag says, and the IsFullView setter
        /// raises this property so the binding re-reads it. The setter here raises only when the
        /// stored flag changes.
        /// </summary>
        public bool IsUpdateAvailableVisible
        {
            get
            {
                if (IsFullView)
                    return false;
                return _isUpdateAvailableVisible;
            }
            set
            {
                if (_isUpdateAvailableVisible != value)
                {
                    _isUpdateAvailableVisible = value;
                    RaisePropertyChanged("IsUpdateAvailableVisible");
                }
            }
        }

        /// <summary>
        /// Typed as MvxViewModel, but the tab setters and the refresh and analytics code cast them
        /// to their concrete child types.
        /// </summary>
        public MvxViewModel BackupVM { get; private set; }
        public MvxViewModel MyZalmetoVM { get; private set; }
        public EducationTutorialViewModel EducationMsgViewModel { get; private set; }
        public MvxViewModel SettingsVM { get; private set; }
        public MvxViewModel TradeVM { get; private set; }

        private TradeTabs _selectedTradeItem;

        /// <summary>
        /// A new value closes popups, sets the trade child's CurrentTab and sends an event for
        /// Contacts or TradeEvent before reporting the page. The same value refreshes the trade
        /// child instead. In both cases the property and the child's CurrentTab are raised.
        /// </summary>
        public TradeTabs SelectedTrade
        {
            get { return _selectedTradeItem; }
            set
            {
                if (value != _selectedTradeItem)
                {
                    PublishClosePopupMessage();
                    _selectedTradeItem = value; 
                    ((TradeViewModel)TradeVM).CurrentTab = _selectedTradeItem;

                    // GA Api
					if (_selectedTradeItem == TradeTabs.Contacts)
					{
						_analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Find-Friends[Event]");
					}
					else if (_selectedTradeItem == TradeTabs.TradeEvent)
					{
						_analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos[Event]");
					}
                    UpdateCurrrentGAPageBase();
                }
                else
                    ((TradeViewModel)TradeVM).Refresh();
                RaisePropertyChanged("SelectedTrade");
                TradeVM.RaisePropertyChanged("CurrentTab");
            }
        }

        private BackupTabs _selectedBackup;

        /// <summary>
        /// Works like SelectedTrade, but choosing the current value again does no refresh; it only
        /// re-raises the property.
        /// </summary>
        public BackupTabs SelectedBackup
        {
            get
            { 
                return _selectedBackup; 
            }
            set
            {
                if (value != _selectedBackup)
                {
                    PublishClosePopupMessage();
                    _selectedBackup = value;
                    ((BackupViewModel)BackupVM).CurrentTab = _selectedBackup;
                    UpdateCurrrentGAPageBase();
                }
                RaisePropertyChanged(() => SelectedBackup);
            }
        }

        private GalleryView _selectedMyZalmetoItem;

        /// <summary>
        /// A new gallery tab also resets the child's CurrentPage to Cluster. The child's CurrentTab
        /// and this property are raised even when the value is unchanged.
        /// </summary>
        public GalleryView SelectedMyZalmetoTabs
        {
            get { return _selectedMyZalmetoItem; }
            set
            {
                if (value != _selectedMyZalmetoItem)
                {
                    PublishClosePopupMessage();
                    _selectedMyZalmetoItem = value;
                    ((MyZalmetoViewModel)MyZalmetoVM).CurrentTab = _selectedMyZalmetoItem;

                    ((MyZalmetoViewModel)MyZalmetoVM).CurrentPage = GalleryPages.Cluster;
                    // CurrentPage was reset just above, so the page reported for the gallery tab
                    // ends in "/Cluster-Gallery".
                    UpdateCurrrentGAPageBase();
                }
                MyZalmetoVM.RaisePropertyChanged("CurrentTab");
                RaisePropertyChanged("SelectedMyZalmetoTabs");
            }
        }

        /// <summary>
        /// Only the RetrivePhotoPath stage with a positive total updates the text: a total of 250
        /// gives "Loading photo 250 ". IsLoading is set and raised only on the change from false,
        /// and ClusterPhotoDone clears it. Any other stage leaves both values as they are, but
        /// ScanMessage is raised for every message.
        /// </summary>
        private void OnScanInProcess(InitClusterProgressMessage message)
        {
            if (message.TotalPhoto > 0 && message.Stage == InitClusterStage.RetrivePhotoPath)
            {
                ScanMessage = $"Loading photo {message.TotalPhoto} ";
                if (!IsLoading)
                {
                    IsLoading = true;
                    RaisePropertyChanged(()=>IsLoading);
                }
            }
            else if (message.Stage == InitClusterStage.ClusterPhotoDone)
            {
                IsLoading = false;
                RaisePropertyChanged(() => IsLoading);
            }

            RaisePropertyChanged(() => ScanMessage);
        }

        /// <summary>
        /// Enum.Parse ignores case but throws when the configured string is null or is not an
        /// AutoUploadType name. AutoUpload.GetType() on the default value gives the enum type.
        /// </summary>
        private void SetWelComePage()
        {
            AutoUpload =
                    (AutoUploadType)Enum.Parse(AutoUpload.GetType(),
                            _configuration.AutoUploadType, true);

            // After a token login, or when the welcome dialog is not needed, the backup mode is
            // published and the gallery tab opens. Otherwise the welcome page stays on tab 0 and
            // the album tutorial flag is cleared.
            if (_configuration.UsedTokenLoginSuccess)
            {
                _messenger.Publish<AutoUpdateConfigChangedMessage>(new AutoUpdateConfigChangedMessage(
                  this, AutoUpload == AutoUploadType.FullBackup));
                // Runs from the constructor while _gaTabInit is still true, so this first tab
                // change sends no tab event and clears the flag. _afterInitiateSystem is still
                // false here, so no page is reported either.
                SelectIndex = 1;
            }
            else
                if (ShowWelcome)
                {
                    // GA API
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome[Page]");

                    _configuration.ShowAlbumTutorial = false;
                }
                else
                {
                    _messenger.Publish<AutoUpdateConfigChangedMessage>(new AutoUpdateConfigChangedMessage(
                        this, AutoUpload == AutoUploadType.FullBackup));
                    SelectIndex = 1;
                }
        }

        /// <summary>
        /// With Edu set, _tabIndex is written before SelectIndex, so the setter finds no change. It
        /// then skips the refresh, the tab event and the calendar reset, but still closes popups
        /// and raises. For example, Edu with TabIndex 2 while on tab 0 sends no
        /// "Give-N-Get[Event]".
        /// </summary>
        public void OnSwitchTab(SwitchTabMessage message)
        {
            _messenger.Publish<CheckNotificationMessage>(new CheckNotificationMessage(this));
            IsFullView = false;
            RaisePropertyChanged("IsFullView");
            if (message.Edu)
            {
                 _tabIndex = message.TabIndex;
            }
            SelectIndex = message.TabIndex;
            // SubTabIndex is cast to the sub-tab enum only for tabs 1 to 3. On tab 1, CurrentPage
            // is reset to Cluster even when the sub-tab is unchanged.
            if (message.TabIndex == 1)
            {
                SelectedMyZalmetoTabs = (GalleryView)message.SubTabIndex;
                ((MyZalmetoViewModel)MyZalmetoVM).CurrentPage = GalleryPages.Cluster;
            }
            else if (message.TabIndex == 2)
                SelectedTrade = (TradeTabs)message.SubTabIndex;
            else if (message.TabIndex == 3)
                SelectedBackup = (BackupTabs)message.SubTabIndex;
            // Both sub-tab properties are re-raised whichever tab was chosen.
            RaisePropertyChanged("SelectedTrade");
            RaisePropertyChanged("SelectedMyZalmetoTabs");
        }

        public void OnFullView(SwitchFullViewMessage message)
        {
            IsFullView = message.FullView;
        }

        /// <summary>
        /// The setter raises IsFullView and IsUpdateAvailableVisible only when the value changes;
        /// OnSwitchTab raises IsFullView again after assigning it.
        /// </summary>
        public bool IsFullView
        {
            get { return _isFullView; }
            set
            {
                if (value != _isFullView)
                {
                    _isFullView = value;
                    RaisePropertyChanged("IsFullView");
                    RaisePropertyChanged("IsUpdateAvailableVisible");
                }
            }
        }

        /// <summary>
        /// Built by LoadPhotoFolders and changed by AddFolder and RemoveFolder; Save writes its
        /// paths back to configuration only when they differ.
        /// </summary>
        public ObservableCollection<FolderItem> PhotoFolders { get; private set; }

        /// <summary>
        /// ShowNotification's setter raises on every assignment, so setting it to true again
        /// re-notifies the view for each new message even if it is already true.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage message)
        {
            NotificationMessage = message;
            NotificationType = message.NotificationType.ToString();
            ShowNotification = true;
        }

        /// <summary>
        /// Clears only the trade count; invites are kept, so TotalTradeCount and the tab badge can
        /// stay above zero.
        /// </summary>
        private void OnNewTradesMessage(NewTradesMessage message)
        {
            _tradeCount = 0;
            RaisePropertyChanged(() => TradeCount);
            RaisePropertyChanged(() => TotalTradeCount);
            RaisePropertyChanged(() => IsTradeCountVisible);
            RaisePropertyChanged(() => IsTabTradeVisible);
        }

        private void OnDelayUpdateMessage(DelayUpdateMessage message)
        {
            IsUpdateAvailableVisible = message.DelayFlag;
        }

        /// <summary>
        /// Disabled is true only for the Show action; any other action enables the window again.
        /// </summary>
        private void OnDialogDisplayEvent(object sender, DialogDispalyEventArgs args)
        {
            Disabled = args.Action == DialogAction.Show;
        }

        /// <summary>
        /// Called before each tab or sub-tab change and by ClosePopupCommand.
        /// </summary>
        private void PublishClosePopupMessage()
        {
            _messenger.Publish(new ClosePopupMessage(this));
        }

        private bool _disabled = false;
        /// <summary>
        /// Backs SelectIndex; OnSwitchTab writes it directly for Edu switches so that the setter
        /// treats the tab as unchanged.
        /// </summary>
        private int _tabIndex;

        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                if (_disabled != value)
                {
                    _disabled = value;
                    RaisePropertyChanged(() => Disabled);
                }
            }
        }

        /// <summary>
        /// Every assignment publishes ClosePopupMessage, even one that does not change the tab.
        /// Only a real change refreshes the gallery, sends a tab event and hides the calendar.
        /// </summary>
        public int SelectIndex
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                PublishClosePopupMessage();
                if (_tabIndex != value)
                {
                    _tabIndex = value;
                    if (_tabIndex == 1)
                        ((MyZalmetoViewModel)MyZalmetoVM).Refresh();
					// _gaTabInit is true at start and is set again by ShowNext, so the first tab
					// change after either point sends no tab event. An index outside 0 to 4 also
					// sends none.
					if (_gaTabInit)
					{
						_gaTabInit = false;
					}
					else
					{
						// GA
						if (_tabIndex == 0)
						{
							_analyticsService.SendPageviewAnalyticsRequest(
								"[Desktop-PC]/Home[Event]");
						}
						else if (_tabIndex == 1)
						{
							_analyticsService.SendPageviewAnalyticsRequest(
								"[Desktop-PC]/My-Zalmeto[Event]");
						}
						else if (_tabIndex == 2)
						{
							_analyticsService.SendPageviewAnalyticsRequest(
								"[Desktop-PC]/Give-N-Get[Event]");
						}
						else if (_tabIndex == 3)
						{
							_analyticsService.SendPageviewAnalyticsRequest(
								"[Desktop-PC]/Backup[Event]");
						}
						else if (_tabIndex == 4)
						{
							_analyticsService.SendPageviewAnalyticsRequest(
								"[Desktop-PC]/Settings[Event]");
						}
					}

                    // Entering the gallery tab hides the calendar and makes the calendar view
                    // model re-raise all its properties.
                    if (value == 1)
                    {
                        ((MyZalmetoViewModel)MyZalmetoVM).CalenderGalleryViewModel.ShowCalender = false;
                        ((MyZalmetoViewModel)MyZalmetoVM).CalenderGalleryViewModel.RaiseAllPropertiesChanged();
                    }
                }
                // Page reports start only after InitiateSystem. This line also runs when the index
                // is unchanged, so choosing the current tab again reports its page again.
                if (_afterInitiateSystem) UpdateCurrrentGAPageBase(); // GA
                RaisePropertyChanged("SelectIndex");

                RaisePropertyChanged("IsTabTradeVisible");
            }
        }

        private bool _isFullView;

        private bool _isModalPopup;

        public void OnModalDlg(SwitchtoModalMessage message)
        {
            IsModalPopup = message.ModalView;
        }

        /// <summary>
        /// Raises only when the value changes; ShowAutoBackupNext and ShowManualBackupNext clear it
        /// at the end of the welcome flow.
        /// </summary>
        public bool IsModalPopup
        {
            set
            {
                if (value == _isModalPopup) return;
                _isModalPopup = value;
                RaisePropertyChanged("IsModalPopup");
            }
            get { return _isModalPopup; }
        }

        /// <summary>
        /// Has no backing field: reads and writes go straight to the configuration's
        /// ShowFirstTimeSetupDialog. A change is raised only when that value differs.
        /// </summary>
        public bool ShowWelcome
        {
            get { return _configuration.ShowFirstTimeSetupDialog; }
            set
            {
                if (value == _configuration.ShowFirstTimeSetupDialog) return;
                _configuration.ShowFirstTimeSetupDialog = value;
                RaisePropertyChanged("ShowWelcome");
            }
        }

        private MvxCommand _refreshCommand;

        /// <summary>
        /// Each command is created on first read and cached, so the view always binds to the same
        /// instance.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                _refreshCommand = _refreshCommand ?? new MvxCommand(RefreshCurrentPage);
                return _refreshCommand;
            }
        }

        /// <summary>
        /// Only the gallery (1) and trade (2) tabs have a refresh; on any other tab the command
        /// does nothing.
        /// </summary>
        private void RefreshCurrentPage()
        {
            if (SelectIndex == 1)
            {
                ((MyZalmetoViewModel)MyZalmetoVM).Refresh();
            }
            else if (SelectIndex == 2)
            {
                ((TradeViewModel)TradeVM).Refresh();
            }
        }

        private MvxCommand _closePopupCommand;

        public ICommand ClosePopupCommand
        {
            get
            {
                _closePopupCommand = _closePopupCommand ?? new MvxCommand(PublishClosePopupMessage);
                return _closePopupCommand;
            }
        }

        private MvxCommand<string> _gotoPageCommand;

        public ICommand GotoPageCommand
        {
            get
            {
                _gotoPageCommand = _gotoPageCommand ?? new MvxCommand<string>(GoToPage);
                return _gotoPageCommand;
            }
        }

        /// <summary>
        /// Text that does not parse, including null, selects tab 0. A number is passed through
        /// unchecked: "7" sets SelectIndex to 7, which sends no tab event and matches no page
        /// branch.
        /// </summary>
        private void GoToPage(string tabIndex)
        {
            int index;
            if (int.TryParse(tabIndex, out index))
                SelectIndex = index;
            else
                SelectIndex = 0;
        }

        private NotificationMessage _notificationMessage;

        /// <summary>
        /// Raises on every assignment; NotificationType below raises only on a change.
        /// </summary>
        public NotificationMessage NotificationMessage
        {
            get { return _notificationMessage; }
            set
            {
                _notificationMessage = value;
                RaisePropertyChanged(() => NotificationMessage);
            }
        }

        private string _notificationType;

        public string NotificationType
        {
            get { return _notificationType; }
            set
            {
                if (_notificationType != value)
                {
                    _notificationType = value;
                    RaisePropertyChanged(() => NotificationType);
                }
            }
        }

        private bool _showNotification;

        public bool ShowNotification
        {
            get { return _showNotification; }
            set
            {
                _showNotification = value;
                RaisePropertyChanged(() => ShowNotification);
            }
        }

        private MvxCommand _initiateSystemCommand;
        private Visibility _autoBackupVisibility = Visibility.Hidden;
        private Visibility _manualBackupVisibility = Visibility.Hidden;
        private Visibility _ErrorMsgExStorageVisibility;
        private Visibility _ErrorMsgUnaccessVisibility;
        /// <summary>
        /// _gaTabInit makes the next tab change skip its tab event, and _afterInitiateSystem gates
        /// all page reports from SelectIndex.
        /// </summary>
        private bool _gaTabInit = true;
        private bool _afterInitiateSystem = false;

        public ICommand InitiateSystemCommand
        {
            get
            {
                _initiateSystemCommand = _initiateSystemCommand ?? new MvxCommand(InitiateSystem);
                return _initiateSystemCommand;
            }
        }

        /// <summary>
        /// Marks the system as started and publishes the login and system-initiate messages. File
        /// monitoring, the full cluster load and the first page report happen here only when the
        /// welcome flow is already done.
        /// </summary>
        private void InitiateSystem()
        {
            _afterInitiateSystem = true;
            _messenger.Publish<LoginMessage>(new LoginMessage(this, true));

            _messenger.Publish<SystemInitiateMessage>(new SystemInitiateMessage(this));

            if (!ShowWelcome)
            {

                _photoRepository.StartMonitorFileSystem();
                _photoRepository.GetAllClusters(true, refreshLocal: true); // [IMPORTANT]
                UpdateCurrrentGAPageBase();
            }
        }

        private MvxCommand _addFolderCommand;

        public ICommand AddFolderCommand
        {
            get
            {
                _addFolderCommand = _addFolderCommand ?? new MvxCommand(AddFolder);
                return _addFolderCommand;
            }
        }

        /// <summary>
        /// A null or empty choice returns with no change. A folder that fails the access check
        /// shows only the access error, and a folder not on a fixed drive shows only the storage
        /// error. In both cases the folder is not added.
        /// </summary>
        private void AddFolder()
        {
            // GA API
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/Add-Folder/Initiate[Event]");

            var folder = _dialogService.SelectFileSystemFolder();
            if (string.IsNullOrEmpty(folder)) return;
            if (IsAccessableFolder(folder))
            {
                ErrorMsgUnaccessVisibility = Visibility.Collapsed;
            }
            else
            {
                ErrorMsgExStorageVisibility = Visibility.Collapsed;
                ErrorMsgUnaccessVisibility = Visibility.Visible;
                return;
            }
            if (IsRemovableFolder(folder))
            {
                ErrorMsgExStorageVisibility = Visibility.Visible;
                ErrorMsgUnaccessVisibility = Visibility.Collapsed;
            }
            else
            {
                ErrorMsgExStorageVisibility = Visibility.Collapsed;

                // GA API:
				_analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/Add-Folder/Success[Event]");

                // The duplicate check ignores case, so "C:\Photos" and "c:\photos" count as the
                // same folder. A duplicate is skipped silently, after the success event was
                // already sent.
                if (PhotoFolders.All(f => string.Compare(f.Path, folder, StringComparison.OrdinalIgnoreCase) != 0))
                {
                    PhotoFolders.Add(new FolderItem() { Path = folder, Selected = false });
                    // The collection raises its own change events when an item is added; this also
                    // re-raises the property for bindings on PhotoFolders itself.
                    RaisePropertyChanged("PhotoFolders");
                }
            }
        }

        /// <summary>
        /// Reads the folder's explicit and inherited access rules, resolved to NTAccount names. A
        /// Deny rule for any account returns false, and so does a folder with no Allow rule. Any
        /// exception, such as a missing folder or an ACL that cannot be read, also returns false.
        /// </summary>
        private bool IsAccessableFolder(string folder)
        {
            try
            {
                var acl = Directory.GetAccessControl(folder);
                var rules = acl.GetAccessRules(true, true, typeof(NTAccount));

                var rules1 = rules.Cast<FileSystemAccessRule>();
                // The rules are copied to an array once, so the two Any checks do not enumerate
                // the rule collection twice.
                var enumerable = rules1 as FileSystemAccessRule[] ?? rules1.ToArray();
                if (enumerable.Any(rule => rule.AccessControlType == AccessControlType.Deny))
                    return false;
                if (enumerable.Any(rule => rule.AccessControlType == AccessControlType.Allow))
                    return true;
            }
            catch (Exception e)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// The first drive whose root name begins the path decides: a fixed drive returns false,
        /// and any other drive type returns true. No match also returns true. StartsWith compares
        /// with case, so "d:\pics" does not match a drive named "D:\".
        /// </summary>
        private bool IsRemovableFolder(string folder)
        {
            foreach (DriveInfo drive in _allDrives)
            {
                if (folder.StartsWith(drive.Name))
                {
                    if (drive.DriveType.Equals(DriveType.Fixed))
                        return false;
                    return true;
                }
            }
            return true;
        }

        private MvxCommand<FolderItem> _removeFolderCommand;

        public ICommand RemoveFolderCommand
        {
            get
            {
                _removeFolderCommand =
                        _removeFolderCommand ??
                        new MvxCommand<FolderItem>(RemoveFolder);
                return _removeFolderCommand;
            }
        }

        private MvxCommand _showNextCommand;

        /// <summary>
        /// Matches by path with case ignored and removes only the first match. Returning right
        /// after Remove stops the foreach from moving on over the changed collection, which would
        /// throw InvalidOperationException.
        /// </summary>
        private void RemoveFolder(FolderItem folderItem)
        {
            foreach (FolderItem photoFolder in PhotoFolders)
            {
                if (string.Compare(photoFolder.Path, folderItem.Path, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // GA API
					_analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/Delete-Folder/Success[Event]");
                    PhotoFolders.Remove(photoFolder);
                    RaisePropertyChanged("PhotoFolders");
                    return;
                }
            }
        }

        public ICommand ShowNextCommand
        {
            get
            {
                _showNextCommand = _showNextCommand ?? new MvxCommand(ShowNext);
                return _showNextCommand;
            }
        }

        /// <summary>
        /// The backup panel for the chosen mode is shown before the folder check, so it appears
        /// even when the message box then blocks going on. auto is true only for FullBackup. With
        /// at least one folder, the service gets that flag and the tab-event skip is armed again;
        /// the settings are then saved and the clusters reset.
        /// </summary>
        private void ShowNext()
        {
            bool auto = false;
            if (AutoUpload == AutoUploadType.FullBackup)
            {
                // GA API
                _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/PhotoBackup/Auto-backup[Event]");

                AutoBackupVisibility = Visibility.Visible;
                auto = true;
            }
            else if (AutoUpload == AutoUploadType.Manual)
            {
                // GA API
				_analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/PhotoBackup/Manual-backup[Event]");

                ManualBackupVisibility = Visibility.Visible;

                _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/PhotoBackup/Manual-backup[Page]");
            }

            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/Next[Event]");

            if (PhotoFolders.Count == 0)
            {
                _dialogService.ShowMessageBox(
                    "You must have at least one folder selected to continue!");
            }
            else
            {
                var serv = Mvx.Resolve<IZalmetoService>();
                serv.UpdateAutoBackupStatus(auto);
                // Armed so that SelectIndex = 2 in the auto or manual Next handler sends no
                // Give-N-Get tab event.
                _gaTabInit = true;

                Save();
                _photoRepository.ResetClusters();
            }
        }

        private MvxCommand _autoBackupNextCommand;

        public ICommand AutoBackupNextCommand
        {
            get
            {
                _autoBackupNextCommand = _autoBackupNextCommand ?? new MvxCommand(ShowAutoBackupNext);
                return _autoBackupNextCommand;
            }
        }

        /// <summary>
        /// Moves to the trade tab, clears the first-run flag in configuration and closes the modal;
        /// ShowManualBackupNext differs only in its analytics event.
        /// </summary>
        private void ShowAutoBackupNext()
        {
            // GA API
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/PhotoBackup/Auto-backup/Next[Event]");

            SelectIndex = 2;
            ShowWelcome = false;
            IsModalPopup = false;
        }

        private MvxCommand _manualBackupNextCommand;

        public ICommand ManualBackupNextCommand
        {
            get
            {
                _manualBackupNextCommand = _manualBackupNextCommand ?? new MvxCommand(ShowManualBackupNext);
                return _manualBackupNextCommand;
            }
        }

        private void ShowManualBackupNext()
        {
            // GA API
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/PhotoBackup/Manual-backup/Next[Event]");

            SelectIndex = 2;
            ShowWelcome = false;
            IsModalPopup = false;
        }

        private MvxCommand _showBackCommand;

        public ICommand ShowBackCommand
        {
            get
            {
                _showBackCommand = _showBackCommand ?? new MvxCommand(ShowBack);
                return _showBackCommand;
            }
        }

        /// <summary>
        /// Hides only the manual panel; AutoBackupVisibility is left as it is.
        /// </summary>
        private void ShowBack()
        {
            // GA API
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome/PhotoBackup/Manual-backup/Back[Event]");
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Welcome[Page]");
            ManualBackupVisibility = Visibility.Hidden;
        }

        private MvxCommand _checkUpdateCommand;

        public ICommand CheckUpdateCommand
        {
            get
            {
                _checkUpdateCommand = _checkUpdateCommand ?? new MvxCommand(CheckUpdate);
                return _checkUpdateCommand;
            }
        }

	    /// <summary>
	    /// async void, so the command can await. The update check runs on the thread pool, and the
	    /// await resumes on the captured context, which is the UI thread when the command is run
	    /// from the view, so the dialog opens there. A null result shows nothing.
	    /// </summary>
	    private async void CheckUpdate()
	    {
		    var updateManager = Mvx.Resolve<IUpdateManager>();

		    // run in thread

		    var info = await Task.Run(() => updateManager.CheckUpdate());

		    if (info != null)
		    {
			    if (!ShowUpdateNotifyWindow(info))
			    {
				    _messenger.Publish(new LaterUpdateMessage(this, true));
			    }
			    else
			    {
				    _messenger.Publish(new LaterUpdateMessage(this, false));
			    }
		    }
	    }

        /// <summary>
        /// Replaces the collection with one entry per configured path, in order and unselected,
        /// with no duplicate check.
        /// </summary>
        private void LoadPhotoFolders()
        {
            PhotoFolders = new ObservableCollection<FolderItem>();
            foreach (var path in _configuration.PhotoSearchPaths)
            {
                PhotoFolders.Add(new FolderItem() { Path = path, Selected = false });
            }
        }

        /// <summary>
        /// Always publishes the backup mode and stores it as its enum name. Folders count as
        /// changed when the counts differ or a current path is missing from the saved list with
        /// case ignored. Saved "C:\A","C:\B" against current "c:\a","C:\B" is unchanged, while
        /// current "C:\A","C:\C" rewrites the list. A new order alone is not saved.
        /// </summary>
        private void Save()
        {
            _messenger.Publish<AutoUpdateConfigChangedMessage>(new AutoUpdateConfigChangedMessage(this,
                AutoUpload == AutoUploadType.FullBackup
                ));
            _configuration.AutoUploadType = AutoUpload.ToString();
            //save folders if changed
            var validFolder = new Collection<string>();
            var savedFolder = _configuration.PhotoSearchPaths;
            var foldersChanged = PhotoFolders.Count != savedFolder.Count;
            foreach (var folder in PhotoFolders)
            {
                // Once foldersChanged is true it stays true; the loop still runs to the end to
                // collect every path into validFolder.
                if (foldersChanged ||
                    savedFolder.All(p => string.Compare(p, folder.Path, StringComparison.OrdinalIgnoreCase) != 0))
                    foldersChanged = true;
                validFolder.Add(folder.Path);
            }
            if (!foldersChanged)
            {
                return;
            }
            _configuration.PhotoSearchPaths = validFolder;
        }

        /// <summary>
        /// Reports analytics for the selected tab. Tabs 1 and 3 add a suffix from the gallery
        /// child's CurrentPage, with "/Cluster-Gallery" for any page value not matched. For
        /// example, tab 1 on Calendar with page Photo enters ".../Photo-Events/Photo-Gallery" and
        /// sends its [Page] and [Event]. Gallery sub-tabs other than Calendar and Exchange, and
        /// tabs outside 0 to 4, report nothing.
        /// </summary>
        private void UpdateCurrrentGAPageBase()
        {
			// GA API

            if (SelectIndex == 1) //MyZalmeto
			{
				string mainPage = "/Cluster-Gallery";
				if (((MyZalmetoViewModel)MyZalmetoVM).CurrentPage == GalleryPages.Photo)
				{
					mainPage = "/Photo-Gallery";
				}
				else if (((MyZalmetoViewModel)MyZalmetoVM).CurrentPage ==  GalleryPages.LightBox)
				{
					mainPage = "/Lightbox";
				}
				else if (((MyZalmetoViewModel)MyZalmetoVM).CurrentPage == GalleryPages.Cluster)
				{
					mainPage = "/Cluster-Gallery";
				}

				if (_selectedMyZalmetoItem == GalleryView.Calendar)
				{
					_analyticsService.EnterPage("[Desktop-PC]/My-Zalmeto/Photo-Events" + mainPage);
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/My-Zalmeto/Photo-Events" + mainPage + "[Page]");
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/My-Zalmeto/Photo-Events[Event]");
				}
				else if (_selectedMyZalmetoItem == GalleryView.Exchange)
				{
					_analyticsService.EnterPage(
							"[Desktop-PC]/My-Zalmeto/Shared-Photos" + mainPage);
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/My-Zalmeto/Shared-Photos" + mainPage + "[Page]");
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/My-Zalmeto/Shared-Photos[Event]");
				}
			}
			else if (SelectIndex == 2) //Give-N-Get
			{
				if (_selectedTradeItem == TradeTabs.Contacts)
				{
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Give-N-Get/Find-Friends[Page]");
					// Only the Contacts tab also asks the trade child to send its own analytics.
					_analyticsService.EnterPage(
						"[Desktop-PC]/Give-N-Get/Find-Friends");
					((TradeViewModel)TradeVM).UpdateGA();
				}
				else if (_selectedTradeItem == TradeTabs.TradeEvent)
				{
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Give-N-Get/Trade-Photos[Page]");
					_analyticsService.EnterPage("[Desktop-PC]/Give-N-Get/Trade-Photos");
				}
			}
			else if (SelectIndex == 4) //Settings
			{
				_analyticsService.EnterPage("[Desktop-PC]/Settings");
				_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Settings[Page]");
			}
			else if (SelectIndex == 0) //Home
			{
				_analyticsService.SendPageviewAnalyticsRequest(
					"[Desktop-PC]/Home[Page]");
			}
			else if (SelectIndex == 3) //Backup
			{
				// The backup tab takes its suffix from the gallery child's CurrentPage, not from
				// the backup child.
				string mainPage = "/Cluster-Gallery";
				if (((MyZalmetoViewModel)MyZalmetoVM).CurrentPage == GalleryPages.Photo)
				{
					mainPage = "/Photo-Gallery";
				}
				else if (((MyZalmetoViewModel)MyZalmetoVM).CurrentPage == GalleryPages.LightBox)
				{
					mainPage = "/Lightbox";
				}
				else if (((MyZalmetoViewModel)MyZalmetoVM).CurrentPage == GalleryPages.Cluster)
				{
					mainPage = "/Cluster-Gallery";
				}

				if (_selectedBackup == BackupTabs.BackupOnline)
				{
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Backup/Backup-Online[Event]");
					_analyticsService.EnterPage("[Desktop-PC]/Backup/Backup-Online" + mainPage);
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Backup/Backup-Online" + mainPage + "[Page]");
				}
				else if (_selectedBackup == BackupTabs.Upgrade)
				{
					// Upgrade sends its event and page but calls no EnterPage, unlike
					// Backup-Online.
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Backup/Upgrade[Event]");
					_analyticsService.SendPageviewAnalyticsRequest(
						"[Desktop-PC]/Backup/Upgrade[Page]");
				}
			}
        }
    }
}
