namespace Zalmeto.UI.ViewModels
{
    // The source passed to INavigateCluster.DoBackup/DoShare; read back as GalleryPages.
    public static class ContentItemType
    {
        public const int Album = (int)GalleryPages.Cluster;
    }
}
