/*
 * Shows people clusters as a photo-exchange gallery and falls back to an education view when there
 * are none. Refresh asks the photo repository for all people clusters; the answer arrives later as
 * a GetAllPeopleClusterMessage, handled on the main thread, which feeds InitClusterData to filter,
 * wrap and register the clusters with the inherited gallery list. An OpenPeopleClusterMessage that
 * arrives before any clusters are loaded is parked in _openId and opened once the list is built.
 * The tutorial flag is written through to IConfiguration, and a ClosePopupMessage or
 * CloseTutorialCommand clears it.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;
using System;
using System.Linq;
using Cirrious.CrossCore;

namespace Zalmeto.UI.ViewModels
{
    public class ExchangeGalleryViewModel : GalleryViewModel, IHelp
    {
        /// <summary>
        /// The tokens are kept in fields because an MvvmCross messenger subscription ends once its
        /// token is garbage-collected.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenClosePopup;
        private readonly MvxSubscriptionToken _tokenOpenPeopleCluster;
        private readonly MvxSubscriptionToken _tokenListPeople;
        public bool _isEducation;
        public EducationTutorialViewModel EducationMsgViewModel { get; private set; }
        /// <summary>
        /// Starting at MinValue makes the first Refresh always pass the ten-second check.
        /// </summary>
        DateTime _lastRefreshtime = DateTime.MinValue;
        private bool _isFirstPhotoExchange;

        public ExchangeGalleryViewModel(IMvxMessenger messenger, IPhotoRepository photo, IUploadRepository uploadRepository, IAnalyticsService analysts, IConfiguration configuration)
            : base(messenger, photo, analysts, configuration)
        {
            _tokenClosePopup = messenger.SubscribeOnMainThread<ClosePopupMessage>(OnClosePopupMessage);
            _tokenOpenPeopleCluster = messenger.SubscribeOnMainThread<OpenPeopleClusterMessage>(OnOpenPeopleClusterMessage);
            _tokenListPeople = messenger.SubscribeOnMainThread<GetAllPeopleClusterMessage>(OnGetAllPeopleClusterMessage);
            EducationMsgViewModel = Mvx.Resolve<EducationTutorialViewModel>();
            ClusterHeight = 300;

            InitializeHeader();
        }

        public void Refresh()
        {
            // Throttles requests: a call 5 seconds after the last request or reply is skipped,
            // while one 11 seconds later goes through. The reply handler also resets this
            // timestamp.
            if ((DateTime.Now - _lastRefreshtime).TotalSeconds > 10)
            {
                DataReady = false;
                IsEducation = false;
                // Returns nothing to use here; the clusters come back through
                // OnGetAllPeopleClusterMessage.
                _photoRepository.GetAllPeopleClustersAsync();
                _lastRefreshtime = DateTime.Now;
            }
        }

        public void InitializeHeader()
        {
            HeaderViewModel.Session = this;
            HeaderViewModel.HasSort = false;
            HeaderViewModel.CanSelectItems = true;
            HeaderViewModel.IsBackupAvailable = false;
            HeaderViewModel.ViewButtonTitle = "ViewAlbum";
            HeaderViewModel.ShowDisableShareBtn = true;
            HeaderViewModel.ShowDisableBackupBtn = false;
            HeaderViewModel.ShowDisableViewBtn = false;
            HeaderViewModel.CanView = false;
            HeaderViewModel.IsShareAvailable = false;

            // Any assignment to IsShare switches the tutorial to its share layout; the value
            // itself is ignored.
            EducationMsgViewModel.IsShare = true;
            HeaderViewModel.RaiseAllPropertiesChanged();

        }

        public bool IsEducation
        {
            get { return _isEducation; }
            set
            {
                // Equal values return early, so the header title and change event are only touched
                // on a real switch.
                if (_isEducation == value) return;
                _isEducation = value;

                if(_isEducation) HeaderViewModel.HeaderTitle = "SharedPhotoStr";
                else HeaderViewModel.HeaderTitle = string.Empty;

                RaisePropertyChanged(() => IsEducation);
            }
        }

        string _openId = null;
        private void OnOpenPeopleClusterMessage(OpenPeopleClusterMessage message)
        {
            // _clusters stays null until a cluster list has been built, so the id is remembered; a
            // later request overwrites an earlier one. When the list exists but holds no matching
            // id, nothing opens.
            if (_clusters == null)
            {
                _openId = message.ContactId;
            }
            else
            {
                var displayCluster = _clusters.FirstOrDefault(c => c.Cluster.Id == message.ContactId);
                if (displayCluster != null)
                {
                    Open(displayCluster);
                }
            }
            
        }

        private void OnGetAllPeopleClusterMessage(GetAllPeopleClusterMessage message)
        {
            DataReady = true;
            _lastRefreshtime = DateTime.Now;
            
            InitClusterData(message.Clusters);
        }

        /// <summary>
        /// A null list shows the education view straight away; a list with no People clusters shows
        /// it too, after the share and view buttons are turned off.
        /// </summary>
        public void InitClusterData(System.Collections.Generic.IEnumerable<Cluster> clusters)
        {
            if (clusters == null)
            {
                IsEducation = true;
            }
            else
            {
                // Turns on the disabled view button only when neither it nor CanView is already
                // on, as InitializeHeader leaves them.
                if (!HeaderViewModel.ShowDisableViewBtn && !HeaderViewModel.CanView) HeaderViewModel.ShowDisableViewBtn = true;

                _clusters = clusters.Where(c => c.Type == ClusterType.People)
                    .Select(c => DisplayCluster.Create(c, _photoRepository, true)).ToList();
                if (_clusters == null || !_clusters.Any())
                {
                    HeaderViewModel.ShowDisableViewBtn = false;
                    HeaderViewModel.ShowDisableShareBtn = false;
                }

                _clusters.ToList().ForEach(s => { 
                    s.SubTitleVisible = false;
                    s.GenerateThumbnails(s.Cluster.ThumbnailPhotos);
                    
                });

                if(_clusters.Count == 0)
                {
                    IsEducation = true;
                }
                else
                {
                    HeaderViewModel.IsShareAvailable = true;
                    
                    
                    foreach (var cluster in _clusters)
                    {
                        var c = cluster;
                        
                        {
                            // Handlers are attached to each wrapper so the inherited gallery logic
                            // sees its property changes and open events.
                            c.PropertyChanged += DisplayClusterPropertyChanged;
                            c.Opened += DisplayClusterOpened;
                            c.Title = c.Title + " - photo exchange";
                        }
                    }
                    
                    SetCurrentClusterList(_clusters);
                    
                    // A pending open request is handled only after SetCurrentClusterList, and
                    // _openId is cleared whether or not a match was found.
                    if (_openId != null)
                    {
                        var displayCluster = _clusters.FirstOrDefault(c => c.Cluster.Id == _openId);
                        if (displayCluster != null)
                        {
                            Open(displayCluster);
                        }
                        _openId = null;
                    }

                    IsEducation = false;

                    PublishSelectionCountChanged();
                    RaiseAllPropertiesChanged();


                }
            }
      }

        public bool ShowPhotoExchangeTutorial
        {
            get { return _isFirstPhotoExchange; }
            set
            {
                if (value == _isFirstPhotoExchange) return;
                _isFirstPhotoExchange = value;
                // Resolved from the container on each change rather than taken from the
                // constructor, and stores the new value in ShowPhotoExchangeTutorial there.
                IConfiguration configuration = Mvx.Resolve<IConfiguration>();
                configuration.ShowPhotoExchangeTutorial = value;

                RaisePropertyChanged(() => ShowPhotoExchangeTutorial);
            }
        }

        private void OnClosePopupMessage(ClosePopupMessage message)
        {
            // Any popup close also hides the photo-exchange tutorial if it is showing.
            if (ShowPhotoExchangeTutorial)
                ShowPhotoExchangeTutorial = false;
        }

        private MvxCommand _closeTutorialCommand;

        public System.Windows.Input.ICommand CloseTutorialCommand
        {
            get
            {
                _closeTutorialCommand = _closeTutorialCommand ?? new MvxCommand(() =>
                {
                    ShowPhotoExchangeTutorial = false;
                });
                return _closeTutorialCommand;
            }
        }

        public void ShowTutorial()
        {
            ShowPhotoExchangeTutorial = true;
        }
    }
}
