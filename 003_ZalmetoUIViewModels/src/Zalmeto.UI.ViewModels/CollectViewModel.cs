/*
 * Coordinates the trade-photo screen by switching among a trade list, two photo galleries and a
 * lightbox, which are held as child view models that navigate back through this object. Trade data
 * arrives asynchronously: InitData asks the trade repository to reload, and the resulting
 * AllTradesMessage fills the trade list and sets DataReady. Upload progress, popup-close requests
 * and new notifications also arrive as messenger events handled on the main thread. Share, backup
 * and download work is wrapped in execution items and queued on a shared execution manager. A
 * share runs as a chain of three queued steps that ends in a toast notification.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.Wpf.ExecutionManager;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    /// <summary>
    /// CurrentView decides which single child view is visible; the four Is...Visible flags are
    /// derived from it and are raised again whenever it changes.
    /// </summary>
    public class CollectViewModel : MvxViewModel, INavigatableEx, INavigateCluster, IHelp
    {
        private readonly IConfiguration _configuration;
        private readonly ITradeRepository _tradeRepository;
        private readonly IUploadRepository _uploadRepository;
        private readonly IContactRepository _contactRepository;
        private readonly IPhotoRepository _photoRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Queue that runs share, backup and download items; those items read its cancellation
        /// token and pause event.
        /// </summary>
        private IExecutionManager _executionManager;
        /// <summary>
        /// Subscription tokens are kept in fields because an MvvmCross messenger subscription lasts
        /// only while its token is still referenced.
        /// </summary>
        private MvxSubscriptionToken _tokenUpload;
        private MvxSubscriptionToken _tokenAllTrades;
        private MvxSubscriptionToken _tokenClosePopup;
        private MvxSubscriptionToken _tokenNewNotification;
        /// <summary>
        /// Last trade collection delivered by an AllTradesMessage.
        /// </summary>
        private ICollection<Trade> _trades;
        /// <summary>
        /// Time of the last reload request; it starts at DateTime.MinValue, so the first InitData
        /// call always reloads.
        /// </summary>
        private DateTime _lastRefreshtime;
        /// <summary>
        /// View that was showing when the lightbox was opened; GoBack restores it.
        /// </summary>
        private CurrentCollectViewType _prev;

        private bool _showTradeTutorial;

        private MvxCommand _hideTradeTutorialCommand;
        private MvxCommand _onMouseDownCommand;
        private MvxCommand _onLoadedCommand;
        private MvxCommand _onUnloadedCommand;

        /// <summary>
        /// The trade list is the starting view; the CurrentView setter does not run for this
        /// initial value, so no page view is sent for it.
        /// </summary>
        private CurrentCollectViewType _currentView = CurrentCollectViewType.Trade;
        
        public CollectViewModel(IMvxMessenger messenger,IConfiguration config, IPhotoRepository photo, 
            ITradeRepository trade, IAnalyticsService analysts, IUploadRepository upload, 
            IExecutionManager executionManager, IContactRepository contact)
        {
            _configuration = config;
            _tradeRepository = trade;
            _photoRepository = photo;
            _analyticsService = analysts;
            _messenger = messenger;
            // Handlers run on the UI thread, so they can set bound properties directly.
            _tokenUpload = messenger.SubscribeOnMainThread<UploadMessage>(this.OnUploadMessage);
            _tokenAllTrades = messenger.SubscribeOnMainThread<AllTradesMessage>(this.OnAllTradesMessage);
            _tokenClosePopup = messenger.SubscribeOnMainThread<ClosePopupMessage>(this.OnClosePopupMessage);
            _tokenNewNotification = messenger.SubscribeOnMainThread<NewNotificationMessage>(this.OnNewNotificationMessage);

            // Each child view model is resolved from the container and given this object as its
            // navigator, which is how its Open and GoBack calls reach the methods below.
            TradeViewModel = Mvx.Resolve<CollectTradeViewModel>();
            TradeViewModel.SetNavigator(this);
            PhotoGalleryViewModel = Mvx.Resolve<PhotoGalleryViewModel>();
            PhotoGalleryViewModel.SetNavigator(this);
            PhotoGalleryViewModel.HeaderViewModel.BackBtnTitle = "BackStr";
            ExchangePhotoGalleryViewModel = Mvx.Resolve<ExchangePhotoGalleryViewModel>();
            ExchangePhotoGalleryViewModel.SetNavigator(this);
            ExchangePhotoGalleryViewModel.HeaderViewModel.BackBtnTitle = "BackStr";
            LightBoxViewModel = Mvx.Resolve<LightBoxViewModel>();
            LightBoxViewModel.SetNavigator(this);
            LightBoxViewModel.HeaderViewModel.BackBtnTitle = "BackStr";

            _uploadRepository = upload;
            _executionManager = executionManager;
            _contactRepository = contact;
        }

        /// <summary>
        /// Builds status text from upload progress; when Uploaded equals Total the finished text is
        /// shown, so 0 of 0 reads as finished with 0 files. For Uploaded 3 and Total 5 the text is
        /// "Uploading 3 of 5 photos: " followed by the current path.
        /// </summary>
        private void OnUploadMessage(UploadMessage message)
        {
            if (message.UploadProgress.Uploaded == message.UploadProgress.Total)
            {
                UploadStatus = string.Format("Upload finish. {0} files uploaded",message.UploadProgress.Uploaded);
            }
            else
            {
                UploadStatus = string.Format("Uploading {0} of {1} photos: {2}", message.UploadProgress.Uploaded,
                    message.UploadProgress.Total,message.UploadProgress.CurrentPath);
            }
        }
        /// <summary>
        /// Reply to the reload started in InitData; the trade list is refilled and all of its
        /// bindings are refreshed.
        /// </summary>
        private void OnAllTradesMessage(AllTradesMessage message)
        {
            _trades = message.Trades;
            DataReady = true;
            RaisePropertyChanged("DataReady");
            TradeViewModel.InitDisplayTrades(_trades);
            TradeViewModel.RaiseAllPropertiesChanged();
        }

        private void OnClosePopupMessage(ClosePopupMessage message)
        {
            // Closes the tutorial whenever a popup-close broadcast arrives, including the one this
            // class sends on mouse down.
            if (ShowTradeTutorial) HideTradeTutorial();
        }

        private void OnNewNotificationMessage(NewNotificationMessage message)
        {
            // Refreshes only the displayed trade whose line matches the notification.
            TradeViewModel.UpdateDisplayTrade(message.Notification.TradeLineId);
        }

        public CollectTradeViewModel TradeViewModel { get; private set; }

        public PhotoGalleryViewModel PhotoGalleryViewModel { get; private set; }

        public ExchangePhotoGalleryViewModel ExchangePhotoGalleryViewModel { get; private set; }

        public LightBoxViewModel LightBoxViewModel { get; private set; }

        /// <summary>
        /// A new value sends the analytics page view for that view, refreshes all four visibility
        /// flags and, on returning to the trade list, publishes a message that leaves full view;
        /// setting the same value does nothing.
        /// </summary>
        public CurrentCollectViewType CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                if (value != _currentView)
                {
                    _currentView = value;
                    if (_currentView == CurrentCollectViewType.Trade)
                    {
                        _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos[Page]");
                        _analyticsService.EnterPage("[Desktop-PC]/Give-N-Get/Trade-Photos");
                    }
                    else if (_currentView == CurrentCollectViewType.ExPhotoGallery || _currentView == CurrentCollectViewType.PhotoGallery)
                    {
                        _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Photo-Gallery[Page]");
                        _analyticsService.EnterPage("[Desktop-PC]/Give-N-Get/Trade-Photos/Photo-Gallery");
                    }
                    else if(_currentView == CurrentCollectViewType.LightBox)
                    {
                        _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Lightbox[Page]");
                        _analyticsService.EnterPage("[Desktop-PC]/Give-N-Get/Trade-Photos/Lightbox");
                    }
                    RaisePropertyChanged(() => IsLightBoxVisible);
                    RaisePropertyChanged(() => IsExGalleryVisible);
                    RaisePropertyChanged(() => IsGalleryVisible);
                    RaisePropertyChanged(() => IsTradeVisible);
                    // The gallery Open below publishes the matching message with true to enter
                    // full view.
                    if(_currentView==CurrentCollectViewType.Trade)
                        _messenger.Publish(new SwitchFullViewMessage(this,false));
                }
            }
        }

        public bool IsLightBoxVisible
        {
            get
            {
                return _currentView == CurrentCollectViewType.LightBox;
            }
        }

        public bool IsExGalleryVisible
        {
            get
            {
                return _currentView == CurrentCollectViewType.ExPhotoGallery;
            }
        }

        public bool IsGalleryVisible {
            get 
            {
                return _currentView == CurrentCollectViewType.PhotoGallery;
            }
        }

        public bool IsTradeVisible {
            get 
            {
                return _currentView == CurrentCollectViewType.Trade;
            }
        }

        private bool _dataReady = false;

        /// <summary>
        /// Requests a fresh trade list when the view loads; the result comes back later as an
        /// AllTradesMessage, not from this call. Nothing happens while the first-time setup dialog
        /// is pending.
        /// </summary>
        public async void InitData()
        {
            if(_configuration.ShowFirstTimeSetupDialog)
            {
                return;
            }

            // Reloads at most once per 10 seconds: with a load at t=0 s and another at t=5 s the
            // difference is 5, so the second load is skipped.
            if ((DateTime.Now - _lastRefreshtime).TotalSeconds>10)
            {
                _lastRefreshtime = DateTime.Now;
                // DataReady stays false until the AllTradesMessage handler sets it back to true.
                DataReady = false;
                await _tradeRepository.GetAllTrades(true);
            }
        }

        /// <summary>
        /// The exchange gallery is cleared before the view switches to it, and only then is it
        /// loaded with the cluster's photos.
        /// </summary>
        public void OpenExchange(Cluster cluster)
        {
            ExchangePhotoGalleryViewModel.ClearData(null);
            CurrentView = CurrentCollectViewType.ExPhotoGallery;
            ExchangePhotoGalleryViewModel.InitPhotoData(cluster, cluster.Photos, null);
        }

        /// <summary>
        /// Switches to the gallery, publishes a message to enter full view, then loads the
        /// cluster's photos.
        /// </summary>
        public void Open(Cluster cluster,string linkOnlineAlbumId)
        {
            CurrentView = CurrentCollectViewType.PhotoGallery;
            _messenger.Publish(new SwitchFullViewMessage(this,true));
            PhotoGalleryViewModel.InitPhotoData(cluster,cluster.Photos);
        }

        /// <summary>
        /// Opens the lightbox on one photo within an explicit photo list and remembers the current
        /// view for GoBack.
        /// </summary>
        public void Open(Cluster cluster, IList<Photo> photos, Photo photo)
        {
            _prev = CurrentView;
            CurrentView = CurrentCollectViewType.LightBox;
            LightBoxViewModel.InitDisplayData(cluster, photos, photo, ExchangePhotoGalleryViewModel);
        }

        /// <summary>
        /// Same as the overload above, but the lightbox pages through all of the cluster's photos.
        /// </summary>
        public void Open(Cluster cluster, Photo photo)
        {
            _prev = CurrentView;
            CurrentView = CurrentCollectViewType.LightBox;
            LightBoxViewModel.InitDisplayData(cluster, cluster.Photos, photo, ExchangePhotoGalleryViewModel);
        }

        /// <summary>
        /// The lightbox returns to whichever view opened it and either gallery returns to the trade
        /// list; on the trade list nothing happens.
        /// </summary>
        public void GoBack()
        {
            if(CurrentView == CurrentCollectViewType.LightBox)
                CurrentView = _prev;
            else if(CurrentView == CurrentCollectViewType.ExPhotoGallery || CurrentView == CurrentCollectViewType.PhotoGallery)
                CurrentView = CurrentCollectViewType.Trade;  
        }

        /// <summary>
        /// Reports true while the trade tutorial is shown, whatever the load state, so the view
        /// counts as ready while the tutorial is up.
        /// </summary>
        public bool DataReady
        {
            get
            {
                if (ShowTradeTutorial)
                    return true;
                else
                return _dataReady;
            }
            set
            {
                if (_dataReady != value)
                {
                    _dataReady = value;
                    RaisePropertyChanged(() => DataReady);
                }
            }
        }

        private string _uploadStatus = "";

        public string UploadStatus
        {
            get
            {
                return _uploadStatus;
            }
            set
            {
                if (_uploadStatus != value)
                {
                    _uploadStatus = value;
                    RaisePropertyChanged("UploadStatus");
                }
            }
        }

        /// <summary>
        /// Also stores the new value in configuration and raises DataReady, because the DataReady
        /// getter depends on this flag.
        /// </summary>
        public bool ShowTradeTutorial
        {
            get
            {
                return _showTradeTutorial;
            }
            set
            {
                if (value == _showTradeTutorial)
                    return;

                _showTradeTutorial = value;
                _configuration.ShowTradeTutorial = value;

                RaisePropertyChanged(() => ShowTradeTutorial);
                RaisePropertyChanged(() => DataReady);
            }
        }

        /// <summary>
        /// Each command is created on first read, and the same instance is returned afterwards.
        /// </summary>
        public ICommand HideTradeTutorialCommand
        {
            get
            {
                _hideTradeTutorialCommand = _hideTradeTutorialCommand ?? new MvxCommand(HideTradeTutorial);
                return _hideTradeTutorialCommand;
            }
        }
        private void HideTradeTutorial()
        {
            _configuration.ShowTradeTutorial = false;
            ShowTradeTutorial = false;
        }

        public ICommand OnMouseDownCommand
        {
            get
            {
                _onMouseDownCommand = _onMouseDownCommand ?? new MvxCommand(OnMouseDown);
                return _onMouseDownCommand;
            }
        }
        public ICommand OnLoadedCommand
        {
            get
            {
                _onLoadedCommand = _onLoadedCommand ?? new MvxCommand(OnLoaded);
                return _onLoadedCommand;
            }
        }

        public ICommand OnUnloadedCommand
        {
            get
            {
                _onUnloadedCommand = _onUnloadedCommand ?? new MvxCommand(OnUnloaded);
                return _onUnloadedCommand;
            }
        }

        /// <summary>
        /// Broadcasts a popup-close message to all subscribers; this class is one of them, so a
        /// click also hides the trade tutorial.
        /// </summary>
        private void OnMouseDown()
        {
            _messenger.Publish(new ClosePopupMessage(this));
        }

        /// <summary>
        /// Loading the view triggers the throttled reload in InitData.
        /// </summary>
        private void OnLoaded()
        {
            InitData();
        }
        private void OnUnloaded()
        {
        }

        /// <summary>
        /// Queues a three-step chain: the first item uploads the photos and queues the invite item,
        /// which records the invitees and queues the report item, which reports the trade and shows
        /// a share toast. The later steps wait on the manager's pause event and are skipped if
        /// cancellation was requested; the token is captured once here, when the share is
        /// scheduled.
        /// </summary>
        public void DoShare(Share share,int shareSource)
        {
            CancellationToken ct = _executionManager.CancellationToken;
            ExecutionItem reportExecute = ExecutionManager.CreateExecutionItem(ExecutionType.FileHash, () =>
            {
                _executionManager.PauseResetEvent.WaitOne();
                if (!ct.IsCancellationRequested)
                {
                    // Blocks this item's thread for 20 seconds before the trade is reported.
                    Task.Delay(20000).Wait();
                    _tradeRepository.ReportTrade(share, false, false, null, null);
                    ShowToastMessage(share.Photos.Count, shareSource, true);
                }
                // Throws OperationCanceledException after a skipped step, so the item ends as
                // cancelled.
                ct.ThrowIfCancellationRequested();
            });
            ExecutionItem inviteExecute = ExecutionManager.CreateExecutionItem(ExecutionType.FileHash, () =>
            {
                _executionManager.PauseResetEvent.WaitOne();
                if (!ct.IsCancellationRequested)
                {
                    _contactRepository.AddContactsToInvitedContactsAsync(share.Invitees);
                    _executionManager.PushAction(reportExecute);
                }
                ct.ThrowIfCancellationRequested();
            });
            ExecutionItem shareExecute = ExecutionManager.CreateExecutionItem(ExecutionType.FileHash, () =>
            {
                _uploadRepository.UploadPhotos(share.Photos);
                // A cancellation during the upload stops the chain before the invite step is
                // queued.
                ct.ThrowIfCancellationRequested();
                _executionManager.PushAction(inviteExecute);
            });
            // Only an exception raised while queuing the first item is logged here; it is then
            // rethrown to the caller.
            try
            {
                _executionManager.PushAction(shareExecute);
            }
            catch (Exception error)
            {
                _uploadRepository.GetLogger().Error("CollectPhotoGallery View DoShare Error{0}", error);
                throw;
            }
        }

        /// <summary>
        /// Queues one upload item; unlike DoShare, the cancellation token is read when the item
        /// runs. Upload errors are logged and rethrown inside the item, and a cancellation thrown
        /// while queuing is ignored.
        /// </summary>
        public void DoBackup(Share share,int count,int backupSource)
        {
            ExecutionItem backupExecute = ExecutionManager.CreateExecutionItem(ExecutionType.Upload, () =>
            {
                CancellationToken ct = _executionManager.CancellationToken;
                try {
                    _uploadRepository.UploadPhotos(share.Photos);
                    // backupSource selects the page-specific toast text.
                    ShowToastMessage(share.Photos.Count, backupSource, false);
                }catch(Exception error){
                    _uploadRepository.GetLogger().Error("ClusterGallery View DoBackup Error{0}",error);
                    throw;
                }
                ct.ThrowIfCancellationRequested();
            });
            try
            {
                _executionManager.PushAction(backupExecute);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Queues one item that downloads the share's photos into the current user's My Pictures
        /// folder, logging and rethrowing any download error; exceptions raised while queuing are
        /// swallowed.
        /// </summary>
        public void DoDownload(Share share,int count,int backupSource)
        {
            ExecutionItem downloadExecute = ExecutionManager.CreateExecutionItem(ExecutionType.Download, () =>
            {
                CancellationToken ct = _executionManager.CancellationToken;
                string localpath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                try
                {
                    _photoRepository.DownloadMultiplePhotos(share.Photos,localpath);
                }
                catch (Exception error)
                {
                    _uploadRepository.GetLogger().Error("CollectPhotoGallery View DoDownload Error{0}", error);
                    throw;
                }
                ct.ThrowIfCancellationRequested();
            });
            try
            {
                _executionManager.PushAction(downloadExecute);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the page type to toast text and publishes it as a ClusterGalleryPage info
        /// notification. Cluster and Photo pass the photo count; LightBox sends the single-photo
        /// text with count 0, so the count string is "0". An unmatched type sends an empty message
        /// and "0".
        /// </summary>
        private void ShowToastMessage(int photocount,int type,bool isShare)
        {
            int count = 0;
            string message= string.Empty;
            switch ((GalleryPages)type)
            {
                case GalleryPages.Cluster:
                    count = photocount;
                    message = isShare?"PhotoShared":"PhotoUploaded";
                    break;
                case GalleryPages.Photo:
                    count = photocount;
                    message = isShare ? "PhotoShared" : "PhotoUploaded";
                    break;
                case GalleryPages.LightBox:
                    message = isShare ? "SinglePhotoShared" : "SinglePhotoUploaded";
                    break;
            }
            NotificationMessage notification = new NotificationMessage(this, NotificationTypeEnum.ClusterGalleryPage, NotificationState.InfoKey,message,count.ToString());
            _messenger.Publish(notification);
        }

        /// <summary>
        /// Goes through the ShowTradeTutorial setter, so the choice is also stored in
        /// configuration.
        /// </summary>
        public void ShowTutorial()
        {
            ShowTradeTutorial = true;
        }
    }
}
