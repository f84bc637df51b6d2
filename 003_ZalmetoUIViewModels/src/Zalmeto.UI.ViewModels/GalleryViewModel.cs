/*
 * Keeps a gallery's list of display clusters, the selection across them, and the header view
 * model's totals and button flags in step. One observable collection serves as the working list,
 * the Clusters property and the source of the CollectionViewSource, so any add, remove or merge
 * done by SetCurrentClusterList shows up in all three. Selection changes flow from a cluster's
 * Selected property through DisplayClusterPropertyChanged into CheckHeaderButtons and
 * PublishSelectionCountChanged. The messenger's select-all and deselect-all messages drive bulk
 * changes through the same path. Opening a cluster goes out through the navigator attached by
 * SetNavigator, which Open needs set first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;

namespace Zalmeto.UI.ViewModels
{
    public class GalleryViewModel : MvxViewModel, ISharable
    {
        #region "Private members"
        protected readonly IPhotoRepository _photoRepository;
        /// <summary>
        /// Points at the same collection as _currentClusterList once the constructor has run, so
        /// Clusters exposes the live list rather than a copy.
        /// </summary>
        protected ICollection<DisplayCluster> _clusters;
        protected readonly IAnalyticsService _analyticsService;
        protected IMvxMessenger _messenger;
        protected IConfiguration _config;
        protected List<SortFilter> _clusterSort;
        protected ObservableCollection<DisplayCluster> _currentClusterList;
        /// <summary>
        /// Captured from whichever thread runs the constructor. If that thread has no
        /// synchronization context, this is null and PublishSelectionCountChanged then updates
        /// nothing.
        /// </summary>
        protected SynchronizationContext uiContext;

        private MvxSubscriptionToken _tokenSelectAll;
        private MvxSubscriptionToken _tokenDeselectAll;

        protected INavigatable _navigator;
        private bool _dataReady;
        /// <summary>
        /// Set while SelectAllCluster or DeSelectAllCluster flip many clusters, so the per-cluster
        /// handler skips publishing and the bulk method publishes once when done.
        /// </summary>
        private bool massSelection = false;
        private int _clusterHeight;
        private MyZalmetoHeaderViewModel _headerViewModel;
        private CollectionViewSource _displayClusters;
        #endregion

        #region Constructors FOR TEST
        public GalleryViewModel(IMvxMessenger messenger,
            IPhotoRepository photoRepository,
            IAnalyticsService analysts,
            IConfiguration config)
        {
            _messenger = messenger;
            _photoRepository = photoRepository;
            _analyticsService = analysts;
            _config = config;

            HeaderViewModel = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            _currentClusterList = new ObservableCollection<DisplayCluster>();
            DisplayClusters = new CollectionViewSource();

            // The Clusters property, the view source and the working list all share this one
            // instance.
            _clusters = _currentClusterList;
            DisplayClusters.Source = _currentClusterList;

            uiContext = SynchronizationContext.Current;

            //Listen to messages
            _tokenSelectAll = messenger.SubscribeOnMainThread<SelectAllMessage>(OnSelectAll);
            // Both handlers are delivered on the main thread, and the returned tokens are kept in
            // fields for the lifetime of this view model.
            _tokenDeselectAll = messenger.SubscribeOnMainThread<DeselectAllMessage>(OnDeselectAll);
            
            ClusterHeight = 327;
        }

        /// <summary>
        /// Responds to a select all message -> selects all the clusters.
        /// </summary>
        /// <param name="message"></param>
        private void OnSelectAll(SelectAllMessage message)
        {
            // Only messages carrying this instance as Sender are acted on, so other galleries
            // listening on the same messenger stay untouched.
            if (message.Sender == this)
                SelectAllCluster();
        }

        /// <summary>
        /// Responds to a deselect all message -> deselects all the clusters.
        /// </summary>
        /// <param name="message"></param>
        private void OnDeselectAll(DeselectAllMessage message)
        {
            if (message.Sender == this)
                DeSelectAllCluster();
        }
        #endregion

        #region Public members
        /// <summary>
        /// HOW TALL THE CLUSTERS SHOULD BE
        /// </summary>
        public int ClusterHeight
        {
            get { return _clusterHeight; }
            set { _clusterHeight = value; }
        }

        /// <summary>
        /// MODEL FOR THE HEADER
        /// </summary>
        public MyZalmetoHeaderViewModel HeaderViewModel
        {
            get { return _headerViewModel; }
            private set { _headerViewModel = value; }
        }

        /// <summary>
        /// SO WE CAN FILTER/GROUP BY X OR Y
        /// </summary>
        public CollectionViewSource DisplayClusters
        {
            get { return _displayClusters; }
            private set { _displayClusters = value; }
        }

        /// <summary>
        /// Reads the view that the CollectionViewSource builds over its Source, which is where
        /// grouping or filtering set on DisplayClusters takes effect.
        /// </summary>
        public ICollectionView DisplayClustersView { get { return DisplayClusters.View; } }
        /// <summary>
        /// THE TOTAL CLUSTERS SELECTED
        /// </summary>
        public int SelectedCount
        {
            get
            {
                // Recreates an empty list if the field was nulled, so the count is 0 rather than
                // an exception. The new list is not linked to Clusters or DisplayClusters.
                if (_currentClusterList == null)
                    _currentClusterList = new ObservableCollection<DisplayCluster>();
                return _currentClusterList.Count(t => t.Selected);
            }
        }

        /// <summary>
        /// FROM THE REPOSITORY
        /// </summary>
        public ICollection<DisplayCluster> Clusters
        {
            get { return _clusters; }
        }


        /// <summary>
        /// TO ATTACH A NAVIGATION TO THE GALLERY (WPF DOESN'T NAVIGATE)
        /// </summary>
        /// <param name="nav"></param>
        public void SetNavigator(INavigatable nav)
        {
            _navigator = nav;
        }

        /// <summary>
        /// DO THE SHARE
        /// </summary>
        /// <returns></returns>
        public async Task Share()
        {
            var photos = new List<Photo>();
            // The ToList snapshot fixes the selection before the awaits below, so selection
            // changes made while photos load do not alter which clusters are shared.
            var selecteds = _currentClusterList.Where(c => c.Selected).ToList();
            foreach (var cluster in selecteds)
            {
                // Clusters whose photos are already loaded are used as they are. The rest are
                // fetched from the repository one at a time, each await finishing before the next
                // cluster is read.
                if (cluster.Cluster.Photos != null)
                    photos.AddRange(cluster.Cluster.Photos);
                else
                   photos.AddRange(await _photoRepository.LoadPhotosForServerAlbumAsync(cluster.Cluster));
            }
            var share = HeaderViewModel.ShareViewModel.GetShareObject();
            share.Photos = photos;
            // If no navigator is attached or it is not an INavigateCluster, the share object is
            // filled but nothing is sent.
            var nav = _navigator as INavigateCluster;
            if (nav != null)
            {
                nav.DoShare(share, ContentItemType.Album);
            }
        }

        /// <summary>
        /// Counts only photos already loaded on the selected clusters. A cluster whose Photos is
        /// null adds 0 here even though Share would fetch its photos. Example: two selected
        /// clusters, one holding 5 loaded photos and one not loaded, give 5.
        /// </summary>
        public int GetForSharePhotosCount()
        {
            var photos = new List<Photo>();
            var selecteds = _currentClusterList.Where(c => c.Selected);
            foreach (var cluster in selecteds)
            {
                if (cluster.Cluster.Photos != null)
                    photos.AddRange(cluster.Cluster.Photos);
            }
            return photos.Count;
        }

        /// <summary>
        /// ONLY IF SELECTION IS ONE CAN IT DIG DEEPER (ways of)
        /// </summary>
        public void DeeperView()
        {
            // Single throws unless exactly one cluster is selected. CanView is true only when
            // CheckHeaderButtons last saw a count of one, so this guard relies on it having run
            // after the latest selection change.
            if (HeaderViewModel.CanView)
            {
                Open(_currentClusterList.Single(t => t.Selected));
            }
        }

        public void AddCluster(DisplayCluster dc)
        {
            _currentClusterList.Add(dc);
        }

        /// <summary>
        /// TO ALLOW CLUSTERS TO DECIDE AT THEIR OWN SPEED WHETHER THEY CAN COME BACK OR NOT WHEN SELECTION CHANGES
        /// AND NOTIFY GALLERY VM TO ALLOW/DENY CERTAIN OPERATIONS : BACKUP,DELETE,ETC
        /// </summary>
        public void DeSelectAllCluster()
        {
            // When nothing is selected the flag and loop are skipped, but the header totals are
            // still published either way.
            if (SelectedCount > 0)
            {
                massSelection = true;
                foreach (var cluster in _currentClusterList.Where(c => c.Selected))
                {
                    cluster.Selected = false;
                }
                massSelection = false;
            }
            PublishSelectionCountChanged();
        }

        public void SelectAllCluster()
        {
            if (_currentClusterList != null)
            {
                massSelection = true;
                // Each Selected change still fires the per-cluster handler, which refreshes the
                // buttons but skips publishing while massSelection is set. Example: with ten
                // unselected clusters the header totals are sent once instead of ten times.
                foreach (var cluster in _currentClusterList.Where(c => !c.Selected))
                {
                    cluster.Selected = true;
                }
                massSelection = false;
            }
            PublishSelectionCountChanged();
        }

        public void PublishSelectionCountChanged()
        {
            // Total is read on the calling thread, while the selected count is read inside the
            // delegate on the captured context. Send blocks until the header has been updated.
            int total = _currentClusterList == null ? 0 : _currentClusterList.Count();
            if (uiContext != null)
                uiContext.Send(_ =>
                {
                    HeaderViewModel.Total = total;
                    HeaderViewModel.TotalSelected = SelectedCount;
                }, null);
        }
        #endregion

        #region Protected members
        protected void DisplayClusterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Selected changes matter here; other property names raised by a cluster are
            // ignored.
            if (e.PropertyName == "Selected")
            {
                RaisePropertyChanged("SelectedCount");
                CheckHeaderButtons();
                CancelAllTitleEditing();
                if (!massSelection)
                    PublishSelectionCountChanged();
            }
        }

        //to let other window elements know there is data there
        public bool DataReady
        {
            get { return _dataReady; }
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises one
                // notification.
                if (_dataReady != value)
                {
                    _dataReady = value;
                    RaisePropertyChanged(() => DataReady);
                }
            }
        }

        /// <summary>
        /// ONCE SELECTION HAS BEEN DONE, ALLOW OR DENY GALLERYS FEATURES TO ALLOW/DISALLOW USERS SOME OPERATIONS
        /// </summary>
        public void CheckHeaderButtons()
        {
            // Backup is offered when at least one selected cluster is DIRECTORY_WEB, Share needs
            // one or more selected, and View needs exactly one. Example: two selected clusters,
            // one of them DIRECTORY_WEB, give CanBackup and CanShare true and CanView false.
            if (_currentClusterList != null &&
                _currentClusterList.Count(t => t.Selected && t.Cluster.Type == ClusterType.DIRECTORY_WEB) > 0)
                HeaderViewModel.CanBackup = true;
            else
                HeaderViewModel.CanBackup = false;

            //IF ONLY ONE SELECTED? ALLOW VIEW DEEPER..
            var selectCount = SelectedCount;
            if (selectCount>0)
               HeaderViewModel.CanShare = true;
            else
                HeaderViewModel.CanShare = false;
            
            if (selectCount==1)
                HeaderViewModel.CanView = true;
            else
                HeaderViewModel.CanView = false;

            // The ShowDisable flags are the inverse of the matching Can flags, so they are set
            // only after all three Can flags are decided.
            HeaderViewModel.ShowDisableViewBtn = !HeaderViewModel.CanView;
            HeaderViewModel.ShowDisableShareBtn = !HeaderViewModel.CanShare;
            HeaderViewModel.ShowDisableBackupBtn = !HeaderViewModel.CanBackup;

            // In the exchange gallery the disabled backup button stays hidden whatever CanBackup
            // is.
            if (this is ExchangeGalleryViewModel)
            {
                HeaderViewModel.ShowDisableBackupBtn = false;
            }
        }

        /// <summary>
        /// CLUSTER WANTS TO GO DEEPER
        /// CLUSTERS KNOW ONLY THEIR GALLERYVM -> THIS GETS CALLED BECAUSE PHOTOS NEEDS TO BE OPENED TOO AS WELL AS ALBUMS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DisplayClusterOpened(object sender, EventArgs e)
        {
            // Senders that are not a DisplayCluster are ignored.
            var cluster = sender as DisplayCluster;
            if (cluster != null)
            {
                Open(cluster);
            }
        }

        public void CancelAllTitleEditing()
        {
            foreach (var c in _currentClusterList)
            {
                c.IsEditingTitleMode = false;
            }
        }

        protected virtual void Open(DisplayCluster cluster)
        {
            // Any title still being edited is closed before leaving the gallery.
            CancelAllTitleEditing();
            // Uses _navigator with no null check, so SetNavigator must have been called before any
            // cluster is opened.
            _navigator.Open(cluster.Cluster, cluster.LinkedAlbumId);
        }

        /// <summary>
        /// Adds or remove clusters.
        /// </summary>
        /// <param name="clusters"></param>
        protected void SetCurrentClusterList(IEnumerable<DisplayCluster> clusters)
        {
            #region "removal"
            // Clusters are matched by Cluster.Id. Example: current ids 1,2,3 and incoming 2,3,4
            // remove 1, merge 2 and 3 into the existing objects, and append the incoming object
            // for 4, leaving the order 2,3,4.
            var currentClusterIds = _currentClusterList.Select(c => c.Cluster.Id).ToList();
            var updatedClusterIds = clusters.Select(c => c.Cluster.Id).ToList();
            //Clusters not in updated Clusters
            var clustersForRemoval = currentClusterIds.Where(c => updatedClusterIds.IndexOf(c) == -1);
            var clustersForAddition = updatedClusterIds.Where(c => currentClusterIds.IndexOf(c) == -1);
            //Clusters intersecting in current and update
            var clustersForUpdate = updatedClusterIds.Where(c => currentClusterIds.IndexOf(c) != -1);

            foreach (var removedId in clustersForRemoval)
            {
                var dc = _currentClusterList
                    .FirstOrDefault(c => c.Cluster.Id == removedId);
                if (dc != null)
                    _currentClusterList.Remove(dc); //notifies UI
            }

            //update the clusters in both lists
            foreach (var updatedId in clustersForUpdate)
            {
                DisplayCluster updatedCluster = _currentClusterList.FirstOrDefault(c => c.Cluster.Id == updatedId);
                var newVersionCluster = clusters.FirstOrDefault(c => c.Cluster.Id == updatedId);
                //check if cluster is in the current cluster list
                if (updatedCluster != null)
                {
                    // The instance already in the list stays in place and takes the new data
                    // through MergeCluster instead of being replaced.
                    updatedCluster.MergeCluster(newVersionCluster);
                }
            }
            #endregion

            #region "Clusters to add"
            foreach (var addedId in clustersForAddition)
            {
                // New clusters are appended at the end of the list in their incoming order, using
                // the incoming instance itself.
                var cDisplayCluster = clusters.FirstOrDefault(c => c.Cluster.Id == addedId);
                if (cDisplayCluster != null)
                    _currentClusterList.Add(cDisplayCluster);
            }
            #endregion
        }

        #endregion
    }
}
