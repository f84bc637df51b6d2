/*
 * Holds a friends list of ShareFriend items, null until assigned.
 */
using System.Collections.Generic;


namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ShareFriends
    {
        public List<ShareFriend> friends { get; set; }
    }
}
