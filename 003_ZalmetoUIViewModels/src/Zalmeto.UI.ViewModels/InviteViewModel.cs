/*
 * Drives an invite-and-friends screen with three tabs: sent pending invites, requests received,
 * and connected friends, each loaded asynchronously from the contact repository. It also lets the
 * user import an address book from a provider, filter out people who are already friends or
 * already invited, and invite contacts one at a time through per-row events. Separately, it sends
 * composed invitations to the invitee list, where the NewContact placeholder is kept as the last
 * entry. Analytics events are fired at most steps. The messenger carries notifications, tab
 * switches, full-view and modal switches, and import-state messages that toggle DataReady.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.DisplayItems;
using Zalmeto.UI.ViewModels.Interfaces;
using NotificationMessage = Zalmeto.Core.Repositories.Messages.NotificationMessage;

namespace Zalmeto.UI.ViewModels
{
    public class InviteViewModel : TradeSelectFriendViewModel, INavigatePage
    {
        /// <summary>
        /// Dialog host used to show the modal finish window after an invite session.
        /// </summary>
        private readonly IUiDialogService _dialogService;
        private ContactService _lastImportSuccessService;
        private readonly IMvxMessenger _messenger;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Kept in a field because the MvvmCross messenger drops a subscription once its token is
        /// garbage collected; without it OnImportState could stop firing.
        /// </summary>
        private MvxSubscriptionToken _tokenMessage;

        public bool _showOtherEmail;
        public bool ShowOtherEmail
        {
            get
            {
                return _showOtherEmail;
            }
            set
            {
                _showOtherEmail = value;
                RaisePropertyChanged(() => ShowOtherEmail);
            }
        }
        private readonly IZalmetoService _zalmetoService;
        private bool _showContactsTutorial;
		private MvxCommand _onLoadedCommand;
        private MvxCommand<ContactService> _importCommand;
        private MvxCommand _cancelImportCommand;
        private MvxCommand _cancelCommand;
        private MvxCommand _sendInviteCommand;
        private MvxCommand<Contact> _removeInviteeCommand;
        /// <summary>
        /// Provider of the most recent successful import. GetVerifiedContacts uses it, and
        /// SendGAForProvider falls back to it when called with ContactProvider.NoList.
        /// </summary>
        private ContactProvider _currentContactProvider;
        private MvxCommand _finishInviteCommand;
        private MvxCommand _importMoreCommand;
        private MvxCommand _hideImportContactCompleteTutorialCommand;
        /// <summary>
        /// Set to true by DoImport when contacts arrive and cleared by
        /// HideImportContactCompleteTutorial; each change is raised manually because the
        /// auto-property does not notify.
        /// </summary>
        public bool NeedShowInviteContactCompleteTutorial { get; set; }

        private InviteStage _stage;
        private MvxCommand<Contact> _selectGroupCommand;
        private MvxCommand _importGmailCommand;
        private MvxCommand _importYahooCommand;
        private MvxCommand _importHotmailCommand;
        private MvxCommand _importFacebookCommand;
        private MvxCommand _showOtherCommand;
        
        public bool _isInviteContactsView;
        public string _otherImage = "Other";
        /// <summary>
        /// Tab indexes used by SelectIndex: 0 is sent pending invites, 1 is received requests, 2 is
        /// friends. Starting at 1 means the first OnLoaded assignment of 1 loads nothing by itself.
        /// </summary>
        private int _tabIndex = 1;
        private ObservableCollection<InviteeContact> _invitedContacts = new ObservableCollection<InviteeContact>();
        private ObservableCollection<DisplayFriends> _myFriends = new ObservableCollection<DisplayFriends>();
        private ObservableCollection<DisplayContactToInvite> _myContactsToInvite = new ObservableCollection<DisplayContactToInvite>();
        private ObservableCollection<DisplayFBContactToInvite> _myFBContactsToInvite = new ObservableCollection<DisplayFBContactToInvite>();
        private ObservableCollection<DisplayReceivedContacts> _requestedContacts = new ObservableCollection<DisplayReceivedContacts>();
        /// <summary>
        /// True means not busy. Import start messages and DoImport set it to false, and it returns
        /// to true when the import finishes or the invite view toggles.
        /// </summary>
        private bool _dataReady = true;
        private MvxCommand _NavigatebackCommand;
        private MvxCommand _navigateMyKoboodleCommand;
        /// <summary>
        /// Set by DoInvite so that the following ProcessCancel skips the Clear event and the switch
        /// to tab 0 skips the Sent-Requests event; SelectIndex resets it once consumed.
        /// </summary>
        private bool isInviteButton = false;
        /// <summary>
        /// Chooses which resource key ImportSuccessMessage returns; ProcessImport sets it from
        /// whether the service had already been imported.
        /// </summary>
        private bool isNewImport = true;

        /// <summary>
        /// Caches all contacts, listens for repository changes, seeds the invitee list with the
        /// NewContact placeholder, subscribes to import state on the main thread and builds the
        /// header view model.
        /// </summary>
        public InviteViewModel(IContactRepository contactRepository, IUiDialogService dialog, IAnalyticsService analysts,
                               IZalmetoService zalmetoService, IMvxMessenger messenger)
            : base(contactRepository, analysts)
        {
            _dialogService = dialog;
            _zalmetoService = zalmetoService;
            _analyticsService = analysts;
            _messenger = messenger;
            _contacts = contactRepository.GetAllContacts(false);
            contactRepository.ContactChanged += OnContactChanged;
            NeedShowInviteContactCompleteTutorial = false;
            _showContactsTutorial = Mvx.Resolve<IConfiguration>().ShowContactsTutorial;
            Stage = InviteStage.Import;
            GroupContacts = new ObservableCollection<GroupContact>();
            NewContact = new NewContact();
            _existContacts = new Collection<Contact>();
            
            MainCaption = "Who do you want to invite from your email contacts?";

            _tokenMessage = messenger.SubscribeOnMainThread<ImportContactMessage>(OnImportState);
            // The placeholder entry stays at the end of Invitees; SelectGroup inserts before it
            // and DoInvite removes it before sending.
            Invitees.Add(NewContact);
            InitializeHeader();
        }

        /// <summary>
        /// The header gets this view model as its Session and has its back, view, backup and share
        /// buttons disabled; RaiseAllPropertiesChanged pushes these initial values to any bound
        /// view.
        /// </summary>
        private void InitializeHeader()
        {
            HeaderViewModel = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            HeaderViewModel.Session = this;
            HeaderViewModel.CanNavigateBack = false;
            HeaderViewModel.HeaderTitle = "ContactStr";
            HeaderViewModel.BackBtnTitle = "BackStr";
            HeaderViewModel.ShowDisableViewBtn = false;
            HeaderViewModel.ShowDisableBackupBtn = false;
            HeaderViewModel.ShowDisableShareBtn = false;
            HeaderViewModel.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Re-reads the cached contact list whenever the repository reports a change. This call
        /// passes true, while the constructor passes false.
        /// </summary>
        private void OnContactChanged(object sender, EventArgs eventArgs)
        {
            _contacts = _contactRepository.GetAllContacts(true);
        }

        /// <summary>
        /// Only ImportState.Start marks the screen busy; every other state marks it ready again.
        /// </summary>
        private void OnImportState(ImportContactMessage message)
        {
            if (message.State == ImportState.Start)
                DataReady = false;
            else
                DataReady = true;
        }

        public ObservableCollection<GroupContact> GroupContacts { get; private set; }
       
        public MyZalmetoHeaderViewModel HeaderViewModel { get; private set; }
      

        public string DisplayName
        {
            get { return "Invite"; }
        }
        private string _mainCaption;
        public string MainCaption
        {
            get { return _mainCaption; }
            set
            {
                _mainCaption = value;
            }
        }

        public string Message { get; set; }

        /// <summary>
        /// Returns a resource key rather than text: "ContactImportedStr" after a first import,
        /// "ContactReImportedStr" when ProcessImport saw the service already imported.
        /// </summary>
        public string ImportSuccessMessage
        {
            get { return isNewImport ? "ContactImportedStr" : "ContactReImportedStr"; }
            set { }
        }
        
        /// <summary>
        /// ShowContacts and ShowInvitees are derived from Stage and are mutually exclusive; the
        /// Stage setter raises both.
        /// </summary>
        public bool ShowContacts
        {
            get { return Stage == InviteStage.Import; }
        }

        public string OtherImage
        {
            get { return _otherImage; }
            set
            {
                if (value != OtherImage)
                {
                    _otherImage = value;
                    RaisePropertyChanged(() => OtherImage);
                }
            }
        }

        public string ProviderImage
        {
            get;
            private set;
        }

        public bool ShowInvitees
        {
            get { return Stage == InviteStage.Invite; }
        }

        public bool ShowHeader { get; set; }

        /// <summary>
        /// Writes the new value through to IConfiguration so it persists beyond this view model,
        /// and only when it actually changes.
        /// </summary>
        public bool ShowContactsTutorial
        {
            get
            {
                return _showContactsTutorial;
            }
            set
            {
                if (value == _showContactsTutorial) return;
                _showContactsTutorial = value;
                var c = Mvx.Resolve<IConfiguration>();
                c.ShowContactsTutorial = value;
                RaisePropertyChanged(() => ShowContactsTutorial);
            }
        }

        public ObservableCollection<InviteeContact> InvitedContacts
        {
            get
            {
                return _invitedContacts;
            }
        }

        public ObservableCollection<DisplayFriends> MyFriends
        {
            get
            {
                return _myFriends;
            }
        }

        public ObservableCollection<DisplayContactToInvite> MyContactsToInvite
        {
            get
            {
                return _myContactsToInvite;
            }
        }

        public ObservableCollection<DisplayFBContactToInvite> MyFBContactsToInvite
        {
            get
            {
                return _myFBContactsToInvite;
            }
        }

        public ObservableCollection<DisplayReceivedContacts> RequestedContacts
        {
            get
            {
                return _requestedContacts;
            }
        }

        /// <summary>
        /// Picks the analytics event for how a name was entered. With suggestions present, a click
        /// and a typed entry log different events. With an empty suggestion list and non-empty
        /// input, it logs a new-name event. With empty input, or with Suggestions null, nothing is
        /// logged.
        /// </summary>
        public override void fireGA(bool mouseClick)
        {
            if (Suggestions != null && Suggestions.Any())
            {
                if (mouseClick)
                {
                    _analyticsService.FirePageAction("Invite/Click-Name-To-Invite[Event]");
                }
                else
                {
                    _analyticsService.FirePageAction("Invite/Enter-Existing-Name-To-Invit[Event]");
                }
            }
            else
            {
                if (String.IsNullOrEmpty(_inputString))
                {
                    //do nothing
                }
                else if (Suggestions != null && !Suggestions.Any())
                {
                    //Enter Name if not in Suggestions
                    _analyticsService.FirePageAction("Invite/Enter-Name-To-Invite[Event]");
                }
            }
        }


        /// <summary>
        /// Commands are created lazily on first access and the same instance is returned
        /// afterwards, so bindings keep one command object.
        /// </summary>
        public ICommand OnLoadedCommand
        {
            get
            {
				_onLoadedCommand = _onLoadedCommand ?? new MvxCommand(OnLoaded);
				return _onLoadedCommand;
            }
        }

        /// <summary>
        /// NoInvitee, NoRecivedRequest and NoMyFriends are computed from collection counts and do
        /// not notify on their own; the loaders raise them after refilling.
        /// </summary>
        public bool NoInvitee
        {
			get
            {
                return InvitedContacts.Count == 0;
            }
        }

        public bool NoRecivedRequest
        {
			get
            {
                return RequestedContacts.Count == 0;
            }
        }

        public bool NoMyFriends
        {
            get
            {
                return MyFriends.Count == 0;
            }
        }

        /// <summary>
        /// Switching tabs triggers a reload of that tab's data plus page analytics. Indexes outside
        /// 0–2 are stored but load nothing. The change notification is raised even when the value
        /// is unchanged.
        /// </summary>
        public int SelectIndex
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                // Leaving the received tab (index 1) first persists responded or expired request
                // states, so they are saved before another tab's data is loaded.
                if (_tabIndex != value)
                {
                    //Save the requests when switch way from Received tab
                    if (_tabIndex == 1)
                        SaveRequests();
                    _tabIndex = value;
                    // When DoInvite caused the switch, the click event is suppressed and the flag
                    // is cleared; the page event still fires.
                    if (_tabIndex == 0)
                    {
                        //Sent Pending - Requests to Connect tab
                        
                        //if not from the Invite button click
                        if (!isInviteButton)
                        {
                            _analyticsService.FirePageAction("Sent-Requests[Event]");
                        }
                        else { isInviteButton = false; }
                        LoadSentPendingFriends();
                        _analyticsService.FirePageAction("Sent-Requests[Page]");
                    }
                    else if (_tabIndex == 1)
                    {
                        //Requests For You tab
                        _analyticsService.FirePageAction("Received-Requests[Event]");
                        LoadRequestsForYou();
                        _analyticsService.FirePageAction("Received-Requests[Page]");
                    }
                    else if (_tabIndex == 2)
                    {
                        //My Friends Tab
                        _analyticsService.FirePageAction("My-Friends[Event]");
                        LoadFriends();
                        _analyticsService.FirePageAction("My-Friends[Page]");
                    }                    
                }
                RaisePropertyChanged(() => SelectIndex);
            }
        }

        /// <summary>
        /// Persists only requests whose state is Responded or Expired; pending ones are left
        /// untouched.
        /// </summary>
        private void SaveRequests()
        {
            // The matching items are copied into a list first, so the loop does not enumerate
            // RequestedContacts itself while SaveRequestStatus runs.
            List<DisplayReceivedContacts> list = new List<DisplayReceivedContacts>(from x in RequestedContacts
                                                                                   where x.State == InviteContactStatus.Responded
                                                                                   || x.State == InviteContactStatus.Expired
                                                                                   select x);
            foreach (DisplayReceivedContacts contact in list)
            {
                contact.SaveRequestStatus();
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The collection is cleared only after the fetch
        /// completes, then refilled with contacts in the Invited state, newest invite first.
        /// </summary>
        private async void LoadSentPendingFriends()
        {            
            var invitedFriends = await _contactRepository.FetchAllInvitedContactsAsync();
            InvitedContacts.Clear();
            foreach (var c in
                from c in invitedFriends
                orderby c.InviteDateTime descending
                where c.State == InviteeState.Invited
                select c)
            {
                InvitedContacts.Add(c);
            }
            // Clear and Add notify the collection, but NoInvitee is derived, so it is raised
            // explicitly.
            RaisePropertyChanged(() => NoInvitee);
        }

        /// <summary>
        /// Rebuilds the received tab, sorted by contact name ascending. Each received invite is
        /// mapped to a display item carrying its name, status, contact info as Email, and identity
        /// type.
        /// </summary>
        private async void LoadRequestsForYou()
        {            
            //Request Tab
            var receivedInvites = await _contactRepository.FetchReceivedInvitesAsync();
            RequestedContacts.Clear();        
            foreach (var c in from c in receivedInvites orderby c.contactName ascending select c)
            {
                RequestedContacts.Add(new DisplayReceivedContacts { Name = c.contactName, State = c.status, Email = c.contactInfo, InviteType = c.identityType });
            }
            RaisePropertyChanged(() => RequestedContacts);
            RaisePropertyChanged(() => NoRecivedRequest);
        }

        public bool DataReady
        {
            get
            {
                return _dataReady;
            }
            set
            {
                if (_dataReady != value)
                {
                    _dataReady = value;
                    RaisePropertyChanged(() => DataReady);
                }
            }
        }

        /// <summary>
        /// Fills the friends tab sorted by name. Each DisplayFriends keeps the full contact, whose
        /// Email and FacebookId are later used to exclude existing friends from imports.
        /// </summary>
        private async void LoadFriends()
        {
			var connected = await _contactRepository.FetchAllConnectedUsersAsync();
            MyFriends.Clear();
            foreach (var c in from c in connected orderby c.Name select c)
            {
                MyFriends.Add(new DisplayFriends { Name = c.Name, MyContact = c});
            }
            RaisePropertyChanged(() => MyFriends);
            RaisePropertyChanged(() => NoMyFriends);
        }

        /// <summary>
        /// Starts all three tab loads without awaiting them, so they run concurrently and each
        /// clears and refills only its own collection. It also leaves the invite-contacts view and
        /// clears the busy state.
        /// </summary>
        public void Refresh()
        {
            DataReady = true;
            IsInviteContactsView = false;
            LoadSentPendingFriends();
            LoadFriends();
            LoadRequestsForYou();
        }

        /// <summary>
        /// Saves pending request states, selects the received tab, then reloads every tab. Because
        /// SelectIndex=1 is a no-op when already on tab 1, Refresh is what guarantees the data is
        /// loaded.
        /// </summary>
        public void OnLoaded()
        {
            SaveRequests();
			SelectIndex = 1;
            Refresh();
        }

        public ICommand ImportCommand
        {
            get
            {
                _importCommand = _importCommand ?? new MvxCommand<ContactService>(ProcessImport);
                return _importCommand;
            }
        }

        public ICommand CancelImportCommand
        {
            get
            {
                _cancelImportCommand = _cancelImportCommand ?? new MvxCommand(DoCancelImport);
                return _cancelImportCommand;
            }
        }
      
        /// <summary>
        /// Moves to the Invite stage, which also enables the header's back button through the Stage
        /// setter.
        /// </summary>
        private void DoCancelImport()
        {
            ShowHeader = true;
            Stage = InviteStage.Invite;
        }

        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(ProcessCancel);
                return _cancelCommand;
            }
        }

        public ICommand SendInviteCommand
        {
            get
            {
                _sendInviteCommand = _sendInviteCommand ?? new MvxCommand(DoInvite);
                return _sendInviteCommand;
            }
        }

        public ICommand RemoveInviteeCommand
        {
            get
            {
                _removeInviteeCommand = _removeInviteeCommand ?? new MvxCommand<Contact>(RemoveInvitee);
                return _removeInviteeCommand;
            }
        }

        /// <summary>
        /// Logs the removal and drops the contact from Invitees. If the contact is not in the list,
        /// Remove simply returns false.
        /// </summary>
        private void RemoveInvitee(Contact contact)
        {
            _analyticsService.FirePageAction("Invite/Click-X-To-Remove[Event]");
            Invitees.Remove(contact);
        }

        /// <summary>
        /// Sends the composed invitations. The placeholder is removed first so only real invitees
        /// are sent, the message defaults to empty, and newly stored invites that are not Pending
        /// are put at the top of the sent list. The UI is then reset and switched to the sent tab.
        /// </summary>
        private async void DoInvite()
        {
            _analyticsService.FirePageAction("Invite/Invite[Event]");
            Invitees.Remove(NewContact);
            // With only the placeholder present the count is 0, so nothing is sent, but the list
            // is still reset and tab 0 selected.
            if (Invitees.Count > 0)
            {
                if (String.IsNullOrEmpty(Message)) Message = string.Empty;
                bool success = await _zalmetoService.SendInvite(Invitees, Message);

                // The repository records the invitees and returns their stored entries regardless
                // of whether SendInvite reported success.
                ICollection<InviteeContact> newInvittedContacts =
                    await _contactRepository.AddContactsToInvitedContactsAsync(Invitees);
                
                foreach (var c in newInvittedContacts)
                {
                    // Inserting at index 0 keeps the newest-first order that
                    // LoadSentPendingFriends uses.
                    if(c.State != InviteeState.Pending)
                        _invitedContacts.Insert(0,c);
                }

                isInviteButton = true;

                // The success notification carries the invitee count as text, for example "3" for
                // three invitees.
                if (Invitees.Count > 0 && success)
                    _messenger.Publish(new Zalmeto.Core.Repositories.Messages.NotificationMessage(this, NotificationTypeEnum.Success, NotificationState.Start, "InviteSuceess", Invitees.Count.ToString()));
            }
            // ProcessCancel clears Invitees and re-adds the placeholder, so the composer is empty
            // again after sending.
            ProcessCancel();
            SelectIndex = 0;
            RaisePropertyChanged(() => NoInvitee);
        }

		/// <summary>
		/// Event handler attached to Facebook rows. It resends a Facebook invite and, on success,
		/// logs a reminder event split by whether the contact is already on Zalmeto, shows a
		/// notification and allows finishing. Non-Facebook contacts are ignored.
		/// </summary>
		protected void RemindFBInvite(object sender, DisplayContactToInvite.InviteEventArgs e)
        {
            if (e.ContactToInvite.Type == ContactType.Facebook)
            {
                
                bool fbResult = _contactRepository.SendFBInvite(e.ContactToInvite);
                if (fbResult)
                {
                    if (e.ContactToInvite.IsOnZalmeto)
                        SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-", "/Invite-Contacts/Reminder-Existing[Event]", ContactProvider.NoList);
                    else
                        SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-", "/Invite-Contacts/Reminder-Non-Existing[Event]", ContactProvider.NoList);
                    _messenger.Publish(new Zalmeto.Core.Repositories.Messages.NotificationMessage(this, NotificationTypeEnum.Success, NotificationState.Start, "InviteResendSuceess", e.ContactToInvite.Name));
                    CanFinishInvite = true;
                    RaisePropertyChanged(() => CanFinishInvite);
                }
            }
            
        }

		/// <summary>
		/// Event handler attached to every imported-contact row. Facebook contacts first go through
		/// the Facebook invite; any other type skips that step with fbResult left true. The service
		/// invite is then sent and awaited synchronously with Wait.
		/// </summary>
		protected void InviteOne(object sender, DisplayContactToInvite.InviteEventArgs e)
        {
            bool fbResult = true;
            if (e.ContactToInvite.Type == ContactType.Facebook)
            {
                fbResult = _contactRepository.SendFBInvite(e.ContactToInvite);
            }

            if (fbResult)
            {
                // The invite is sent with an empty message, as a single-item list.
                var task = _zalmetoService.SendInvite(new List<Contact> { e.ContactToInvite }, string.Empty);
				task.Wait();
                if (task.Result)
                {
                    _messenger.Publish(new Zalmeto.Core.Repositories.Messages.NotificationMessage(this, NotificationTypeEnum.Success, NotificationState.Start, "InviteSuceessName", e.ContactToInvite.Name));
                    // Setting IsInvited on the event args reports the result back to the row that
                    // raised the event.
                    e.IsInvited = task.Result;
                    if (e.ContactToInvite.IsOnZalmeto)
                        SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-", "/Invite-Contacts/Invite-Existing[Event]", ContactProvider.NoList);
                    else
                        SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-", "/Invite-Contacts/Invite-Non-Existing[Event]", ContactProvider.NoList);
                }
                // Finishing is enabled whenever the Facebook step passed, even if the service send
                // returned false.
                CanFinishInvite = true;
                RaisePropertyChanged(() => CanFinishInvite);
            }
        }

        /// <summary>
        /// Resets the composer: clears the typed name, empties Invitees and restores the
        /// placeholder as the only entry. The Clear event is logged only when the reset was not
        /// triggered by DoInvite.
        /// </summary>
        private void ProcessCancel()
        {
            if (!isInviteButton) _analyticsService.FirePageAction("Invite/Clear[Event]");
            NewContactName = "";
            Invitees.Clear();
            Invitees.Add(NewContact);
        }

        /// <summary>
        /// Records whether this is a re-import before running it. Afterwards, the service is
        /// remembered if it was already imported or DoImport just marked it imported.
        /// </summary>
        private void ProcessImport(ContactService service)
        {
            if (service.IsImported)
            {
                isNewImport = false;
            }
            else
            {
                isNewImport = true;
            }
            DoImport(service);
            if (service.IsImported)
            {
                _lastImportSuccessService = service;
            }
        }

        /// <summary>
        /// Runs one provider import. It logs the start, sets provider-specific image and text keys,
        /// imports synchronously, and builds the Facebook or the regular invite list. An empty or
        /// null import leaves the lists and IsImported unchanged.
        /// </summary>
        private void DoImport(ContactService service)
        {
            string providerName = Zalmeto.Core.Models.ProviderName.GetProviderNameFromEnum(service.Provider);
            if (!String.IsNullOrEmpty(providerName))
                ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Find-Friends/Import-" + providerName + "/Initiated[Event]");
            // Keys are built from the enum name, e.g. a provider named Google gives
            // "GoogleInviteImg" and "GoogleInviteStr".
            ProviderImage = service.Provider.ToString() + "InviteImg"; ProviderName = service.Provider.ToString() + "InviteStr";
            DataReady = false;
            ICollection<Contact> contactCollection = _contactRepository.ImportContactsByType(service.Provider);
            if (contactCollection != null && contactCollection.Count > 0)
            {
                DataReady = false;
                var c = Mvx.Resolve<IConfiguration>();
                // The persisted tutorial flag is written straight to configuration here, not
                // through the ShowContactsTutorial property.
                c.ShowContactsTutorial = false;
                NeedShowInviteContactCompleteTutorial = true;
                RaisePropertyChanged(() => NeedShowInviteContactCompleteTutorial);
                // Stored before list generation because GetVerifiedContacts and the default
                // SendGAForProvider calls read it.
                _currentContactProvider = service.Provider;
                if (service.Provider == ContactProvider.Facebook)
                    GenerateFBContactsToInvite(contactCollection);
                else
                    GenerateContactsToInvite(contactCollection);
                // Marked imported only after contacts arrived, which ProcessImport then reads to
                // remember the service.
                service.IsImported = true;
            }
            // Reached in both branches, so the busy state is cleared even when nothing was
            // imported.
            DataReady = true;
        }

        public ICommand FinishInviteCommand
        {
            get
            {
                _finishInviteCommand = _finishInviteCommand ?? new MvxCommand(FinishInvite);
                return _finishInviteCommand;
            }
        }
        
        /// <summary>
        /// Closes the invite view, selects the sent tab and reloads data, then shows the finish
        /// dialog. The modal-message pair is published before and after the dialog so other views
        /// can react while it is open.
        /// </summary>
        private void FinishInvite()
        {
            IsInviteContactsView = false;
            SelectIndex = 0;
            Refresh();
            SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-","/Invite-Contacts/Finish-Inviting[Event]", ContactProvider.NoList);
            _messenger.Publish(new SwitchtoModalMessage(this, true));
            ShowImportContactsFinishWindow(IsFacebook);
            _messenger.Publish(new SwitchtoModalMessage(this, false));
			RaiseAllPropertiesChanged();
        }

        public ICommand ImportMoreCommand
        {
            get
            {
                _importMoreCommand = _importMoreCommand ?? new MvxCommand(DoImportMore);
                return _importMoreCommand;
            }
        }
      
        private void DoImportMore()
        {
            Stage = InviteStage.Import;
        }

        public ICommand HideImportContactCompleteTutorialCommand
        {
            get
            {
                _hideImportContactCompleteTutorialCommand = _hideImportContactCompleteTutorialCommand ?? new MvxCommand(HideImportContactCompleteTutorial);
                return _hideImportContactCompleteTutorialCommand;
            }
        }

        private void HideImportContactCompleteTutorial()
        {
            NeedShowInviteContactCompleteTutorial = false;
            RaisePropertyChanged(()=> NeedShowInviteContactCompleteTutorial);
            

        }

        /// <summary>
        /// Only a real change updates the header: the back button is enabled in the Invite stage
        /// and disabled otherwise, and ShowInvitees and ShowContacts are re-raised with Stage.
        /// </summary>
        public InviteStage Stage
        {
            get
            {
                return _stage;
            }
            set
            {
                if (value != _stage)
                {
                    _stage = value;
                    if(Stage==InviteStage.Invite)
                        HeaderViewModel.CanNavigateBack = true;
                    else
                        HeaderViewModel.CanNavigateBack = false;
                    RaisePropertyChanged(() => Stage);                    
                    RaisePropertyChanged(() => ShowInvitees);
                    RaisePropertyChanged(() => ShowContacts);
                }
            }
        }

        private readonly ObservableCollection<Contact> _contactsOnZalmeto = new ObservableCollection<Contact>();
        public ObservableCollection<Contact> ContactsOnZalmeto
        {
            get { return _contactsOnZalmeto; }
        }
        private readonly ObservableCollection<Contact> _contactsShareBefore = new ObservableCollection<Contact>();
        public ObservableCollection<Contact> ContactsShareBefore
        {
            get { return _contactsShareBefore; }
        }
        private readonly ObservableCollection<Contact> _contactsOther = new ObservableCollection<Contact>();
        public ObservableCollection<Contact> ContactOther
        {
            get { return _contactsOther; }
        }

        private readonly ObservableCollection<Contact> _contactsToBeInvited = new ObservableCollection<Contact>();

        public ObservableCollection<Contact> ContactsToBeInvited
        {
            get { return _contactsToBeInvited; }
        }

        private readonly ObservableCollection<Connection> _connections = new ObservableCollection<Connection>();

        public ObservableCollection<Connection> Connections
        {
            get { return _connections; }
        }

        /// <summary>
        /// Returns to the Import stage, which disables the header back button.
        /// </summary>
        public void Back()
        {
            Stage = InviteStage.Import;
        }

        public ICommand SelectGroupCommand
        {
            get
            {
                _selectGroupCommand = _selectGroupCommand ?? new MvxCommand<Contact>(SelectGroup);
                return _selectGroupCommand;
            }
        }

        /// <summary>
        /// Inserts just before the last entry so the NewContact placeholder stays at the end; this
        /// assumes the placeholder is present, since an empty list would give index -1.
        /// </summary>
        private void SelectGroup(Contact contact)
        {
            Invitees.Insert(Invitees.Count - 1, contact);
            SetSubmit();
        }

        public ICommand ImportGmailCommand
        {
            get
            {
                // Each execution builds a new ContactService and calls DoImport directly,
                // bypassing ProcessImport, so isNewImport and the remembered service are not
                // updated here.
                _importGmailCommand = _importGmailCommand ?? new MvxCommand(()=>DoImport(new ContactService(ContactProvider.Google, "Gmail", null, false)));
                return _importGmailCommand;
            }
        }


        public ICommand ImportYahooCommand
        {
            get
            {
                _importYahooCommand = _importYahooCommand ?? new MvxCommand(()=>DoImport(new ContactService(ContactProvider.Yahoo, "Yahoo", null, false)));
                return _importYahooCommand;
            }
        }


        public ICommand ImportHotmailCommand
        {
            get
            {
                _importHotmailCommand = _importHotmailCommand ?? new MvxCommand(()=>DoImport(new ContactService(ContactProvider.MSN, "Hotmail", null, false)));
                return _importHotmailCommand;
            }
        }


        public ICommand ImportFacebookCommand
        {
            get
            {
                _importFacebookCommand = _importFacebookCommand ?? new MvxCommand(()=>DoImport(new ContactService(ContactProvider.Facebook, "Facebook", null, false)));
                return _importFacebookCommand;
            }
        }


        public ICommand ShowOtherCommand
        {
            get
            {
                _showOtherCommand = _showOtherCommand ?? new MvxCommand(ShowOther);
                return _showOtherCommand;
            }
        }
        
        /// <summary>
        /// Reveals the extra email option and logs the Other event.
        /// </summary>
        private void ShowOther()
        {
            ShowOtherEmail = true;
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Find-Friends/Other[Event]");
        }

        /// <summary>
        /// Builds the Facebook invite list. It drops contacts whose UserId matches a friend's
        /// FacebookId, verifies the rest, and sorts on-Zalmeto contacts first and then by name.
        /// Rows for people already in InvitedContacts are marked as invited. If verification yields
        /// nothing, the cleared list stays empty and the view is not opened.
        /// </summary>
        private void GenerateFBContactsToInvite(ICollection<Contact> contacts)
        {
            if(contacts.Count>0)
            {   
                MyFBContactsToInvite.Clear();
                IEnumerable<Contact> newContacts = contacts.Where(c=>!(from o in MyFriends select o.MyContact.FacebookId).Contains(c.UserId));
                ICollection<Contact> verifiedContacts = _contactRepository.GetVerifiedContacts(newContacts, _currentContactProvider);
                if(verifiedContacts !=null && verifiedContacts.Count>0)
                {
                    foreach (var omc in from c in verifiedContacts orderby c.IsOnZalmeto descending, c.Name select c)
                    {
                        ICollection<string> tagedPhotos = _contactRepository.GetTagPhotos(omc);
                        DisplayFBContactToInvite miniContact = new DisplayFBContactToInvite() { MyContact = omc };
                        var invitee = InvitedContacts.Where(ic => ic.UserId == omc.UserId).FirstOrDefault();
                        if(invitee!= null ) miniContact.IsInvited = true;
                        // Both handlers are attached per row, so invites and reminders come back
                        // through InviteOne and RemindFBInvite.
                        miniContact.OnInvite += InviteOne;
                        miniContact.OnSendReminder += RemindFBInvite;
                        miniContact.AddTagedPhotos(tagedPhotos);
                        MyFBContactsToInvite.Add(miniContact);
                    }
                    IsFacebook = true;
                    // Finishing stays disabled until at least one invite or reminder succeeds.
                    CanFinishInvite = false;
                    TotalContactToInvite = MyFBContactsToInvite.Count.ToString();
                    RaiseAllPropertiesChanged();
                    // Set last so the full-view switch message is published after the list and
                    // counts are ready.
                    IsInviteContactsView = true;
                }
            }
        }

        /// <summary>
        /// Regular providers are matched by email. For example, imported a@x and b@x with friend
        /// a@x and no sent invites leaves only b@x. IsFacebook is cleared before verification even
        /// when nothing is shown.
        /// </summary>
        void GenerateContactsToInvite(ICollection<Contact> contacts)
        {
            var newContacts = contacts.Where(c => !(from o in MyFriends select o.MyContact.Email).Contains(c.Email) && !(from o in InvitedContacts select o.Email).Contains(c.Email));
            IsFacebook = false;
            var verifiedContacts = _contactRepository.GetVerifiedContacts(newContacts, _currentContactProvider);
            if(verifiedContacts !=null && verifiedContacts.Count>0)
            {
                OpenInvitePersonsView(verifiedContacts);
            }            
        }

        /// <summary>
        /// Builds the non-Facebook invite rows with the same ordering as the Facebook list but only
        /// the invite handler, then opens the full invite view and logs the page for the current
        /// provider.
        /// </summary>
        private void OpenInvitePersonsView(ICollection<Contact> contacts)
        {
            MyContactsToInvite.Clear();
            foreach (var omc in from c in contacts orderby c.IsOnZalmeto descending, c.Name select c)
            {
                var miniContact = new DisplayContactToInvite { MyContact = omc };
                miniContact.OnInvite += InviteOne;
                MyContactsToInvite.Add(miniContact);
            }
            CanFinishInvite = false;
            TotalContactToInvite = MyContactsToInvite.Count.ToString();
            RaiseAllPropertiesChanged();
            IsInviteContactsView = true;
            SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-", "/Invite-Contacts[Page]");
        }

        /// <summary>
        /// Shows the finish window as a fixed-size borderless modal, then acts on how it was
        /// closed. Backup goes to tab 3 and share goes to tab 1, with an analytics event for each.
        /// The Facebook option starts a Facebook import. Any other close type does nothing.
        /// </summary>
        private bool ShowImportContactsFinishWindow(bool bFackbook)
        {
            var viewModel = Mvx.Resolve<InviteContactsFinishViewModel>();
            viewModel.IsFacebook = bFackbook;
            var request = new UiDialogServiceRequest(viewModel)
            {
                HasBorder = false,
                CanResize = false,
                Title = "",
                Width = 730,
                Height = 570
            };

            var dialogResult = _dialogService.ShowDialog(request);
            switch (viewModel.CloseType)
            {
                case InviteContactsFinishViewModel.EnCloseType.GoToBackup:
                    ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Home/Backup-Your-Photos[Event]");
                    NavigatePage(3, 0); break;
                case InviteContactsFinishViewModel.EnCloseType.GoToShare:
                    ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Home/View-And-Share[Event]");
                    NavigatePage(1, 0);break;
                case InviteContactsFinishViewModel.EnCloseType.GoToFaceBookImport:
                    DoImport(new ContactService(ContactProvider.Facebook, "Facebook", null, false)); 
                    break;
            }
            // True only when the dialog returned true; a false or null result gives false.
            return dialogResult.HasValue && dialogResult.Value;
        }

        public string TotalContactToInvite
        {
            get;
            private set;
        }

        public string ProviderName
        {
            get;
            private set;
        }

        public bool CanFinishInvite
        {
            get;
            private set;
        }

        public bool IsFacebook
        {
            get;
            private set;
        }

        /// <summary>
        /// A change clears the busy state and publishes SwitchFullViewMessage with the new value,
        /// so the shell can enter or leave full view; repeated equal assignments publish nothing.
        /// </summary>
        public bool IsInviteContactsView
        {
            get
            {
                return _isInviteContactsView;
            }
            set
            {
                if (value == _isInviteContactsView) return;
                _isInviteContactsView = value;
                DataReady = true;
                _messenger.Publish(new SwitchFullViewMessage(this, _isInviteContactsView));
                RaisePropertyChanged(() => IsInviteContactsView);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                // Leaves the invite view, reloads the tabs and logs the back event for the current
                // provider.
                _NavigatebackCommand = _NavigatebackCommand ?? new MvxCommand(() => { IsInviteContactsView = false; Refresh(); SendGAForProvider("[Desktop-PC]/Give-N-Get/Find-Friends/Import-","/Invite-Contacts/Back[Event]", ContactProvider.NoList); });
                return _NavigatebackCommand;
            }
        }
        
    
        public ICommand NavigateMyZalmetoCommand
        {
            get
            {
                _navigateMyKoboodleCommand = _navigateMyKoboodleCommand ?? new MvxCommand(navigateMyZalmeto);
                return _navigateMyKoboodleCommand;
            }
        }

        private void navigateMyZalmeto()
        {
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Home/View-And-Share[Event]");
            NavigatePage(1, 0);
        }

        /// <summary>
        /// Asks the shell to switch to the given tab and submenu, e.g. (1, 0) for share and (3, 0)
        /// for backup.
        /// </summary>
        private void NavigatePage(int tab, int submenu)
        {
            _messenger.Publish(new SwitchTabMessage(this, tab, submenu, true));
        }
        
        /// <summary>
        /// Builds the analytics path as url + provider name + pageAction. For example, with name P
        /// the path is url + P + pageAction. Nothing is sent when the provider has no name.
        /// </summary>
        void SendGAForProvider(string url, string pageAction, ContactProvider contactProvider = ContactProvider.NoList)
        {
            string providerName = string.Empty;
            // NoList, the default, means "use the provider of the last import" rather than a
            // literal provider.
            if (contactProvider == ContactProvider.NoList)
                providerName = Zalmeto.Core.Models.ProviderName.GetProviderNameFromEnum(_currentContactProvider);
            else
                providerName = Zalmeto.Core.Models.ProviderName.GetProviderNameFromEnum(contactProvider);
            if (!string.IsNullOrEmpty(providerName))
                ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest(url + providerName + pageAction);
        }
    }
}
