/*
 * Describes one trade by id, type and title. It holds lists of invitees and invitors as
 * ZalmetoSharePeople, plus ZalmetoSuggestion and ZalmetoCategory lists. Every list starts null
 * until assigned.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoTrade
    {
        private string _id;
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// The field _invites backs Invitees and the field _invitor backs Invitors. Both hold
        /// lists, so one trade can have several invitors.
        /// </summary>
        private List<ZalmetoSharePeople> _invites;
        public List<ZalmetoSharePeople> Invitees
        {
            get { return _invites; }
            set { _invites = value; }
        }

        private List<ZalmetoSharePeople> _invitor;
        public List<ZalmetoSharePeople> Invitors
        {
            get { return _invitor; }
            set { _invitor = value; }
        }

        /// <summary>
        /// Suggestions and Categories are separate lists, and nothing here links a suggestion to a
        /// category.
        /// </summary>
        private List<ZalmetoSuggestion> _suggestions;
        public List<ZalmetoSuggestion> Suggestions
        {
            get { return _suggestions; }
            set { _suggestions = value; }
        }

        private List<ZalmetoCategory> _categories;
        public List<ZalmetoCategory> Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }
    }
}
