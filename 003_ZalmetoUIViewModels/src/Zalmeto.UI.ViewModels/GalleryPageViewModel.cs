/*
 * Base class for the tabbed gallery pages. It tracks which tab is shown (Albums, Calendar,
 * Exchange) and which page is shown (Cluster, Photo, LightBox). From these it derives visibility
 * flags, and the page setter also reports analytics paths. Changing the page or the tab publishes
 * a notification check and raises change events for every property, so the flags are re-evaluated.
 * Messenger subscriptions on the main thread feed photo data into a photo gallery view model. That
 * view model, and a lightbox view model, are resolved with this page as their navigator. Share,
 * backup and download work runs as ExecutionItems pushed to the execution manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Plugins.Analytics;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.UI.ViewModels.Interfaces;
using System.Threading.Tasks;
using System.Threading;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.Wpf.ExecutionManager;

namespace Zalmeto.UI.ViewModels
{
    public abstract class GalleryPageViewModel : MvxViewModel, INavigateCluster,INavigatable
    {
        protected readonly IPhotoRepository _photoRepository;
        protected readonly IUploadRepository _uploadRepository;
        protected readonly ITradeRepository _tradeRepository;
        protected readonly IContactRepository _contactRepository;
        protected readonly IConfiguration _config;
        protected readonly IAnalyticsService _analyticsService;
        protected readonly IMvxMessenger _messenger;
        /// <summary>
        /// The MvvmCross messenger holds subscribers weakly, so these tokens are kept to keep the
        /// three subscriptions alive for the life of the page.
        /// </summary>
        private MvxSubscriptionToken _tokenLinkedAlbumPhotos;
        private MvxSubscriptionToken _tokenListAlbum;
        private MvxSubscriptionToken _tokenTutorialMessage;
        protected IExecutionManager _executionManager;
        /// <summary>
        /// Every page starts on the cluster overview.
        /// </summary>
        private GalleryPages _currentPage = GalleryPages.Cluster;
        private GalleryView _currentTab;
        private bool _isTutorial;
        private PhotoGalleryViewModel photoGalleryViewModel;
        private LightBoxViewModel lightBoxViewModel;
        private bool dataReady;
        
        public GalleryPageViewModel(IMvxMessenger messenger, IConfiguration config,
            IPhotoRepository photo, IUploadRepository upload, ITradeRepository trade, 
            IContactRepository contact, IAnalyticsService analysts,IExecutionManager executionManager)
        {
            _photoRepository = photo;
            _uploadRepository = upload;
            _tradeRepository = trade;
            _contactRepository = contact;
            _executionManager = executionManager;
            _config = config;
            _messenger = messenger;
            _analyticsService = analysts;
            _tokenLinkedAlbumPhotos = _messenger.SubscribeOnMainThread<GetAllPhotosForLinkedAlbumMessage>(OnGetAllPhotosForLinkedAlbumMessage);
            _tokenListAlbum = messenger.SubscribeOnMainThread<ListServerAlbumMessage>(OnListServerAlbumMessage);
            _tokenTutorialMessage = messenger.SubscribeOnMainThread<TutorialMessage>(OnTutorial);
            PhotoGalleryViewModel = Cirrious.CrossCore.Mvx.Resolve<PhotoGalleryViewModel>();
            PhotoGalleryViewModel.SetNavigator(this);
            LightBoxViewModel = Cirrious.CrossCore.Mvx.Resolve<LightBoxViewModel>();
            LightBoxViewModel.SetNavigator(this);
        }

        public GalleryPages CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Assigning the current value does nothing: no messages, no analytics, no
                // notifications.
                if (value != _currentPage)
                {
                    // Published while _currentPage still holds the old page.
                    _messenger.Publish(new CheckNotificationMessage(this));
                    _currentPage = value;
                    if (CurrentPage == GalleryPages.Photo)
                    {
                        // Entering Photo switches the view to full view. Subclasses publish the
                        // matching false message when going back.
                        _messenger.Publish(new SwitchFullViewMessage(this,true));
                    }

                    // The analytics path is the tab prefix plus a page suffix. For example,
                    // Calendar tab with LightBox page gives the Calendar prefix plus "/Lightbox",
                    // and the pageview request adds "[Page]" to it. An unknown tab gives an empty
                    // prefix.
                    string page = "";
                    if (CurrentTab == GalleryView.Albums)
                        page = "[Desktop-PC]/Backup/Backup-Online";
                    else if (CurrentTab == GalleryView.Calendar)
                        page = "[Desktop-PC]/My-Zalmeto/Photo-Events";
                    else if (CurrentTab == GalleryView.Exchange)
                        page = "[Desktop-PC]/My-Zalmeto/Shared-Photos";
                    if (_currentPage == GalleryPages.Photo)
                    {
                        page += "/Photo-Gallery";
                    }
					else if (_currentPage == GalleryPages.LightBox)
                    {
                        page += "/Lightbox";
                    }
                    else if (_currentPage == GalleryPages.Cluster)
                    {
                        page += "/Cluster-Gallery";
                    }
                    _analyticsService.EnterPage(page);
                    ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest(page + "[Page]");
                    // The Is*Visible flags are computed from CurrentPage and CurrentTab and have
                    // no change events of their own, so a notification for all properties
                    // refreshes them.
                    RaiseAllPropertiesChanged();
                }
            }
        }

        public PhotoGalleryViewModel PhotoGalleryViewModel
        {
            get { return photoGalleryViewModel; }
            protected set { photoGalleryViewModel = value; }
        }

        public LightBoxViewModel LightBoxViewModel
        {
            get { return lightBoxViewModel; }
            private set { lightBoxViewModel = value; }
        }

        public GalleryView CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (value != _currentTab)
                {
                    _messenger.Publish(new CheckNotificationMessage(this));
                    // The field is updated before GotoGallery, so subclasses see the new tab. The
                    // current page is left as it was.
                    _currentTab = value;
                    RaisePropertyChanged(() => CurrentTab);
                    GotoGallery();
                    RaiseAllPropertiesChanged();
                }
            }
        }

        public bool DataReady
        {
            get { return dataReady; }
            // Plain field with no change notification; bindings are not told when it changes.
            set { dataReady = value; }
        }

        public abstract void GotoGallery();

        public bool IsTutorial
        {
            get
            {
                return _isTutorial;
            }
            set
            {
                if (value != _isTutorial)
                {
                    // Raises a change event only on a real change.
                    _isTutorial = value;
                    RaisePropertyChanged(() => IsTutorial);
                }
            }
        }


        private void OnTutorial(TutorialMessage message)
        {
            this.IsTutorial = message.IsEnabled;
        }


        /// <summary>
        /// Both data handlers pass the cluster and photos straight to the photo gallery and leave
        /// CurrentPage unchanged.
        /// </summary>
        protected virtual void OnGetAllPhotosForLinkedAlbumMessage(GetAllPhotosForLinkedAlbumMessage message)
        {
            PhotoGalleryViewModel.InitPhotoData(message.Cluster, message.Photos);
        }

        private void OnListServerAlbumMessage(ListServerAlbumMessage message)
        {
            PhotoGalleryViewModel.InitPhotoData(message.Cluster, message.Photos);
        }

        /// <summary>
        /// type is read as a GalleryPages value. Cluster and Photo report the photo count; LightBox
        /// leaves the count at 0. For example, 5 photos shared from Photo gives "PhotoShared" with
        /// "5", while LightBox gives "SinglePhotoShared" with "0". Any other value sends an empty
        /// message key with "0". A backup Start message always goes out before the notification.
        /// </summary>
        private void ShowToastMessage(int photocount,int type,bool isShare)
        {
            var backupParam = 0;
            var message = string.Empty;
            switch((GalleryPages)type)
            {
                case  GalleryPages.Cluster:
                    backupParam = photocount;
                    message = isShare ? "PhotoShared" : "PhotoUploaded";
                    break;
                case  GalleryPages.Photo:
                    backupParam = photocount;
                    message =isShare? "PhotoShared" : "PhotoUploaded";
                    break;
                case  GalleryPages.LightBox:
                    message = isShare ? "SinglePhotoShared" : "SinglePhotoUploaded";
                    break;
            }
            BackupMessage msg = new BackupMessage(this, BackupState.Start);
            _messenger.Publish(msg);
            var notification = new NotificationMessage(this, NotificationTypeEnum.Backup, NotificationState.Normal,
            message, backupParam.ToString());
            _messenger.Publish(notification);
        }

        public void DoShare(Share share, int type)
        {
            // The token is read once, when DoShare is called. DoBackup and DoDownload instead read
            // it inside their item when it runs.
            var token = _executionManager.CancellationToken;
            // Items are declared in reverse order because each lambda refers to the item that
            // follows it. At run time the order is: upload, then invitees, then the delayed trade
            // report.
            ExecutionItem executionItem3 = ExecutionManager.CreateExecutionItem(ExecutionType.FileHash, () =>
            { 
                // The two later steps block while the execution manager's pause event is reset.
                // The upload step does not wait on it.
                _executionManager.PauseResetEvent.WaitOne();
                if (!token.IsCancellationRequested)
                {
                    // Blocks this item's thread for 20 seconds before the trade is reported and
                    // the share toast is shown.
                    Task.Delay(20000).Wait();
                    _tradeRepository.ReportTrade(share, false, false, null, null); 
                    ShowToastMessage(share.Photos.Count, type, true);
                }
                token.ThrowIfCancellationRequested(); 
            });

            ExecutionItem executionItem2 = ExecutionManager.CreateExecutionItem(ExecutionType.FileHash, () =>
            {
                _executionManager.PauseResetEvent.WaitOne();
                if (!token.IsCancellationRequested)
                {
                    _contactRepository.AddContactsToInvitedContactsAsync(share.Invitees);
                    _executionManager.PushAction(executionItem3);
                }
                token.ThrowIfCancellationRequested(); 
            });
            ExecutionItem executionItem = ExecutionManager.CreateExecutionItem(ExecutionType.FileHash, () =>
            {
                _uploadRepository.UploadPhotos(share.Photos);
                token.ThrowIfCancellationRequested(); 
                // The next step is pushed only if the upload returns and no cancellation was
                // requested.
                _executionManager.PushAction(executionItem2);
            });
            // This only guards queuing the first item. Exceptions thrown later inside the items
            // are not caught here.
            try
            {
                _executionManager.PushAction(executionItem);
            }
            catch (Exception ex)
            {
                _uploadRepository.GetLogger().Error("ClusterGallery View DoShare Error{0}",ex);
                throw;
            }
        }

        public void DoBackup(Share share, int count, int backupSource)
        {
            // backupSource becomes the type for ShowToastMessage, so it is read as a GalleryPages
            // value.
            ExecutionItem executionItem = ExecutionManager.CreateExecutionItem(ExecutionType.Backup, () =>
            {
                CancellationToken token = _executionManager.CancellationToken;

                try
                {
                    // The toast is shown only if the upload returns without throwing. Cancellation
                    // is checked only after both steps.
                    _uploadRepository.UploadPhotos(share.Photos);
                    ShowToastMessage(share.Photos.Count, backupSource, false);
                }
                catch (Exception ex)
                {
                    _uploadRepository.GetLogger().Error("ClusterGallery View DoBackup Error{0}", ex);
                    throw;
                }
                token.ThrowIfCancellationRequested(); 
            });

            try
            {
                _executionManager.PushAction(executionItem);
            }
            catch (Exception)
            {
            }
           
 
        }
     
        public void DoDownload(Share share, int count, int backupSource)
        {
            ExecutionItem executionItem = ExecutionManager.CreateExecutionItem(ExecutionType.Download, () =>
            {
                CancellationToken token = _executionManager.CancellationToken;
                // Downloads are saved into the current user's My Pictures folder.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                try
                {
                    _photoRepository.DownloadMultiplePhotos(share.Photos, path);
                }
                catch (Exception ex)
                {
                    _uploadRepository.GetLogger().Error("ExchangePhotoGallery DoDownload Error{0}", ex);
                    throw;
                }
                token.ThrowIfCancellationRequested(); 
            });
            
            try
            {
                _executionManager.PushAction(executionItem);
            }
            catch (Exception)
            {
            }
         
        }


        /// <summary>
        /// The default does nothing; subclasses decide how a cluster opens.
        /// </summary>
        public virtual void Open(Cluster cluster, string linkOnlineAlbumId)
        {
        }

        public void Open(Cluster cluster, IList<Photo> photos, Photo photo)
        {
            // The lightbox opens only from the Photo page; calls from other pages are ignored.
            if (CurrentPage == GalleryPages.Photo)
            {
                ShowLightBox(cluster, photos, photo);
            }
        }

        private void ShowLightBox(Cluster cluster, IList<Photo> photos,Photo photo)
        {
            // The method returns only when both cluster and photo are null. If only one is null,
            // the lightbox is still initialized.
            if (cluster == null && photo == null)
                return;
            // Display data is set before the page switch, and the photo gallery is passed along
            // with it.
            LightBoxViewModel.InitDisplayData(cluster, photos, photo, PhotoGalleryViewModel);
            CurrentPage = GalleryPages.LightBox;
        }


        public bool IsPhotoVisible
        {
            // On the Exchange tab, photos use IsExchangePhotoVisible instead, so these two flags
            // are never true together.
            get { return CurrentPage == GalleryPages.Photo && CurrentTab!= GalleryView.Exchange; }
        }
        public bool IsLightBoxVisible
        {
            get { return CurrentPage == GalleryPages.LightBox; }
        }
        public bool IsExchangeVisible
        {
            // On the Cluster page, at most one of the three tab flags is true at a time.
            get { return CurrentPage == GalleryPages.Cluster && CurrentTab == GalleryView.Exchange; }
        }
        public bool IsCalenderVisible
        {
            get { return CurrentPage == GalleryPages.Cluster && CurrentTab == GalleryView.Calendar; }
        }
        public bool IsAlbumVisible
        {
            get { return CurrentPage == GalleryPages.Cluster && CurrentTab == GalleryView.Albums; }
        }
        public bool IsExchangePhotoVisible
        {
            get { return CurrentPage == GalleryPages.Photo && CurrentTab == GalleryView.Exchange; }
        }

        /// <summary>
        /// The default does nothing; subclasses define how each page steps back.
        /// </summary>
        public virtual void GoBack()
        {
        }
    }
}
