/*
 * Shows the Albums tab of the gallery. It moves through three pages: from clusters, to the photos
 * of one cluster, to a lightbox. The constructor resolves a cluster gallery view model and sets
 * the tab, which makes the base class call GotoGallery. Open acts only on the cluster page: it
 * loads a cluster's photos into the shared photo gallery and switches to the Photo page. GoBack
 * steps back one page at a time.
 */
using System;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;


namespace Zalmeto.UI.ViewModels
{

    public class BackupAlbumPage:GalleryPageViewModel
    {

        public BackupAlbumPage(IMvxMessenger messenger,IConfiguration config,
            IPhotoRepository photo, IUploadRepository upload, ITradeRepository trade,
            IContactRepository contact, IAnalyticsService analysts,IExecutionManager executionManager):base(messenger,config, photo, upload, trade, contact, analysts,executionManager)
        {
            // AlbumGalleryViewModel must be assigned before CurrentTab is set below, because the
            // base CurrentTab setter calls GotoGallery, which uses it.
            AlbumGalleryViewModel = Cirrious.CrossCore.Mvx.Resolve<ClusterGalleryViewModel>();
            AlbumGalleryViewModel.SetNavigator(this);
            
            CurrentTab = GalleryView.Albums;
        }

        public ClusterGalleryViewModel AlbumGalleryViewModel { get; private set;}

        public override void GotoGallery()
        {
            AlbumGalleryViewModel.DeSelectAllCluster();
            // Runs from the base CurrentTab setter whenever the tab changes.
            AlbumGalleryViewModel.IsLoadedAll = true;
        }

        public override void GoBack()
        {
            if (CurrentPage == GalleryPages.LightBox)
            {
                CurrentPage = GalleryPages.Photo;
            }
            else if (CurrentPage == GalleryPages.Photo)
            {
                // Undoes the full view that the base CurrentPage setter turned on when the Photo
                // page was entered. It is sent before the page changes.
                _messenger.Publish(new SwitchFullViewMessage(this,false));
                CurrentPage = GalleryPages.Cluster;
                AlbumGalleryViewModel.DeSelectAllCluster();
                AlbumGalleryViewModel.RaiseAllPropertiesChanged();
            }
        }

        public override void Open(Cluster cluster, string linkOnlineAlbumId)
        {
            // Calls made from the Photo or LightBox page are ignored.
            if (CurrentPage == GalleryPages.Cluster)
            {
                ShowPhotoGallery(cluster, linkOnlineAlbumId);
            }
        }

        private void ShowPhotoGallery(Cluster cluster, string linkOnlineAlbumId)
        {
            if (cluster == null)
                return;
            // Photos are loaded before the page switch, and the setter then raises change
            // notifications for every property.
            GetAllPhotoForCluster(cluster, linkOnlineAlbumId); 
            CurrentPage = GalleryPages.Photo;
            PhotoGalleryViewModel.ShowPhotoGalleryTutorial = _config.ShowPhotoGalleryTutorial;
        }

        private void GetAllPhotoForCluster(Cluster cluster, string linkOnlineAlbumId)
        {
            // Online album clusters load nothing here. Their photo data can arrive through the
            // linked-album and server-album messages that the base class handles.
            if (cluster.Type != ClusterType.OnlineAlbum)
            {
                PhotoGalleryViewModel.InitPhotoData (cluster,cluster.Photos);
            }
        }
    }
}
