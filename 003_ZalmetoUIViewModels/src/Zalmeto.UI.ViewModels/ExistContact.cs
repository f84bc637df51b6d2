/*
 * Wraps a Contact in a subclass that keeps the original instance and copies its Email and Name.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public class ExistContact : Contact
    {
        public Contact Contact { get; set; }

        public static ExistContact FromContact(Contact contact)
        {
            return new ExistContact {Contact = contact, Email = contact.Email, Name = contact.Name};
        }
    }
}
