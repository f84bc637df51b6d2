/*
 * Declares a login that raises a LoginSuccess event and exposes a Token, plus friend listing,
 * private messages with a Uri, tagged-photo lookup and invites.
 */
using System;
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.FacebookService
{
    public interface IFacebookService
    {
        event EventHandler LoginSuccess;
        string Token { get; }
        string Login();
        ICollection<Contact> GetFriendsList();
        void SendPrivateMessage(IEnumerable<Contact> friends, string msg, Uri uri);
        ICollection<string> GetTagedPhotosOfMe(Contact friend);
        bool SendInvite(Contact friend);
    }
}
