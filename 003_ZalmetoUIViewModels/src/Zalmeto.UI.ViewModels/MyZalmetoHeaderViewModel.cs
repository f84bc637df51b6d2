/*
 * Serves as the view model for a screen header, exposing bindable flags, titles and commands, and
 * passing most commands on to whatever view model is assigned to Session. Each forwarded command
 * casts Session to a capability interface such as ISortable, ISharable, IBackupable, IDownload,
 * INavigatePage, ILightBox or IHelp, and does nothing for that call when the cast fails.
 * Selection-count and auto-backup messages arrive on the main thread and update Total,
 * TotalSelected and AutoBackupEnable. Derived properties such as CanBackup, CanSelectItems and
 * ShowDisableBackupBtn combine these values with their own backing flags. ShowShare drives a
 * ShareViewModel taken from the container and tells other listeners through the messenger when the
 * header enters or leaves a modal state. Most user actions also report a named event to the
 * analytics service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;
using Zalmeto.UI.ViewModels.ViewModels.Interfaces;

namespace Zalmeto.UI.ViewModels
{
    public class MyZalmetoHeaderViewModel : MvxViewModel
    {
        /// <summary>
        /// Used both for the two subscriptions made in the constructor and for publishing modal,
        /// notification, tab-switch, tutorial and select/deselect messages.
        /// </summary>
        public IMvxMessenger _messenger;
        private readonly IAnalyticsService _analyticsService;
        private IConfiguration _configuration;
        /// <summary>
        /// Subscription tokens are kept in fields so the messenger subscriptions stay alive as long
        /// as this view model does, because MvvmCross messenger subscriptions are weak by default.
        /// </summary>
        private MvxSubscriptionToken _selectionChangedToken;
        private readonly MvxSubscriptionToken _tokenConfig;
        private bool _hasSort;
        private bool _isLightBoxView;
        private bool _canNavigateBack;
        private bool _canSelectItems;
        private bool _canShare;
        private bool _canView;
        private bool _showDisableViewBtn;
        private bool _showDisableBackupBtn;
        private bool _showDisableShareBtn;
        /// <summary>
        /// Auto backup starts off, backup starts unavailable and share starts available until a
        /// caller or a message changes them.
        /// </summary>
        private bool _autoBackupEnable = false;
        private bool _isBackupAvailable = false;
        private bool _isShareAvailable = true;
        private bool _canBackup;
        private string _headerTitle;
        private string _viewButtonTitle;
        private string _statusMessage;
        private string _viewPopupMessage;
        private bool _isShowBackupPremium = false;
        private int _totalSelected;
        private int _total;
        private bool _sharePopupStaysOpen;
        private bool _showShare;
        /// <summary>
        /// Command fields start null and are created lazily by their property getters, so each
        /// getter returns the same instance every time.
        /// </summary>
        MvxCommand<int> _sortCommand;
        MvxCommand<string> _autoBackupCommand;
        MvxCommand _showShareCommand;
        MvxCommand<bool> _shareCommand;
        MvxCommand _cancelCommand;
        MvxCommand _openSortCommand;
        MvxCommand _showHelpCommand;
        MvxCommand _backupmCommand;
        MvxCommand _viewCommand;
        MvxCommand _download2ComputerCommand;
        private bool _showDownload2ComputerBtn;
        MvxCommand _learnMoreCommand;
        MvxCommand _closeDownload2ComputerCommand;
        MvxCommand _NavigatebackCommand;
        MvxCommand _downloadCommand;
        MvxCommand _uploadCommand;
        MvxCommand _favoriteCommand;
        MvxCommand _leftRotateCommand;
        MvxCommand _rightRotateCommand;
        MvxCommand _selectAllCommand;
        MvxCommand _deselectAllCommand;
        MvxCommand _closeNotificationCommand;
        MvxCommand _learnMorePremiumCommand;
        private bool _isFirstShare;
        private bool _isFirstBackup;
        private bool _startDownload2Computer;
        private bool _canAutoBackup;

        /// <summary>
        /// Resolves the share popup view model from the Mvx container, sets initial text values and
        /// subscribes to messages; the handlers may run as soon as a message is published after
        /// this returns.
        /// </summary>
        public MyZalmetoHeaderViewModel(IMvxMessenger messenger, IAnalyticsService analysts, IConfiguration configuration)
        {
            _messenger = messenger;
            _analyticsService = analysts;
            _configuration = configuration;

            ShareViewModel = Mvx.Resolve<ZalmetoShareViewModel>();
            BackBtnTitle = "BackAlbumsStr";
            SharePopupStaysOpen = false;
            ViewPopupMessage = "ViewPopupMsg";
            // Main-thread delivery lets the handlers raise property changes for bound views
            // directly.
            _selectionChangedToken = _messenger.SubscribeOnMainThread<SelectionCountChangedMessage>(OnSelectionChanged);
            _tokenConfig = messenger.SubscribeOnMainThread<AutoUpdateConfigChangedMessage>(OnAutoUpdateConfigChangedMessage);
        }

        /// <summary>
        /// Rebuilt from Session on every read; null when Session is null or does not implement
        /// ISortable.
        /// </summary>
        public List<SortFilter> SortItems
        {
            get
            {
                var session = Session as ISortable;
                return session != null ? session.GetSortList() : null;
            }
        }

        /// <summary>
        /// Concatenates the title with the bool text of CanBackup, so a title of "Photos" with
        /// backup allowed gives "PhotosTrue", and a null title gives just "True"; only the
        /// CanBackup setter raises a change for it.
        /// </summary>
        public string AutomateId
        {
            get { return HeaderTitle + CanBackup.ToString(); }
        }

        MvxViewModel _session;

        /// <summary>
        /// The target of every forwarded command; it raises no change notification, so dependent
        /// values such as SortItems are only re-read when something else raises them.
        /// </summary>
        public MvxViewModel Session
        {
            get { return _session; }
            set { _session = value; }
        }

        ZalmetoShareViewModel _shareViewModel;

        public ZalmetoShareViewModel ShareViewModel
        {
            get { return _shareViewModel; }
            private set { _shareViewModel = value; }
        }

        /// <summary>
        /// Like most setters here, this raises PropertyChanged only when the value actually
        /// changes, so assigning the same value is silent.
        /// </summary>
        public bool HasSort
        {
            get { return _hasSort; }
            set
            {
                if (value != _hasSort)
                {
                    _hasSort = value;
                    RaisePropertyChanged(() => HasSort);
                }
            }
        }

        string _backBtnTitle;

        /// <summary>
        /// Has no change notification, so a new value reaches an already-bound view only when that
        /// view reads it again.
        /// </summary>
        public string BackBtnTitle
        {
            get { return _backBtnTitle; }
            set { _backBtnTitle = value; }
        }

        public bool IsLightBoxView
        {
            get { return _isLightBoxView; }
            set
            {
                if (value != _isLightBoxView)
                {
                    _isLightBoxView = value;
                    RaisePropertyChanged(() => IsLightBoxView);
                }
            }
        }

        public bool CanNavigateBack
        {
            get { return _canNavigateBack; }
            set
            {
                if (value != _canNavigateBack)
                {
                    _canNavigateBack = value;
                    RaisePropertyChanged(() => CanNavigateBack);
                }
            }
        }

        /// <summary>
        /// Stays false while Total is 0 even if the backing flag is true; the Total setter raises
        /// this property so a later selection message with Total 5 turns it true.
        /// </summary>
        public bool CanSelectItems
        {
            get { return _canSelectItems && Total > 0; }
            set
            {
                if (value != _canSelectItems)
                {
                    _canSelectItems = value;
                    RaisePropertyChanged(() => CanSelectItems);
                }
            }
        }

        /// <summary>
        /// Also raises HasTitle, because HasTitle reads CanShare.
        /// </summary>
        public bool CanShare
        {
            get { return _canShare; }
            set
            {
                if (value != _canShare)
                {
                    _canShare = value;
                    RaisePropertyChanged(() => CanShare);
                    RaisePropertyChanged(() => HasTitle);
                }
            }
        }

        public bool CanView
        {
            get { return _canView; }
            set
            {
                if (value != _canView)
                {
                    _canView = value;
                    RaisePropertyChanged(() => CanView);
                }
            }
        }

        public bool ShowDisableViewBtn
        {
            get { return _showDisableViewBtn; }
            set
            {
                if (value != _showDisableViewBtn)
                {
                    _showDisableViewBtn = value;
                    RaisePropertyChanged(() => ShowDisableViewBtn);
                }
            }
        }

        /// <summary>
        /// Returns false whenever auto backup is on, whatever the backing field holds.
        /// </summary>
        public bool ShowDisableBackupBtn
        {
            get { return _showDisableBackupBtn && !AutoBackupEnable; }
            set
            {
                if (value != _showDisableBackupBtn)
                {
                    _showDisableBackupBtn = value;
                    RaisePropertyChanged(() => ShowDisableBackupBtn);
                }
            }
        }

        public bool ShowDisableShareBtn
        {
            get { return _showDisableShareBtn; }
            set
            {
                if (value != _showDisableShareBtn)
                {
                    _showDisableShareBtn = value;
                    RaisePropertyChanged(() => ShowDisableShareBtn);
                }
            }
        }

        /// <summary>
        /// Auto-backup state, set by the toggle command or by an AutoUpdateConfigChangedMessage.
        /// </summary>
        public bool AutoBackupEnable
        {
            get { return _autoBackupEnable; }
            set
            {
                if (value != _autoBackupEnable)
                {
                    _autoBackupEnable = value;
                    // When backup is available, recomputes the backing flag: enabling, or having
                    // nothing selected, shows the disabled button. For example, turning auto
                    // backup off with TotalSelected 3 clears it, while doing so with 0 selected
                    // sets it.
                    if (IsBackupAvailable)
                    {
                        if (_autoBackupEnable || TotalSelected == 0)
                            ShowDisableBackupBtn = true;
                        else
                            ShowDisableBackupBtn = false;
                    }
                    // Raises every property whose getter reads AutoBackupEnable.
                    // ShowDisableBackupBtn is raised here explicitly because the inner assignment
                    // above raises only when the backing field changed, while the getter also
                    // depends on this value.
                    RaisePropertyChanged(() => AutoBackupEnable);
                    RaisePropertyChanged(() => ShowAutoBackupTooltip);
                    RaisePropertyChanged(() => IsAutoBackupOFFEnabled);
                    RaisePropertyChanged(() => IsAutoBackupONEnabled);
                    RaisePropertyChanged(() => CanBackup);
                    RaisePropertyChanged(() => ShowDisableBackupBtn);
                }
            }
        }

        /// <summary>
        /// Gates whether the AutoBackupEnable setter recomputes the disabled-backup flag.
        /// </summary>
        public bool IsBackupAvailable
        {
            get { return _isBackupAvailable; }
            set
            {
                if (value != _isBackupAvailable)
                {
                    _isBackupAvailable = value;
                    RaisePropertyChanged(() => CanBackup);
                    RaisePropertyChanged(() => IsBackupAvailable);
                }
            }
        }

        /// <summary>
        /// Effective value is false while auto backup is on, but the backing flag is kept. For
        /// example, with _canBackup true, turning auto backup off makes this true again without
        /// another assignment.
        /// </summary>
        public bool CanBackup
        {
            get { return !AutoBackupEnable && _canBackup; }
            set
            {
                if (value != _canBackup)
                {
                    _canBackup = value;
                    RaisePropertyChanged(() => CanBackup);
                    RaisePropertyChanged(() => AutomateId);
                    RaisePropertyChanged(() => ShowAutoBackupTooltip);
                }
            }
        }

        /// <summary>
        /// Reads the raw field rather than CanBackup, which is always false while auto backup is
        /// on; true exactly when backup would be allowed but auto backup suppresses it.
        /// </summary>
        public bool ShowAutoBackupTooltip
        {
            get { return AutoBackupEnable && _canBackup; }
        }

        /// <summary>
        /// Recomputed on read and raised by both the CanShare and HeaderTitle setters, since it
        /// depends on both.
        /// </summary>
        public bool HasTitle
        {
            get { return !CanShare && !string.IsNullOrEmpty(HeaderTitle); }
        }

        public string HeaderTitle
        {
            get { return _headerTitle; }
            set
            {
                if (value != _headerTitle)
                {
                    _headerTitle = value;
                    RaisePropertyChanged(() => HeaderTitle);
                    RaisePropertyChanged(() => HasTitle);
                }
            }
        }

        public string ViewButtonTitle
        {
            get { return _viewButtonTitle; }
            set
            {
                if (value != _viewButtonTitle)
                {
                    _viewButtonTitle = value;
                    RaisePropertyChanged(() => ViewButtonTitle);
                }
            }
        }

        /// <summary>
        /// Bound name differs from its backing field, which is _statusMessage.
        /// </summary>
        public string Message
        {
            get { return _statusMessage; }
            set
            {
                if (value != _statusMessage)
                {
                    _statusMessage = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        public string ViewPopupMessage
        {
            get { return _viewPopupMessage; }
            set
            {
                if (value != _viewPopupMessage)
                {
                    _viewPopupMessage = value;
                    RaisePropertyChanged(() => ViewPopupMessage);
                }
            }
        }

        public bool ShowBackupPremium
        {
            get { return _isShowBackupPremium; }
            set
            {
                if (value != _isShowBackupPremium)
                {
                    _isShowBackupPremium = value;
                    RaisePropertyChanged(() => ShowBackupPremium);
                }
            }
        }

        /// <summary>
        /// Written by OnSelectionChanged; the AutoBackupEnable setter reads it to decide the
        /// disabled-backup flag.
        /// </summary>
        public int TotalSelected
        {
            get { return _totalSelected; }
            set
            {
                if (value != _totalSelected)
                {
                    _totalSelected = value;
                    RaisePropertyChanged(() => TotalSelected);
                }
            }
        }

        /// <summary>
        /// Also raises CanSelectItems, whose getter requires Total above 0.
        /// </summary>
        public int Total
        {
            get { return _total; }
            set
            {
                if (value != _total)
                {
                    _total = value;
                    RaisePropertyChanged(() => Total);
                    RaisePropertyChanged(() => CanSelectItems);
                }
            }
        }

        /// <summary>
        /// Does nothing when Session does not implement ISortable.
        /// </summary>
        private void CallSort(int sortType)
        {
            var session = Session as ISortable;
            if (session != null)
                session.Sort(sortType);
        }

        public bool SharePopupStaysOpen
        {
            get { return _sharePopupStaysOpen; }
            set
            {
                if (_sharePopupStaysOpen != value)
                {
                    _sharePopupStaysOpen = value;
                    RaisePropertyChanged(() => SharePopupStaysOpen);
                }
            }
        }

        /// <summary>
        /// Opens or closes the share popup. The early return on an unchanged value means the
        /// Invitees handler is attached at most once per opening and detached once per closing.
        /// </summary>
        public bool ShowShare
        {
            get { return _showShare; }
            set
            {
                if (_showShare == value) return;

                _showShare = value;

                if (_showShare)
                {
                    // The share view model is prepared, parented and fully refreshed before the
                    // stays-open flag is computed from its invitees.
                    ShareViewModel.InitGroups();
                    ShareViewModel.Parent = this;
                    ShareViewModel.RaiseAllPropertiesChanged();
                    // Stays open when any invitee is something other than a NewContact; an empty
                    // list gives false.
                    SharePopupStaysOpen = ShareViewModel.Invitees.Any(c => !(c is NewContact));
                    ShareViewModel.Invitees.CollectionChanged += Invitees_CollectionChanged;
                    // Loads the persisted tutorial flag; the ShowFirstShareTutorial setter writes
                    // the same value back to configuration.
                    ShowFirstShareTutorial = _configuration.ShowShareTutorial;

                    _analyticsService.FirePageAction("Share[Event]");
                    _analyticsService.FirePageAction("Share[Page]");
                    _messenger.Publish(new SwitchtoModalMessage(this, true));
                }
                else
                {
                    _messenger.Publish(new SwitchtoModalMessage(this, false));
                    ShareViewModel.Reset();
                    // _showShare is always false in this branch, so closing the popup turns the
                    // share tutorial flag off in configuration.
                    _configuration.ShowShareTutorial = _showShare;
                    SharePopupStaysOpen = false;
                    ShareViewModel.Invitees.CollectionChanged -= Invitees_CollectionChanged;
                }
                RaisePropertyChanged("ShowShare");
                RaisePropertyChanged(() => ShowFirstShareTutorial);
            }
        }

        /// <summary>
        /// Recomputes the stays-open flag after every change to the invitee list while the popup is
        /// open.
        /// </summary>
        private void Invitees_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SharePopupStaysOpen = ShareViewModel.Invitees.Any(c => !(c is NewContact));
        }

        public System.Windows.Input.ICommand SortCommand
        {
            get { _sortCommand = _sortCommand ?? new MvxCommand<int>(Sort); return _sortCommand; }
        }

        /// <summary>
        /// Raises SortItems after sorting so bound views read the list from Session again.
        /// </summary>
        private void Sort(int sortType)
        {
            CallSort(sortType);
            RaisePropertyChanged(() => SortItems);
        }

        public System.Windows.Input.ICommand AutoBackupCommand
        {
            get { _autoBackupCommand = _autoBackupCommand ?? new MvxCommand<string>(AutoBackup); return _autoBackupCommand; }
        }

        /// <summary>
        /// Only the exact string "1" enables auto backup; any other value, including null, disables
        /// it.
        /// </summary>
        private void AutoBackup(string bEnable)
        {
            var enable = bEnable == "1";
            if (enable)
            {
                _analyticsService.FirePageAction("Auto-Backup/ON[Event]");
                // Configuration is written before the local property changes and before the change
                // message goes out.
                _configuration.AutoUploadType = AutoUploadType.Complete.ToString();
            }
            else
            {
                _analyticsService.FirePageAction("Auto-Backup/OFF[Event]");
                _configuration.AutoUploadType = AutoUploadType.NoUpload.ToString();
            }
            AutoBackupEnable = enable;
            // This view model also receives this message, but its handler assigns the same value,
            // which the setter's equality check turns into a no-op.
            _messenger.Publish(new AutoUpdateConfigChangedMessage(this, enable));
            // Publishes the on or off toast notification matching the new state.
            if (enable)
                _messenger.Publish(new NotificationMessage(this,
                    NotificationTypeEnum.AutoUploadStateChangeNotification,
                    NotificationState.Info, "AutoBackupOnToast", ""));
            else
                _messenger.Publish(new NotificationMessage(this,
                    NotificationTypeEnum.AutoUploadStateChangeNotification,
                    NotificationState.Info, "AutoBackupOffToast", ""));
        }

        public System.Windows.Input.ICommand ShowShareCommand
        {
            get { return _showShareCommand ?? (_showShareCommand = new MvxCommand(() => ShowShare = true)); }
        }

        public System.Windows.Input.ICommand ShareCommand
        {
            get { _shareCommand = _shareCommand ?? new MvxCommand<bool>(Share); return _shareCommand; }
        }

        /// <summary>
        /// A false argument leaves the popup open and does nothing else.
        /// </summary>
        private void Share(bool canSubmit)
        {
            if (!canSubmit) return;
            var session = Session as ISharable;
            if (session != null)
            {
                // Reports how many photos are being shared before asking the session to share
                // them.
                _analyticsService.FirePageAction("Share/Send[Event]", "cm2", session.GetForSharePhotosCount().ToString());
                session.Share();
            }

            // Closes the popup even when Session does not implement ISharable.
            ShowShare = false;
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new MvxCommand(Cancel)); }
        }

        /// <summary>
        /// Logs the cancel event, then closes the popup through ShowShare, which resets the share
        /// view model.
        /// </summary>
        private void Cancel()
        {
            _analyticsService.FirePageAction("Share/Cancel[Event]");
            ShowShare = false;
        }

        public System.Windows.Input.ICommand OpenSortCommand
        {
            get { return _openSortCommand ?? (_openSortCommand = new MvxCommand(OpenSort)); }
        }

        /// <summary>
        /// Only records an analytics event; opening the sort list itself happens in the view.
        /// </summary>
        private void OpenSort()
        {
            _analyticsService.FirePageAction("Open-Sort[Event]");
        }

        public System.Windows.Input.ICommand ShowHelpCommand
        {
            get { return _showHelpCommand ?? (_showHelpCommand = new MvxCommand(ShowHelp)); }
        }

        /// <summary>
        /// Does nothing when Session does not implement IHelp.
        /// </summary>
        private void ShowHelp()
        {
            var session = Session as IHelp;
            if (session != null)
            {
                session.ShowTutorial();
            }
        }

        public System.Windows.Input.ICommand BackupCommand
        {
            get { _backupmCommand = _backupmCommand ?? new MvxCommand(Backup); return _backupmCommand; }
        }

        /// <summary>
        /// Shows the premium notice and loads the backup tutorial flag on every call, even when
        /// Session cannot back up; the tutorial setter publishes a TutorialMessage when the flag
        /// changes.
        /// </summary>
        private void Backup()
        {
            _analyticsService.FirePageAction("Backup[Event]");
            ShowBackupPremium = true;
            ShowFirstBackupTutorial = _configuration.ShowBackupTutorial;
            var session = Session as IBackupable;
            if (session != null)
            {
                session.Backup();
            }
        }

        public System.Windows.Input.ICommand ViewCommand
        {
            get
            {
                _viewCommand = _viewCommand ?? new MvxCommand(View);
                return _viewCommand;
            }
        }

        /// <summary>
        /// Finds a public parameterless method named DeeperView on Session's runtime type and calls
        /// it if present; Session must be non-null here, since GetType is called on it directly.
        /// </summary>
        private void View()
        {
            _analyticsService.FirePageAction("View[Event]");
            MethodInfo method = Session.GetType().GetMethod("DeeperView", Type.EmptyTypes);
            if (method != null)
                method.Invoke(Session, null);
        }

        public System.Windows.Input.ICommand Download2ComputerCommand
        {
            get { _download2ComputerCommand = _download2ComputerCommand ?? new MvxCommand(Download2Computer); return _download2ComputerCommand; }
        }

        /// <summary>
        /// The tutorial and analytics event happen only when Session implements IDownload.
        /// </summary>
        private void Download2Computer()
        {
            var session = Session as IDownload;
            if (session != null)
            {
                ShowDownload2ComputerTutorial = true;
                _analyticsService.FirePageAction("DownloadToComputer[Event]");
                session.Downloads();
            }
        }

        /// <summary>
        /// Set from outside; no command in this class changes it.
        /// </summary>
        public bool ShowDownload2ComputerBtn
        {
            get { return _showDownload2ComputerBtn; }
            set
            {
                if (value != _showDownload2ComputerBtn)
                {
                    _showDownload2ComputerBtn = value;
                    RaisePropertyChanged(() => ShowDownload2ComputerBtn);
                }
            }
        }

        public System.Windows.Input.ICommand LearnMoreCommand
        {
            get { _learnMoreCommand = _learnMoreCommand ?? new MvxCommand(LearnMore); return _learnMoreCommand; }
        }

        /// <summary>
        /// Hides the download tutorial and publishes the same SwitchTabMessage arguments as
        /// OnLearnMorePremium.
        /// </summary>
        private void LearnMore()
        {
            _analyticsService.FirePageAction("DownloadToComputer/LearnMore[Event]");
            ShowDownload2ComputerTutorial = false;
            _messenger.Publish(new SwitchTabMessage(this, 3, 1, true));
        }

        public System.Windows.Input.ICommand CloseDownload2ComputerCommand
        {
            get { _closeDownload2ComputerCommand = _closeDownload2ComputerCommand ?? new MvxCommand(CloseDownload2Computer); return _closeDownload2ComputerCommand; }
        }

        /// <summary>
        /// Only hides the tutorial; unlike LearnMore it logs nothing and publishes nothing.
        /// </summary>
        private void CloseDownload2Computer()
        {
            ShowDownload2ComputerTutorial = false;
        }

        public System.Windows.Input.ICommand BackCommand
        {
            get { _NavigatebackCommand = _NavigatebackCommand ?? new MvxCommand(NavigateBack); return _NavigatebackCommand; }
        }

        /// <summary>
        /// Logs and navigates only when Session implements INavigatePage.
        /// </summary>
        private void NavigateBack()
        {
            var session = Session as INavigatePage;
            if (session != null)
            {
                _analyticsService.FirePageAction("Back[Event]");
                session.Back();
            }
        }

        public System.Windows.Input.ICommand DownloadCommand
        {
            get { _downloadCommand = _downloadCommand ?? new MvxCommand(Download); return _downloadCommand; }
        }

        /// <summary>
        /// Download, Upload and Favorite each forward to ILightBox and log no analytics event.
        /// </summary>
        private void Download()
        {
            var session = Session as ILightBox;
            if (session != null)
            {
                session.Download();
            }
        }

        public System.Windows.Input.ICommand UploadCommand
        {
            get { _uploadCommand = _uploadCommand ?? new MvxCommand(Upload); return _uploadCommand; }
        }

        private void Upload()
        {
            var session = Session as ILightBox;

            if (session != null)
            {
                session.Upload();
            }
        }

        public System.Windows.Input.ICommand FavoriteCommand
        {
            get { _favoriteCommand = _favoriteCommand ?? new MvxCommand(Favorite); return _favoriteCommand; }
        }

        private void Favorite()
        {
            var session = Session as ILightBox;

            if (session != null)
            {
                session.Favorite();
            }
        }

        public System.Windows.Input.ICommand LeftRotateCommand
        {
            get
            {
                _leftRotateCommand = _leftRotateCommand ?? new MvxCommand(LeftRotate);
                return _leftRotateCommand;
            }
        }

        public System.Windows.Input.ICommand RightRotateCommand
        {
            get
            {
                _rightRotateCommand = _rightRotateCommand ?? new MvxCommand(RightRotate);
                return _rightRotateCommand;
            }
        }

        /// <summary>
        /// Both rotate handlers log their event only when Session implements ILightBox.
        /// </summary>
        private void LeftRotate()
        {
            var session = Session as ILightBox;
            if (session != null)
            {
                _analyticsService.FirePageAction("Rotate-Left[Event]");
                session.RotateLeft();
            }
        }

        private void RightRotate()
        {
            var session = Session as ILightBox;
            if (session != null)
            {
                _analyticsService.FirePageAction("Rotate-Right[Event]");
                session.RotateRight();
            }
        }

        public System.Windows.Input.ICommand SelectAllCommand
        {
            get { _selectAllCommand = _selectAllCommand ?? new MvxCommand(OnSelectAll); return _selectAllCommand; }
        }

        /// <summary>
        /// Passes Session in the message so receivers can tell which view the select-all applies
        /// to.
        /// </summary>
        private void OnSelectAll()
        {
            _analyticsService.FirePageAction("Select-All[Event]");
            _messenger.Publish(new SelectAllMessage(Session));
        }

        public System.Windows.Input.ICommand DeselectAllCommand
        {
            get { _deselectAllCommand = _deselectAllCommand ?? new MvxCommand(OnDeselectAll); return _deselectAllCommand; }
        }

        /// <summary>
        /// Mirrors OnSelectAll, but publishes a DeselectAllMessage instead.
        /// </summary>
        private void OnDeselectAll()
        {
            _analyticsService.FirePageAction("Deselect-All[Event]");
            _messenger.Publish(new DeselectAllMessage(Session));
        }

        /// <summary>
        /// Only hides the premium notice; no analytics event is logged.
        /// </summary>
        public System.Windows.Input.ICommand CloseNotificationCommand
        {
            get
            {
                return _closeNotificationCommand ??
                       (_closeNotificationCommand = new MvxCommand(() =>
                           {
                               ShowBackupPremium = false;
                           }));
            }
        }

        public System.Windows.Input.ICommand LearnMorePremiumCommand
        {
            get { _learnMorePremiumCommand = _learnMorePremiumCommand ?? new MvxCommand(OnLearnMorePremium); return _learnMorePremiumCommand; }
        }

        /// <summary>
        /// Hides the premium notice and asks for a tab switch with the same arguments as LearnMore.
        /// </summary>
        private void OnLearnMorePremium()
        {
            _analyticsService.FirePageAction("Backup/LearnMore[Event]");
            ShowBackupPremium = false;
            _messenger.Publish(new SwitchTabMessage(this, 3, 1, true));
        }

        /// <summary>
        /// Picks the popup text from the count: 2 or more selected gives "ViewPopupMsg2", while 0
        /// or 1 gives "ViewPopupMsg".
        /// </summary>
        private void OnSelectionChanged(SelectionCountChangedMessage message)
        {
            if (message.TotalSelected > 1)
            {
                ViewPopupMessage = "ViewPopupMsg2";
            }
            else
            {
                ViewPopupMessage = "ViewPopupMsg";
            }
            // Total is set before TotalSelected, so CanSelectItems is refreshed before the
            // selected count changes.
            Total = message.Total;
            TotalSelected = message.TotalSelected;
        }

        /// <summary>
        /// Mirrors an auto-backup change published elsewhere, or by this class's own AutoBackup.
        /// </summary>
        private void OnAutoUpdateConfigChangedMessage(AutoUpdateConfigChangedMessage message)
        {
            AutoBackupEnable = message.AutoBackup;
        }

        /// <summary>
        /// Calls any public parameterless method of the given name on Session by reflection, doing
        /// nothing if it is absent; Session must be non-null.
        /// </summary>
        void CallBack(string methodName)
        {
            MethodInfo method = Session.GetType().GetMethod(methodName, Type.EmptyTypes);
            if (method != null)
                method.Invoke(Session, null);
        }

        /// <summary>
        /// Every change is persisted to configuration, so the value survives until the share popup
        /// next closes and turns it off.
        /// </summary>
        public bool ShowFirstShareTutorial
        {
            get { return _isFirstShare; }
            set
            {
                if (value == _isFirstShare) return;
                _isFirstShare = value;
                _configuration.ShowShareTutorial = value;
                RaisePropertyChanged("ShowFirstShareTutorial");
            }
        }

        /// <summary>
        /// Publishes a TutorialMessage before persisting the new value, and does so only on an
        /// actual change.
        /// </summary>
        public bool ShowFirstBackupTutorial
        {
            get { return _isFirstBackup; }
            set
            {
                if (value == _isFirstBackup) return;
                _isFirstBackup = value;
                _messenger.Publish(new TutorialMessage(this, _isFirstBackup));
                _configuration.ShowBackupTutorial = value;
                RaisePropertyChanged("ShowFirstBackupTutorial");
            }
        }

        /// <summary>
        /// Unlike the other tutorial flags, this one is never written to configuration.
        /// </summary>
        public bool ShowDownload2ComputerTutorial
        {
            get { return _startDownload2Computer; }
            set
            {
                if (value == _startDownload2Computer) return;
                _startDownload2Computer = value;
                RaisePropertyChanged("ShowDownload2ComputerTutorial");
            }
        }

        /// <summary>
        /// Starts true; raises a change only when the value differs.
        /// </summary>
        public bool IsShareAvailable
        {
            get { return _isShareAvailable; }
            set
            {
                if (value == _isShareAvailable) return;
                _isShareAvailable = value;
                RaisePropertyChanged(() => IsShareAvailable);
            }
        }

        public bool CanAutoBackup
        {
            get { return _canAutoBackup; }
            set
            {
                if (value == _canAutoBackup) return;
                _canAutoBackup = value;
                RaisePropertyChanged(() => CanAutoBackup);
            }
        }

        /// <summary>
        /// Paired with IsAutoBackupOFFEnabled so that only the toggle option that is not current
        /// stays enabled. With auto backup on, ON is disabled and OFF is enabled; both are raised
        /// from the AutoBackupEnable setter.
        /// </summary>
        public bool IsAutoBackupONEnabled
        {
            get { return !AutoBackupEnable; }
        }

        public bool IsAutoBackupOFFEnabled
        {
            get { return AutoBackupEnable; }
        }
    }
}
