/*
 * Records an invitation to a contact: user id, email, name, time and state. The Contact
 * constructor copies UserId and Email, also fills Name with the contact's Email, stamps the local
 * current time and starts in InviteeState.Send.
 */
using System;

namespace Zalmeto.Core.Models
{ 
	public class InviteeContact
	{
		public InviteeContact()
		{
			
		}

        public InviteeContact(Contact contact)
        {

            this.UserId = contact.UserId;
            this.Email = contact.Email;
            this.Name = contact.Email;
            this.InviteDateTime = DateTime.Now;
            this.State = InviteeState.Send;
        }

		private string _id;
		private string _userID;
		private DateTime _inviteDateTime;
		private string _name;
		private InviteeState _state;

		public string UserId
		{
			get { return _userID; }
			set { _userID = value; }
		}

		/// <summary>
		/// Email reads and writes the _id field; there is no separate email field.
		/// </summary>
		public string Email
		{
			get { return _id; }
			set { _id = value; }
		}

		public DateTime InviteDateTime
		{
			get { return _inviteDateTime; }
			set { _inviteDateTime = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public InviteeState State
		{
			get { return _state; }
			set { _state = value; }
		}
	}
}
