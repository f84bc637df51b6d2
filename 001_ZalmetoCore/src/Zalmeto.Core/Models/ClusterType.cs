namespace Zalmeto.Core.Models
{
    public enum ClusterType
    {
        Local,
        Remote,
        LocalVirtual,
        ServerAlbum,
        SuperDay,
        PeopleWhoSharedWithMe,
        People = PeopleWhoSharedWithMe,
        Collection,
        OnlineAlbum,
        ONLINEALBUM = OnlineAlbum,
        CLUSTER,
        DIRECTORY_WEB,
        CloudOnline,
        CloudOffline,
        ImagesFromPhone,
        PartialAndOnline,
        Online,
        PhotoAlbum,
        PhotoEvent
    }
}
