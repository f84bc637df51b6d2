using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    /// <summary>
    /// This is a message that will be sent by navigation to a just-added photo to know exactly which
    /// photo it should jump to if the BG update is still going.
    /// </summary>
    public class PhotoItemUpdateMessage
    {
        public object Payload { get; set; }

        public PhotoItemUpdateOperation Operation { get; set; }

        /// <summary>
        /// Derived from Payload's runtime type on every read. Null and any other type both give
        /// None.
        /// </summary>
        public PhotoItemUpdateType PhotoItemUpdateType
        {
            get
            {
                if (Payload == null)
                    return PhotoItemUpdateType.None;
                if (Payload is Photo)
                    return PhotoItemUpdateType.Photo;
                if (Payload is Cluster)
                    return PhotoItemUpdateType.Cluster;
                return PhotoItemUpdateType.None;
            }
        }
    }
}
