/*
 * Holds one contact's id, name, type and contact info, all as strings.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class ZalmetoContact
	{
		public string id { get; set; }
		public string name { get; set; }
		public string type { get; set; }
		public string contactInfo { get; set; }
	}	
}
