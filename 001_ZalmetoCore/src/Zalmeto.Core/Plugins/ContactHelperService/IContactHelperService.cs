/*
 * Declares status helpers for contacts, each in a single-contact and a collection form; two of
 * them return contacts and two return nothing.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.ContactHelperService
{
    public interface IContactHelperService
    {
        Contact FetchContactStatusIfSaved(Contact c);
        ICollection<Contact> UpdateStatusIfSavedForContacts(ICollection<Contact> contacts);
        void UpdateContactStatus(Contact c);
        void UpdateContactStatus(ICollection<Contact> contacts);
    }
}
