/*
 * Holds the identity of a friend to share with: uid, email, full name and Facebook id. Each is a
 * plain string property over its own field, with no checks.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ShareFriend
    {
        private string _uid;
        public string uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        private string _email;
        public string email
        {
            get { return _email; }
            set { _email = value; }
        }

        private string _fullname;
        public string fullname
        {
            get { return _fullname; }
            set { _fullname = value; }
        }

        /// <summary>
        /// facebookId stays null unless set, and nothing here requires it.
        /// </summary>
        private string _facebookId;
        public string facebookId
        {
            get { return _facebookId; }
            set { _facebookId = value; }
        }
    }
}
