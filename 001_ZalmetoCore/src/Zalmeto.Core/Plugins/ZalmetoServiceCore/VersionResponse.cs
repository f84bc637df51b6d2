/*
 * Nested data shapes for a version-check result. One part reports whether a newer version exists,
 * the other whether an upgrade is required, and each part has its own prompt message and download
 * link.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class VersionResponse : Response
    {
        public VersionStatus result { get; set; }
    }

    public class VersionStatus
    {
        public VersionHasNew hasnewversion { get; set; }
        public VersionMustUpgrade mustupgrade { get; set; }
    }

    public class VersionHasNew
    {
        /// <summary>
        /// This flag is a string, not a bool, so readers must interpret its text themselves.
        /// </summary>
        public string hasnew { get; set; }
        public string prompt_message { get; set; }
        public string download_link { get; set; }
    }

    public class VersionMustUpgrade
    {
        /// <summary>
        /// This flag is also a string, read separately from hasnew.
        /// </summary>
        public string must { get; set; }
        public string prompt_message { get; set; }
        public string download_link { get; set; }
    }
}
