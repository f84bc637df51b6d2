/*
 * Which kind of item an update targets; CLUSTER and PHOTO equal Cluster (1) and Photo (2).
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum PhotoItemUpdateType
    {
        None,
        Cluster,
        Photo,
        CLUSTER = Cluster,
        PHOTO = Photo
    }
}
