using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class SharedItem
    {
        public string pid { get; set; }
        public bool uploaded { get; set; }
        public string uploadDevice { get; set; }
        public string uploadPath { get; set; }
    }

	public class ZalmetoMatch
    {
		//String Type = fb, gg, em, in. Contains main details from these conections. Other fields may be used to store other info.
		public string matchType { get; set; }
		public string matchUid { get; set; }
		public string matchClusterId { get; set; }
		public string matchEmail { get; set; }
		public string matchFullname { get; set; }
		public DateTime updateTime { get; set; }

		/// <summary>
		/// The three item lists start empty, so reading them never yields null unless a caller
		/// assigns null through the setter.
		/// </summary>
		private List<SharedItem> _itemsShared = new List<SharedItem>();
		/// <summary>
		/// The setter replaces the list reference. Code still holding the old list no longer sees
		/// later changes.
		/// </summary>
		public List<SharedItem> itemsShared { get { return _itemsShared; }set{ _itemsShared = value; } }
		private List<SharedItem> _itemsToShare = new List<SharedItem>();
		public List<SharedItem> itemsToShare { get{ return _itemsToShare; }set{ _itemsToShare = value; } }
		private List<SharedItem> _itemsReceived = new List<SharedItem>();
		public List<SharedItem> itemsReceived { get{ return _itemsReceived; }set{ _itemsReceived = value; } }
    }

	public class ZalmetoTrade2
	{
        public string cluster_id { get; set; }

		/// <summary>
		/// deviceIds and matches are not initialised and stay null until assigned, unlike the lists
		/// in ZalmetoMatch.
		/// </summary>
		public List<string> deviceIds { get; set; } //deviceids associated with trade

		/* For api 2 */
        public List<ZalmetoMatch> matches { get; set; }
		/* End for api 2 */

		public DateTime startDate { get; set;}
		/// <summary>
		/// Nothing checks that endDate falls after startDate. Both read DateTime.MinValue when
		/// unset.
		/// </summary>
		public DateTime endDate { get; set;}
	}

	public class FetchAllTradesResponse : Response
	{
		/// <summary>
		/// result stays null until it is assigned.
		/// </summary>
		public List<ZalmetoTrade2> result {get;set;}
	}

    public class ZalmetoRecommandation
    {
        public string id { get; set;  } 
        public string cluster_id { get; set;  } 

        /* For api 2 */

        //Contains the status of this recommendation. Used to hold the status between actions
        public int status { get; set;} 

        	//String Type = fb, gg, em, in. Contains main details from these conections. Other fields may be used to store other info.
        	public string matchType { get; set;}    
        	    	
        	public string matchUid { get; set;}
        	    	
        	public string matchClusterId { get; set;}
        	    	
        	public string matchEmail { get; set;}
        	    	
        	public string matchFullname { get; set;}

        	//This is the modified time this item was last modified for this cluster
        	    	
        	public DateTime timestamp { get; set;}

        	//Contains a list of items associated with the recommendation.
            private List<SharedItem> _itemsToShare = new List<SharedItem>();

            /// <summary>
            /// This starts as an empty list. Assigning through the setter swaps the reference
            /// rather than copying items into it.
            /// </summary>
            public List<SharedItem> itemsToShare
            {
                get { return _itemsToShare; }
                set { _itemsToShare = value; }
            }
        /* Emd for api 2 */

        public DateTime startDate { get; set;}
        /// <summary>
        /// These dates default to DateTime.MinValue, and nothing orders them against each other.
        /// </summary>
        public DateTime endDate { get; set;}
    }
}
