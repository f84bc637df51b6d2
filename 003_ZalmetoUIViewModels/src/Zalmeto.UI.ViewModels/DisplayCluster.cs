/*
 * View-model wrapper around a Cluster (an album) for gallery display. It exposes counts, dates, a
 * main image and a fixed four-slot thumbnail collection, and lets the user rename the album
 * through edit, submit and discard commands. An album can be linked to an online album; the ids of
 * its online-only photos are then kept in a separate list that adds to Count, widens the date
 * range and can fill thumbnail slots. Weight ranks the cluster against bounds that
 * SetBestMatchProperties must supply first. A successful rename is saved through the photo
 * repository and then announced by one of two events and a messenger notification.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Logic.ClusterAnalysis;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class DisplayCluster : GalleryDisplayItem
    {
        #region ctor
        /// <summary>
        /// Raised by SubmitTitleChange after a successful rename: the remote one for online albums,
        /// the local one for local albums without a linked online album.
        /// </summary>
        public event EventHandler OnRemoteClusterTitleChanged;
        public event EventHandler OnLocalClusterTitleChanged;

        /// <summary>
        /// Number of thumbnail slots; the ThumbnailPhotos getter pads the collection to this size,
        /// and the loops below that test index &gt; 3 depend on it being four.
        /// </summary>
        const int _thumbnail_count = 4;

        /// <summary>
        /// Bounds used by Weight. Until SetBestMatchProperties is called, both counts are zero,
        /// which makes the count part of Weight zero, and the dates span nearly the whole DateTime
        /// range.
        /// </summary>
        int _highCount = 0;
        int _lowCount = 0;
        DateTime _highDate = new DateTime(9999, 1, 1);
        DateTime _lowDate = new DateTime(1, 1, 1);

        /// <summary>
        /// Sum of two fractions: where Cluster.Count lies between the low and high counts, and how
        /// far the cluster's mean date lies before the high date as a share of the whole date span.
        /// For example, counts 2 and 10 with Cluster.Count 6 give 0.5, and a 100-day span with the
        /// mean date 25 days before the high date gives 0.25, so Weight is 0.75. A bound range of
        /// zero or less makes that part zero. It uses Cluster.Count, so linked online photos are
        /// not counted.
        /// </summary>
        public double Weight
        {
            get
            {
                var weight_count = (double)(_highCount - _lowCount);

                var totalTimespan = (_highDate - _lowDate).TotalSeconds;

                var weight_count_part = (weight_count > 0) ? (double)(Cluster.Count - _lowCount) / weight_count : 0;
                var weight_timespan_part = (totalTimespan > 0) ? (_highDate - Cluster.MeanDate).TotalSeconds / totalTimespan : 0;

                return weight_count_part + weight_timespan_part;
            }
        }

        public void SetBestMatchProperties(int highCount, int lowCount, DateTime highDate, DateTime lowDate)
        {
            _highCount = highCount;
            _lowCount = lowCount;
            _highDate = highDate;
            _lowDate = lowDate;
        }

        #region photo thumbnails

        /// <summary>
        /// Backing list for ThumbnailPhotos; AddLinkedPhoto appends to it directly, so it can hold
        /// fewer than four items until the getter pads it.
        /// </summary>
        private ObservableCollection<string> _thumbnailPhotos = new ObservableCollection<string>();

        /// <summary>
        /// Remote thumbnail paths stored by SetRemoteThumbnails; GenerateThumbnails uses them to
        /// fill the slots that local photos leave empty.
        /// </summary>
        List<String> remoteThumbnails;

        #endregion

        public DisplayCluster(IPhotoRepository photoRepository)
            : base(photoRepository)
        {
            EnableEditTitle = true;
        }

        #endregion

        #region DisplayCluster properties and methods

        public bool EnableEditTitle { get; set; }

        public bool ShowPreviewThumbnail { get; set; }

        public bool SubTitleVisible { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public Cluster Cluster { get; set; }
        /// <summary>
        /// Reads and writes Cluster.Title directly without a change notification; SubmitTitleChange
        /// and DiscardTitleChange raise that notification themselves.
        /// </summary>
        public string Title
        {
            get
            {
                return Cluster.Title;
            }

            set
            {
                Cluster.Title = value;
            }
        }

        public int Count
        {
            get
            {
                // Adds the ids of linked online photos once LinkOnlineAlbum has created that list;
                // with no linked album, only Cluster.Count is used.
                return _online_photo_ids != null ? Cluster.Count + _online_photo_ids.Count : Cluster.Count;
            }
        }

        public int BackedUp
        {
            get
            {
                // A photo counts as backed up when it has a non-empty ZalmetoId.
                return Cluster.Photos.Count<Photo>(p => !string.IsNullOrEmpty(p.ZalmetoId));
            }
        }

        public int Shared
        {
            get
            {
                return Cluster.Photos.Count<Photo>(p => p.Shared == true);
            }
        }

        /// <summary>
        /// To shot the Cluster is a single or other extra infomation.
        /// if IsExtraInfo is false, it will show other infomation and use other template.
        /// </summary>
        public bool IsExtraInfo { get; set; }

        /// <summary>
        /// MainImage of Display Cluster item display in UI
        /// </summary>
        public string MainImage
        {
            get
            {
                return _mainImage;
            }
            set
            {
                _mainImage = value;
                RaisePropertyChanged(() => MainImage);
            }
        }

        /// <summary>
        /// To hold remote cluster thumbnails for preview.
        /// </summary>
        public void SetRemoteThumbnails(List<string> thumbnails)
        {
            remoteThumbnails = thumbnails;
        }

        /// <summary>
        /// Fills the four slots in place. With no argument, local photos fill slots 0 to 3 in
        /// order, and every later local photo overwrites slot 0, so with six local photos slot 0
        /// ends with the sixth; remote photos are skipped here. A given list is first stored as the
        /// remote thumbnails, and its first four entries fill the slots. Slots that are not reached
        /// keep their earlier values.
        /// </summary>
        public void GenerateThumbnails(List<string> thumbnails = null)
        {
            //Generates the sample 4 thumbnails.
            int index = 0;
            string thumb;
            if (thumbnails == null)
            {
                //Generates the sample 4 thumbnails.
                foreach (var p in Cluster.Photos)
                {
                    if (p.IsRemote)
                    {
                        continue;
                    }
                    if (index < _thumbnail_count)
                    {
                        ThumbnailPhotos[index++] = p.FullPath;
                    }
                    else
                    {
                        ThumbnailPhotos[0] = p.FullPath;
                    }
                }

                //If there are not enough local photo thumbnail, insert remote photo here.
                if (index < _thumbnail_count && remoteThumbnails != null)
                {
                    foreach (var t in remoteThumbnails)
                    {
                        thumb = t;
                        ThumbnailPhotos[index++] = thumb;
                        if (index > 3)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                SetRemoteThumbnails(thumbnails);
                foreach (var t in thumbnails)
                {
                    thumb = t;
                    if (index > 3)
                    {
                        break;
                    }
                    ThumbnailPhotos[index++] = thumb;
                }
            }
        }

        /// <summary>
        /// Replaces the remote-only cluster with the local one, then treats the old photos as
        /// linked online photos so the count, dates and thumbnails still include them.
        /// </summary>
        public void UpdateRemoteToLocal(Cluster cluster)
        {
            //Cluster with only remote photo, Update to local
            Cluster orig = Cluster.Clone();  //after update to local, the photos of this cluster will be null,It will cause problem in the back .
            Cluster = cluster;  //update to the new cluster
            // Must run before AddLinkedPhoto below, because it creates the id list that
            // AddLinkedPhoto appends to; it also records the old cluster's Id as LinkedAlbumId.
            LinkOnlineAlbum(orig);  //link the online album with this cluster
            cluster.RecalculateDates();
            StartDate = Cluster.StartDate;
            EndDate = Cluster.EndDate;
            MainImage = Cluster.MainImage;

            //merge photo
            foreach (Photo p in orig.Photos.Where(p => Cluster.Photos.All(lp => lp.ZalmetoId != p.ZalmetoId)))
            {
                AddLinkedPhoto(p);
            }

            RaisePropertyChanged<int>(() => Count);
            GenerateThumbnails();
        }

        /// <summary>
        /// Copies dates, main image and shared state from another cluster into the current one
        /// without replacing it or its photos, and resets Cluster.Count to the number of photos it
        /// holds. StartDate and EndDate are plain auto-properties, so only MainImage raises a
        /// notification here.
        /// </summary>
        public void Update(Cluster cluster)
        {
            DateTime dt;
            Cluster.StartDate = dt = cluster.StartDate;
            StartDate = dt;
            Cluster.EndDate = dt = cluster.EndDate;
            EndDate = dt;
            if (MainImage != cluster.MainImage)
            {
                MainImage = Cluster.MainImage = cluster.MainImage;
            }
            Cluster.Shared = cluster.Shared;
            Cluster.Count = Cluster.Photos.Count;
        }

        /// <summary>
        /// Repairs the main image and thumbnail slots after the given photo has left the cluster.
        /// The photo is matched against MainImage by Path combined with Name, and against the slots
        /// by FullPath.
        /// </summary>
        public void UpdateThumbnails(Photo photo)
        {
            string p = System.IO.Path.Combine(photo.Path, photo.Name);

            /*If the orginal photo is an album's thumbnail photo.*/
            bool isOrignalPhotoDeleted = false;
            for (int i = 0; i < _thumbnail_count; i++)
            {
                if (photo.FullPath == ThumbnailPhotos[i])
                {
                    isOrignalPhotoDeleted = true;
                    break;
                }
            }
            // The first remaining photo becomes the main image; nothing changes when the cluster
            // is empty.
            if (p == MainImage && !(Cluster.Photos.Count < 1))    //If the main photo is deleted.
            {
                MainImage = System.IO.Path.Combine(Cluster.Photos[0].Path, Cluster.Photos[0].Name);
            }

            if (isOrignalPhotoDeleted)
            {
                int index = 0;
                // With more than four photos, the first four that are not the main image fill the
                // slots.
                if (Cluster.Photos.Count > _thumbnail_count)    //Has more photos
                {
                    foreach (var item in Cluster.Photos)
                    {
                        Photo lp = item;
                        if (System.IO.Path.Combine(lp.Path, lp.Name) != MainImage) //Skip the main photo
                        {
                            ThumbnailPhotos[index++] = lp.FullPath;
                            if (index == _thumbnail_count)
                            {
                                break;
                            }
                        }
                    }
                }
                else                                            //Only has less photos, or even nophoto.
                {
                    // Otherwise the main image takes slot 0, the other photos follow, and the
                    // remaining slots get the placeholder; for example, photos A (main) and B give
                    // A, B, DefaultThumbnail, DefaultThumbnail.
                    ThumbnailPhotos[index++] = MainImage;
                    foreach (var lp in Cluster.Photos)
                    {
                        if (System.IO.Path.Combine(lp.Path, lp.Name) != MainImage)
                            ThumbnailPhotos[index++] = lp.FullPath;
                    }

                    //Si we need fill the default photo, just set a special string,The UI will convert to the default photo
                    for (; index < _thumbnail_count; index++)
                        ThumbnailPhotos[index] = "DefaultThumbnail";
                }
            }
        }

        /// <summary>
        /// Each read pads the collection with DefaultThumbnail entries up to four, so indexes 0 to
        /// 3 are always valid when written through this property.
        /// </summary>
        public ObservableCollection<string> ThumbnailPhotos
        {
            get
            {
                for (int i = _thumbnailPhotos.Count; i < _thumbnail_count; i++)
                {
                    _thumbnailPhotos.Add("DefaultThumbnail");
                }
                return _thumbnailPhotos;
            }
            // Used by MergeCluster, which makes this item share the source item's collection
            // instance.
            private set
            {
                _thumbnailPhotos = value;
            }
        }

        /// <summary>
        /// Builds an item from a model cluster; setting isExcahnge to true turns off IsExtraInfo,
        /// the preview thumbnail and the subtitle. EnableEditTitle stays true, as set by the
        /// constructor.
        /// </summary>
        public static DisplayCluster Create(Cluster cluster, IPhotoRepository photoRepository, bool isExcahnge = false)
        {
            return new DisplayCluster(photoRepository)
            {
                Cluster = cluster,
                MainImage = cluster.MainImage,
                IsExtraInfo = !isExcahnge,
                ShowPreviewThumbnail = !isExcahnge,
                SubTitleVisible = !isExcahnge,
                StartDate = cluster.StartDate,
                EndDate = cluster.EndDate,
            };
        }

        /// <summary>
        /// Takes over the source item's cluster, main image, thumbnail collection, flags and dates,
        /// then raises change notifications for all properties so bindings re-read them.
        /// IsExtraInfo, EnableEditTitle, LinkedAlbumId and the linked online ids are not copied.
        /// </summary>
        public void MergeCluster(DisplayCluster sourceCluster)
        {
            Cluster = sourceCluster.Cluster;
            MainImage = sourceCluster.MainImage;
            ThumbnailPhotos = sourceCluster.ThumbnailPhotos;
            ShowPreviewThumbnail = sourceCluster.ShowPreviewThumbnail;
            SubTitleVisible = sourceCluster.SubTitleVisible;
            StartDate = sourceCluster.StartDate;
            EndDate = sourceCluster.EndDate;
            RaiseAllPropertiesChanged();
        }
        #endregion

        #region Edit Title GUI Logic

        #region Properties


        //to record the current album whether in title editing mode 
        bool _isEditingTitleMode = false;
        public bool IsEditingTitleMode
        {
            get
            {
                return _isEditingTitleMode;
            }
            set
            {
                _isEditingTitleMode = value;
                RaisePropertyChanged(() => IsEditingTitleMode);
            }

        }
        #endregion


        #region Events

        public event EventHandler TitleEditing;


        protected void RaiseTitleEditing()
        {
            // The handler is copied first so the null check and the call use the same delegate,
            // even if subscribers change in between.
            var handler = TitleEditing;
            lock (this)
            {
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }


        #endregion

        #region Editing Title Commands

        public ICommand ClickToEditCommand
        {
            get
            {
                // Created on first read and reused, so every binding gets the same command
                // instance.
                _clickToEditCommand = _clickToEditCommand ?? new MvxCommand(ClickToEdit);
                return _clickToEditCommand;
            }
        }

        //Get the album ready for the editing title state. 
        private void ClickToEdit()
        {
            if (Cluster.Type == ClusterType.PartialAndOnline || !EnableEditTitle)
            {
                //Online and partially online album name can't be edit by user directly, 
                //it controled by the system automated.
                return;
            }
            // Clears the base Selected flag, then raises TitleEditing before IsEditingTitleMode
            // turns true.
            Selected = false;
            RaiseTitleEditing();
            IsEditingTitleMode = true;
        }


        //commond definitions
        private MvxCommand _clickToEditCommand;
        #endregion

        #region Submit Title Commands

        public ICommand SubmitTitleChangeCommand
        {
            get
            {
                _submitTitleChangeCommand = _submitTitleChangeCommand ?? new MvxCommand<string>(SubmitTitleChange);
                return _submitTitleChangeCommand;
            }
        }

        //Changed the title, and update the bound album in the database(persistent)
        async private void SubmitTitleChange(string newTitle)
        {
            // Leaves edit mode before awaiting the repository, so the editor closes at once. The
            // local title, the Title notification, the events and the messenger notification all
            // happen only when ChangeTitleAsync reports a change.
            IsEditingTitleMode = false;
            var titleIsChanged = await _photoRepository.ChangeTitleAsync(Cluster, newTitle);

            //notify the icloud search result whether or not the old cluster title changed
            if (titleIsChanged)
            {
                Cluster.Title = newTitle;
                RaisePropertyChanged<string>(() => Title);

                if (Cluster.Type == ClusterType.Online)
                {
                    if (OnRemoteClusterTitleChanged != null)
                        OnRemoteClusterTitleChanged(this, EventArgs.Empty); //the search result will be update
                }

                // The local event fires only for a local album that has never been linked, since
                // LinkOnlineAlbum makes the id list non-null.
                if (Cluster.Type == ClusterType.Local && _online_photo_ids == null)
                {
                    if (OnLocalClusterTitleChanged != null)
                        OnLocalClusterTitleChanged(this, EventArgs.Empty);
                }

                //send the message to trigger the refresh in cluster details page album title
                var messenger = Mvx.Resolve<IMvxMessenger>();

                // Published to subscribers of NotificationMessage with the text key
                // AlbumNameChnaged and an empty second string.
                messenger.Publish<NotificationMessage>(
                new NotificationMessage(this,
                NotificationTypeEnum.Info,
                NotificationState.Empty,
                "AlbumNameChnaged", ""));
            };
            return;

        }

        //commond definitions
        private MvxCommand<string> _submitTitleChangeCommand;


        #endregion

        #region Discard Chagnes Commands

        public ICommand DiscardTitleChangeCommand
        {
            get
            {
                _discardTitleChangeCommand = _discardTitleChangeCommand ?? new MvxCommand(DiscardTitleChange);
                return _discardTitleChangeCommand;
            }
        }

        //Get the album out of the title editing state. 
        private void DiscardTitleChange()
        {
            IsEditingTitleMode = false;
            RaisePropertyChanged(() => Title);//revert the name
        }

        //commond definitions
        private MvxCommand _discardTitleChangeCommand;

        #endregion

        #endregion

        #region Add online photo into a album

        string _mainImage;

        public string LinkedAlbumId { get; private set; }

        /// <summary>
        /// Ids of linked online photos; null until LinkOnlineAlbum runs. Null and empty differ
        /// here: Count and the local title event test for null, not for emptiness.
        /// </summary>
        List<string> _online_photo_ids;

        /// <summary>
        /// Starts a fresh, empty id list on each call, dropping ids collected for any earlier link.
        /// </summary>
        public void LinkOnlineAlbum(Cluster cluster)
        {
            LinkedAlbumId = cluster.Id;
            _online_photo_ids = new List<string>();
        }

        /// <summary>
        /// Accepts a date only if its text form parses back and it lies strictly between
        /// DateTime.MinValue and DateTime.MaxValue, so an unset default date is rejected.
        /// </summary>
        private bool IsValidDate(DateTime dt)
        {
            DateTime temp;
            if (DateTime.TryParse(dt.ToString(), out temp))
            {
                if (dt > DateTime.MinValue && dt < DateTime.MaxValue)
                    return true;
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Requires LinkOnlineAlbum to have run, since it appends to the id list. The ZalmetoId
        /// goes into a thumbnail slot only while the backing list has fewer than four items, which
        /// is no longer true once ThumbnailPhotos has been read.
        /// </summary>
        public void AddLinkedPhoto(Photo photo)
        {
            _online_photo_ids.Add(photo.ZalmetoId);

            if (_thumbnailPhotos.Count < _thumbnail_count)
                _thumbnailPhotos.Add(photo.ZalmetoId);

            UpdateDateRange(photo);
        }

        /// <summary>
        /// With bRecalculate, the range comes from the model cluster's recalculated dates;
        /// otherwise a valid taken date only widens the current range, so for a range of March to
        /// May, a photo taken in January moves StartDate to January and leaves EndDate. Both date
        /// notifications are raised in either case.
        /// </summary>
        public void UpdateDateRange(Photo photo, bool bRecalculate = false)
        {
            if (bRecalculate)
            {
                Cluster.RecalculateDates();
                StartDate = Cluster.StartDate;
                EndDate = Cluster.EndDate;
            }
            else
            {
                if (IsValidDate(photo.TakenDate))
                {
                    if (photo.TakenDate < StartDate)
                        StartDate = photo.TakenDate;
                    if (photo.TakenDate > EndDate)
                        EndDate = photo.TakenDate;
                }
            }
            RaisePropertyChanged<DateTime>(() => StartDate);
            RaisePropertyChanged<DateTime>(() => EndDate);
        }

        /// <summary>
        /// Keeps the id list but empties it, so Count adds nothing while the list stays non-null,
        /// then rebuilds the thumbnails. Requires an earlier LinkOnlineAlbum.
        /// </summary>
        public void RemoveRemoteAlbum(Cluster remoteCluster)
        {
            _online_photo_ids.Clear();
            LinkedAlbumId = string.Empty;
            GenerateThumbnails();
        }

        #endregion
    }
}
