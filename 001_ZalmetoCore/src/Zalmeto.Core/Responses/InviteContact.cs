/*
 * Holds one invited contact: contact info, name, an InviteContactStatus, update time, uid and
 * identity type, each a plain get/set property over its own field. The email and fullname
 * properties keep no data of their own. They read and write contactInfo and contactName, so both
 * names in each pair always show the same value.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class InviteContact
	{
        private string _contactInfo;
        public string contactInfo
        {
            get { return _contactInfo; }
            set { _contactInfo = value; }
        }

        private string _contactName;
        public string contactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        private InviteContactStatus _status;
        public InviteContactStatus status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// updateTime is kept as a string, so no parsing or format check happens here.
        /// </summary>
        private string _updateTime;
        public string updateTime
        {
            get { return _updateTime; }
            set { _updateTime = value; }
        }

        private string _uid;
        public string uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        private string _identityType;
        public string identityType
        {
            get { return _identityType; }
            set { _identityType = value; }
        }

        /// <summary>
        /// Setting email overwrites contactInfo, which replaces any contact info already stored
        /// there.
        /// </summary>
        public string email
        {
            get { return contactInfo; }
            set
            {
                contactInfo = value;
            }
        }

        public string fullname
        {
            get { return contactName; }
            set
            {
                contactName = value;
            }
        }

    }
}
