/*
 * Drives a single-photo view over a list of photos: InitDisplayData must run first to set the
 * list, the current index, the cluster and the gallery, and until then the photo-based properties
 * return empty values. Next and previous navigation wraps around the list. Before each move it
 * saves any pending rotation of the photo being left and discards unsaved edits, then reloads
 * comments. Comments arrive asynchronously: GetPhotoComments asks the repository, and the
 * GetPhotoCommentsMessage subscription appends the results. Title and date edits are buffered in
 * separate fields until SavePhotoInfo writes them to the photo and the repository, while share and
 * upload hand the current photo to the navigator when it is an INavigateCluster.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.ThumbnailCache;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;

namespace Zalmeto.UI.ViewModels
{
    public class LightBoxViewModel : MvxViewModel, ILightBox, ISharable, INavigatePage
    {
        #region private props

        /// <summary>
        /// The MvvmCross messenger holds subscriptions weakly by default, so this token must be
        /// kept for the comment subscription to stay alive.
        /// </summary>
        private MvxSubscriptionToken _token;
        protected readonly IPhotoRepository _photoRepository;
        private readonly IUiDialogService _dialogService;
        protected readonly IAnalyticsService _analyticsService;
        private readonly IThumbnailCache _cache;

        private IMvxMessenger _messenger;

        private INavigatable _navigator;
        private Cluster _cluster;

        private IList<Photo> _photos;

        /// <summary>
        /// Index into _photos, or -1 before InitDisplayData; the display getters check for -1
        /// before indexing.
        /// </summary>
        private int _current = -1;

        /// <summary>
        /// A single readonly instance that is cleared and refilled, never replaced, so views bound
        /// to Comments keep observing the same collection.
        /// </summary>
        private readonly ObservableCollection<PhotoComment> _comments = new ObservableCollection<PhotoComment>(); 

        private PhotoGalleryViewModel _photoGallery;

        #endregion

        #region Initialization

        public LightBoxViewModel(
            IMvxMessenger messenger,
            IPhotoRepository photo,
            IUiDialogService dialog,
            IAnalyticsService analysts,
            IThumbnailCache cache
            )
        {
            _photoRepository = photo;
            _dialogService = dialog;
            _analyticsService = analysts;
            _cache = cache;
            _messenger = messenger;
            // Handled on the main thread because the handler changes Comments, which views are
            // bound to.
            _token = messenger.SubscribeOnMainThread<GetPhotoCommentsMessage>(OnGetPhotoCommentsMessage);
            InitializeHeader();
        }

        /// <summary>
        /// Points the header back at this instance through Session and turns on the
        /// lightbox-specific buttons; the constructor calls it once.
        /// </summary>
        public void InitializeHeader()
        {
            HeaderViewModel = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            HeaderViewModel.Session = this;
            HeaderViewModel.IsLightBoxView = true;
            HeaderViewModel.CanShare = true;
            HeaderViewModel.CanNavigateBack = true;
            HeaderViewModel.ShowDisableViewBtn = false;
            HeaderViewModel.ShowDisableBackupBtn = false;
            HeaderViewModel.ShowDisableShareBtn = false;
        }

        /// <summary>
        /// Appends without clearing; GetPhotoComments empties the list before each request.
        /// HasComment is computed, so its change is raised by hand.
        /// </summary>
        private void OnGetPhotoCommentsMessage(GetPhotoCommentsMessage message)
        {
            foreach (var comment in message.Comments)
                Comments.Add(comment);
            RaisePropertyChanged(() => HasComment);
        }

        public void SetNavigator(INavigatable navigator)
        {
            _navigator = navigator;
        }

        public MyZalmetoHeaderViewModel HeaderViewModel { get; private set; }

        /// <summary>
        /// photo must be an element of photos: otherwise IndexOf gives -1 and the indexing on the
        /// next line throws. _rotate is set directly, because RaiseAllPropertiesChanged below
        /// refreshes RotateAngle anyway.
        /// </summary>
        public void InitDisplayData(Cluster cluster, IList<Photo> photos, Photo photo, PhotoGalleryViewModel photoGallery)
        {
            _photoGallery = photoGallery;
            _cluster = cluster;

            _photos = photos;
            _current = _photos.IndexOf(photo);
            _rotate = _photos[_current].RotateAngle;

            GetPhotoComments();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Clears the old photo's comments and raises HasComment at once so they vanish before the
        /// reply arrives. Photos with an empty ZalmetoId get no request and keep an empty list.
        /// </summary>
        private void GetPhotoComments()
        {
            Comments.Clear();
            RaisePropertyChanged(() => HasComment);
            var p = _photos[_current];
            if (!string.IsNullOrEmpty(p.ZalmetoId))
                _photoRepository.GetAllCommentsForPhoto(p);
        }

        #endregion

        #region Properties

        public string FullPath
        {
            get
            {
                if (_photos == null || _current == -1)
                    return "";
                return _photos[_current].FullPath;
            }
        }

        public string Title
        {
            get
            {
                if (_photos == null || _current == -1)
                    return null;
                // An empty title is shown as "Untitled". EditableTitle falls back to this value,
                // and SavePhotoInfo only writes the title when it differs, so an untouched
                // "Untitled" is never saved.
                if (string.IsNullOrEmpty(_photos[_current].Title))
                    return "Untitled";
                return _photos[_current].Title;
            }
        }

        public DateTime TakenDate
        {
            get
            {
                if (_photos == null || _current == -1)
                    return DateTime.MinValue;
                return _photos[_current].TakenDate;
            }
        }

        public DateTime AddedDateTime
        {
            get
            {
                if (_photos == null || _current == -1)
                    return DateTime.MinValue;
                return _photos[_current].CreateDate;
            }
        }

        public string OriginalFileName
        {
            get
            {
                if (_photos == null || _current == -1)
                    return null;
                return _photos[_current].Name;
            }
        }

        public string Albums
        {
            get
            {
                if (_cluster == null)
                    return null;
                // Remove(index) drops everything from the marker to the end: "Beach - photo
                // exchange 2" becomes "Beach", and a title without the marker is returned
                // unchanged.
                return _cluster.Title.IndexOf(" - photo exchange",StringComparison.Ordinal) != -1? _cluster.Title.Remove(_cluster.Title.IndexOf(" - photo exchange", StringComparison.Ordinal)): _cluster.Title;
            }
        }

        public ObservableCollection<PhotoComment> Comments
        {
            get { return _comments; }
        }

        public bool HasComment
        {
            get { return _comments.Count != 0; }
        }

        public string NewComment { get; set; } 

        #endregion

        #region AddCommentCommand
        private MvxCommand<string> _addCommentCommand;

        public ICommand AddCommentCommand
        {
            get
            {
                // Created lazily on first access and reused afterwards, so bindings always get the
                // same command.
                _addCommentCommand = _addCommentCommand ?? new MvxCommand<string>(AddComment);
                return _addCommentCommand;
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only text is ignored. After saving through the repository, the
        /// comment is added locally as "You" with the current time, not reloaded, and the input box
        /// is cleared.
        /// </summary>
        private void AddComment(string comment)
        {
            if (string.IsNullOrEmpty(comment) || string.IsNullOrWhiteSpace(comment))
                return;
            _photoRepository.AddCommentsForPhoto(_photos[_current], comment);
            _analyticsService.FirePageAction("Infopane/Comment-Saved[Event]");
            NewComment = "";
            RaisePropertyChanged(() => NewComment);
            Comments.Add(new PhotoComment {FullName = "You",Time = DateTime.Now, Message = comment});
            RaisePropertyChanged(() => HasComment);
        }
        #endregion

        #region ClearCommentCommand
        private MvxCommand _clearCommentCommand;

        public ICommand ClearCommentCommand
        {
            get
            {
                _clearCommentCommand = _clearCommentCommand ?? new MvxCommand(ClearComment);
                return _clearCommentCommand;
            }
        }

        private void ClearComment()
        {
            NewComment = "";
            RaisePropertyChanged(() => NewComment);
        }
        #endregion

        #region Back
        /// <summary>
        /// Persists a pending rotation before leaving; SetNavigator must have been called or
        /// _navigator is null here.
        /// </summary>
        public void Back()
        {
            SaveChange();
            _navigator.GoBack();
        }

        private void SaveChange()
        {
            SaveRotateAngle();
            if (NeedSaveChange())
            {
                _photoRepository.UpdatePhoto(_photos[_current], IsRemote);
            }
        }

        /// <summary>
        /// Returns early when the on-screen angle equals the stored one. Otherwise it writes the
        /// angle to the photo, tells the gallery and the repository, and drops cached thumbnails
        /// for the photo's path, which still show the old orientation.
        /// </summary>
        private void SaveRotateAngle()
        {
            if (_photos[_current].RotateAngle == RotateAngle)
                return;
            _photos[_current].RotateAngle = RotateAngle;
            _rotate = 0;
            _photoGallery.RotatePhoto(_photos[_current]);
            _photoRepository.RotatePhoto(_photos[_current], IsRemote);
            _cache.DeleteThumbnails(_photos[_current].FullPath);
        }

        /// <summary>
        /// Remote and Collection clusters are both passed to the repository as remote; this needs
        /// _cluster, so InitDisplayData must have run.
        /// </summary>
        private bool IsRemote
        {
            get { return _cluster.Type == ClusterType.Remote|| _cluster.Type==ClusterType.Collection; }
        }

        private bool NeedSaveChange()
        {
            return false;
        } 
        #endregion

        #region ISharable
        /// <summary>
        /// The header's share view model supplies the recipients and message, and only the current
        /// photo is attached. Nothing is forwarded unless the navigator is an INavigateCluster. The
        /// work is synchronous, so an already completed task is returned.
        /// </summary>
        public Task Share()
        {
            
            var share = HeaderViewModel.ShareViewModel.GetShareObject();
            share.Photos = new List<Photo> {_photos[_current]};
            var navigator = _navigator as INavigateCluster;
            if (navigator != null)
            {
                navigator.DoShare(share, (int)GalleryPages.LightBox);
            }
            var tcs = new TaskCompletionSource<int>();
            tcs.SetResult(0);
            return tcs.Task;
        }

        /// <summary>
        /// The lightbox shares only the current photo.
        /// </summary>
        public int GetForSharePhotosCount()
        {
            return 1;
        }
        #endregion

        #region Edit Photo Info

        /// <summary>
        /// Null means the title has not been edited, so EditableTitle shows Title.
        /// </summary>
        private string _title;
        public string EditableTitle
        {
            get
            {
                if (_title != null)
                    return _title;
                return Title;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// DateTime.MinValue marks the date as unedited, so EditableDate falls back to the photo's
        /// TakenDate.
        /// </summary>
        private DateTime _editableDate = DateTime.MinValue;
        public DateTime EditableDate
        {
            get
            {
                return _editableDate == DateTime.MinValue ? TakenDate : _editableDate;
            }
            set
            {
                _editableDate = value;
            }
        }

        public DateTime Today
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Null means unedited; the getter then builds the time of day from TakenDate, so a photo
        /// taken at 14:05:30 yields a TimeSpan of 14:05:30.
        /// </summary>
        private TimeSpan? _editableTime = null;

        public TimeSpan EditableTime
        {
            get { return _editableTime.HasValue? _editableTime.Value : new TimeSpan(TakenDate.Hour, TakenDate.Minute, TakenDate.Second); }
            set
            {
                _editableTime = value;
            }
        }

        /// <summary>
        /// When this text parses as a DateTime, SavePhotoInfo uses it in place of EditableDate and
        /// EditableTime.
        /// </summary>
        public string CurrentDateTimeValue { get; set; }

        private bool _isEditMode;

        public bool IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                if (_isEditMode != value)
                {
                    _isEditMode = value;
                    RaisePropertyChanged(() => IsEditMode);
                }
            }
        }

        #region EditPhotoInfoCommand
        private MvxCommand _editPhotoInfoCommand;

        public ICommand EditPhotoInfoCommand
        {
            get
            {
                _editPhotoInfoCommand = _editPhotoInfoCommand ?? new MvxCommand(EditPhotoInfo);
                return _editPhotoInfoCommand;
            }
        }

        private void EditPhotoInfo()
        {
            IsEditMode = true;
        }
        #endregion

        #region SavePhotoInfoCommand
        private MvxCommand _savePhotoInfoCommand;

        public ICommand SavePhotoInfoCommand
        {
            get
            {
                _savePhotoInfoCommand = _savePhotoInfoCommand ?? new MvxCommand(SavePhotoInfo);
                return _savePhotoInfoCommand;
            }
        }

        /// <summary>
        /// A date change is detected by either buffer leaving its sentinel. A parseable
        /// CurrentDateTimeValue wins; a null or unparseable one falls back to combining
        /// EditableDate with EditableTime. If only the time was set to 09:15:00, EditableDate falls
        /// back to TakenDate, so the day is kept and the time becomes 09:15:00. The repository is
        /// updated at most once, and edit mode is left in all cases.
        /// </summary>
        private void SavePhotoInfo()
        {
            var hasChange = false;
            var p = _photos[_current];
            if (EditableTitle != Title)
            {
                hasChange = true;
                p.Title = EditableTitle;
                RaisePropertyChanged(()=>Title);
            }
            if (_editableDate != DateTime.MinValue || _editableTime.HasValue)
            {
                hasChange = true;
                var dt = DateTime.MinValue;
                if (DateTime.TryParse(CurrentDateTimeValue, out dt))
                    p.TakenDate = dt;
                else
                    p.TakenDate = new DateTime(
                        EditableDate.Year,
                        EditableDate.Month,
                        EditableDate.Day,
                        EditableTime.Hours,
                        EditableTime.Minutes,
                        EditableTime.Seconds
                        );
                RaisePropertyChanged(()=>TakenDate);
            }
            if (hasChange)
                _photoRepository.UpdatePhoto(p, IsRemote);
            CancelEditPhotoInfo();
        }
        #endregion

        #region CancelEditPhotoInfoCommand
        private MvxCommand _cancelEditPhotoInfoCommand;

        public ICommand CancelEditPhotoInfoCommand
        {
            get
            {
                _cancelEditPhotoInfoCommand = _cancelEditPhotoInfoCommand ?? new MvxCommand(CancelEditPhotoInfo);
                return _cancelEditPhotoInfoCommand;
            }
        }

        /// <summary>
        /// Resetting the buffers to their sentinels makes the Editable properties fall back to the
        /// current photo. The raised changes make the editors reload those values.
        /// </summary>
        private void CancelEditPhotoInfo()
        {
            IsEditMode = false;
            _title = null;
            _editableDate = DateTime.MinValue;
            _editableTime = null;
            RaisePropertyChanged(() => EditableTitle);
            RaisePropertyChanged(() => EditableDate);
            RaisePropertyChanged(() => EditableTime);
        } 
        #endregion
        #endregion

        #region Download
        /// <summary>
        /// Being async void, the caller cannot await it or see its exceptions; the outcome is
        /// reported only as a published notification. An empty or null folder returns before any
        /// download.
        /// </summary>
        public async void Download()
        {
            _analyticsService.FirePageAction("Download[Event]");
            var currentPhoto = _photos[_current];
            var folder = _dialogService.SelectFileSystemFolder();
            if (string.IsNullOrEmpty(folder))
                return;
            // The destination is the chosen folder joined with a backslash to the photo's Name.
            string destinationPath = folder + "\\" + currentPhoto.Name;
            
            var result = await _photoRepository.DownloadPhoto(currentPhoto, destinationPath, IsRemote);
            if (result)
            {
                var msg = "SingleDownloaded";
                var message = new NotificationMessage(this, NotificationTypeEnum.Info, NotificationState.Out, msg);
                _messenger.Publish(message);
            }
            else
            {
                var msg = "SingleDownloadFailed";
                var message = new NotificationMessage(this, NotificationTypeEnum.Error, NotificationState.Out, msg);
                _messenger.Publish(message);
            }
        } 
        #endregion

        #region Upload
        /// <summary>
        /// Backs up only the current photo, so the count passed is 1. As with Share, nothing
        /// happens without an INavigateCluster navigator, and a completed task is returned.
        /// </summary>
        public Task Upload()
        {
            _analyticsService.FirePageAction("Backup[Event]");
            var share = new Share { Photos = new List<Photo> { _photos[_current] } };
            var navigator = _navigator as INavigateCluster;
            if (navigator != null)
            {
                navigator.DoBackup(share, share.Photos.Count, (int)GalleryPages.LightBox);
            }
            var tcs = new TaskCompletionSource<int>();
            tcs.SetResult(0);
            return tcs.Task;
        }
        #endregion

        #region Favorite
        /// <summary>
        /// Only records the analytics event; the photo itself is not changed here.
        /// </summary>
        public void Favorite()
        {
            _analyticsService.FirePageAction("Favourite[Event]");
        }
        #endregion

        #region Rotation
        /// <summary>
        /// The on-screen angle. It can differ from the photo's stored RotateAngle until
        /// SaveRotateAngle copies it across.
        /// </summary>
        private int _rotate = 0;
        public int RotateAngle
        {
            get {
                return _rotate; }
            set
            {
                if (_rotate != value)
                {
                    _rotate = value;
                    RaisePropertyChanged(() => RotateAngle);
                }
            }
        }

        /// <summary>
        /// Keeps the angle in 0–270 in 90-degree steps: 0 - 90 = -90, and 360 + (-90) gives 270.
        /// </summary>
        public void RotateLeft()
        {
            _analyticsService.FirePageAction("Actions/Rotate-Counter-Clockwise[Event]");
            var r = (RotateAngle - 90);
            RotateAngle = r < 0 ? 360 + r : r;
        }

        /// <summary>
        /// Wraps at a full turn: 270 + 90 = 360, which becomes 0.
        /// </summary>
        public void RotateRight()
        {
            _analyticsService.FirePageAction("Actions/Rotate-Clockwise[Event]");
            var r = (RotateAngle + 90);
            RotateAngle = r >= 360 ? r - 360 : r;
        }

        #endregion

        #region Gotoing
        private MvxCommand _gotoNextPhotoCommand;

        public ICommand GotoNextPhotoCommand
        {
            get
            {
                _gotoNextPhotoCommand = _gotoNextPhotoCommand ?? new MvxCommand(GotoNextPhoto);
                return _gotoNextPhotoCommand;
            }
        }

        /// <summary>
        /// SaveChange runs before _current moves so the pending rotation is applied to the photo
        /// being left; unsaved edits are dropped rather than saved.
        /// </summary>
        private void GotoNextPhoto()
        {
            _analyticsService.FirePageAction("Nav-Right-Arrow[Event]");
            SaveChange();
            if (IsEditMode) CancelEditPhotoInfo();
            // Wraps from the last photo to the first: with 5 photos, index 4 goes to 0.
            if (_current == _photos.Count-1)
                _current = 0;
            else
                _current++;
            _rotate = _photos[_current].RotateAngle;
            GetPhotoComments();
            RaiseAllPropertiesChanged();
        }

        private MvxCommand _gotoPreviousPhotoCommand;

        public ICommand GotoPreviousPhotoCommand
        {
            get
            {
                _gotoPreviousPhotoCommand = _gotoPreviousPhotoCommand ?? new MvxCommand(GotoPreviousPhoto);
                return _gotoPreviousPhotoCommand;
            }
        }
        #endregion

        /// <summary>
        /// Mirrors GotoNextPhoto, wrapping from the first photo to the last: with 5 photos, index 0
        /// goes to 4.
        /// </summary>
        private void GotoPreviousPhoto()
        {
            _analyticsService.FirePageAction("Nav-Left-Arrow[Event]");
            SaveChange();
            if (IsEditMode) CancelEditPhotoInfo();
            if (_current == 0)
                _current = _photos.Count - 1;
            else
                _current--;
            _rotate = _photos[_current].RotateAngle;
            GetPhotoComments();
            RaiseAllPropertiesChanged();
        }
    }
}
