/*
 * Holds one stored login: numeric id, name, email, token and login type.
 */
namespace Zalmeto.Core.Models {
	public class Credential {
		public int OID { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public string Token { get; set; }
		public LoginType Type { get; set; }
	}
}
