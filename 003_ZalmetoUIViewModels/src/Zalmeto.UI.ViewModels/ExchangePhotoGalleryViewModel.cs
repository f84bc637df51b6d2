/*
 * Groups the shared photos of one exchange cluster into one card per share and filters those cards
 * by direction. ClearData resets the shared state and stores a sequence token. InitPhotoData then
 * wraps each SharedPhoto in a DisplayPhoto, files it by ShareId into _groups and _shareGroups, and
 * reapplies the current sort. DoSort points ShareGroups at either a filtered copy or the master
 * collection. Opening a photo hands the flat _photos list to the navigator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Repositories;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.UI.ViewModels {
    public class ExchangePhotoGalleryViewModel : PhotoGalleryViewModel {
        #region ShareGroup

        /// <summary>
        /// One card per share id; Name shows SharedPerson for received shares and "You" for sent
        /// ones.
        /// </summary>
        public class ShareGroup {
            public string SharedPerson;
            public DateTime ShareTime { get; set; }
            public bool IsReceived { get; set; }

            private readonly ObservableCollection<DisplayPhoto> _photos = new ObservableCollection<DisplayPhoto>();

            public ObservableCollection<DisplayPhoto> DisplayPhotos {
                get { return _photos; }
            }
            public string ShareTimeString {
                // Day and month names come from the current culture's format rules.
                get { return "shared on " + ShareTime.ToString("dddd, MMM dd, yyyy"); }
            }

            public string Name {
                get { return string.Format("{0}",IsReceived ? SharedPerson:"You"); }
            }

            public bool HasPhotos {
                get { return _photos.Count != 0; }
            }
        }

        #endregion

        /// <summary>
        /// Master list of cards in first-seen order. _groups indexes the same instances by ShareId,
        /// so a later batch appends to an existing card instead of creating a duplicate.
        /// </summary>
        private ObservableCollection<ShareGroup> _shareGroups = new ObservableCollection<ShareGroup>();
        private Dictionary<string, ShareGroup> _groups = new Dictionary<string, ShareGroup>();
        /// <summary>
        /// Token from the last ClearData, used by InitPhotoData to reject batches that belong to
        /// another load.
        /// </summary>
        private string _seq;

        public ExchangePhotoGalleryViewModel(IMvxMessenger messenger, IPhotoRepository photo,
            IUploadRepository uploadRepository,
            IAnalyticsService analysts,
            ZalmetoShareViewModel shareViewModel, IConfiguration configuration)
            : base(messenger, photo, uploadRepository, analysts, shareViewModel, configuration) {
            HeaderViewModel.HasSort = true;
            _sortList = SortHelper.GetSharedSortList();
            EducationMsgViewModel = Mvx.Resolve<EducationTutorialViewModel>();
            EducationMsgViewModel.IsShare = true;

        }

        /// <summary>
        /// Stays null until DoSort runs with All, Reset, ReceivedOnly or SendOnly.
        /// </summary>
        private ObservableCollection<ShareGroup> _shareGroupsToShow;

        public ObservableCollection<ShareGroup> ShareGroups {
            get { return _shareGroupsToShow; }
            set { _shareGroupsToShow = value; }
        }
        public string SharedPerson {
            get
            {
                // Strips the " - photo exchange" suffix, so a title "X - photo exchange" yields
                // "X". Without a cluster the result is empty.
                if (_cluster != null)
                    return _cluster.Title.IndexOf(" - photo exchange", StringComparison.Ordinal) == -1
                    ? _cluster.Title 
                    : _cluster.Title.Remove(_cluster.Title.IndexOf(" - photo exchange", StringComparison.Ordinal));
                return "";
            }
        }


        public void ClearData(string seq) {
            _groups.Clear();
            _shareGroups.Clear();
            // Nulling these lets the next InitPhotoData adopt its own cluster and start a fresh
            // photo list.
            _cluster = null;
            _photos = null;
            _seq = seq;
            IsEducation = false;
        }

        protected override void DisplayPhotoOpenRaised(object sender, EventArgs e) {
            var displayPhoto = sender as DisplayPhoto;
            // Passes every loaded photo across all cards, not just the tapped card's photos.
            if (displayPhoto != null)
                _navigator.Open(_cluster, _photos.Select(p => p.Photo).ToList(), displayPhoto.Photo);
        }

        public override void DoSort(int sortType)
        {
            var st = (MyZalmetoSort)sortType;
            _sortType = sortType;
        
            // Received and sent filters build snapshot collections, so photos added later show up
            // only after another DoSort. All and Reset share the master collection, so later
            // additions appear live.
            switch (st)
            {
                case MyZalmetoSort.ReceivedOnly:
                    ShareGroups = new ObservableCollection<ShareGroup>(_shareGroups.Where(c=>c.IsReceived).ToList());
                    break;
                case MyZalmetoSort.SendOnly:
                    ShareGroups = new ObservableCollection<ShareGroup>(_shareGroups.Where(c => !c.IsReceived).ToList());
                    break;
                case MyZalmetoSort.Reset:
                case MyZalmetoSort.All:
                    ShareGroups = this._shareGroups;
                    // Reset is normalized to All before the selection is marked.
                    st = MyZalmetoSort.All;
                    break;
                case MyZalmetoSort.BestMatch:
                // BestMatch and unknown values leave ShareGroups unchanged but still record
                // _sortType.
                default:
                    break;
            }

            SortHelper.SetSelectedSortGroup(ref _sortList, st, MyZalmetoSort.Reset, MyZalmetoSort.SortLevel2);
            RaisePropertyChanged(() => ShareGroups);
        }
        

        public bool InitPhotoData(Cluster cluster, List<Photo> photos, string seq) {
            // A non-empty seq that differs from the one given to ClearData marks a stale batch,
            // which is refused with false. A null or empty seq skips this check.
            if (!string.IsNullOrEmpty(seq) &&_seq!=seq) {
                return false;
            }
            // The first cluster is kept until ClearData, even if later calls pass another one.
            if (_cluster == null)
                _cluster = cluster;
            if (_photos == null) 
                _photos = new List<DisplayPhoto>();

            foreach (Photo p in photos) {
                // Items that are not SharedPhoto are skipped entirely and never reach _photos or
                // any card.
                var photo = p as SharedPhoto;
                if (photo == null)
                    continue;
                var displayPhoto = DisplayPhoto.CreateDisplayPhoto(p, _photoRepository);
                displayPhoto.PropertyChanged += DisplayPhotoPropertyChangeRaised;
                displayPhoto.Opened += DisplayPhotoOpenRaised;
                if (_groups.ContainsKey(photo.ShareId)) {
                    _groups[photo.ShareId].DisplayPhotos.Add(displayPhoto);
                }
                else {
                    // A card's direction and time come from the first photo seen for that ShareId.
                    // Its person is derived once from the cluster title by the same suffix rule as
                    // SharedPerson.
                    var group = new ShareGroup()
                    {
                        IsReceived = photo.IsReceived,
                        ShareTime = photo.ShareTime,
                         SharedPerson = _cluster.Title.IndexOf(" - photo exchange", StringComparison.Ordinal) == -1 ? _cluster.Title : _cluster.Title.Remove(_cluster.Title.IndexOf(" - photo exchange", StringComparison.Ordinal))
                    };
                    group.DisplayPhotos.Add(displayPhoto);
                    _groups.Add(photo.ShareId, group);
                    _shareGroups.Add(group);
                }
                _photos.Add(displayPhoto);
            }
            // True only when no shared photo has been loaded across all batches since ClearData.
            IsEducation = ( _photos.Count == 0);
            // A negative _sortType falls back to All. Otherwise the previously chosen sort is
            // reapplied to the updated groups.
            if (_sortType < 0) {
                DoSort((int)MyZalmetoSort.All);
            }
            else {
                DoSort(_sortType);
            }

            DataReady = true;
            RaiseAllPropertiesChanged();
            return true;
        }

        private EducationTutorialViewModel _educationMsgViewModel;
        public EducationTutorialViewModel EducationMsgViewModel {
            get { return _educationMsgViewModel; }
            private set { _educationMsgViewModel = value; }
        }

        public bool _isEducation;
        public bool IsEducation {
            get {
                return _isEducation;
            }
            set {
                if (_isEducation == value)
                    return;
                _isEducation = value;
                // The header changes only on a change to true, and it uses the raw cluster title
                // including any suffix.
                if (_isEducation)
                    HeaderViewModel.HeaderTitle = "Photo Shared with " + _cluster.Title;
                RaisePropertyChanged(() => IsEducation);
            }
        }
    }
}
