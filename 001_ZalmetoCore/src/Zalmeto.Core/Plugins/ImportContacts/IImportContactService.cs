/*
 * Declares fetching a collection of contacts for a given ContactProvider.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.ImportContacts
{
    public interface IImportContactService
    {
        ICollection<Contact> GetFriendsListByContactProvider(ContactProvider provider);
    }
}
