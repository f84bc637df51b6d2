/*
 * Copies a saved Status from the local database onto contacts that match a stored contact by email
 * or phone number, and saves contacts back to that database. The single-contact method queries the
 * database once per key, while the collection method loads all saved contacts once and matches
 * them in memory through the two static search helpers. Both methods change the passed contacts in
 * place and return them.
 */
namespace Zalmeto.Core.Plugins.ContactHelperService
{
    using System.Collections.Generic;
    using System.Linq;

    using Zalmeto.Core.Models;
    using Zalmeto.Core.Plugins.LocalDB;

    public class ContactHelperService : IContactHelperService
    {
        private readonly ILocalDB _localDb;

        public ContactHelperService(ILocalDB localDb)
        {
            this._localDb = localDb;
        }

        /// <summary>
        /// Email is tried before phone number, and only the first stored match for each key is
        /// checked. If that match's Status is blank, the method falls through to the phone lookup
        /// instead of trying further email matches. With no usable match, the contact comes back
        /// unchanged.
        /// </summary>
        public Contact FetchContactStatusIfSaved(Contact c)
        {
            if (!string.IsNullOrWhiteSpace(c.Email))
            {
                var originalContact = this._localDb.FetchContactsByEmail(c.Email);
                if (originalContact.Any())
                {
                    var original = originalContact.First();
                    if (!string.IsNullOrWhiteSpace(original.Status))
                    {
                        c.Status = original.Status;
                        return c;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(c.PhoneNumber))
            {
                var originalContact = this._localDb.FetchContactsByPhoneNumber(c.PhoneNumber);
                if (originalContact.Any())
                {
                    var original = originalContact.First();
                    if (!string.IsNullOrWhiteSpace(original.Status))
                    {
                        c.Status = original.Status;
                        return c;
                    }
                }
            }

            return c;
        }

        /// <summary>
        /// Here phone number is tried before email, and a phone hit skips the email lookup. Keys
        /// are skipped only when null or empty, so whitespace-only values are still searched. A
        /// matching saved record must also have a non-blank Status.
        /// </summary>
        public ICollection<Contact> UpdateStatusIfSavedForContacts(ICollection<Contact> contacts)
        {
            var saved = this._localDb.FetchAllContacts().ToArray();
            foreach (var contact in contacts)
            {
                if (!string.IsNullOrEmpty(contact.PhoneNumber))
                {
                    var status = SearchByPhoneNumber(saved, contact.PhoneNumber);
                    if (null != status)
                    {
                        contact.Status = status;
                        continue;
                    }
                }

                if (string.IsNullOrEmpty(contact.Email))
                {
                    continue;
                }

                var emailStatus = SearchByEmail(saved, contact.Email);
                if (null != emailStatus)
                {
                    contact.Status = emailStatus;
                }
            }

            return contacts;
        }

        /// <summary>
        /// Returns the Status of the first saved contact whose phone number is exactly equal and
        /// whose Status is not blank, or null if there is none. SearchByEmail applies the same rule
        /// to Email.
        /// </summary>
        private static string SearchByPhoneNumber(IEnumerable<Contact> contacts, string phoneNumber)
        {
            var originalContact =
                contacts.Where(
                    n => n.PhoneNumber == phoneNumber
                    && !string.IsNullOrWhiteSpace(n.Status)).ToArray();

            return originalContact.Any() ? originalContact.First().Status : null;
        }

        private static string SearchByEmail(IEnumerable<Contact> contacts, string email)
        {
            var originalContact = contacts.Where(
                n => n.Email == email
                && !string.IsNullOrWhiteSpace(n.Status)).ToArray();

            return originalContact.Any() ? originalContact.First().Status : null;
        }

        public void UpdateContactStatus(Contact c)
        {
            // Wraps the contact in a one-element array so both overloads share the same
            // SaveContacts call.
            this._localDb.SaveContacts(new Contact[] { c });
        }

        public void UpdateContactStatus(ICollection<Contact> contacts)
        {
            this._localDb.SaveContacts(contacts);
        }
    }
}
