/*
 * Holds the texts and flags that a tutorial overlay shows, and turns its buttons into tab
 * switches. Assigning IsTrade, IsShare or IsMain picks one of three preset layouts: each writes a
 * header pair, three message keys and the visibility flags, then calls RaiseAllPropertiesChanged
 * so bound views refresh everything at once. IsTrade builds on IsMain by assigning it first and
 * then overwriting its texts, so the order of assignments inside those setters decides the final
 * values. Each navigation command may send an analytics pageview and then publishes a
 * SwitchTabMessage with a tab and submenu index through the messenger.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Repositories.Messages;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class EducationTutorialViewModel : MvxViewModel
    {
        public IMvxMessenger _messenger;
        private readonly IAnalyticsService _analyticsService;
        private bool _isTrade = false;
        public bool _isSharedPhotos = false;
        private bool _isMain= false;
        private bool _isMainOnly = false;
        private string _eduHeader;
        private string _eduMessage1;
        private string _eduMessage2;
        private string _eduMessage3;
        private string _eduHeader1;
        private string _backupMsg;
        private string _findMoreFriendsMsg;
        

        public EducationTutorialViewModel(IMvxMessenger messenger, IAnalyticsService analysts)
        {
            _messenger = messenger;
            _analyticsService = analysts;
        }

        /// <summary>
        /// The assigned value only picks the backup and friends wording; every other field is set
        /// the same way for true and false.
        /// </summary>
        public bool IsTrade
        {
            get { return _isTrade; }
            set
            {
                // Assigning IsMain first runs its full layout, including its own
                // RaiseAllPropertiesChanged; the lines below then overwrite its header, messages
                // and BackupMsg, and IsMainOnly is forced back to false after IsMain set it to
                // true.
                IsMain = true;
                IsMainOnly = false;
                IsMyZalmeto = false;

                IsSettings = true;
                IsFindFriends = true;

                _isTrade = value;

                // With true, BackupMsg ends as "in BACKUP → Backup Online", replacing the "in
                // BACKUP" that IsMain = true wrote a few lines earlier.
                if (value) {
                    BackupMsg = "in BACKUP → Backup Online";
                    FindMoreFriendsMsg = "to connect and trade photos with in";
                }
                else {
                    BackupMsg = "in BACKUP";
                    FindMoreFriendsMsg = "to connect with in";
                }
                EduHeader = "EduHeader1";
                EduHeader1 = "EduHeader2";
                EduMessage1 = "EduMessage1";
                EduMessage2 = "EduMessage2";
                EduMessage3 = "EduMessage3";
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// The getter always returns false and the setter ignores the assigned value, so any
        /// assignment, such as the one in ExchangeGalleryViewModel.InitializeHeader, applies the
        /// share layout.
        /// </summary>
        public bool IsShare
        {
            get { return false; }
            set
            {
                IsFindFriends = true;

                IsSettings = false;

                IsNotification = true;
                IsSharedPhotos = true;
                // Writes the field directly, so IsMainOnly raises no change event of its own here;
                // the RaiseAllPropertiesChanged below covers it.
                _isMainOnly = false;
                
                EduHeader = "EduShareHeader1";
                EduHeader1 = "EduShareHeader2";
                EduMessage1 = "EduShareMessage1";
                EduMessage2 = "EduShareMessage2";
                EduMessage3 = "EduShareMessage3";
                 FindMoreFriendsMsg = "to connect with in";

                RaiseAllPropertiesChanged();
            }
        }

        public bool IsSharedPhotos{
            get { return _isSharedPhotos; }
            set {
                _isSharedPhotos = value;
                RaisePropertyChanged(() => IsSharedPhotos);
            }
        }

        /// <summary>
        /// The value sets IsSettings, _isMain and _isMainOnly together and chooses the backup
        /// wording: true gives the short text, false adds the Backup Online step.
        /// </summary>
        public bool IsMain
        {
            get { return _isMain; }
            set
            {
                IsSettings = value;
                _isMain = value;
                _isMainOnly = value;
                EduHeader1 = "EduMainHeader2";

                if (value) {
                    BackupMsg = "in BACKUP";
                }
                else {
                    BackupMsg = "in BACKUP  → Backup Online";
                }
                EduHeader = "EduMainMessage1";
                EduMessage1 = "EduMainMessage2";
                EduMessage2 = "EduMainMessage3";
                EduMessage3 = "EduMainMessage4";
                RaiseAllPropertiesChanged();
            }
        }

        public bool IsMainOnly
        {
            get { return _isMainOnly; }
            set{
                _isMainOnly = value;
                RaisePropertyChanged(() => IsMainOnly);
            }
        }

        public string EduHeader{
            get { return _eduHeader; }
            set{
                _eduHeader = value;
                RaisePropertyChanged(() => EduHeader);
            }
        }

        public string EduMessage1
        {
            get { return _eduMessage1; }
            set
            {
                _eduMessage1 = value;
                RaisePropertyChanged(() => EduMessage1);
            }
        }

        public string EduMessage2
        {
            get { return _eduMessage2; }
            set
            {
                _eduMessage2 = value;
                RaisePropertyChanged(() => EduMessage2);
            }
        }

        public string EduMessage3
        {
            get { return _eduMessage3; }
            set
            {
                _eduMessage3 = value;
                RaisePropertyChanged(() => EduMessage3);
            }
        }

        public string EduHeader1
        {
            get { return _eduHeader1; }
            set
            {
                _eduHeader1 = value;
                RaisePropertyChanged(() => EduHeader1);
            }
        }

        public string BackupMsg
        {
            get { return _backupMsg; }
            set {
                _backupMsg = value;
                RaisePropertyChanged(() => BackupMsg);
            }
        }

        public string FindMoreFriendsMsg
        {
            get { return _findMoreFriendsMsg; }
            set
            {
                _findMoreFriendsMsg = value;
                RaisePropertyChanged(() => FindMoreFriendsMsg);
            }
        }

        /// <summary>
        /// These flags have private setters without change events; views learn of new values only
        /// through the RaiseAllPropertiesChanged calls in the layout setters.
        /// </summary>
        public bool IsNotification { get; private set; }

        public bool IsFindFriends { get; private set; }

        public bool IsMyZalmeto { get; private set; }

        public bool IsSettings { get; private set; }

        MvxCommand _navigateNotificationCommand;
        /// <summary>
        /// Each command is created on first get and then reused, so repeated bindings get the same
        /// instance. This one publishes tab 2, submenu 1 and sends no analytics pageview.
        /// </summary>
        public ICommand NavigateNotificationCommand
        {
            get
            {
                _navigateNotificationCommand = _navigateNotificationCommand
						?? new MvxCommand(() => NavigatePage(2, 1));
                return _navigateNotificationCommand;
            }
        }

        MvxCommand _navigateMyZalmetoCommand;
        public ICommand NavigateMyZalmetoCommand
        {
            get
            {
                _navigateMyZalmetoCommand = _navigateMyZalmetoCommand
						?? new MvxCommand(navigateMyZalmeto);
                return _navigateMyZalmetoCommand;
            }
        }

        private void navigateMyZalmeto()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Home/View-And-Share[Event]");
            NavigatePage(1, 0);
        }

        MvxCommand _navigateSettingsCommand;
        public ICommand NavigateSettingsCommand
        {
            get
            {
                _navigateSettingsCommand = _navigateSettingsCommand
						?? new MvxCommand(navigateSettings);
                return _navigateSettingsCommand;
            }
        }

        private void navigateSettings()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Home/Select-Photo-Locations[Event]");
            NavigatePage(4, 0);
        }

        MvxCommand _navigateOnlineBackupCommand;
        public ICommand NavigateOnlineBackupCommand
        {
            get
            {
                _navigateOnlineBackupCommand = _navigateOnlineBackupCommand
						?? new MvxCommand(navigateOnlineBackup);
                return _navigateOnlineBackupCommand;
            }
        }

        private void navigateOnlineBackup()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Home/Backup-Your-Photos[Event]");
            NavigatePage(3, 0);
        }

        MvxCommand _findFriendsCommand;
        public ICommand FindFriendsCommand
        {
            get
            {
                _findFriendsCommand = _findFriendsCommand
                        ?? new MvxCommand(navigateFindFriends);
                return _findFriendsCommand;
            }
        }

        /// <summary>
        /// Uses the same tab as the notification command but submenu 0 instead of 1.
        /// </summary>
        private void navigateFindFriends()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Home/Find-And-Add-Friends[Event]");
            NavigatePage(2, 0);
        }
        
        /// <summary>
        /// Only the tab and submenu differ between callers; the view model passes itself as sender
        /// and always sets the last argument to true.
        /// </summary>
        private void NavigatePage(int tab,int submenu)
        {
            _messenger.Publish(new SwitchTabMessage(this, tab, submenu,true));
        }
    }
}
