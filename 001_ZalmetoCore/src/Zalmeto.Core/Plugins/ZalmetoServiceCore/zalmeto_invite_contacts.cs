/*
 * Wraps a contacts list of InviteContact items, null until assigned.
 */
using System.Collections.Generic;


namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class InviteContacts
    {
        public List<InviteContact> contacts { get; set; }
    }
}
