/*
 * Data shapes for group responses. One holds a list of group summaries and the other holds one
 * group's detail with its contacts, and both response types inherit Response.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Count is held as a string, so anything that compares or sums it must parse it first.
        /// </summary>
        public string Count { get; set; }
    }

    public class GroupResponse : Response
    {
        public ICollection<Group> result { get; set; }
    }

    public class ZalmetoGroupDetail
    {
        public string id { get; set; }
        public string name { get; set; }
        public ICollection<ZalmetoContact> contacts { get; set; }
    }

    public class FetchContactInGroup : Response
    {
        public ZalmetoGroupDetail result { get; set; }
    }
}
