/*
 * Keeps a cached, locally stored contact list and a cached list of invited contacts, and merges
 * data into them from messenger messages, the import and Facebook services and the remote service.
 * The constructor subscribes to three messages; a SystemInitiateMessage starts a timer that polls
 * received friend invites and re-arms itself after each run. The message handlers read _contacts,
 * so GetAllContacts must have loaded it first. The friend-request count is written by the poll and
 * by the background task methods, and changes are announced through the messenger. ContactChanged
 * is raised with null arguments after contacts are saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Utility;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Validator;
using Zalmeto.Core.Repositories.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.FacebookService;
using Group = Zalmeto.Core.Plugins.ZalmetoServiceCore.Group;

namespace Zalmeto.Core.Repositories
{
    public class ContactRepository : IContactRepository
    {
        private readonly ILocalDB _localDb;
        private readonly IImportContactService _importContactService;
        private readonly IZalmetoService _zalmetoService;
        private readonly IFacebookService _facebookService;


        /// <summary>
        /// Default poll delay in milliseconds: 600000 ms is 10 minutes between friend-request
        /// checks.
        /// </summary>
        private const int _pollInterval = 600000;
        private readonly ILogger _logger;
        /// <summary>
        /// The tokens are kept as fields because the MvvmCross messenger drops a subscription once
        /// its token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenListPeople;
        private readonly MvxSubscriptionToken _tokenTradeContacts;
        private readonly MvxSubscriptionToken _tokenInit;
        private readonly IConfiguration _config;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Treats two invitees as equal when their Email matches, so Except in
        /// AddContactsToInvitedContacts filters by address only.
        /// </summary>
        private InviteeContactComparer _inviteeContactComparer = new InviteeContactComparer();
        /// <summary>
        /// Lower bound for the "new invites" query; it starts at MinValue and moves forward only
        /// when that query returns something.
        /// </summary>
        private DateTime _lastRefreshTime;
        public event EventHandler ContactChanged;
        private ICollection<Contact> _contacts;
        private ICollection<InviteeContact> _invitedContacts;
        private ZalmetoTimer _pollTimer;
        /// <summary>
        /// Last known number of pending received invites; the poll and the accept and ignore tasks
        /// update it from different threads.
        /// </summary>
        private int _newFriendRequestCount = 0;
        /// <summary>
        /// Time of the last completed poll, mirrored into configuration by the
        /// NewFriendRequestTimeStamp setter.
        /// </summary>
        private DateTime _NewFriendRequestTimeStamp;

        public ContactRepository(ILocalDB db, IImportContactService import, IZalmetoService zalmeto, ILogger logger, IMvxMessenger messenger, IConfiguration config, IFacebookService facebookService)
        {
            _localDb = db;
            _importContactService = import;
            _zalmetoService = zalmeto;
            _facebookService = facebookService;

            _logger = logger;
            _config = config;
            _messenger = messenger;

            _tokenInit = messenger.Subscribe<SystemInitiateMessage>(OnSystemInitiate);
            _tokenListPeople = messenger.Subscribe<GetAllPeopleClusterRawMessage>(OnGetAllPeopleClusterMessage);
            _tokenTradeContacts = messenger.Subscribe<AllTradeContactsMessage>(OnAllTradeContactsMessage);
            _lastRefreshTime = DateTime.MinValue;


        }

        /// <summary>
        /// The first poll runs 5000 ms after system start instead of waiting the full 10-minute
        /// interval.
        /// </summary>
        void OnSystemInitiate(SystemInitiateMessage obj)
        {
            SetPoll(5000);

        }
        /// <summary>
        /// Adds each incoming contact whose Email matches no cached contact, then saves the whole
        /// cache once if anything was added.
        /// </summary>
        void OnAllTradeContactsMessage(AllTradeContactsMessage message)
        {
            bool dirty = false; // is there any update?
            // The Where is lazy, so each check sees contacts added earlier in the loop: a message
            // that holds a@x twice with an empty cache adds only the first.
            var uniqueRawContacts = message.Contacts.Where(contact => _contacts.All(c => c.Email != contact.Email));
            foreach (var contact in uniqueRawContacts)
            {
                _contacts.Add(contact);
                dirty = true;
            }

            if (dirty)
            {
                _localDb.SaveContacts(_contacts);
                if (ContactChanged != null)
                    ContactChanged(this, null);
            }
        }
        /// <summary>
        /// Same merge as OnAllTradeContactsMessage, but builds each Contact from the cluster's
        /// email, fullname and uid.
        /// </summary>
        void OnGetAllPeopleClusterMessage(GetAllPeopleClusterRawMessage message)
        {
            bool dirty = false; // is there any update?
            var uniqueRawContacts = message.Clusters.Where(friend => _contacts.All(c => c.Email != friend.email));
            foreach (var friend in uniqueRawContacts)
            {
                _contacts.Add(new Contact() { Email = friend.email, Name = friend.fullname, UserId = friend.uid });
                dirty = true;
            }

            if (dirty)
            {
                _localDb.SaveContacts(_contacts);
                if (ContactChanged != null)
                    ContactChanged(this, null);
            }
        }

        /// <summary>
        /// Facebook friends come from the Facebook service and every other provider from the import
        /// service; the list is returned right away while saving continues in the background.
        /// </summary>
        public ICollection<Contact> ImportContactsByType(ContactProvider provider)
        {
            ICollection<Contact> contacts;
            switch (provider)
            {
                case ContactProvider.Facebook:
                    contacts = _facebookService.GetFriendsList();
                    break;
                default:
                    contacts = _importContactService.GetFriendsListByContactProvider(provider);
                    break;
            }
            SaveImportedContacts(contacts, provider);
            _logger.Info("ImportContactsByType is finished");
            return contacts;
        }

        /// <summary>
        /// Saving runs on a task that is not awaited, so ContactChanged may fire on a background
        /// thread after the caller has moved on. A null or empty list is neither saved nor recorded
        /// as imported.
        /// </summary>
        private void SaveImportedContacts(ICollection<Contact> contacts, ContactProvider provider)
        {
            var task = Task.Factory.StartNew(() =>
            {
                if (contacts != null && contacts.Count > 0)
                {
                    _localDb.SaveContacts(contacts);
                    _localDb.SaveImportedContactProvider(new ImportedContactProvider() { Provider = provider, IsImported = true });
                    if (ContactChanged != null)
                        ContactChanged(this, null);
                }
            });
        }

        public void SaveContact2DB(Contact contact)
        {
            _localDb.SaveContacts(new Collection<Contact> { contact });
            if (ContactChanged != null)
                ContactChanged(this, null);
        }

        /// <summary>
        /// Returns the cached collection; the database is read only on the first call or when
        /// refresh is true, and the same instance is returned to every caller.
        /// </summary>
        public ICollection<Contact> GetAllContacts(bool refresh = false)
        {
            _logger.Info("Start to GetAllContacts");
            if (_contacts == null || refresh)
                _contacts = _localDb.FetchAllContacts();

            return _contacts;
        }

        public ICollection<Contact> GetContactsByType(ContactProvider provider)
        {
            _logger.Info("Start to GetContactsByType");

            // Reads the database directly and ignores the cache.
            return _localDb.FetchContactByType(provider);
        }

        public ICollection<Group> FetchGroups()
        {
            return _zalmetoService.FetchGroups();
        }

        public void SaveImportedContactProvider(ImportedContactProvider contactProvider)
        {
            _localDb.SaveImportedContactProvider(contactProvider);
        }

        public bool IsImportedByContactProvider(ContactProvider type)
        {
            return _localDb.IsImportedByContactProvider(type);
        }

        public ICollection<Contact> FetchContactsByEmail(string email)
        {
            return _localDb.FetchContactsByEmail(email);
        }

        public ICollection<Contact> FetchContactsByPhoneNumber(string phoneNumber)
        {
            return _localDb.FetchContactsByPhoneNumber(phoneNumber);
        }

        public ICollection<Contact> FetchNewContactsAfter(DateTime time)
        {
            // Only Email and Name are mapped, so UserId and IsOnZalmeto keep their default values.
            return _zalmetoService.FetchAllNewBririroContactsAfter(time).Select(c => new Contact() { Email = c.email, Name = c.fullname }).ToList();
        }

        public ILogger GetLogger()
        {
            return _logger;
        }

        public Task<ICollection<InviteeContact>> AddContactsToInvitedContactsAsync(IEnumerable<Contact> contacts)
        {
            return Task<ICollection<InviteeContact>>.Factory.StartNew(() => AddContactsToInvitedContacts(contacts));
        }

        public ICollection<Contact> FetchZalmetoContacts()
        {
            var contacts = _zalmetoService.FetchAllBririroContacts();
            // Every contact from the service is marked as on Zalmeto and takes the service id as
            // UserId.
            var c = contacts.Select(contact => new Contact() { Email = contact.email, Name = contact.name, IsOnZalmeto = true, UserId = contact.id });
            return new Collection<Contact>(c.ToList());
        }

        /// <summary>
        /// Counts all pending received invites and publishes NewFriendRequestMessage only when the
        /// count differs from the stored one, then checks for invites newer than the last refresh.
        /// </summary>
        public Task<ICollection<InviteContact>> FetchReceivedInvitesAsync()
        {
            return Task<ICollection<InviteContact>>.Factory.StartNew(() =>
            {
                var invites = _zalmetoService.FetchReceivedInvites(InviteContactStatus.invited, null);
                var count = invites.Count;
                if (_newFriendRequestCount != count)
                {
                    _newFriendRequestCount = count;
                    _messenger.Publish(new NewFriendRequestMessage(this, _newFriendRequestCount));
                }
                FetchReceivedInvitesNew();

                return invites;
            });

        }
        /// <summary>
        /// The time is taken before the request, so invites arriving during the call fall inside
        /// the next window. If nothing is found, _lastRefreshTime stays where it was and the same
        /// window is queried again.
        /// </summary>
        private void FetchReceivedInvitesNew()
        {
            var refreshTime = DateTime.Now;
            var invitesNew = _zalmetoService.FetchReceivedInvites(InviteContactStatus.invited, _lastRefreshTime);
            var countNew = invitesNew.Count;
            if (countNew > 0)
            {
                _lastRefreshTime = refreshTime;

                _messenger.Publish(new NewReceivedInviteMessage(this, invitesNew));
            }

        }

        /// <summary>
        /// A user with an empty fullname is named by email; the contacts are saved to the database
        /// but not added to the _contacts cache.
        /// </summary>
        public Task<ICollection<Contact>> FetchAllConnectedUsersAsync()
        {
            return Task<ICollection<Contact>>.Factory.StartNew(() =>
            {
                var connectedUsers = _zalmetoService.FetchConnectedUsers();
                var contacts = new List<Contact>();
                foreach (var user in connectedUsers)
                {

                    contacts.Add(new Contact() { Email = user.email, Name = string.IsNullOrEmpty(user.fullname) ? user.email : user.fullname, UserId = user.uid, FacebookId = user.facebookId });
                }
                _localDb.SaveContacts(contacts);
                return contacts;


            });

        }

        /// <summary>
        /// On success the pending count goes down by one under the lock and is published, e.g. 3
        /// becomes 2.
        /// </summary>
        public Task<bool> AcceptInviteAsync(string user, string type)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                var ret = _zalmetoService.UpdateReceivedInvite("accept", user, type);
                if (ret)
                {
                    _messenger.Publish(new NewFriendRequestMessage(this, ModifyNewFriendRequestCount(-1)));
                }
                return ret;
            });

        }
        /// <summary>
        /// Mirrors AcceptInviteAsync with the "ignore" action, including the decrement of the
        /// pending count.
        /// </summary>
        public Task<bool> IgnoreInviteAsync(string user, string type)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                var ret = _zalmetoService.UpdateReceivedInvite("ignore", user, type);
                if (ret)
                {
                    _messenger.Publish(new NewFriendRequestMessage(this, ModifyNewFriendRequestCount(-1)));
                }
                return ret;
            });

        }

        /// <summary>
        /// Loads both caches if needed, wraps each contact as an invitee and drops those whose
        /// Email is already invited. Each remaining invitee is marked Accept when its email is
        /// among the service contacts, then saved and cached. Any exception yields an empty
        /// collection.
        /// </summary>
        private ICollection<InviteeContact> AddContactsToInvitedContacts(IEnumerable<Contact> contacts)
        {
            try
            {
                if (_contacts == null)
                    GetAllContacts();
                if (_invitedContacts == null)
                    FetchAllInvitedContacts();
                var kcontacts = _zalmetoService.FetchAllBririroContacts();
                // Except also removes repeated emails within the input, so two contacts with b@x
                // give one invitee.
                var invitees = contacts.Select(c => new InviteeContact(c)).Except(_invitedContacts, _inviteeContactComparer).ToList();
                foreach (var contact in invitees)
                {
                    if (kcontacts.Any(kc => kc.email == contact.Email))
                    {
                        contact.State = InviteeState.Accept;
                    }
                    _localDb.SaveInviteeContact(contact);
                    _invitedContacts.Add(contact);

                }

                return invitees;
            }
            catch (Exception)
            {
                return new Collection<InviteeContact>() { };
            }
        }

        public Task<ICollection<InviteeContact>> FetchAllInvitedContactsAsync()
        {
            return Task.Factory.StartNew(FetchAllInvitedContacts);

        }

        private bool IsValidEmail(string email)
        {
            var validator = new Validator();
            return validator.IsValidEmail(email);
        }

        /// <summary>
        /// Loads the invitee cache from the database once, then rebuilds invitees from the sent
        /// invites on the service. The returned list holds every service invite, including ones
        /// already cached. DateTime.Parse throws when updateTime cannot be parsed.
        /// </summary>
        private ICollection<InviteeContact> FetchAllInvitedContacts()
        {
            if (_invitedContacts == null)
            {
                _invitedContacts = _localDb.FetchAllInviteeContacts();
            }
            var contacts = _zalmetoService.FetchSentInvites(InviteContactStatus.invited);
            // An empty contactName is replaced by contactInfo, so every invitee below gets a name.
            foreach (var c in contacts.Where(s => string.IsNullOrEmpty(s.contactName)))
            {
                c.contactName = c.contactInfo;
            }

            ICollection<InviteeContact> invitees = new List<InviteeContact>();
            foreach (var c in contacts)
            {
                var invitee = new InviteeContact()
                {
                    Email = (IsValidEmail(c.contactInfo)) ? c.contactInfo : c.contactName,
                    Name = c.contactName,
                    UserId = c.contactInfo,
                    InviteDateTime = DateTime.Parse(c.updateTime),
                    State = InviteeState.Send
                };

                // Only invitees whose contactInfo matches no cached Email are saved and cached;
                // earlier ones are left as stored.
                if (_invitedContacts.All(kc => kc.Email != c.contactInfo))
                {
                    _localDb.SaveInviteeContact(invitee);
                    _invitedContacts.Add(invitee);
                }
                invitees.Add(invitee);

                // Runs when the service name matches no cached name. The cached invitee with the
                // same email is then renamed, e.g. cached "Ann" becomes "Ann B".
                if (_invitedContacts.All(kc => c.contactName != null && c.contactName != kc.Name))
                {
                    var invitedContact = _invitedContacts.FirstOrDefault(ic => ic.Email == c.contactInfo);
                    if (invitedContact != null)
                    {
                        invitedContact.Name = c.contactName;
                        _localDb.SaveInviteeContact(invitedContact);
                    }
                }

            }
            return invitees;
        }
        /// <summary>
        /// Promotes cached invitees still in Send state to Accept when their email appears among
        /// the service contacts, saves each change and returns the whole cache.
        /// </summary>
        private ICollection<InviteeContact> FetchAllInvitedContacts_old()
        {
            if (_invitedContacts == null)
            {
                _invitedContacts = _localDb.FetchAllInviteeContacts();
            }

            var kcontacts = _zalmetoService.FetchAllBririroContacts();
            foreach (var contact in _invitedContacts.Where(s => s.State == InviteeState.Send)
                .Where(contact => kcontacts.Any(kc => kc.email == contact.Email)))
            {
                contact.State = InviteeState.Accept;
                _localDb.SaveInviteeContact(contact);
            }

            return _invitedContacts;
        }

        /// <summary>
        /// Disposes any earlier timer before creating a new one, so only one poll is pending at a
        /// time; repetition comes from OnPollTimer calling SetPoll again.
        /// </summary>
        void SetPoll(int duetime = _pollInterval)
        {
            if (_pollTimer != null)
                _pollTimer.Dispose();
            _pollTimer = new ZalmetoTimer(OnPollTimer, null, duetime, -1);

        }

        /// <summary>
        /// Errors are logged and swallowed so that SetPoll still runs and polling continues after a
        /// failed request.
        /// </summary>
        void OnPollTimer(object state)
        {
            try
            {
                NewFriendRequestTimeStamp = CheckNewFriendRequest();
            }
            catch (Exception e)
            {
                _logger.Error("Friend request poll failed - error({0})", e);
            }
            SetPoll();
        }

        /// <summary>
        /// The setter writes to configuration only when the value changes.
        /// </summary>
        DateTime NewFriendRequestTimeStamp
        {
            get { return _NewFriendRequestTimeStamp; }
            set
            {

                if (value != _NewFriendRequestTimeStamp)
                {
                    _NewFriendRequestTimeStamp = value;
                    _config.NewFriendRequestTimeStamp = _NewFriendRequestTimeStamp;
                }

            }
        }

        public int NewFriendRequestCount
        {
            get
            {
                lock (this)
                {
                    return _newFriendRequestCount;
                }
            }
        }

        /// <summary>
        /// Applies the change and reads the result inside one lock, so concurrent accepts and
        /// ignores each see their own decrement.
        /// </summary>
        private int ModifyNewFriendRequestCount(int modify)
        {
            lock (this)
            {
                _newFriendRequestCount += modify;
                return _newFriendRequestCount;
            }
        }

        /// <summary>
        /// Performs the same count check and new-invite check as FetchReceivedInvitesAsync, then
        /// returns the current time as the poll timestamp.
        /// </summary>
        private DateTime CheckNewFriendRequest()
        {
            var invites = _zalmetoService.FetchReceivedInvites(InviteContactStatus.invited, null);
            var count = invites.Count;
            if (_newFriendRequestCount != count)
            {
                _newFriendRequestCount = count;
                _messenger.Publish(new NewFriendRequestMessage(this, _newFriendRequestCount));
            }
            FetchReceivedInvitesNew();

            return DateTime.Now;
        }

        /// <summary>
        /// Asks the service which contacts have accounts and marks the first matching contact in a
        /// copied list. Facebook contacts match UserId to facebookId, the rest match by email. The
        /// list holds the caller's Contact objects, so the flags appear on the inputs too. A null
        /// result returns the list unchanged.
        /// </summary>
        public ICollection<Contact> GetVerifiedContacts(IEnumerable<Contact> contacts, ContactProvider type)
        {
            var result = _zalmetoService.VerifyZalmetoAccounts(contacts, type);
            var returnvalue = contacts.ToList();
            if (result != null)
            {
                foreach (var zalmetoContact in result)
                {
                    var contact =
                        returnvalue.Where(
                           c =>
                           type == ContactProvider.Facebook ? c.UserId == zalmetoContact.facebookId : c.Email == zalmetoContact.email).FirstOrDefault();


                    if (contact != null)
                        contact.IsOnZalmeto = true;

                }
            }


            return returnvalue;
        }


        #region Facebook
        public ICollection<string> GetTagPhotos(Contact contact)
        {
            return _facebookService.GetTagedPhotosOfMe(contact);
        }

        public bool SendFBInvite(Contact contact)
        {
            return _facebookService.SendInvite(contact);
        }
        #endregion

        public class ContactChangedEventArgs : EventArgs
        {
            public ICollection<Contact> Contacts;
        }
        /// <summary>
        /// Hashing uses Email alone, matching Equals, so Email must be non-null for any invitee
        /// passed to Except.
        /// </summary>
        private class InviteeContactComparer : IEqualityComparer<InviteeContact>
        {
            public bool Equals(InviteeContact x, InviteeContact y)
            {
                return x.Email == y.Email;
            }

            public int GetHashCode(InviteeContact obj)
            {
                return obj.Email.GetHashCode();
            }
        }
    }
}
