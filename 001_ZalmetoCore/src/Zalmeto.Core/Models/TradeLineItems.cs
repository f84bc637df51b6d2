/*
 * Two small item records for trade lines, each keyed by pid and uploadDevice; sent items also
 * carry a path.
 */
namespace Zalmeto.Core.Models
{
    public class ReceivedItem
    {
        public string pid { get; set; }

        public string uploadDevice { get; set; }
    }

    public class SendedItem
    {
        public string pid { get; set; }

        public string path { get; set; }

        public string uploadDevice { get; set; }
    }
}
