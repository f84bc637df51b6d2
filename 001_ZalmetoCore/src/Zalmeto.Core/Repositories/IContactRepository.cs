/*
 * Declares the contract for contact storage and social features: importing contacts per
 * ContactProvider, saving them, looking them up by email, phone number or creation time, and
 * tracking which providers have been imported. It also covers async flows for invited contacts,
 * received invites and connected users. ContactChanged lets listeners react to changes without
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.Logging;
using Cirrious.CrossCore.Platform;
using Newtonsoft.Json;
using Cirrious.CrossCore.IoC;

namespace Zalmeto.Core.Repositories
{
    public interface IContactRepository
    {
        event EventHandler ContactChanged;

        ICollection<Contact> ImportContactsByType(ContactProvider provider);

        void SaveContact2DB(Contact contact);

        /// <summary>
        /// refresh defaults to false, so callers that omit it always take the non-refresh path.
        /// </summary>
        ICollection<Contact> GetAllContacts(bool refresh = false);

        ICollection<Contact> GetContactsByType(ContactProvider provider);

        ICollection<Group> FetchGroups();

        void SaveImportedContactProvider(ImportedContactProvider contactProvider);

        bool IsImportedByContactProvider(ContactProvider type);

        ICollection<Contact> FetchContactsByEmail(string email);

        ICollection<Contact> FetchContactsByPhoneNumber(string phoneNumber);

        ICollection<Contact> FetchNewContactsAfter(DateTime time);

        ILogger GetLogger();

        ICollection<string> GetTagPhotos(Contact contact);

        bool SendFBInvite(Contact contact);

        Task<ICollection<InviteeContact>> FetchAllInvitedContactsAsync();

        Task<ICollection<InviteeContact>> AddContactsToInvitedContactsAsync(IEnumerable<Contact> contacts);

        ICollection<Contact> FetchZalmetoContacts();

        Task<ICollection<InviteContact>> FetchReceivedInvitesAsync();

        Task<ICollection<Contact>> FetchAllConnectedUsersAsync();

        /// <summary>
        /// AcceptInviteAsync and IgnoreInviteAsync take the same user and type pair and report
        /// success as a bool.
        /// </summary>
        Task<bool> AcceptInviteAsync(string user, string type);

        Task<bool> IgnoreInviteAsync(string user, string type);

        ICollection<Contact> GetVerifiedContacts(IEnumerable<Contact> contacts, ContactProvider type);
    }
}
