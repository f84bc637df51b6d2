/*
 * Carries the stored details of one photo as plain settable properties with no logic, so nothing
 * here checks that related fields agree with each other.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class ZalmetoPhoto
	{
		public string id { get;set; }
		public string owner { get; set; }
		public string appId { get; set; }
		public string host { get; set; }

		public string title { get; set; }
		public string description { get; set; }

		public string key { get; set; }
		public string hash { get; set; }
		public long size { get; set; }

		public int width { get; set; }
		public int height { get; set; }
		public int rotation { get; set; }

		public string latitude { get; set; }
		public string longitude { get; set; }

		public int views { get; set; }
		public int status { get; set; }
		public int permission { get; set; }

		public string license { get; set; }

		/// <summary>
		/// dateTaken is a string, and the day, month and year ints beside it are separate
		/// properties that nothing here derives from it, so whoever sets one must set the others.
		/// </summary>
		public string dateTaken { get; set; }
        public int dateTakenDay { get; set; }
        public int dateTakenMonth { get; set; }
        public int dateTakenYear { get; set; }

		public string dateUploaded { get; set; }
        public int dateUploadedDay { get; set; }
        public int dateUploadedMonth { get; set; }
        public int dateUploadedYear { get; set; }
        public string dateSortByDay { get; set; }

		public string filenameOriginal { get; set; }
		public string pathBase { get; set; }
		
		/// <summary>
		/// These arrays stay null, not empty, until assigned.
		/// </summary>
		public string[] albums { get; set; }
		public string[] groups { get; set; }
		public string[] tags { get; set; }
		
		/// <summary>
		/// Each thumbnail size has two path properties, set independently of each other and of url.
		/// </summary>
		public string path100x100 { get; set; }
		public string path100x100CR { get; set; }
		public string path200x200 { get; set; }
		public string path200x200CR { get; set; }
		public string url { get; set; }
	}
}
