/*
 * Wraps a users list of UsersOnZalmetoUser items, null until assigned.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ConnectedUsers
    {
        public List<UsersOnZalmetoUser> users { get; set; }
    }
}
