/*
 * Coordinates a gallery page with a calendar tab and an exchange tab. It resolves four child view
 * models and registers itself as each one's navigator, then moves the inherited CurrentPage
 * between cluster, photo and light-box pages. Opening a cluster sends people clusters to the
 * exchange photo gallery, and sends other clusters to the calendar photo gallery when the calendar
 * tab is current. People photos either load at once from the cluster or are requested from the
 * photo repository under a fresh sequence id. The messenger reply carrying that id then fills the
 * exchange photo gallery on the main thread.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Repositories;
using Zalmeto.UI.ViewModels.ViewModels;
using System;
using Zalmeto.Core.Repositories.Messages;
using Cirrious.MvvmCross.ViewModels;

namespace Zalmeto.UI.ViewModels
{
	public class MyZalmetoViewModel : GalleryPageViewModel
	{
        /// <summary>
        /// The token is kept in a field because an MvvmCross messenger subscription ends once its
        /// token is garbage collected.
        /// </summary>
        private MvxSubscriptionToken _tokenListPeoplePhoto2;

		public MyZalmetoViewModel(
			IMvxMessenger messenger,
			IConfiguration config,
			IPhotoRepository photo,
			IUploadRepository upload,
			ITradeRepository trade,
			IContactRepository contact,
			IAnalyticsService analysts,
			IExecutionManager executionManager)
			: base(messenger, config, photo, upload, trade, contact, analysts, executionManager)
		{
			CalenderGalleryViewModel = Mvx.Resolve<CalenderGalleryViewModel>();
			CalenderGalleryViewModel.SetNavigator(this);

			CalenderPhotoGalleryViewModel = Mvx.Resolve<CalenderPhotoGalleryViewModel>();
			CalenderPhotoGalleryViewModel.SetNavigator(this);
			// PhotoGalleryViewModel is the inherited slot that ShowPhotoGallery uses to set the
			// tutorial flag, and here it points at the calendar photo gallery.
			PhotoGalleryViewModel = CalenderPhotoGalleryViewModel;

			ExchangeGalleryViewModel = Mvx.Resolve<ExchangeGalleryViewModel>();
			ExchangeGalleryViewModel.SetNavigator(this);

			ExchangePhotoGalleryViewModel = Mvx.Resolve<ExchangePhotoGalleryViewModel>();
			ExchangePhotoGalleryViewModel.SetNavigator(this);

            // SubscribeOnMainThread delivers each reply on the UI thread, so the handler can set
            // bound properties directly.
            _tokenListPeoplePhoto2 = messenger.SubscribeOnMainThread<GetPeopleClusterPhotos2Message>(OnGetPeopleClusterPhotos2Message);
		}

        private void OnGetPeopleClusterPhotos2Message(GetPeopleClusterPhotos2Message message)
        {
            // DataReady is raised only when InitPhotoData reports success. Seq is the id that
            // OpenExchangePhotoGallery created and passed to ClearData and to the repository
            // request.
            if(ExchangePhotoGalleryViewModel.InitPhotoData(message.Cluster, message.Photos, message.Seq))
                ExchangePhotoGalleryViewModel.DataReady = true;
        }

		/// <summary>
		/// Any tab other than Calendar or Exchange, such as Albums, leaves the page unchanged.
		/// </summary>
		public override void GotoGallery()
		{
			if (CurrentTab == GalleryView.Calendar)
			{
				GotoCalender();
			}
			else if (CurrentTab == GalleryView.Exchange)
			{
				GotoExchange();
			}
		}

		public CalenderGalleryViewModel CalenderGalleryViewModel { get; private set; }
		public CalenderPhotoGalleryViewModel CalenderPhotoGalleryViewModel { get; private set; }

		public ExchangeGalleryViewModel ExchangeGalleryViewModel { get; private set; }
		public ExchangePhotoGalleryViewModel ExchangePhotoGalleryViewModel { get; private set; }

		/// <summary>
		/// Reads and writes pass straight through to the exchange gallery, so both always see the
		/// same flag.
		/// </summary>
		public bool ShowPhotoExchangeTutorial
		{
			get { return ExchangeGalleryViewModel.ShowPhotoExchangeTutorial; }
			set { ExchangeGalleryViewModel.ShowPhotoExchangeTutorial = value; }
		}

		/// <summary>
		/// Linked-album photos always feed the calendar photo gallery, whatever tab is current.
		/// </summary>
		protected override void OnGetAllPhotosForLinkedAlbumMessage(GetAllPhotosForLinkedAlbumMessage message)
		{
			CalenderPhotoGalleryViewModel.InitPhotoData(message.Cluster, message.Photos);
		}
		
		public void Refresh()
		{
			// Only the gallery whose inherited visibility flag is set is refreshed, and the
			// calendar wins if both flags are set.
			if (IsCalenderVisible)
				CalenderGalleryViewModel.Refresh();
			else if (IsExchangeVisible)
				ExchangeGalleryViewModel.Refresh();
		}

		/// <summary>
		/// Light box steps back to photo. Photo switches full view off, returns to the cluster page
		/// and clears the selections in both galleries. On the cluster page nothing happens.
		/// </summary>
		public override void GoBack()
		{
			if (CurrentPage == GalleryPages.LightBox)
			{
				CurrentPage = GalleryPages.Photo;
			}
			else if (CurrentPage == GalleryPages.Photo)
			{
				_messenger.Publish(new SwitchFullViewMessage(this, false));

				CurrentPage = GalleryPages.Cluster;
				// Calendar properties are raised again so its view rebinds after coming back from
				// the photo page.
				CalenderGalleryViewModel.RaiseAllPropertiesChanged();
				CalenderGalleryViewModel.DeSelectAllCluster();
				ExchangeGalleryViewModel.DeSelectAllCluster();
			}
		}

		public override void Open(Cluster cluster, string linkOnlineAlbumId)
		{
			// Opening is ignored unless the cluster list is showing, so a second Open call from
			// the photo page does nothing.
			if (CurrentPage == GalleryPages.Cluster)
			{
				ShowPhotoGallery(cluster, linkOnlineAlbumId);
			}
		}

		private void ShowPhotoGallery(Cluster cluster, string linkOnlineAlbumId)
		{
			// A null cluster leaves the current page unchanged.
			if (cluster == null) return;

			// A non-people cluster with the exchange tab current opens no gallery, yet the page
			// still switches to Photo below.
			if (cluster.Type == ClusterType.People)
				OpenExchangePhotoGallery(cluster);
			else if (CurrentTab == GalleryView.Calendar)
				OpenCalenderGallery(cluster, linkOnlineAlbumId);

			CurrentPage = GalleryPages.Photo;
			// The tutorial flag goes to whatever PhotoGalleryViewModel holds, which the
			// constructor sets to the calendar photo gallery.
			PhotoGalleryViewModel.ShowPhotoGalleryTutorial = _config.ShowPhotoGalleryTutorial;
		}

		private void OpenExchangePhotoGallery(Cluster cluster)
		{
			if (cluster.Type == ClusterType.People)
			{
                // Each open gets its own id, which ties together the clear, the request and the
                // reply message.
                var seq = Guid.NewGuid().ToString();
                ExchangePhotoGalleryViewModel.ClearData(seq);

		        // With no photos, DataReady is cleared and the photos are fetched asynchronously.
		        // The result comes back through OnGetPeopleClusterPhotos2Message.
		        if (cluster.Photos == null || cluster.Photos.Count == 0)
		        {
		            ExchangePhotoGalleryViewModel.DataReady = false;
		            _photoRepository.GetPeopleClusterPhotos2Async(cluster, seq);
		        }
		        else
		        {
		            ExchangePhotoGalleryViewModel.InitPhotoData(cluster, cluster.Photos, seq);
		        }
			}
		}

		private void OpenCalenderGallery(Cluster cluster, string linkOnlineAlbumId)
		{
			// The calendar's year clusters and remote months are handed, together with the chosen
			// cluster, to the calendar photo gallery.
			var clusters = CalenderGalleryViewModel.GetYearClusters();
			var remoteMonths = CalenderGalleryViewModel.GetRemoteClusterMonths();
			CalenderPhotoGalleryViewModel.SetMonthClusters(clusters, cluster, remoteMonths);
		}

		private void GotoCalender()
		{
			CurrentPage = GalleryPages.Cluster;
			CurrentTab = GalleryView.Calendar;
			// a workaround for refresh calender
			CalenderGalleryViewModel.Refresh();
			CalenderGalleryViewModel.DeSelectAllCluster();
		}
		
		private void GotoExchange()
		{
			CurrentPage = GalleryPages.Cluster;
			CurrentTab = GalleryView.Exchange;
			// DataReady is cleared before the people clusters are requested with a null argument,
			// and the async result is not handled in this class.
			ExchangeGalleryViewModel.DataReady = false;
			ExchangeGalleryViewModel.DeSelectAllCluster();
			ExchangeGalleryViewModel.IsEducation = false;
            _photoRepository.GetAllPeopleClustersAsync(null);
			ExchangeGalleryViewModel.ShowPhotoExchangeTutorial = _config.ShowPhotoExchangeTutorial;
		}
		
		/// <summary>
		/// Switches to the albums tab on the cluster page.
		/// </summary>
		void GotoAlbums()
		{
			CurrentPage = GalleryPages.Cluster;
			CurrentTab = GalleryView.Albums;
		}
	}
}
