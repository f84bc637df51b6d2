/*
 * Keeps a gallery list of album clusters in step with photo and cluster update notifications, and
 * lets the user filter and sort that list. The constructor registers with the photo item listener
 * and the messenger, puts a filter callback on the DisplayClusters view over _currentClusterList,
 * and applies the default sort through DoSort. Updates flow from NotifyPhotoOperation through
 * UpdateCollection into HandleClusterChanged or HandlePhotoChanged, which make their list edits
 * inside synchronous uiContext.Send calls. DoSort splits a sort request by enum range into Filter,
 * which chooses the filter predicate, and SortLevel2, which sets the sort key and direction.
 * _level1Sort, _level2Sort and _orderSort remember the choices so that changing one level
 * reapplies the others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.PhotoItemListener;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;

namespace Zalmeto.UI.ViewModels
{
    /// <summary>
    /// The interfaces are served by NotifyPhotoOperation for updates, Sort and GetSortList for the
    /// sort menu, Backup for backup, and ShowTutorial for help.
    /// </summary>
    public class ClusterGalleryViewModel : GalleryViewModel, IPhotoNotification, ISortable, IBackupable, IHelp
    {
        /// <summary>
        /// Gates the delayed tutorial in ShowSharingSortTutorial. The ShowSortTutorial setter and
        /// MakeEnableBestMatch both write it.
        /// </summary>
        private bool _sharingSuggestionAvailable = false;

        /// <summary>
        /// Read by the DisplayClusters Filter callback. Null lets every cluster through, and Filter
        /// assigns it for each filter choice.
        /// </summary>
        private Predicate<DisplayCluster> _filterPredicate;
        /// <summary>
        /// MvvmCross messenger subscriptions are kept only while their token is referenced, so each
        /// token is held in a field for the life of the view model.
        /// </summary>
        private MvxSubscriptionToken _tokenSortPopup;
        private MvxSubscriptionToken _tokenInitClusterProgress;
        private IPhotoItemListener _photoItemListener;
        private MvxSubscriptionToken _tokenAutoUpload;
        private MvxSubscriptionToken _tokenBackup;

        private bool _showSortTutorial;
        private MvxCommand _closeSoretTutorialCommand;
        /// <summary>
        /// _level1Sort holds the filter choice, _level2Sort the sort key and _orderSort the
        /// direction.
        /// </summary>
        private MyZalmetoSort _level1Sort;
        private MyZalmetoSort _level2Sort;
        private MyZalmetoSort _orderSort;
        /// <summary>
        /// SetFilter compares the new state with this flag, so the selection count is published
        /// only when filtering switches on or off.
        /// </summary>
        private bool filtered = false;
        private int _sortType;

        private bool _showAlbumTutorial;
        private bool _isAddingItems;
        private bool _isLoadedAll;
        
        public ClusterGalleryViewModel(IMvxMessenger messenger, IPhotoRepository photo, IAnalyticsService analysts, IConfiguration config, IPhotoItemListener photoItemListener)
            : base(messenger, photo, analysts, config)
        {
            // Stage messages arrive on the main thread, and only Step2Completed is acted on.
            _tokenInitClusterProgress = messenger.SubscribeOnMainThread<InitClusterProgressMessage>(OnInitClusterProgressMessage);
            // Must run before DoSort below, because SetGroup changes the menu selection only when
            // _clusterSort is not null.
            InitializeHeader();

            _photoItemListener = photoItemListener;
            // Registers this instance as the IPhotoNotification target, so updates reach
            // NotifyPhotoOperation.
            _photoItemListener.Listen(this);

            // Filtering and sorting act on this view, so _currentClusterList keeps its own order
            // and contents.
            DisplayClusters.Source = _currentClusterList;

            // View.Refresh in Filter re-runs this callback for every item against the current
            // predicate.
            DisplayClusters.Filter += (sender, args) =>
            {
                if (_filterPredicate == null)
                    args.Accepted = true;
                else
                    args.Accepted = _filterPredicate((DisplayCluster)args.Item);
            };

            IsLoadedAll = false;
            // Stays true until the Step2Completed progress message clears it.
            IsAddingItems = true;

            ShowAlbumTutorial = _config.ShowAlbumTutorial;

            // These defaults must be set before DoSort(Reset). The Reset branch of Filter copies
            // them into _level2Sort and _orderSort, so the first sort is ascending by Title.
            DefaultSortLevel2 = MyZalmetoSort.Alphabetical;
            DefaultSortOrder = MyZalmetoSort.Ascending;
            DoSort((int)MyZalmetoSort.Reset);

            // Plain Subscribe runs the handler on the publishing thread. The handler only starts a
            // background task.
            _tokenSortPopup = _messenger.Subscribe<ShowSortMessage>(OnShowPopup);
            // After an auto upload or a backup, Refresh updates the BackedUp and Shared bindings
            // of every cluster.
            _tokenAutoUpload = messenger.SubscribeOnMainThread<AutoUploadMessage>(AutoUploadMessage => Refresh());
            _tokenBackup = messenger.SubscribeOnMainThread<BackupMessage>(BackupMessage => Refresh());
        }

        protected void InitializeHeader()
        {
            // Holds the sort menu state. SetGroup and ChangeEnableGroup later change its selection
            // and enabled flags by ref.
            _clusterSort = SortHelper.GetClusterSortList();

            // Define header state
            HeaderViewModel.Session = this;
            HeaderViewModel.HasSort = true;
            HeaderViewModel.IsBackupAvailable = true;
            HeaderViewModel.ViewButtonTitle = "ViewAlbum";
            HeaderViewModel.CanAutoBackup = true;
            HeaderViewModel.IsShareAvailable = false;
            HeaderViewModel.ShowDisableViewBtn = true;
            HeaderViewModel.ShowDisableBackupBtn = true;
            HeaderViewModel.CanSelectItems = true;


            // Call the headers RaiseAllPropertiesChanged so the UI
            // Updates when the HeaderViewModel is first applied.
            HeaderViewModel.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Neither property raises change notification itself. The change to IsAddingItems reaches
        /// the UI through RaiseAllPropertiesChanged in OnInitClusterProgressMessage.
        /// </summary>
        public bool IsAddingItems { get { return _isAddingItems; } set { _isAddingItems = value; } }
        public bool IsLoadedAll { get { return _isLoadedAll; } set { _isLoadedAll = value; } }

        public bool ShowSortTutorial
        {
            get { return _showSortTutorial; }
            set
            {
                // Setting false also blocks the delayed tutorial until MakeEnableBestMatch reloads
                // the flag from configuration.
                _sharingSuggestionAvailable = value;

                _showSortTutorial = value;
                // Persisted, so the choice holds over later sessions and is checked again in
                // ShowSharingSortTutorial.
                _config.ShowSortTutorial = value;
                RaisePropertyChanged(()=>ShowSortTutorial);
            }
        }

        public ICommand CloseSortTutorialCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                _closeSoretTutorialCommand = _closeSoretTutorialCommand ?? new MvxCommand(CloseSortTutorial);
                return _closeSoretTutorialCommand;
            }
        }

        private void CloseSortTutorial()
        {
            ShowSortTutorial = false;
        }

        private void OnInitClusterProgressMessage(InitClusterProgressMessage message)
        {
            if (message.Stage == InitClusterStage.Step2Completed)
            {
                // Enables the menu entries and clears the loading flag, then refreshes every
                // binding at once.
                MakeEnableBestMatch();
                IsAddingItems = false;
                this.RaiseAllPropertiesChanged();
            }
        }

        public virtual void UpdateCollection(PhotoItemUpdateMessage msg)
        {
            // Any update marks the data ready. Payload types other than Cluster and Photo are
            // otherwise ignored.
            DataReady = true;

            if (msg.PhotoItemUpdateType == PhotoItemUpdateType.Cluster)
                HandleClusterChanged((Cluster)msg.Payload, msg.Operation);
            else if (msg.PhotoItemUpdateType == PhotoItemUpdateType.Photo)
                HandlePhotoChanged((Photo)msg.Payload, msg.Operation);

        }

        /// <summary>
        /// Finds the DisplayCluster matching an updated cluster, then creates, removes or merges
        /// it. Every list change goes through uiContext, so if uiContext is null no list edit
        /// happens.
        /// </summary>
        private void HandleClusterChanged(Cluster cluster, PhotoItemUpdateOperation operationType)
        {

            // Clear empties the whole list and ignores the cluster argument.
            if (operationType == PhotoItemUpdateOperation.Clear)
            {
                if (uiContext != null)
                {
                    uiContext.Send(x =>
                                   {
                                       _currentClusterList.Clear();
                                   }, null);
                }
            }
            else
            {

                DisplayCluster dCluster = null;

                // Online clusters are matched by title, and all others by FullPath.
                if (cluster.Type == ClusterType.CloudOnline)
                    dCluster = _currentClusterList.FirstOrDefault(d => d.Title == cluster.Title);
                else
                    dCluster = _currentClusterList.FirstOrDefault(d => d.Cluster.FullPath == cluster.FullPath);
                
                //To handle the clusters which come to existing(Zalmeto on PC) from CDN other than New and Remote Cloud Clusters (this can be a bit expensive)
                if (cluster.Type == ClusterType.ImagesFromPhone 
                        && dCluster == null && (operationType == PhotoItemUpdateOperation.New || operationType == PhotoItemUpdateOperation.Update))
                {
                    dCluster = _currentClusterList.FirstOrDefault(d => (d.Title == cluster.Title));
                }

                // An unmatched New or Update creates a display cluster. Its events are wired
                // before it is added, so renames and openings are caught at once.
                if (dCluster == null && (operationType == PhotoItemUpdateOperation.New || operationType == PhotoItemUpdateOperation.Update))
                {
                    dCluster = DisplayCluster.Create(cluster, _photoRepository);
                    dCluster.TitleEditing += EditingClusterTitle;
                    dCluster.PropertyChanged += DisplayClusterPropertyChanged;
                    dCluster.Opened += DisplayClusterOpened;
                    dCluster.OnRemoteClusterTitleChanged += RemoteClusterTitleChanged;
                    dCluster.OnLocalClusterTitleChanged += LocalClusterTitleChanged;

                    if (uiContext != null)
                    {
                        uiContext.Send(x =>
                        {
                            _currentClusterList.Add(dCluster);
                            // Count is copied from the photo list after the add so the bound count
                            // matches the contents.
                            dCluster.Cluster.Count = dCluster.Cluster.Photos.Count;

                            if (dCluster.Cluster.Type == ClusterType.CloudOnline)
                            {
                                // Online albums get thumbnails from the cluster's ThumbnailPhotos
                                // and are linked as their own online album.
                                dCluster.GenerateThumbnails(cluster.ThumbnailPhotos);
                                dCluster.LinkOnlineAlbum(cluster);
                            }

                        }, null);
                    }
                }
                else
                {
                    // Reached when a match was found or the operation is neither New nor Update,
                    // so dCluster can be null only for operations other than New and Update.
                    if (uiContext != null)
                    {
                        uiContext.Send(x =>
                        {
                            if (operationType == PhotoItemUpdateOperation.NoLongerExists && dCluster != null)
                            {
                                // Removing an online cluster from an entry that shows a phone
                                // album only detaches the remote album and keeps the local one
                                // listed.
                                if (cluster.Type == ClusterType.CloudOnline && dCluster.Cluster.Type == ClusterType.ImagesFromPhone)
                                    dCluster.RemoveRemoteAlbum(cluster);
                                else
                                    _currentClusterList.Remove(dCluster);
                            }

                            if (operationType == PhotoItemUpdateOperation.Update || operationType == PhotoItemUpdateOperation.New)
                            {
                                dCluster.LinkOnlineAlbum(cluster);

                                if (cluster.Type == ClusterType.CloudOnline)
                                {
                                    // Adds only the online photos whose ZalmetoId is not already
                                    // in the local cluster. Each candidate is checked against
                                    // every local photo.
                                    foreach (Photo photo in
                                        cluster.Photos.Where(
                                            p =>
                                            dCluster.Cluster.Photos.All(lp => lp.ZalmetoId != p.ZalmetoId)))
                                        dCluster.AddLinkedPhoto(photo);
                                }
                                else
                                {
                                    // A local update on an entry that still shows an online
                                    // cluster converts it with UpdateRemoteToLocal instead of a
                                    // plain Update.
                                    if (dCluster.Cluster.Type == ClusterType.CloudOnline)
                                    {
                                        
                                        dCluster.UpdateRemoteToLocal(cluster);
                                    }

                                    else
                                        dCluster.Update(cluster);
                                }
                            }

                            
                        }, null);
                    }
                    // Raised outside Send, so property notifications fire on the calling thread.
                    if (dCluster != null)
                        dCluster.RaiseAllPropertiesChanged();
                }
            }
            // Runs after every cluster change, including Clear.
            PublishSelectionCountChanged();
        }

        /// <summary>
        /// Applies a photo change to its display cluster. Remote photos are matched to a cluster by
        /// title, and local photos by ClusterId.
        /// </summary>
        private void HandlePhotoChanged(Photo photo, PhotoItemUpdateOperation operationType)
        {
            var dCluster = photo.IsRemote ? _currentClusterList.FirstOrDefault(d => d.Title == photo.Title) : _currentClusterList.Where(d => (d.Cluster.Id == photo.ClusterId)).FirstOrDefault();
            if (dCluster != null)
            {
                // Remote photos are matched by ZalmetoId and local photos by Id.
                var photoFound = photo.IsRemote ? dCluster.Cluster.Photos.Where(p => p.ZalmetoId == photo.ZalmetoId).FirstOrDefault()
                                  : dCluster.Cluster.Photos.Where(p => p.Id == photo.Id).FirstOrDefault();

                if (photoFound == null)
                {
                    // An unknown photo that is New or Update is appended.
                    if (operationType == PhotoItemUpdateOperation.New || operationType == PhotoItemUpdateOperation.Update)
                    {
                        if (uiContext != null)
                        {
                            uiContext.Send(x =>
                                           {
                                               dCluster.Cluster.Photos.Add(photo);
                                               int count = dCluster.Cluster.Photos.Count;
                                               // Thumbnails are rebuilt only while the cluster
                                               // holds fewer than six photos. The fifth photo gives
                                               // count 5 and rebuilds them, and the sixth gives 6
                                               // and does not.
                                               if (count < 6) dCluster.GenerateThumbnails(null);
                                               dCluster.Cluster.Count = count;
                                               dCluster.UpdateDateRange(photo, false);
                                           }, null);
                        }
                    }
                    else
                    {
                        // An unknown photo with any other operation only refreshes the thumbnails.
                        dCluster.UpdateThumbnails(photo);
                    }
                }
                else
                {
                    if (operationType == PhotoItemUpdateOperation.New || operationType == PhotoItemUpdateOperation.Update)
                    {
                        if (uiContext != null)
                        {
                            // A remote photo that is already present is left unchanged.
                            if (!photo.IsRemote)
                            {
                                uiContext.Send(x =>
                                {
                                    photoFound.Update(photo);
                                    dCluster.UpdateDateRange(photo, false);
                                }, null);
                            }
                        }
                    }
                    else if (operationType == PhotoItemUpdateOperation.NoLongerExists)
                    {
                        if (uiContext != null)
                        {
                            if (!photo.IsRemote)
                            {
                                uiContext.Send(x =>
                                               {
                                                   dCluster.Cluster.Photos.Remove(photoFound);
                                                   dCluster.Cluster.Count = dCluster.Cluster.Photos.Count;

                                                   // An empty cluster is dropped from the list, but the
                                                   // thumbnail, date range and notification steps below
                                                   // still run on the removed object.
                                                   if (dCluster.Count == 0)
                                                       _currentClusterList.Remove(dCluster);

                                                   dCluster.UpdateThumbnails(photoFound);
                                                   dCluster.UpdateDateRange(photo, true);
                                                   dCluster.RaiseAllPropertiesChanged();

                                               }, null);
                            }

                        }
                    }
                }

                //this needs to happen since the bound cluster is not directly related to the on changed we see above
                //and our ui uses databinding
                dCluster.RaisePropertyChanged(() => dCluster.Count);
            }
        }

        /// <summary>
        /// Runs when an online cluster is renamed to the title of a phone album. The phone album
        /// absorbs the online photos it lacks and links the online album, and the online entry is
        /// removed. The search and the removal use _clusters, and the current list is then rebuilt
        /// from it.
        /// </summary>
        protected void RemoteClusterTitleChanged(object sender, EventArgs e)
        {
            var dc = sender as DisplayCluster;
            if (dc == null) return;
            var item = _clusters.FirstOrDefault(c => c.Cluster.Type == ClusterType.ImagesFromPhone && c.Title == dc.Title);
            if (item == null) return;
            item.LinkOnlineAlbum(dc.Cluster);
            foreach (Photo p in
                dc.Cluster.Photos.Where(
                    p => item.Cluster.Photos.All(lp => lp.ZalmetoId != p.ZalmetoId)))
            {
                item.AddLinkedPhoto(p);
            }
            item.RaiseAllPropertiesChanged();
            _clusters.Remove(dc);
            SetCurrentClusterList(_clusters);

            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Handles the reverse case, a phone album renamed to the title of an online cluster. The
        /// phone album takes the online photos it lacks, and the online entry is removed from
        /// _currentClusterList before the list is reset from _clusters.
        /// </summary>
        private void LocalClusterTitleChanged(object sender, EventArgs e)
        {
            var dc = sender as DisplayCluster;
            if (dc == null) return;
            var item = _currentClusterList.FirstOrDefault(c => c.Cluster.Type == ClusterType.CloudOnline && c.Title == dc.Title);
            if (item == null) return;
            dc.LinkOnlineAlbum(item.Cluster);
            foreach (Photo p in
                item.Cluster.Photos.Where(
                    p => dc.Cluster.Photos.All(lp => lp.ZalmetoId != p.ZalmetoId)))
            {
                dc.AddLinkedPhoto(p);
            }

            dc.RaiseAllPropertiesChanged();
            _currentClusterList.Remove(item);
            SetCurrentClusterList(_clusters);

            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Every TitleEditing event from any cluster calls CancelAllTitleEditing.
        /// </summary>
        protected void EditingClusterTitle(object sender, EventArgs e)
        {
            CancelAllTitleEditing();
        }

        /// <summary>
        /// Gathers every photo of the selected phone albums into one Share. The count passed also
        /// includes selected clusters of other types.
        /// </summary>
        public void Backup()
        {
            try
            {
                var photos =
                    _currentClusterList.Where(c => c.Selected && c.Cluster.Type == ClusterType.ImagesFromPhone)
                                       .SelectMany(c => c.Cluster.Photos)
                                       .ToList();

                var share = new Share { Photos = photos };

                // Backup happens only when the navigator implements INavigateCluster. Any
                // exception in collecting or navigating is swallowed.
                var navigateCluster = _navigator as INavigateCluster;
                if (navigateCluster != null)
                    navigateCluster.DoBackup(share, _currentClusterList.Count(c => c.Selected), ContentItemType.Album);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public virtual void Refresh()
        {
            if (_currentClusterList != null)
            {
                // Iterates a ToList snapshot, so the loop is not affected if the list changes
                // meanwhile.
                _currentClusterList.ToList().ForEach(c =>
                                                      {
                c.RaisePropertyChanged(()=> c.BackedUp);
                                                          c.RaisePropertyChanged(() => c.Shared);
                                                      });
            }
        }

        /// <summary>
        /// Runs on a background task. After a 500 ms wait it sets the backing field directly,
        /// skipping the setter so configuration and _sharingSuggestionAvailable stay unchanged. It
        /// then applies the BestMatch sort through the UI context.
        /// </summary>
        void ShowSharingSortTutorial()
        {
            Task.Factory.StartNew(() =>
                                      {
                                          // All three conditions must hold: every item loaded,
                                          // suggestions available, and the tutorial still enabled
                                          // in configuration.
                                          if (IsLoadedAll && _sharingSuggestionAvailable && _config.ShowSortTutorial)
                                          {
                                              Thread.Sleep(500);
                                              _showSortTutorial = true;
                                              RaisePropertyChanged(()=>ShowSortTutorial);
                                              if (uiContext != null)
                                              {
                                                  uiContext.Send(x => DoSort((int)MyZalmetoSort.BestMatch), null);
                                              }
                                          }
                                      });
        }

        private void OnShowPopup(ShowSortMessage msg)
        {
            ShowSharingSortTutorial();
        }

        public void MakeEnableBestMatch()
        {
            // Enables the menu group from Reset to All, and reloads the suggestion flag from
            // configuration.
            SortHelper.ChangeEnableGroup(ref _clusterSort, true, MyZalmetoSort.Reset, MyZalmetoSort.All);
            _sharingSuggestionAvailable = _config.ShowSortTutorial;
            RaisePropertyChanged(() => ShowSortTutorial);
        }

        public virtual bool IsClusterView { get { return true; } }

        private void SetFilter(bool isFilter)
        {
            // Publishes only on a change. Applying NotShared twice publishes once.
            var changed = (filtered != isFilter);
            filtered = isFilter;
            if (changed) PublishSelectionCountChanged();
        }

        protected MyZalmetoSort DefaultSortLevel2 { get; set; }
        protected MyZalmetoSort DefaultSortOrder { get; set; }

        /// <summary>
        /// Scores clusters for the BestMatch sort. At least two clusters are needed, otherwise the
        /// sort descriptions stay unchanged. Ranges are taken from the collection passed in, but
        /// scores are set on _currentClusterList, and the view is then sorted by Weight from high
        /// to low.
        /// </summary>
        private void GenerateBestMatch(ICollection<DisplayCluster> clusters)
        {
            if (clusters == null) return;
            if (clusters.Count <= 1) return;

            var maxPhotos = clusters.Max(x => x.Count);
            var minPhotos = clusters.Min(x => x.Count);
            var maxDate = clusters.Max(x => x.Cluster.MeanDate);
            var minDate = clusters.Min(x => x.Cluster.MeanDate);

            //set the best match properties for the clusters
            foreach (var _cl in _currentClusterList)
                _cl.SetBestMatchProperties(maxPhotos, minPhotos, maxDate, minDate);

            //set the display clusters sort    
            DisplayClusters.SortDescriptions.Clear();
            DisplayClusters.SortDescriptions.Add(new SortDescription("Weight", ListSortDirection.Descending));
        }

        /// <summary>
        /// Applies a level-1 choice, sets the predicate, updates menu state, reapplies the level-2
        /// sort and refreshes the view.
        /// </summary>
        private void Filter(MyZalmetoSort sortType)
        {
            bool isfilter = false;
            switch (sortType)
            {
                case MyZalmetoSort.BestMatch:
                    // The weight sort replaces the key and direction, so those menu groups are
                    // disabled.
                    GenerateBestMatch(_clusters);

                    _filterPredicate = null;
                    SortHelper.ChangeEnableGroup(ref _clusterSort, false, MyZalmetoSort.SortLevel2, MyZalmetoSort.SortOrder);
                    break;
                case MyZalmetoSort.All:

                    _filterPredicate = null;
                    SetCurrentClusterList(_clusters);
                    break;
                case MyZalmetoSort.NotShared:
                    ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Backup/Backup-Online/Sort/Not-Shared/[Selected]");
                    // Each filtering case also sends a pageview, and the cast assumes the
                    // analytics service implements IGaAnalyticsService.
                    _filterPredicate = c => !c.Cluster.Shared;
                    isfilter = true;
                    break;
                case MyZalmetoSort.Uploaded:
                    ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Backup/Backup-Online/Sort/Only-Backed-Up/[Selected]");
                    // Counts as uploaded only when every photo of a phone or offline cloud cluster
                    // has a ZalmetoId. An empty cluster of those types passes, because All is true
                    // on an empty list.
                    _filterPredicate = c => (c.Cluster.Type == ClusterType.ImagesFromPhone || c.Cluster.Type == ClusterType.CloudOffline) &&
                                            c.Cluster.Photos.All(p => !string.IsNullOrEmpty(p.ZalmetoId));
                    isfilter = true;
                    break;
                case MyZalmetoSort.NotUploaded:
                    ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Backup/Backup-Online/Sort/Not-Backed-Up/[Selected]");
                    _filterPredicate = c => (c.Cluster.Type == ClusterType.ImagesFromPhone || c.Cluster.Type == ClusterType.CloudOffline) &&
                                            c.Cluster.Photos.Any(p => string.IsNullOrEmpty(p.ZalmetoId));
                    isfilter = true;
                    break;
                // Reset and any value not listed restore the full list and the default key and
                // order, and are then treated as All.
                case MyZalmetoSort.Reset:
                default:
                    SetCurrentClusterList(_clusters);
                    _filterPredicate = null;
                    sortType = MyZalmetoSort.All;
                    _level2Sort = DefaultSortLevel2;
                    _orderSort = DefaultSortOrder;
                    break;
            }

            // The level-1 menu selection changes only when the choice differs from the last one.
            if (_level1Sort != sortType)
                SetGroup(sortType, MyZalmetoSort.Reset, MyZalmetoSort.SortLevel2);

            _level1Sort = sortType;

            // Every choice except BestMatch re-enables the key and order groups and reapplies the
            // remembered sort over the filtered view.
            if (sortType != MyZalmetoSort.BestMatch)
            {
                SortHelper.ChangeEnableGroup(ref _clusterSort, true, MyZalmetoSort.SortLevel2, MyZalmetoSort.SortOrder);
                SortLevel2(_level2Sort, _orderSort);
            }

            if (uiContext != null)
            {
                // Refresh re-runs the filter callback and the sort descriptions against the list.
                uiContext.Send(x => { DisplayClusters.View.Refresh(); }, null);
            }

            // Only the three filtering cases set isfilter, so BestMatch, All and Reset count as
            // unfiltered.
            SetFilter(isfilter);
        }

        /// <summary>
        /// Marks the chosen key and direction in the menu and records them. It then maps the key to
        /// a property path for the view's sort.
        /// </summary>
        private void SortLevel2(MyZalmetoSort sortType, MyZalmetoSort sortOrder)
        {
            SetGroup(sortType, MyZalmetoSort.SortLevel2, MyZalmetoSort.SortLevel3);
            SetGroup(sortOrder, MyZalmetoSort.SortLevel3, MyZalmetoSort.SortOrder);
            _level2Sort = sortType;
            _orderSort = sortOrder;

            // Only Descending reverses the order, and any other order value sorts ascending.
            var direction = ListSortDirection.Ascending;
            if (sortOrder == MyZalmetoSort.Descending)
                direction = ListSortDirection.Descending;

            // A key not listed here leaves the current sort descriptions as they are.
            switch (sortType)
            {
                case MyZalmetoSort.Alphabetical:
                    DisplayClusters.SortDescriptions.Clear();
                    DisplayClusters.SortDescriptions.Add(new SortDescription("Title", direction));
                    break;
                case MyZalmetoSort.DateTaken:
                    DisplayClusters.SortDescriptions.Clear();
                    DisplayClusters.SortDescriptions.Add(new SortDescription("Cluster.EndDate", direction));
                    break;
                case MyZalmetoSort.DateAdded:
                    DisplayClusters.SortDescriptions.Clear();
                    DisplayClusters.SortDescriptions.Add(new SortDescription("Cluster.LastModifyTime", direction));
                    break;
                case MyZalmetoSort.PhotoCountSort:
                    DisplayClusters.SortDescriptions.Clear();
                    DisplayClusters.SortDescriptions.Add(new SortDescription("Cluster.Photos.Count", direction));
                    break;
                case MyZalmetoSort.Month:
                    DisplayClusters.SortDescriptions.Clear();
                    DisplayClusters.SortDescriptions.Add(new SortDescription("Cluster.StartDate.Month", direction));
                    break;
            }
        }

        /// <summary>
        /// Marks the selected entry in the menu range from sortGroupStart to sortGroupEnd.
        /// </summary>
        private void SetGroup(MyZalmetoSort currentlySelected, MyZalmetoSort sortGroupStart, MyZalmetoSort sortGroupEnd)
        {
            if (_clusterSort != null)
                SortHelper.SetSelectedSortGroup(ref _clusterSort, currentlySelected, sortGroupStart, sortGroupEnd);
        }

        /// <summary>
        /// Sends analytics for a sort choice. For ordinary choices the page name joins the headers
        /// of all selected menu entries with hyphens. Selected headers A and B build "-A-B", which
        /// becomes "A-B" and is sent as "Open-Sort/A-B[Event]".
        /// </summary>
        public void fireGA(int sortType)
        {
            var st = (MyZalmetoSort)sortType;
            var page = "";

            if (st == MyZalmetoSort.NotShared)
            {
                _analyticsService.FirePageAction("Sort/Not-Shared[Selected]");
            }
            if (st == MyZalmetoSort.NotUploaded)
            {
                _analyticsService.FirePageAction("Sort/Not-Backed-Up[Selected]");
            }

            switch (st)
            {
                case MyZalmetoSort.Reset:
                    page = "Reset-To-Default-View";
                    break;
                case MyZalmetoSort.BestMatch:
                    page = "Sharing-Suggestions";
                    break;
                default:
                    page = "";
                    foreach (var sortOption in _clusterSort)
                    {
                        if (sortOption != null && sortOption.IsSelected)
                        {
                            page = page + "-" + sortOption.Header;
                        }
                    }
                    // Removes only the single leading hyphen. With nothing selected, the page
                    // stays empty.
                    if (page.IndexOf("-", StringComparison.Ordinal) == 0)
                    {
                        page = page.Substring(1);
                    }
                    break;
            }
            page = "Open-Sort/" + page + "[Event]";
            _analyticsService.FirePageAction(page);
        }

        public List<SortFilter> GetSortList()
        {
            return _clusterSort;
        }

        /// <summary>
        /// The public entry sorts and then logs analytics, while internal callers use DoSort to
        /// skip logging.
        /// </summary>
        public virtual void Sort(int sortType)
        {
            DoSort(sortType);
            fireGA(sortType);
        }

        /// <summary>
        /// Relies on the enum order. A filter value lies below SortLevel2, a sort key lies below
        /// SortLevel3, and a direction value lies at or above it. A key keeps the current
        /// direction, and a direction keeps the current key.
        /// </summary>
        protected void DoSort(int sortType)
        {
            var st = (MyZalmetoSort)sortType;
            _sortType = sortType;

            if (st < MyZalmetoSort.SortLevel2)
            {
                Filter((MyZalmetoSort)sortType);

            }
            else if (st < MyZalmetoSort.SortLevel3)
                SortLevel2(st, _orderSort);
            else
                SortLevel2(_level2Sort, st);

            RaisePropertyChanged(()=>DisplayClusters);
        }

        /// <summary>
        /// Acts only on a real change, and each change is saved to configuration.
        /// </summary>
        public bool ShowAlbumTutorial
        {
            set
            {
                if (value != _showAlbumTutorial)
                {
                    _showAlbumTutorial = value;
                    _config.ShowAlbumTutorial = value;
                    // Switching the album tutorial off turns on the photo gallery, share and
                    // backup tutorials.
                    if (!_showAlbumTutorial)
                    {
                        _config.ShowPhotoGalleryTutorial = true;
                        _config.ShowShareTutorial = true;			
                        _config.ShowBackupTutorial = true;	
                    }				
					this.RaisePropertyChanged(()=> ShowAlbumTutorial);
                }
            }
            get
            {
                return _showAlbumTutorial;
            }
        }

        /// <summary>
        /// Called by the photo item listener. The update is forwarded to the virtual
        /// UpdateCollection, so subclasses can change how it is handled.
        /// </summary>
        public void NotifyPhotoOperation(PhotoItemUpdateMessage item)
        {
            UpdateCollection(item);
        }

        public void ShowTutorial()
        {
            // Goes through the setter, so it does nothing if the tutorial is already shown and
            // otherwise persists the flag.
            ShowAlbumTutorial = true;
        }
    }
}
