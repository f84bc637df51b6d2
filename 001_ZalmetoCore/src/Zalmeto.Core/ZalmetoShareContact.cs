/*
 * Holds the details of one share sent to a contact: email, name, contact id, share id and share
 * link, each a plain string property with a PascalCase name.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoShareContact
    {
        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _contactID;
        public string ContactId
        {
            get { return _contactID; }
            set { _contactID = value; }
        }

        private string _shareId;
        public string ShareId
        {
            get { return _shareId; }
            set { _shareId = value; }
        }

        /// <summary>
        /// ShareLink is stored as given and is not built from ShareId.
        /// </summary>
        private string _shareLink;
        public string ShareLink
        {
            get { return _shareLink; }
            set { _shareLink = value; }
        }
    }
}
