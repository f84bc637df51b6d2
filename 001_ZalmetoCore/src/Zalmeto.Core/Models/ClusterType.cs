/*
 * Cluster kinds, where some names are aliases for one value. For example, ImagesFromPhone and
 * DIRECTORY_WEB both equal Local (0), so ToString may print any of them.
 */
namespace Zalmeto.Core.Models
{
    public enum ClusterType
    {
        Local,
        ImagesFromPhone = Local,
        DIRECTORY_WEB = Local,
        Remote,
        ServerAlbum = Remote,
        LocalVirtual,
        SuperDay,
        PeopleWhoSharedWithMe,
        People = PeopleWhoSharedWithMe,
        Collection,
        OnlineAlbum,
        ONLINEALBUM = OnlineAlbum,
        CLUSTER,
        CloudOnline,
        CloudOffline,
        PartialAndOnline,
        Online,
        PhotoAlbum,
        PhotoEvent
    }
}
