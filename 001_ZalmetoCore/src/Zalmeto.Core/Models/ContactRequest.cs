/*
 * Carries a message and a reply email as two plain properties, both null until set.
 */
namespace Zalmeto.Core.Models
{ 
	public class ContactRequest
	{
		private string _message;
		private string _email;

		public string Message
		{
			get{ return _message; }
			set{ _message = value; }
		}

		public string Email
		{
			get{ return _email; }
			set{ _email = value; }
		}


		public ContactRequest()
		{
		}
	}
}
