/*
 * View-model for a gallery of one cluster's photos: it wraps each Photo in a selectable
 * DisplayPhoto, filters and sorts them for display, and keeps a shared header view-model's buttons
 * and counts in step with the selection. The constructor subscribes to upload and select/deselect
 * messages and builds the header. SetNavigator and then InitPhotoData are expected next, since
 * opening, sharing, backup, download and back all go through the navigator. Selection changes on
 * any DisplayPhoto flow back through DisplayPhotoPropertyChangeRaised, which refreshes counts,
 * header buttons and tutorial state. Sorting keeps three levels of state (filter, sort key, order)
 * that DoSort dispatches between.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using System.Windows.Controls;
using Zalmeto.UI.ViewModels.Interfaces;
using Zalmeto.UI.ViewModels;
using Zalmeto.UI.ViewModels.ViewModels.Interfaces;

namespace Zalmeto.UI.ViewModels
{
    public class PhotoGalleryViewModel : MvxViewModel, ISortable, IBackupable, ISharable, INavigatePage, IDownload
    {
        protected readonly IPhotoRepository _photoRepository;
        /// <summary>
        /// Owned list of every wrapper for the cluster. Selection, sharing and opening read it,
        /// while display reads the filtered view in _currentPhotoList.
        /// </summary>
        protected ICollection<DisplayPhoto> _photos;
        protected readonly IAnalyticsService _analyticsService;
        private readonly IConfiguration _configuration;
        private bool _showPopup = false;
        private string _popupMessage = "";

        private readonly IMvxMessenger _messenger;
        private MvxSubscriptionToken _tokenUpload;

        protected List<SortFilter> _sortList;
        /// <summary>
        /// Last sort code passed to DoSort; -1 means none has been chosen, so InitPhotoData applies
        /// Reset on first load.
        /// </summary>
        protected int _sortType;

        private MvxSubscriptionToken _tokenSelectAll;
        private MvxSubscriptionToken _tokenDeselectAll;

        /// <summary>
        /// True while SelectAllPhotos or DeselectAllPhotos loops, so each item's Selected change
        /// skips publishing to the header; the bulk method publishes once at the end.
        /// </summary>
        private bool massSelection = false;

        private bool _dataReady;

        public bool DataReady
        {
            get { return _dataReady; }
            set
            {
                if (_dataReady != value)
                {
                    _dataReady = value;
                    RaisePropertyChanged(() => DataReady);
                }
            }
        }

        public bool HasPhotos
        {
            get { return true; }
        }

        protected Cluster _cluster;

        public PhotoGalleryViewModel(IMvxMessenger messenger, IPhotoRepository photo, IUploadRepository uploadRepository, IAnalyticsService analysts, ZalmetoShareViewModel shareViewModel, IConfiguration configuration)
        {
            _photoRepository = photo;
            _analyticsService = analysts;
            _messenger = messenger;
            // MvvmCross messenger subscriptions are weak by default, so these tokens are kept in
            // fields to stay subscribed for the view-model's lifetime.
            _tokenUpload = messenger.SubscribeOnMainThread<UploadMessage>(OnUploadMessage);

            _tokenSelectAll = messenger.SubscribeOnMainThread<SelectAllMessage>(OnSelectAll);
            _tokenDeselectAll = messenger.SubscribeOnMainThread<DeselectAllMessage>(OnDeselectAll);

            _configuration = configuration;

            //Setup the Sort List
            _sortList = SortHelper.GetPhotoSortList();
            _sortType = -1;
            InitializeHeader();
        }

        private void OnUploadMessage(UploadMessage message)
        {
            if (String.IsNullOrEmpty(message.UploadProgress.ZalmetoId))
                return;

            if (DisplayPhotos == null)
                return;

            var zalmetoId = message.UploadProgress.ZalmetoId;
            var path = message.UploadProgress.CurrentPath;

            // Matches the upload's current path to a wrapper's FullPath without regard to case;
            // wrappers whose Photo has no Id expose their ZalmetoId as FullPath instead, so they
            // only match on that.
            var result = DisplayPhotos.FirstOrDefault(dp => String.Compare(dp.FullPath, path, true, System.Globalization.CultureInfo.CurrentCulture) == 0);
            if (result == null)
                return;

            result.Photo.ZalmetoId = zalmetoId;

            // StorageState is computed from ZalmetoId, so after the id is set it changes from
            // Local to Online or Both, and the view must be told to re-read it.
            result.RaisePropertyChanged("StorageState");
        }

        public MyZalmetoHeaderViewModel HeaderViewModel { get; private set; }
        public void InitializeHeader()
        {
            HeaderViewModel = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            // Session lets the header tag its select/deselect-all messages with this instance,
            // which OnSelectAll and OnDeselectAll check.
            HeaderViewModel.Session = this;
            HeaderViewModel.HasSort = true;
            HeaderViewModel.CanNavigateBack = true;
            HeaderViewModel.CanSelectItems = true;
            HeaderViewModel.ViewButtonTitle = "ViewPhoto";
        }

        public virtual void InitPhotoData(Cluster cluster, IEnumerable<Photo> photos)
        {
            // Cleared first so that, if cluster is null, DisplayPhotos returns null rather than a
            // previous cluster's photos.
            _currentPhotoList = null;
            if (cluster == null)
                return;

            _cluster = cluster;

            //Initialize the photos
            //done with .ToList() because creating the DisplayPhotos takes a while and is cached after the initial creation.
            _photos = photos.Select(p => {
                var dp = new DisplayPhoto(p, _photoRepository);
                // Every wrapper reports selection changes and open requests back to this
                // view-model; these handlers are what keep counts and header buttons current.
                dp.PropertyChanged += DisplayPhotoPropertyChangeRaised;
                dp.Opened += DisplayPhotoOpenRaised;
                return dp;
            }).ToList();
            _currentPhotoList = _photos;

            // A stored sort from an earlier load is reapplied to the new photos; otherwise Reset
            // applies the default (all photos, newest taken first).
            if (_sortType < 0)
            {
                DoSort((int)MyZalmetoSort.Reset);
            }
            else
            {
                DoSort(_sortType);
            }
            

            Title = _cluster.Title;

            CheckHeaderButtons();
            RaiseAllPropertiesChanged();
            PublishSelectionCountChanged();
            // Set last, after sorting and header updates, so anything bound to DataReady sees
            // complete data.
            DataReady = true;
        }

        public virtual void DoSort(int sortType)
        {
            // Enum ranges pick the level. Codes below SortLevel2 are level-1 filters. Codes below
            // SortLevel3 are sort keys, kept with the current order. The rest are orders, applied
            // to the current key, so choosing Ascending re-sorts by the last key, DateTaken by
            // default.
            MyZalmetoSort type = (MyZalmetoSort)sortType;
            _sortType = sortType; //set sort

            if (type < MyZalmetoSort.SortLevel2)
            {
                SortLevel1(type);
            }
            else if (type < MyZalmetoSort.SortLevel3)
                SortLevel2(type, _orderSort);
            else
                SortLevel2(_level2Sort, type);

            RaisePropertyChanged("DisplayPhotos");
            RaisePropertyChanged(() => SelectedCountString);
        }

        protected virtual void DisplayPhotoOpenRaised(object sender, EventArgs e)
        {
            var dp = sender as DisplayPhoto;

            if (dp != null)
            {
                //Reset photo to deselected.
                dp.Selected = false;
                Open(dp);
            }
        }
        protected virtual void DisplayPhotoPropertyChangeRaised(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {
                RaisePropertyChanged("SelectedCount");
                RaisePropertyChanged("SelectedCountString");
                RaisePropertyChanged("ShareLabel");

                CheckHeaderButtons();
                SetTutorial();

                // During a bulk select each item would otherwise push totals to the header; the
                // bulk method does it once afterwards.
                if (!massSelection)
                    PublishSelectionCountChanged();
            }
        }

        public void PublishSelectionCountChanged()
        {
            // Total counts the filtered, visible list while TotalSelected counts all of _photos,
            // so under a filter the two can come from different sets.
            int total = DisplayPhotos == null ? 0 : DisplayPhotos.Count();

            HeaderViewModel.Total = total;
            HeaderViewModel.TotalSelected = SelectedCount;
        }

        private void OnSelectAll(SelectAllMessage message)
        {
            // The messenger broadcasts to every gallery; only the one whose header sent the
            // message acts on it.
            if (message.Sender == this)
                SelectAllPhotos();
        }

        private void OnDeselectAll(DeselectAllMessage message)
        {
            if (message.Sender == this)
                DeselectAllPhotos();
        }

        //Begin Tutorial
        public bool _isFirstPhotoClick;
        private bool _showNextButton;
        private bool _showPhotoGalleryTutorial;

        public bool ShowFirstPhotoClickTutorial
        {
            get
            {
                return _isFirstPhotoClick;
            }
            set
            {
                if (value == _isFirstPhotoClick)
                    return;

                _isFirstPhotoClick = value;
                // The value is persisted in configuration as well as held here, so a closed
                // first-photo tutorial stays closed across sessions.
                _configuration.ShowFirstPhotoTutorial = value;
                RaisePropertyChanged("ShowFirstPhotoClickTutorial");
            }
        }

        public bool ShowNextButton
        {
            get
            {
                return _showNextButton;
            }
            set
            {
                if (value == _showNextButton)
                    return;
                _showNextButton = value;
                RaisePropertyChanged(() => ShowNextButton);
            }
        }

        public bool ShowPhotoGalleryTutorial
        {
            get
            {
                return _showPhotoGalleryTutorial;
            }
            set
            {
                if (value == _showPhotoGalleryTutorial)
                    return;
                _showPhotoGalleryTutorial = value;

                // Closing the gallery tutorial turns on the first-photo tutorial in configuration,
                // so it can appear on the next single selection (see SetTutorial).
                if (!_showPhotoGalleryTutorial)
                    _configuration.ShowFirstPhotoTutorial = true;

                _configuration.ShowPhotoGalleryTutorial = value;
                RaisePropertyChanged("ShowPhotoGalleryTutorial");
            }
        }

        private bool CheckBackup()
        {
            // Backup is only offered for album and event clusters, and only with at least one
            // selected photo.
            if (_cluster != null &&
                        (_cluster.Type == ClusterType.PhotoAlbum || _cluster.Type == ClusterType.PhotoEvent))
            {
                return DisplayPhotos != null && DisplayPhotos.Count(t => t.Selected) > 0;
            }
            else
                return false;
        }

        private void SetTutorial()
        {
            //close the tutorial any time the selection count changes
            CloseTutorial();

            // Reopens the first-photo tutorial only when exactly one photo is selected and
            // configuration still allows it.
            if (SelectedCount == 1 & _configuration.ShowFirstPhotoTutorial)
                ShowFirstPhotoClickTutorial = true;
        }

        private void CheckHeaderButtons()
        {
            HeaderViewModel.CanBackup = CheckBackup();
            HeaderViewModel.CanShare = SelectedCount > 0;
            // View needs exactly one selected photo, which is also what DeeperView's
            // SingleOrDefault requires: with two or more selected it would throw.
            HeaderViewModel.CanView = SelectedCount == 1;
			var self = this as ExchangePhotoGalleryViewModel; //needs to know if it is the exchange gallery
            if (self != null)
            {
                // Only the exchange gallery subclass toggles the download button; other galleries
                // leave it as it is.
                HeaderViewModel.ShowDownload2ComputerBtn = SelectedCount > 0;
            }
            HeaderViewModel.ShowDisableViewBtn = !HeaderViewModel.CanView;
            HeaderViewModel.ShowDisableShareBtn = !HeaderViewModel.CanShare;
            HeaderViewModel.ShowDisableBackupBtn = !HeaderViewModel.CanBackup;
        }

        public string Title { get; set; }

        private void Open(DisplayPhoto dp)
        {
            // Passes the whole unfiltered photo list with the chosen photo, not only the photos
            // the current filter shows.
            _navigator.Open(_cluster, _photos.Select(p => p.Photo).ToList(), dp.Photo);
        }


        private MvxCommand _loadedCommand;
        public ICommand LoadedCommand { get { return _loadedCommand = _loadedCommand ?? new MvxCommand(Loaded); } }
        private void Loaded()
        {
        }


        
        public Task Share()
        {
            var share = HeaderViewModel.ShareViewModel.GetShareObject();
            // Takes the selected photos from all of _photos, including any hidden by the current
            // filter.
            share.Photos = _photos.Where(p => p.Selected).Select(p => p.Photo).ToList();

            var clusterNavigator = _navigator as INavigateCluster;
            if (clusterNavigator != null)
            {
                clusterNavigator.DoShare(share, (int)GalleryPages.Photo);
            }
            // The task is returned already completed with 0, so awaiting callers continue at once
            // and do not wait for the share flow.
            var completionSource = new TaskCompletionSource<int>();
            completionSource.SetResult(0);

            // Runs after DoShare has taken the list, so the photos handed to the share flow are
            // not affected.
            DeselectAllPhotos();

            return completionSource.Task;
        }

        public int GetForSharePhotosCount()
        {
            var photos = _photos.Where(p => p.Selected).Select(p => p.Photo).ToList();
            return photos.Count;
        }

        public void DeeperView()
        {
            // SingleOrDefault returns null with no selection but throws with more than one, so
            // callers rely on CanView's exactly-one rule.
            var photo = _photos.SingleOrDefault(t => t.Selected);
            if (photo != null)
                Open(photo);
        }

        public void Backup()
        {
            var photos = _photos.Where(c => c.Selected).Select(c => c.Photo).ToList();
            var share = new Share { Photos = photos };

            var clusterNavigator = _navigator as INavigateCluster;
            if (clusterNavigator != null)
            {
                // Backup leaves the selection as it is, unlike Share and Downloads, which clear it
                // afterwards.
                clusterNavigator.DoBackup(share, share.Photos.Count, (int)GalleryPages.Photo);
            }
        }




        public void Downloads()
        {
            var photos = _photos.Where(c => c.Selected).Select(c => c.Photo).ToList();
            var share = new Share { Photos = photos };

            var clusterNavigator = _navigator as INavigateCluster;
            if (clusterNavigator != null)
            {
                clusterNavigator.DoDownload(share, share.Photos.Count, (int)GalleryPages.Photo);
            }

            // Deselecting runs CheckHeaderButtons, which hides the download button on the exchange
            // gallery when nothing is selected; the next line then turns it back on.
            DeselectAllPhotos();

            HeaderViewModel.ShowDownload2ComputerBtn = true;
        }

        public void Back()
        {
            // Emptying _photos also empties the displayed view, because _currentPhotoList is
            // either this same list or a lazy query over it.
            if (_photos != null)
                _photos.Clear();

            RaisePropertyChanged(() => DisplayPhotos);

            _navigator.GoBack();
        }


        /// <summary>
        /// Either _photos itself or a deferred Where/sort over it, so filters see later changes to
        /// a photo's Shared flag or ZalmetoId when next enumerated.
        /// </summary>
        private IEnumerable<DisplayPhoto> _currentPhotoList;

        public IList<DisplayPhoto> DisplayPhotos
        {
            get
            {
				// Each read builds a new list from the possibly lazy query. Counting or searching
				// it re-runs the filter and sort, and changes to the returned list do not reach
				// the view-model.
				return _currentPhotoList == null ? null : _currentPhotoList.ToList();
            }
        }

        public bool ShowPopup
        {
            get
            {
                return _showPopup;
            }
            set
            {
                if (_showPopup != value)
                {
                    _showPopup = value;
                    RaisePropertyChanged(() => ShowPopup);
                }
            }
        }

        public string PopupMessage
        {
            get
            {
                return _popupMessage;
            }
            set
            {
                if (_popupMessage != value)
                {
                    _popupMessage = value;
                    RaisePropertyChanged(() => PopupMessage);
                }
            }
        }

        public int SelectedCount
        {
            get { return _photos == null ? 0 : _photos.Count(p => p.Selected); }
        }

        public string SelectedCountString
        {
            // With 10 visible photos and 2 selected this gives "Selected 2/10 photos". The
            // selected number counts all photos, the total only visible ones.
            get { return DisplayPhotos == null ? "0" : String.Format("Selected {0}/{1} photos", SelectedCount, DisplayPhotos.Count); }
        }

        public class DisplayPhoto : GalleryDisplayItem
        {
            public DisplayPhoto(IPhotoRepository photoRepository)
                : base(photoRepository)
            {
                Selected = false;
            }

            public DisplayPhoto(Photo photo, IPhotoRepository photoRepository)
                : this(photoRepository)
            {
                Photo = photo;
            }

            public int GetResult()
            {
                return (int)InterceptRaisePropertyChanged(new PropertyChangedEventArgs("Selected"));
            }

            public Photo Photo { get; private set; }

            public string FullPath {
                get
                {
                    if (Photo.Id != null)
                        return Photo.FullPath;
                    else
                        return Photo.ZalmetoId;
                }
            }

            public string SizablePath
            {
              get
              {
                // A Windows-style local path keeps FullPath, as does any photo without a
                // ZalmetoId. A path with no backslash, or one containing "://", uses ZalmetoId
                // when it has one: a path with "://" plus a ZalmetoId yields the ZalmetoId.
                if((!Photo.FullPath.Contains("\\") || Photo.FullPath.Contains("://")) && Photo.ZalmetoId != null)
                    return Photo.ZalmetoId;
                
                return Photo.FullPath;
              }
            }

            public string Title
            {
                get
                {
                    return Photo.Name;
                }
            }

            public int RotateAngle
            {
                get { return Photo.RotateAngle; }
            }

            public string TakenDateString
            {
                get
                {
                    return Photo.TakenDate.ToString("MMM dd, yyyy h:mm tt");
                }
            }

            public static DisplayPhoto CreateDisplayPhoto(Photo photo, IPhotoRepository photoRepository)
            {
                return new DisplayPhoto(photoRepository) { Photo = photo, Selected = false };
            }

            public StorageState StorageState
            {
                get
                {
                    if (String.IsNullOrEmpty(Photo.ZalmetoId))
                        return StorageState.Local;
                    else
                    {
                        // DeviceId equal to the empty Guid string marks a photo stored only
                        // online; any other device id means it is both on this device and online.
                        if (Photo.DeviceId == Guid.Empty.ToString())
                            return StorageState.Online;
                        else
                            return StorageState.Both;
                    }
                }
            }
        }

        protected INavigatable _navigator;

        public void SetNavigator(INavigatable navigator)
        {
            _navigator = navigator;
        }

        private MvxCommand _hidePopupCommand;
        public ICommand HidePopupCommand { get { return _hidePopupCommand = _hidePopupCommand ?? new MvxCommand(HidePopup); } }
        private void HidePopup()
        {
            ShowPopup = false;
        }

        private MvxCommand<DisplayPhoto> _showPopupCommand;
        public ICommand ShowPopupCommand { get { return _showPopupCommand = _showPopupCommand ?? new MvxCommand<DisplayPhoto>(DisplayPopup); } }
        private void DisplayPopup(DisplayPhoto dp)
        {
            // Uses the same three cases as StorageState, worded as popup text.
            if (String.IsNullOrEmpty(dp.Photo.ZalmetoId))
                PopupMessage = "Local Only";
            else
            {
                if (dp.Photo.DeviceId == Guid.Empty.ToString())
                    PopupMessage = "Online Only";
                else
                    PopupMessage = "Local & Online";
            }

            ShowPopup = true;
        }

        private MvxCommand _selectAllCommand;
        public ICommand SelectAllCommand { get { return _selectAllCommand = _selectAllCommand ?? new MvxCommand(SelectAllPhotos); } }
        public void SelectAllPhotos()
        {
            // With no data loaded the loop is skipped, but header buttons and counts are still
            // refreshed.
            if (_photos != null)
            {
                massSelection = true;
                foreach (var p in _photos)
                {
                    p.Selected = true;
                }
                massSelection = false;

                RaisePropertyChanged(() => SelectedCount);
                RaisePropertyChanged(() => SelectedCountString);
            }

            CheckHeaderButtons();
            PublishSelectionCountChanged();
        }


        private MvxCommand _unselectAllCommand;
        public ICommand UnselectAllCommand { get { return _unselectAllCommand = _unselectAllCommand ?? new MvxCommand(DeselectAllPhotos); } }
        public void DeselectAllPhotos()
        {
            if (_photos != null)
            {
                massSelection = true;
                foreach (var p in _photos)
                {
                    p.Selected = false;
                }
                massSelection = false;

                RaisePropertyChanged(() => SelectedCount);
                RaisePropertyChanged(() => SelectedCountString);
            }

            CheckHeaderButtons();
            PublishSelectionCountChanged();
        }

        //begin command
        private MvxCommand _closeTutorialCommand;
        public ICommand CloseTutorialCommand { get { return _closeTutorialCommand = _closeTutorialCommand ?? new MvxCommand(CloseTutorial); } }
        /// <summary>
        /// Closes one tutorial per call, the gallery tutorial first; closing it turns on the
        /// first-photo tutorial in configuration.
        /// </summary>
        private void CloseTutorial()
        {
            if (ShowPhotoGalleryTutorial)
                ShowPhotoGalleryTutorial = false;
            else if (ShowFirstPhotoClickTutorial)
                ShowFirstPhotoClickTutorial = false;
        }
        //end command


        //End Tutorial

        public void RotatePhoto(Photo photo)
        {
            // Compares Photo references, so the caller must pass the instance held by a wrapper,
            // and only visible photos are searched.
            var dp = DisplayPhotos.FirstOrDefault(p => p.Photo == photo);

            if (dp != null)
                dp.RaisePropertyChanged("RotateAngle");
        }

        private MyZalmetoSort _level1Sort;
        /// <summary>
        /// Defaults match the Reset sort, so the first order-only choice re-sorts by date taken.
        /// </summary>
        private MyZalmetoSort _level2Sort = MyZalmetoSort.DateTaken;
        private MyZalmetoSort _orderSort = MyZalmetoSort.Descending;

        private void SortLevel1(MyZalmetoSort sortType)
        {
            switch (sortType)
            {
                case MyZalmetoSort.All:
                    // All and the other filters replace the view with _photos in stored order, or
                    // a filter over it; only Reset goes on to sort.
                    _currentPhotoList = _photos;
                    break;
                case MyZalmetoSort.NotShared:
                    _currentPhotoList = _photos.Where(c => c.Photo.Shared == false);
                    break;
                case MyZalmetoSort.NotUploaded:
                    _currentPhotoList = _photos.Where(p => string.IsNullOrEmpty(p.Photo.ZalmetoId));
                    break;
                case MyZalmetoSort.Reset:
                default:
                    _currentPhotoList = _photos;
                    // Reset is stored as All, so a later All choice does not count as a level-1
                    // change, and the sort list marks All as selected.
                    sortType = MyZalmetoSort.All;
                    // This call also updates _level2Sort and _orderSort and their group
                    // selections, so later key-only or order-only choices build on date-taken
                    // descending.
                    SortLevel2(MyZalmetoSort.DateTaken, MyZalmetoSort.Descending);
                    break;
            }

            //check to see if sort has changed or is first sort. Changing a level 1 sort clears all sort filters below.
            if (_level1Sort != sortType)
                SetGroup(sortType, MyZalmetoSort.Reset, MyZalmetoSort.SortLevel2);


            _level1Sort = sortType;

            
        }

        private void SortLevel2(MyZalmetoSort sortType, MyZalmetoSort sortOrder)
        {
            //check to see if sort has changed or is first sort. Changing a level 2 sort clears all sort filters below.
            if (_level2Sort != sortType)
                SetGroup(sortType, MyZalmetoSort.SortLevel2, MyZalmetoSort.SortLevel3);

            //check to see if sort is order is set to asc or dec and the filters are the same.
            if (_orderSort != sortOrder)
                SetGroup(sortOrder, MyZalmetoSort.SortLevel3, MyZalmetoSort.SortOrder);

            _level2Sort = sortType;
            _orderSort = sortOrder;

            //sort.
            switch (sortType)
            {
                case MyZalmetoSort.Alphabetical:
                    // Sorts whatever the current view is, so a key or order choice keeps the
                    // active filter; a code outside these three keys leaves the view unsorted.
                    _currentPhotoList = SortHelper.Sort(_currentPhotoList, (c) => c.Title, sortOrder);
                    break;
                case MyZalmetoSort.DateTaken:
                    _currentPhotoList = SortHelper.Sort(_currentPhotoList, (c) => c.Photo.TakenDate, sortOrder);
                    break;
                case MyZalmetoSort.DateAdded:
                    _currentPhotoList = SortHelper.Sort(_currentPhotoList, (c) => c.Photo.CreateDate, sortOrder);
                    break;
            }
        }

        private void SetGroup(MyZalmetoSort currentlySelected, MyZalmetoSort sortGroupStart, MyZalmetoSort sortGroupEnd)
        {
            if (_sortList != null)
                SortHelper.SetSelectedSortGroup(ref _sortList, currentlySelected, sortGroupStart, sortGroupEnd);
        }

        public virtual void Sort(int sortType)
        {
            DoSort(sortType);
            // The analytics event is built after DoSort, so the default case reads selection marks
            // already updated for this choice.
            fireGA(sortType);
        }

        public void fireGA(int sortType)
        {
            MyZalmetoSort mks = (MyZalmetoSort)sortType;
            string GAString = "";

            switch (mks)
            {
                case MyZalmetoSort.Reset:

                    GAString = "Reset-To-Default-View";

                    break;
                case MyZalmetoSort.BestMatch:

                    GAString = "Sharing-Suggestions";

                    break;
                default:
                    GAString = "";
                    foreach (SortFilter thisFilter in _sortList)
                    {
                        if (thisFilter != null && thisFilter.IsSelected)
                        {
                            // Joins the headers of every selected filter; headers "A" and "B" give
                            // "-A-B", and the leading dash is then removed, giving
                            // "Open-Sort/A-B[Event]".
                            GAString += "-" + thisFilter.Header;
                        }
                    }
                    if (GAString.IndexOf("-", StringComparison.Ordinal) == 0)
                    {
                        GAString = GAString.Substring(1);
                    }
                    break;
            }
            // Reset becomes "Open-Sort/Reset-To-Default-View[Event]". With no selected filters the
            // middle part is empty.
            GAString = "Open-Sort/" + GAString + "[Event]";
            _analyticsService.FirePageAction(GAString);

        }


        public List<SortFilter> GetSortList()
        {
            // Returns the view-model's own list, so changes made by the caller show up in later
            // sorts and analytics events.
            return _sortList;
        }
        
    }
}
