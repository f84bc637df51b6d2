/*
 * Enumerates filter, sort-key and sort-direction choices in numeric bands, each with a display
 * text attribute. Values 0 to 7 are filters, and 10, 30 and 40 mark the later bands.
 */
using System.ComponentModel;

namespace Zalmeto.UI.ViewModels
{
    public enum MyZalmetoSort
    {
        #region Filter                
		[Description("Reset to default sort")] Reset=0,
        [Description("Sharing Suggestions")] BestMatch = 1,
		[Description("All")] All = 2,
		[Description("Not Shared")] NotShared = 3,
		[Description("Only Backed Up")] Uploaded = 4,
		[Description("Not Backed Up")] NotUploaded = 5,
		[Description("Received Only")] ReceivedOnly = 6,
		[Description("Sent Only")] SendOnly = 7,
		#endregion
		#region Level2
		/// <summary>
		/// SortLevel2, SortLevel3 and SortOrder carry no Description, so code that reads that
		/// attribute finds none for them.
		/// </summary>
		SortLevel2		= 10,
		[Description("Date Taken")] DateTaken = 11,
		[Description("Date Added")] DateAdded = 12,
		[Description("Alphabetical")] Alphabetical = 13,
		[Description("Month")] Month = 14,
		[Description("Number of photos")] PhotoCountSort = 15,
		#endregion
		#region LEvel3
		SortLevel3		= 30,
		[Description("Ascending")] Ascending = 31,
		[Description("Descending")] Descending = 32,
		SortOrder		= 40,
		#endregion
    }
}
