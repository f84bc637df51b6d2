using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.PhotoItemListener;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using System.Timers;

namespace Zalmeto.UI.ViewModels
{
    /// <summary>
    /// Calendar variant of the cluster gallery; _lastRefreshtime starts at DateTime.MinValue so the
    /// first Refresh always queries the repository, and _remoteClusterMonths holds the raw
    /// year-month dates from the last GetAllYearMonthMessage.
    /// </summary>
    public class CalenderGalleryViewModel : ClusterGalleryViewModel
    {
        #region vars
        /// <summary>
        /// store local and remote clusters
        /// </summary>
        private Dictionary<int, ICollection<Cluster>> _allYearClusters;

        /// <summary>
        /// store all the year for the calendar
        /// </summary>
        private ObservableCollection<int> _allYears = null;

        /// <summary>
        /// store all the year sorted for the calendar
        /// </summary>
        private List<int> _allYearsSorted = null;

        /// <summary>
        /// store all the remote year sorted for the calendar
        /// </summary>
        private List<int> _yearRemote = null;

        /// <summary>
        /// token for cluster messenger
        /// </summary>
        private MvxSubscriptionToken _tokenClusters;

        /// <summary>
        /// token for yearmonth messenger
        /// </summary>
        private MvxSubscriptionToken _tokenYearMonth;

        /// <summary>
        /// store remote cluster months
        /// </summary>
        private ICollection<DateTime> _remoteClusterMonths;

        /// <summary>
        /// store last refresh time
        /// </summary>
        private DateTime _lastRefreshtime = DateTime.MinValue;

        /// <summary>
        /// current year
        /// </summary>
        private int _currentYear;

        /// <summary>
        /// indicator if showing the calendar UI
        /// </summary>
        private bool _showCalender;

        /// <summary>
        /// indicator if cluster bundles are availablle
        /// </summary>
        private bool _isClusterAvailable;

        #endregion

        #region Command

        /// <summary>
        /// Go to next calendar
        /// </summary>
        private MvxCommand _gotoNextCalenderCommand;

        /// <summary>
        /// Go to previous calendar
        /// </summary>
        private MvxCommand _gotoPreviousCalenderCommand;

        #endregion

        #region constructor
        public CalenderGalleryViewModel(IMvxMessenger messenger, IPhotoRepository photo, IAnalyticsService analysts, IConfiguration config, IPhotoItemListener photoItemListener) :
            base(messenger, photo, analysts, config, photoItemListener)
        {
            // Starts with no clusters; IsClusterAvailable becomes true once the first local photo
            // sets a year in HandlePhotoChanged.
            IsClusterAvailable = false;
            HeaderViewModel.CanAutoBackup = false;
            HeaderViewModel.IsShareAvailable = true;
            HeaderViewModel.ShowDisableShareBtn = true;
            HeaderViewModel.ShowDisableViewBtn = true;
            // Calendar-specific sort options, with months in ascending order as the default.
            _clusterSort = SortHelper.GetCalenderSortList();
            DefaultSortLevel2 = MyZalmetoSort.Month;
            DefaultSortOrder = MyZalmetoSort.Ascending;

            _allYears = new ObservableCollection<int>();
            _allYearsSorted = new List<int>();
            _yearRemote = new List<int>();
            _allYearClusters = new Dictionary<int, ICollection<Cluster>>();

            _remoteClusterMonths = new List<DateTime>();

            // Both replies from the photo repository are handled on the main thread; the tokens
            // are kept in fields because MvvmCross messenger subscriptions last only while their
            // token is referenced.
            _tokenClusters = messenger.SubscribeOnMainThread<CalenderClusterMessage>(OnCalenderClusterMessage);
            _tokenYearMonth = messenger.SubscribeOnMainThread<GetAllYearMonthMessage>(OnGetAllYearMonthMessage);

            // Collections and subscriptions are set up first, because Refresh fires a repository
            // request whose reply is handled by OnGetAllYearMonthMessage.
            DoSort((int)MyZalmetoSort.Reset);
            Refresh();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Merge clusters
        /// </summary>
        /// <param name="localclusters">input local clusters</param>
        private void MergeCluster(ICollection<Cluster> localclusters)
        {
            // For each cluster, updates the matching display cluster in place, or appends a new
            // display cluster when no title matches; a null input does nothing.
            if (localclusters != null)
            {
                foreach (var cluster in localclusters)
                {
                    // Matching is by title, and local titles are built as "MMMM yyyy", so a March
                    // 2014 cluster replaces the display entry titled "March 2014".
                    DisplayCluster dc = _currentClusterList.Where(d => d.Cluster.Title == cluster.Title).FirstOrDefault();
                    if (dc != null)
                    {
                        if (uiContext != null)
                        {
                            // Send runs the update synchronously on the UI context, so the display
                            // cluster is fully updated before the loop moves on; without a
                            // uiContext, existing entries are not touched.
                            uiContext.Send(x =>
                            {
                                dc.Cluster = cluster;
                                dc.Cluster.Count = cluster.Photos.Count;
                                dc.GenerateThumbnails();
                                // With more than three photos, the main image is taken out of the
                                // thumbnail list; the last backslash in its path is turned into a
                                // forward slash so it matches the thumbnail entry.
                                if (dc.Count > 3)
                                {
                                    string _mainImage = ReplaceLastOccurrence(dc.MainImage, @"\", "/");
                                    if (dc.ThumbnailPhotos.Contains(_mainImage))
                                    {
                                        dc.ThumbnailPhotos.Remove(_mainImage);
                                    }
                                }
                                // Notifies bindings of every property, because the underlying
                                // Cluster object itself was swapped.
                                dc.RaiseAllPropertiesChanged();
                            }, null);
                        }
                    }
                    else
                    {
                        ///insert remote update.
                        GenerateDisplayClusters(new List<Cluster>() { cluster }, null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Replace last find string by a replace
        /// </summary>
        /// <param name="Source">input string</param>
        /// <param name="Find">find str</param>
        /// <param name="Replace">replace str</param>
        /// <returns>result string</returns>
        private string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            // Ordinal search, so the match is exact; for example "C:\pics\a.jpg" with "\" and "/"
            // gives "C:\pics/a.jpg".
            int place = Source.LastIndexOf(Find, System.StringComparison.Ordinal);
            // A match at index 0, or no match (-1), leaves the source unchanged.
            if (place > 0)
            {
                return Source.Remove(place, Find.Length).Insert(place, Replace);
            }
            else
            {
                return Source;
            }
        }

        /// <summary>
        /// Generate display clusters
        /// </summary>
        /// <param name="localclusters">local clusters</param>
        /// <param name="remoteclusters">remote clusters</param>
        /// <param name="IsMerge">is merge</param>
        private void GenerateDisplayClusters(ICollection<Cluster> localclusters, ICollection<Cluster> remoteclusters, bool IsMerge = false)
        {
            // A full rebuild (IsMerge false) empties the displayed list first, while a merge only
            // appends; calling this with both inputs null therefore just clears the display.
            if (uiContext != null && !IsMerge)
                uiContext.Send(x => _currentClusterList.Clear(), null);

            #region  local cluster generation
            if (localclusters != null)
            {
                // Each local cluster becomes a display cluster with gallery handlers attached, its
                // subtitle hidden, and title editing disabled.
                foreach (DisplayCluster dc in localclusters.Select(c => DisplayCluster.Create(c, _photoRepository, false)))
                {
                    //set eventhandle
                    dc.PropertyChanged += DisplayClusterPropertyChanged;
                    dc.Opened += DisplayClusterOpened;
                    // Only local display clusters get the remote-title-changed handler; display
                    // clusters created from remote clusters below do not.
                    dc.OnRemoteClusterTitleChanged += RemoteClusterTitleChanged;
                    dc.SubTitleVisible = false;
                    dc.EnableEditTitle = false;
                    dc.GenerateThumbnails();
                    if (dc.Count > 3)
                    {
                        string _mainImage = ReplaceLastOccurrence(dc.MainImage, @"\", "/");
                        if (dc.ThumbnailPhotos.Contains(_mainImage))
                        {
                            dc.ThumbnailPhotos.Remove(_mainImage);
                        }
                    }
                    // The item is added on the UI context because _currentClusterList is bound to
                    // the view.
                    if (uiContext != null)
                    {
                        uiContext.Send(x =>
                        {
                            _currentClusterList.Add(dc);
                        }, null);
                    }
                }
            }
            #endregion
            
            #region  remote cluster generation
            // Remote clusters are matched to existing display clusters by title: an unmatched one
            // is added as a new linked entry, and a matched one is linked to the online album and
            // gains only the photos it lacks.
            if (remoteclusters != null)
            {
                foreach (var c in remoteclusters)
                {
                    // availablility check
                    DisplayCluster _display = _currentClusterList.FirstOrDefault(d => d.Title == c.Title);
                    //remote cluster doesn't have object type
                    c.Type = ClusterType.CLUSTER;
                    if (_display == null)
                    {
                        _display = DisplayCluster.Create(c, _photoRepository, false);
                        //set eventhandle
                        _display.PropertyChanged += DisplayClusterPropertyChanged;
                        _display.Opened += DisplayClusterOpened;
                        _display.SubTitleVisible = false;
                        _display.EnableEditTitle = false;
                        _display.LinkOnlineAlbum(c);
                        if (uiContext != null)
                        {
                            uiContext.Send(x =>
                            {
                                _currentClusterList.Add(_display);
                            }, null);
                        }
                    }
                    else
                    {
                        // Example: a local "March 2014" holding photos with ZalmetoIds A and B,
                        // merged with a remote one holding B and C, gains only C.
                        _display.LinkOnlineAlbum(c);

                        //add the non-existed photos into display
                        foreach (var p in c.Photos.Where(p => _display.Cluster.Photos.All(lp => lp.ZalmetoId != p.ZalmetoId)))
                        {
                            _display.AddLinkedPhoto(p);
                            // The photo list is created on demand so the photo can also be stored
                            // in the underlying cluster.
                            if (_display.Cluster.Photos == null)
                                _display.Cluster.Photos = new List<Photo>();
                            _display.Cluster.Photos.Add(p);
                        }
                    }

                    // Same main-image thumbnail rule as for local clusters, applied to both newly
                    // created and matched remote entries.
                    if (_display.Count > 3)
                    {
                        string _mainImage = ReplaceLastOccurrence(_display.MainImage, @"\", "/");
                        if (_display.ThumbnailPhotos.Contains(_mainImage))
                        {
                            _display.ThumbnailPhotos.Remove(_mainImage);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Merge and init clusters
        /// </summary>
        /// <param name="year">input year</param>
        /// <param name="remoteClusters">input remote clusters</param>
        private void MergeAndInitCluster(int year, ICollection<Cluster> remoteClusters)
        {
            // Locks on the instance so that rebuilds started from the CurrentYear setter and from
            // repository messages cannot interleave their clearing and adding.
            lock (this)
            {
                ICollection<Cluster> localclusters = new List<Cluster>();
                if (_allYearClusters.ContainsKey(year))
                {
                    // Works on a copy of the year's clusters, so later changes to _allYearClusters
                    // do not affect this rebuild; a year with no local entry gives an empty list.
                    localclusters = _allYearClusters[year].ToList();
                }
                // With remoteClusters null, as when called from the CurrentYear setter, only local
                // clusters are shown until the remote ones arrive.
                GenerateDisplayClusters(localclusters.ToList(), remoteClusters, false);
                RaisePropertyChanged(() => DisplayClusters);
            }
        }

        /// <summary>
        /// Determine if an datetime is valid
        /// </summary>
        /// <param name="dt">input datetime</param>
        /// <returns>true : valid, false : invalid</returns>
        private bool IsValidDate(DateTime dt)
        {
            DateTime dtout;
            // True only if the date's string form parses back and the date lies strictly between
            // DateTime.MinValue and DateTime.MaxValue; HandlePhotoChanged uses this to skip photos
            // that have no real taken date.
            if (DateTime.TryParse(dt.ToString(), out dtout))
            {
                if (dt > DateTime.MinValue && dt < DateTime.MaxValue)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region public methods

        /// <summary>
        /// update the collection for cluster and photo
        /// </summary>
        /// <param name="msg">input message</param>
        public override void UpdateCollection(PhotoItemUpdateMessage msg)
        {
            // Routes by payload type; the payload is cast to Cluster or Photo to match the
            // message's update type.
            if (msg.PhotoItemUpdateType == PhotoItemUpdateType.CLUSTER)
                HandleClusterChanged((Cluster)msg.Payload, msg.Operation);
            if (msg.PhotoItemUpdateType == PhotoItemUpdateType.PHOTO)
                HandlePhotoChanged((Photo)msg.Payload, msg.Operation);
        }

        /// <summary>
        /// clear all for calendar
        /// </summary>
        private void ClearAll()
        {
            // Resets all year tracking; setting CurrentYear to 0 runs its setter, which rebuilds
            // an empty display and sends no repository request because the year is 0.
            _currentClusterList.Clear();
            _yearRemote.Clear();
            _allYears.Clear();
            _allYearsSorted.Clear();
            IsClusterAvailable = false;
            _allYearClusters.Clear();
            CurrentYear = 0;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// handle on get all year month message
        /// </summary>
        /// <param name="message">input message</param>
        private void OnGetAllYearMonthMessage(GetAllYearMonthMessage message)
        {
            // Replaces the remote year list from the repository reply, then marks the data as
            // ready.
            InitYearMonthData(message.AllYearMonths);
            DataReady = true;
        }

        /// <summary>
        /// Refresh the UI
        /// </summary>
        public override void Refresh()
        {
            // Throttles the repository query to at most once every 10 seconds, for example calls
            // at 0 s and 5 s query only once; base.Refresh runs on every call.
            if ((DateTime.Now - _lastRefreshtime).TotalSeconds > 10)
            {
                _photoRepository.GetAllYearMonthHavePhotosAsync();
                _lastRefreshtime = DateTime.Now;
            }
            base.Refresh();
        }

        /// <summary>
        /// handle cluster changed
        /// </summary>
        /// <param name="cluster">input cluster</param>
        /// <param name="operationType">input operation type</param>
        private void HandleClusterChanged(Cluster cluster, PhotoItemUpdateOperation operationType)
        {
            // UPATE_ALL discards everything on the UI context without looking at the payload; the
            // data is then rebuilt from the update messages that follow.
            if (operationType == PhotoItemUpdateOperation.UPATE_ALL)
            {
                if (uiContext != null)
                {
                    uiContext.Send(x =>
                    {
                        ClearAll();
                    }, null);
                }
                return; //skip all precess.
            }
            // Online albums are skipped; for other clusters, each photo is handled on its own with
            // the same operation.
            if (cluster != null && cluster.Photos != null && cluster.Type != ClusterType.ONLINEALBUM)
            {
                // Iterates a copy, so changes to cluster lists made while handling photos cannot
                // break this enumeration.
                foreach (var p in cluster.Photos.ToList()) 
                    HandlePhotoChanged(p, operationType);
            }
        }

        /// <summary>
        /// on calender cluster message receive
        /// </summary>
        /// <param name="message">input message</param>
        public void OnCalenderClusterMessage(CalenderClusterMessage message)
        {
            DateTime _ym = message.Yearmonth;
            _ym = _ym.Date;
            // Replies for a year other than the one shown are dropped, for example a 2014 reply
            // that arrives after the user has moved to 2015.
            if (_ym.Year == CurrentYear)
                MergeAndInitCluster(CurrentYear, message.Clusters);
            DataReady = true;
        }

        /// <summary>
        /// Add month year
        /// </summary>
        /// <param name="year">input year</param>
        /// <param name="isRemote">whether is remote</param>
        private void AddMonthYear(int year, bool isRemote)
        {
            // FirstOrDefault returns 0 when the year is absent, so 0 means "not yet listed".
            int existingYear = _allYears.Where(d => d == year).FirstOrDefault();
            if (existingYear == 0)
            {
                _allYears.Add(year);
                _allYearsSorted.Add(year);
                // Re-sorts after each insert so navigation always sees years in ascending order,
                // for example adding 2013 to [2012, 2015] gives [2012, 2013, 2015].
                _allYearsSorted = _allYearsSorted.OrderBy(x => x).ToList();
                RaisePropertyChanged(() => IsCalNext);
                RaisePropertyChanged(() => IsCalPrevious);
            }
            else if (!isRemote)
            {
                // A local photo in a year first listed as remote makes that year local, so a later
                // remote refresh no longer removes it.
                int yearRemote = _yearRemote.Where(d => d == year).FirstOrDefault();
                if (yearRemote > 0)
                    _yearRemote.Remove(yearRemote);
            }
        }

        /// <summary>
        /// Remove month year
        /// </summary>
        /// <param name="year">input year</param>
        /// <param name="isRemote">input is remote</param>
        private void RemoveMonthYear(int year, bool isRemote)
        {
            int existingYear = _allYears.Where(d => d == year).FirstOrDefault();
            if (existingYear != 0)
            {
                bool canRemove = false;
                int yearRemote = _yearRemote.Where(d => d == year).FirstOrDefault();
                // Removal is refused only when a local removal targets a year still marked as
                // remote; every other case removes the year.
                if (isRemote && yearRemote != 0)
                    canRemove = true;
                else if (yearRemote == 0)
                    canRemove = true;

                if (canRemove)
                {
                    _allYears.Remove(existingYear);
                    _allYearsSorted.Remove(existingYear);

                    // If the removed year is the one shown, the displayed list is cleared.
                    if (CurrentYear == existingYear)
                        GenerateDisplayClusters(null, null);
                }


            }
            // Navigation availability is re-raised even when nothing was removed.
            RaisePropertyChanged(() => IsCalNext);
            RaisePropertyChanged(() => IsCalPrevious);
        }

        /// <summary>
        /// Remove the photo if it exist
        /// </summary>
        /// <param name="photo">input photo</param>
        /// <param name="deleted">whether the photo is deleted</param>
        /// <returns></returns>
        private bool RemoveIfPhotoExist(Photo photo, bool deleted)
        {
            //only remove local photo
            if (!photo.IsRemote)
            {
                // Looks for the first cluster holding the same local photo Id whose photo is being
                // deleted or now has a different taken date, so a photo moved to another month can
                // be filed again.
                foreach (var kv in _allYearClusters)
                {
                    foreach (Cluster c in kv.Value)
                    {
                        Photo p = c.Photos.Where(pt => pt.Id == photo.Id && (deleted || pt.TakenDate != photo.TakenDate)).FirstOrDefault();

                        if (p != null)
                        {
                            c.Photos.Remove(p);
                            // When a month becomes empty, its display entry (found by month) is
                            // removed only if it belongs to the year shown, the month cluster is
                            // dropped, and an empty year is removed as a local year.
                            if (c.Photos.Count == 0)
                            {
                                //remove display cluster
                                var d = _currentClusterList.Where(item => item.StartDate.Month == c.StartDate.Month).FirstOrDefault();
                                if (d != null && kv.Key == CurrentYear)
                                    _currentClusterList.Remove(d);
                                kv.Value.Remove(c);
                                if (kv.Value.Count == 0)
                                    RemoveMonthYear(kv.Key, false);
                            }

                            // Returns right after the removals, so enumeration over the changed
                            // collections does not resume; only one match is ever removed.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// handle photo changed message
        /// </summary>
        /// <param name="photo">input photo changed</param>
        /// <param name="operationType">input operation type</param>
        private void HandlePhotoChanged(Photo photo, PhotoItemUpdateOperation operationType)
        {
            // Remote photos and photos without a valid taken date never enter the local calendar.
            if (!IsValidDate(photo.TakenDate) || photo.IsRemote) return;
            // Takes the photo out of its old month first; for NoLongerExists, a match is removed
            // whatever its date.
            bool exist = RemoveIfPhotoExist(photo, operationType == PhotoItemUpdateOperation.NoLongerExists);
            if (operationType == PhotoItemUpdateOperation.NoLongerExists)
            {
                // A deletion only needs the view refreshed when something was actually removed.
                if (exist)
                    RefreshView();
                return;
            }
            int year = photo.TakenDate.Year;
            ICollection<Cluster> clusters;

            //Gets the collection of the year
            if (_allYearClusters.ContainsKey(year))
                clusters = _allYearClusters[year];
            else
            {
                // The first photo of a new year gets an empty cluster list registered for that
                // year.
                clusters = new List<Cluster>();
                _allYearClusters.Add(year, clusters);
            }

            //try to find the same month cluster
            Cluster c = null;
            // Months are matched by StartDate.Month within the year's list, so each year holds at
            // most one cluster per month.
            if (clusters.Count > 0)
                c = clusters.Where(d => d.StartDate.Month == photo.TakenDate.Month).FirstOrDefault();
            if (c == null) //cluster doesn't exist
            {
                // A new month cluster takes this photo as its start date and main image; for
                // example, a photo taken on 5 March 2014 gives the title "March 2014" in an
                // English culture.
                c = new Cluster()
                {
                    StartDate = photo.TakenDate,
                    Type = ClusterType.CLUSTER,
                    MainImage = photo.FullPath,
                    Count = 1,
                    Photos = new List<Photo>() { photo },
                    Title = photo.TakenDate.ToString("MMMM yyyy")
                };
                clusters.Add(c);

                // Registers the year as local; if it is already listed, this clears any remote
                // mark on it.
                AddMonthYear(year, false);
            }
            else //cluster exsits
            {
                Photo p = null;
                if (photo.IsRemote)
                    p = c.Photos.Where(d => d.ZalmetoId == photo.ZalmetoId).FirstOrDefault();
                else
                    p = c.Photos.Where(d => d.Id == photo.Id).FirstOrDefault();

                // An unknown photo is added only on INSERT or RENEWED, and Count is kept equal to
                // the photo list size.
                if (p == null && (operationType == PhotoItemUpdateOperation.INSERT || operationType == PhotoItemUpdateOperation.RENEWED))
                {
                    c.Photos.Add(photo); //insert a new one
                    c.Count = c.Photos.Count;
                }
                else
                {
                    // A known local photo is refreshed from the incoming one on INSERT or RENEWED;
                    // other operations leave it unchanged.
                    if (operationType == PhotoItemUpdateOperation.INSERT || operationType == PhotoItemUpdateOperation.RENEWED)
                    {
                        if (!photo.IsRemote)
                            p.Update(photo);
                    }
                }
            }

            // The first year to get a photo becomes the shown year, and its setter loads the
            // display; after that, a refresh happens only when the shown year changed or a photo
            // was moved out of a month.
            if (_allYears.Count > 0 && _currentYear == 0)
            {
                CurrentYear = year;
                IsClusterAvailable = true;
                RaiseAllPropertiesChanged();
            }
            else if (_allYears.Count > 0 && (CurrentYear == year || exist))
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Refresh the view
        /// </summary>
        private void RefreshView()
        {
            // Merges the shown year's local clusters into the display without clearing it; the
            // list is copied so that MergeCluster works on a snapshot.
            ICollection<Cluster> clusters = new List<Cluster>();
            if (_allYearClusters.ContainsKey(CurrentYear))
                    clusters = _allYearClusters[CurrentYear].ToList();
            MergeCluster(clusters.ToList());
        }
        private void SetPreviewYear(int year)
        {
            if (_currentYear != 0 || _currentYear != 9999)
            {
                //Gets the previous cluster
                int existingYear = 0;
                if (_allYears != null)
                    existingYear = _allYears.Where(c => c == year).FirstOrDefault();
            }
        }

        #endregion

        #region Public Property
        /// <summary>
        /// The calender year.
        /// </summary>
        public int CurrentYear
        {
            get
            {
                return _currentYear;
            }
            // The setter is private; the year changes only through navigation commands, the first
            // local photo, or ClearAll.
            private set
            {
                // Order on change: store the year, notify bindings, rebuild the display from local
                // clusters, request the year's remote month clusters, then update navigation and
                // selection state.
                if (value != _currentYear)
                {
                    _currentYear = value;

                    //set the preview index
                    SetPreviewYear(_currentYear);

                    RaisePropertyChanged(() => CurrentYear);
                    MergeAndInitCluster(_currentYear, null);
                    
                    // Year 0 means no year is shown, so no repository request is made; otherwise
                    // the request covers 1 January to 31 December of that year.
                    if (_currentYear != 0)
                    {
                        _photoRepository.GetMonthClustersHavePhotosInPeriod(new DateTime(_currentYear, 1, 1), new DateTime(_currentYear, 12, 31));
                    }
                    RaisePropertyChanged(() => IsCalNext);
                    RaisePropertyChanged(() => IsCalPrevious);

                    // The display was just rebuilt, so listeners are told that the selection count
                    // may have changed.
                    PublishSelectionCountChanged();

                    DataReady = true;
                }
            }
        }

        /// <summary>
        /// Get all remote cluster months
        /// </summary>
        /// <returns>remote cluster months</returns>
        public ICollection<DateTime> GetRemoteClusterMonths()
        {
            // Returns the live list itself, which InitYearMonthData clears and refills on each
            // repository reply.
            return _remoteClusterMonths;
        }

        /// <summary>
        /// Get year cluster pairs
        /// </summary>
        /// <returns>year cluster pairs</returns>
        public Dictionary<int, ICollection<Cluster>> GetYearClusters()
        {
            // Copies each displayed cluster's linked album id onto its Cluster before the per-year
            // dictionary is returned.
            ICollection<Cluster> clusters = new List<Cluster>();
            //need to tell cluster has been link
            foreach (DisplayCluster _d in _currentClusterList)
            {
                _d.Cluster.LinkOnlineAlbumId = _d.LinkedAlbumId;
                clusters.Add(_d.Cluster);
            }

            clusters = clusters.OrderBy(x => x.StartDate.Month).ToList();

            // The returned dictionary is the internal one holding local month clusters by year.
            return _allYearClusters;
        }

        /// <summary>
        /// Determine if the calendar is shown
        /// </summary>
        public bool ShowCalender
        {
            get
            {
                return _showCalender;
            }
            set
            {
                // Raises a change notification only when the value actually changes.
                if (value != _showCalender)
                {
                    _showCalender = value;
                    RaisePropertyChanged(() => ShowCalender);
                }
            }
        }

        /// <summary>
        /// Determine if a cluster is available
        /// </summary>
        public bool IsClusterAvailable
        {
            get
            {
                return _isClusterAvailable;
            }
            set
            {
                // Raises a change notification only when the value actually changes.
                if (value != _isClusterAvailable)
                {
                    _isClusterAvailable = value;
                    RaisePropertyChanged(() => IsClusterAvailable);
                }
            }
        }

        /// <summary>
        /// Init Year Month Data
        /// </summary>
        /// <param name="allYearMonths">input all year months</param>
        public void InitYearMonthData(ICollection<DateTime> allYearMonths)
        {
            // First removes every year that was listed only from the previous remote reply;
            // RemoveMonthYear does not modify _yearRemote, so this loop can iterate it directly.
            foreach (var year in _yearRemote)
            {
                RemoveMonthYear(year, true);
            }

            _remoteClusterMonths.Clear();
            _yearRemote.Clear();

            // An empty or null reply leaves only the local years listed.
            if (allYearMonths == null || allYearMonths.Count == 0) return;
            foreach (DateTime dt in allYearMonths)
            {
                _remoteClusterMonths.Add(dt);
                // A year is added and marked remote only if no local photo or earlier date in this
                // reply has listed it already, so 2014-03 and 2014-07 add 2014 once.
                int existingYear = _allYears.Where(d => d == dt.Year).FirstOrDefault();
                if (existingYear == 0)
                {
                    AddMonthYear(dt.Year, true);
                    _yearRemote.Add(dt.Year);
                }
            }
        }

        /// <summary>
        /// Determine if cal-previous command will be available
        /// </summary>
        public bool IsCalPrevious
        {
            get
            {
                // True when a year before CurrentYear exists; for example sorted [2012, 2014,
                // 2015] with CurrentYear 2014 gives index 1, so true.
                if (_allYears == null || _allYears.Count == 0) return false;
                // CurrentYear 0 or an unlisted year gives index -1, which disables the command.
                int index = GetIndexOf(_allYearsSorted, CurrentYear);
                if (index != -1)
                {
                    if (index > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Determine if cal-next command will be available
        /// </summary>
        public bool IsCalNext
        {
            get
            {
                // True when a year after CurrentYear exists; in [2012, 2014, 2015], 2015 is at the
                // last index (2), so it gives false.
                if (_allYears == null || _allYears.Count == 0) return false;

                int index = GetIndexOf(_allYearsSorted, CurrentYear);
                if (index != -1)
                {
                    if (index < _allYearsSorted.Count - 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the goto next clusters command.
        /// </summary>
        /// <value>
        /// The goto next clusters command.
        /// </value>
		public ICommand GotoNextCalenderCommand
        {
            get
            {
                // Created once on first access and reused afterwards.
                _gotoNextCalenderCommand = _gotoNextCalenderCommand ??
                                              new MvxCommand(GotoNextCalender);
                return _gotoNextCalenderCommand;
            }
        }

        /// <summary>
        /// gets the index of find year
        /// </summary>
        /// <param name="listYear">year list</param>
        /// <param name="year">input year</param>
        /// <returns>-1 :invalid, other: valid</returns>
        private int GetIndexOf(List<int> listYear, int year)
        {
            // Because FirstOrDefault returns 0 for a missing year, 0 and missing years both give
            // -1.
            int item = listYear.Where(d => d == year).FirstOrDefault();
            if (item > 0)
            {
                return listYear.IndexOf(item);
            }
            else return -1;
        }

        /// <summary>
        /// go to next calendar
        /// </summary>
        private void GotoNextCalender()
        {
            // The analytics event fires even when there is no next year to move to.
            _analyticsService.FirePageAction("Calendar-Nav/Next-Year[Event]");
            // The list is ascending, so the first larger value is the nearest later year; for
            // example, from 2012 in [2012, 2014, 2015] it moves to 2014, and 0 means none.
            int nextYear = _allYearsSorted.Where(d => d > CurrentYear).FirstOrDefault();
            if (nextYear > 0)
            {
                CurrentYear = nextYear;
            }
        }

        /// <summary>
        /// Gets the goto previous clusters command.
        /// </summary>
        /// <value>
        /// The goto previous clusters command.
        /// </value>
        public ICommand GotoPreviousCalenderCommand
        {
            get
            {
                // Created once on first access and reused afterwards.
                _gotoPreviousCalenderCommand = _gotoPreviousCalenderCommand ??
                                              new MvxCommand(GotoPreviousCalender);
                return _gotoPreviousCalenderCommand;
            }
        }

        /// <summary>
        /// goto previous calendar
        /// </summary>
        private void GotoPreviousCalender()
        {
            _analyticsService.FirePageAction("Calendar-Nav/Previous-Year[Event]");
            // The last smaller value in the ascending list is the nearest earlier year; for
            // example, from 2015 in [2012, 2014, 2015] it moves to 2014, and 0 means none.
            int previousYear = _allYearsSorted.LastOrDefault(d => d < CurrentYear);
            if (previousYear > 0)
            {
                CurrentYear = previousYear;
            }
        }

        /// <summary>
        /// determine if the cluster is in view
        /// </summary>
        public override bool IsClusterView
        {
            get
            {
                // The calendar always reports that it is not the plain cluster view.
                return false;
            }

        }
        #endregion
    }
}
