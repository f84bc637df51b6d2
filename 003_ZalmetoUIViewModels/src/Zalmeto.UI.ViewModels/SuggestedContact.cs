/*
 * Copies a Contact's Email and Name into a new SuggestedContact. DisplayName and DisplayEmail stay
 * unset, and the source instance is not kept.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public class SuggestedContact : Contact
    {
        public string DisplayName { get; set; }
        public string DisplayEmail { get; set; }

        public static SuggestedContact FromContact(Contact contact)
        {
            return new SuggestedContact
            {
                Email = contact.Email,
                Name = contact.Name
            };
         
        }
    }
}
