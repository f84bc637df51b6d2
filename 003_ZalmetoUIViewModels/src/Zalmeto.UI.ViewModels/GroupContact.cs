/*
 * Wraps a Group so it can be listed as a Contact, showing its Name followed by its Count in
 * parentheses (Name "Friends", Count 3 gives "Friends(3)") and exposing its Id.
 */
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.UI.ViewModels
{
    public class GroupContact :Contact
    {
        private Group _group;

        public string DisplayName
        {
            get { return _group.Name + "(" + _group.Count + ")"; }
        }

        public GroupContact(Group g)
        {
            _group = g;
        }

        public string GroupId
        {
            get { return _group.Id; }
        }
    }
}
