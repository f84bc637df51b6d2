/*
 * Holds the recipients and message for a photo share, on top of the friend-selection base class.
 * The constructor and Reset put a NewContact entry in Invitees, and selected contacts or groups
 * are inserted before it. GetShareObject turns the invitees into a Share, taking plain and
 * suggested contacts as contacts and group entries as group ids. The contact list and the import
 * flags are reloaded whenever the repository raises ContactChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Cirrious.MvvmCross.ViewModels;
using System.Collections.ObjectModel;

namespace Zalmeto.UI.ViewModels
{
    public class ZalmetoShareViewModel : TradeSelectFriendViewModel
    {
        private string _message;

        private readonly IAnalyticsService _analyticsService;

        private MvxCommand<Contact> _selectGroupCommand;

        public ICollection<GroupContact> GroupContacts { get; private set; }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public ZalmetoShareViewModel(
            IContactRepository contactRepository,
            IAnalyticsService analysts):base(contactRepository,analysts)
        {
            _contacts = contactRepository.GetAllContacts(false);
            _addUser = true;
            _analyticsService = analysts;
            contactRepository.ContactChanged += OnContactChanged;
            // The Google and Yahoo import options are offered only while that provider's contacts
            // have not been imported.
            ShowImportContact = !contactRepository.IsImportedByContactProvider(ContactProvider.Google);
            ShowImportYahooContact = !contactRepository.IsImportedByContactProvider(ContactProvider.Yahoo);
            NewContact= new NewContact();
            _existContacts = new Collection<Contact>();
            Invitees.Add(NewContact);
            SetSubmit();
        }

        /// <summary>
        /// GroupContacts stays null until this runs, and each call replaces it with a fresh
        /// collection built from the repository's groups.
        /// </summary>
        public void InitGroups()
        {
            GroupContacts = new Collection<GroupContact>();
            foreach (var group in _contactRepository.FetchGroups())
            {
                GroupContacts.Add(new GroupContact(group));
            }
        }

        private void OnContactChanged(object sender, EventArgs eventArgs)
        {
            _contacts = _contactRepository.GetAllContacts(true);
            ShowImportContact = !_contactRepository.IsImportedByContactProvider(ContactProvider.Google);
            ShowImportYahooContact = !_contactRepository.IsImportedByContactProvider(ContactProvider.Yahoo);
        }

        public Share GetShareObject()
        {
            var share = new Share() {Invitees = new List<Contact>(),Groups = new List<string>()};
            foreach (var invitee in Invitees)
            {
                // Exact type checks, not "is": the NewContact entry and other Contact subclasses
                // are left out, and only these two types count as plain invitees.
                if (invitee.GetType() == typeof (SuggestedContact) || invitee.GetType()==typeof(Contact))
                {
                        share.Invitees.Add(invitee);
                }
                if (invitee.GetType() == typeof (GroupContact))
                {
                    var g = invitee as GroupContact;
                    if(g!=null)
                        share.Groups.Add(g.GroupId);
                }
            }
            

            share.Message = Message;
            return share;
        }

        /// <summary>
        /// Restores the starting state: only the NewContact entry remains, and the message is
        /// empty.
        /// </summary>
        public void Reset()
        {
            Invitees.Clear();
            Invitees.Add(NewContact);
            SetSubmit();
            Message = "";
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
        /// Inserting at Count - 1 keeps the last entry at the end; with only that entry present,
        /// the index is 0. Invitees must not be empty, or the index would be -1 and the insert
        /// would throw.
        /// </summary>
        private void SelectGroup(Contact contact)
        {
            Invitees.Insert(Invitees.Count - 1, contact);
            SetSubmit();
        }
    }


}
