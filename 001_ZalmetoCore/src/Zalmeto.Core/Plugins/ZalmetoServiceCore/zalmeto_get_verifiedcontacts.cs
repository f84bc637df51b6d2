/*
 * Holds one contact's uid, email and fullname, all as strings.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class VerifiedContacts
    {
        public string uid { get; set; }
        public string email { get; set; }
        public string fullname { get; set; }
    }
}
