/*
 * Describes a person reachable through a contact provider, with email, phone, social and app
 * identifiers. Identity is the Email alone: Equals and GetHashCode both use it, so contacts with
 * the same email count as one entry in sets and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{
    public class Contact 
    {
        public Contact()
        {
            Email = string.Empty;
            EmailAddresses = new List<string>();

        }
        public ContactProvider Provider { get; set; }
        public ContactType Type { get; set; }

        public string Name
        {
            get
            {
                // Falls back to Email when no name was set or the name is empty, so a contact
                // named "" shows its email address.
                return string.IsNullOrEmpty(_name) ? Email : _name;
            }

            set
            {
                _name = value;
            }
        }

        private string _id;

        public string Email
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        private string _name;      
        public List<string> EmailAddresses { get; set; }
        public string FacebookId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string PhoneNumber { get; set; }
        public string Thumbnail { get; set; }
        public string Status { get; set; }
        public string FaceClassifierFilePath { get; set; }
        public bool InvitedBySms { get; set; }
        public bool InvitedByEmail { get; set; }
        public bool IsOnZalmeto { get; set; }
        public string ProfilePicUrl { get; set; }

        /// <summary>
        /// Two contacts with equal Email are equal even if name, provider or other fields differ;
        /// an object that is not a Contact is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var contact = obj as Contact;
            return contact != null && this.Email.Equals(contact.Email);
        }

        public override int GetHashCode()
        {
            return Email.GetHashCode();
        }
    }
}
