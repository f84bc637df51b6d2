/*
 * Data record pairing a pid and path with upload status and device.
 */
namespace Zalmeto.Core.Models
{
    public class ToSendItem
    {
        public string pid { get; set; }

        public string path { get; set; }

        public bool uploaded { get; set; }

        public string uploadDevice { get; set; }
    }
}
