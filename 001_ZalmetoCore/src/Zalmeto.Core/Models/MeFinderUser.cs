/*
 * Maps the JSON keys uid, full_name and number_of_Photos; a missing photo count stays null.
 */
using Newtonsoft.Json;
namespace Zalmeto.Core.Models {
	public class MeFinderUser
	{
		[JsonProperty("uid")]
		public string UserId { get; set; }
		[JsonProperty("full_name")]
		public string FullName { get; set; }
		[JsonProperty("number_of_Photos")]
		public int? NumberOfPhotos { get; set; }
	}
        
}
