/*
 * Describes one contact by id, name, type, email, contact info, owner and last-shared time. The
 * same object also carries paging figures such as totalRows, currentPage, pageSize and totalPages.
 * Every int field defaults to zero when not set.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoBririroContact
    {
        private string _id;
		public string id
		{
			get { return _id; }
			set { _id = value; }
		}

		private string _name;
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _type;
		public string type
		{
			get { return _type; }
			set { _type = value; }
		}


		/// <summary>
		/// email and contactInfo use separate fields here, unlike InviteContact, where email maps
		/// onto contactInfo.
		/// </summary>
		private string _email;
		public string email
		{
			get { return _email; }
			set { _email = value; }
		}

		private string _contactinfo;
		public string contactInfo
		{
			get { return _contactinfo; }
			set { _contactinfo = value; }
		}

		private string _owner;
		public string owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		private string _lastShared;
		public string lastShared
		{
			get { return _lastShared; }
			set { _lastShared = value; }
		}

		/// <summary>
		/// The paging values are not linked to each other. For example, totalRows 25 with pageSize
		/// 10 does not set totalPages to 3; the caller must assign it.
		/// </summary>
		private int _totalRows;
		public int totalRows
		{
			get { return _totalRows; }
			set { _totalRows = value; }
		}

		private int _photoCount;
		public int photoCount
		{
			get { return _photoCount; }
			set { _photoCount = value; }
		}

		private int _newCount;
		public int newCount
		{
			get { return _newCount; }
			set { _newCount = value; }
		}

		private int _currentPage;
		public int currentPage
		{
			get { return _currentPage; }
			set { _currentPage = value; }
		}

		private int _currentRows;
		public int currentRows
		{
			get { return _currentRows; }
			set { _currentRows = value; }
		}

		private int _pageSize;
		public int pageSize
		{
			get { return _pageSize; }
			set { _pageSize = value; }
		}

		private int _totalPages;
		public int totalPages
		{
			get { return _totalPages; }
			set { _totalPages = value; }
		}
    }
}
