/*
 * Lets a user choose which of a trade's photos to send, keeping a photo collection supplied by the
 * caller in step with per-photo selection flags. Init stores the trade, the shared collection and
 * an optional trade line, then builds two lists: photos already sent on that line, and candidates
 * taken from the line's pending items or, when there is no line, from the trade itself. The
 * select, select-all and deselect-all commands update both the flags and the shared collection,
 * and the Selected count decides whether Next is enabled. Next and Cancel close the dialog through
 * RequestCloseDialog with true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories;

namespace Zalmeto.UI.ViewModels
{
    public class TradeSelectPhotoesViewModel : MvxViewModel, IDialogResultNotify
    {
        private readonly IAnalyticsService _analyticsService;

        private readonly IPhotoRepository _photoRepository;
        private Trade _trade;
        private TradeLine _tradeline;
        /// <summary>
        /// The caller owns this collection and it is edited in place: the selection commands add to
        /// it or remove from it, and Cancel empties it.
        /// </summary>
        private ICollection<Photo> _selectedPhotoes;
        /// <summary>
        /// The candidates shown for selection. This is null until Init runs, so SelectedPhotos and
        /// GetSelectedPhotoes throw before then and Photos returns null.
        /// </summary>
        private ICollection<SelectablePhoto> _photos;
        /// <summary>
        /// Photos already sent on the trade line. They are shown separately and are not counted in
        /// Selected.
        /// </summary>
        private ICollection<SelectablePhoto> _tradedPhotos;
        private bool _showPreviouslySelected = false;
        /// <summary>
        /// The number of selected candidates, kept equal to the number of flagged entries in
        /// _photos.
        /// </summary>
        private int _selected;
        private MvxCommand _showHidePreviouslySelectedCommand;
        private MvxCommand<SelectablePhoto> _selectPhotoCommand;
        private MvxCommand _selectAllCommand;
        private MvxCommand _unselectAllCommand;
        private MvxCommand _nextCommand;
        private MvxCommand _cancelCommand;


        public TradeSelectPhotoesViewModel(IPhotoRepository photo,IAnalyticsService analysts)
        {
            _analyticsService = analysts;
            _photoRepository = photo;
        }
       

        /// <summary>
        /// Raised by GotoNext with a true result and by Cancel with false.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
        /// <summary>
        /// Must run before any other member, because it stores the inputs and rebuilds both photo
        /// lists. With isBack the flags are restored from selectedPhotoes instead of every
        /// candidate being added to it, and isLastSetp only sets ShowFinishButton.
        /// </summary>
        public void Init(Trade trade, ICollection<Photo> selectedPhotoes, TradeLine tradeline, bool isBack = false, bool isLastSetp = false)
        {
            _trade = trade;
            _selectedPhotoes = selectedPhotoes;
            _tradeline = tradeline;
            ShowPreviouslySelected = false;
            ShowFinishButton = isLastSetp;
            CreateSelectablePhotoList(isBack);
        }

        public ICollection<string> GetSelectedPhotoes()
        {
            // Returns the directory-plus-file paths of flagged candidates. Traded photos are never
            // included.
            return _photos.Where(photo => photo.Selected).Select(photo => photo.FullPath).ToList();
        }

        public bool ShowFinishButton { get; private set; }

        public ICollection<SelectablePhoto> Photos
        {
            get
            {
                return _photos;
            }
        }

        public ICollection<Photo> SelectedPhotos
        {
            get
            {
                // Builds a new list on each read, so changing the result does not affect the
                // selection.
                return _photos.Where(sp => sp.Selected).Select(sp => sp.Photo).ToList();
            }
        }

        public ICollection<SelectablePhoto> TradedPhotos
        {
            get
            {
                return _tradedPhotos;
            }
        }

        public bool HasTradedPhotos
        {
            get
            {
                return _tradedPhotos != null &&  _tradedPhotos.Count > 0;
            }
        }

        public bool HasPhotos
        {
            get
            {
                return _photos != null && _photos.Count > 0;
            }
        }
        public bool HasBoth
        {
            get { return HasTradedPhotos && HasPhotos; }
        }

        public bool ShowPreviouslySelected
        {
            get
            {
                return _showPreviouslySelected;
            }
            set
            {
                if (_showPreviouslySelected != value)
                {
                    _showPreviouslySelected = value;
                    RaisePropertyChanged("ShowPreviouslySelected");
                }
            }
        }

        public int TradedPhotosCount
        {
            get
            {
                return _tradedPhotos!=null? _tradedPhotos.Count:0;
            }
        }

        public int Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Re-querying NextCommand here keeps Next disabled whenever the count is zero. The
                // null check covers count changes made before the command was first requested.
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged("Selected");
                    if (_nextCommand != null)
                        _nextCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Title
        {
            get
            {
                // Produces the trade's start and end dates in parentheses after a leading space,
                // as " (start-end)", using each value's default string form. It throws if Init has
                // not supplied a trade.
                return " (" + _trade.StartDate + "-" + _trade.EndDate + ")";
            }
        }

        public ICommand ShowHidePreviouslySelectedCommand
        {
            get
            {
                // The command is created on first read and reused after that, so every binding
                // gets the same instance. The other command properties follow the same pattern.
                _showHidePreviouslySelectedCommand = _showHidePreviouslySelectedCommand ?? new MvxCommand(ShowHidePreviouslySelected);
                return _showHidePreviouslySelectedCommand;
            }
        }

        public void ShowHidePreviouslySelected()
        {
            ShowPreviouslySelected = !ShowPreviouslySelected;
        }

        public ICommand SelectPhotoCommand
        {
            get
            {
                // CanSelectOnePhoto always returns true, so this command is never disabled.
                _selectPhotoCommand = _selectPhotoCommand ?? new MvxCommand<SelectablePhoto>(SelectOnePhoto, CanSelectOnePhoto);
                return _selectPhotoCommand;
            }
        }

        private bool CanSelectOnePhoto(SelectablePhoto arg)
        {
            return true;
        }

        /// <summary>
        /// Toggles one candidate: the count moves first, then the flag and the shared collection
        /// change together. UpdateSelectedPhotoCount also recounts when a photo reports a Selected
        /// change, and for a photo in Photos both paths give the same number. Example: with 3
        /// selected, deselecting one sets Selected to 2 and removes its Photo from the shared
        /// collection.
        /// </summary>
        private void SelectOnePhoto(SelectablePhoto photo)
        {
            if (photo.Selected)
            {
                _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Trade/De-Select[Event]");
                Selected--;
                photo.Selected = false;
                _selectedPhotoes.Remove(photo.Photo);
            }
            else
            {
                _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Trade/Select[Event]");
                Selected++;
                photo.Selected = true;
                _selectedPhotoes.Add(photo.Photo);
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                _selectAllCommand = _selectAllCommand ?? new MvxCommand(SelectAllPhotoes, CanSelectAllPhotoes);
                return _selectAllCommand;
            }
        }

        private bool CanSelectAllPhotoes()
        {
            return true;
        }

        private void SelectAllPhotoes()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Select-Photos/Select-All[Event]");
            foreach (var sp in Photos)
            {
                if (!sp.Selected)
                {
                    sp.Selected = true;
                    _selectedPhotoes.Add(sp.Photo);
                }
            }
            // The count is set directly to the total number of candidates. For example, 5
            // candidates give Selected 5 however many were already flagged, which enables Next
            // whenever at least one candidate exists.
            Selected = Photos.Count;
        }

        public ICommand UnselectAllCommand
        {
            get
            {
                _unselectAllCommand = _unselectAllCommand ?? new MvxCommand(UnselectAllPhotoes, CanUnselectAllPhotoes);
                return _unselectAllCommand;
            }
        }

        private bool CanUnselectAllPhotoes()
        {
            return true;
        }

        private void UnselectAllPhotoes()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Select-Photos/Deselect-All[Event]");
            foreach (var sp in Photos)
            {
                if (sp.Selected)
                {
                    sp.Selected = false;
                    _selectedPhotoes.Remove(sp.Photo);
                }
            }
            // Resetting the count to 0 disables Next through the Selected setter.
            Selected = 0;
        }

        public ICommand NextCommand
        {
            get
            {
                _nextCommand = _nextCommand ?? new MvxCommand(GotoNext, CanGotoNext);
                return _nextCommand;
            }
        }

        private bool CanGotoNext()
        {
            // Next is enabled only while at least one candidate is selected, and the Selected
            // setter re-queries this check.
            return Selected > 0;
        }

        private void GotoNext()
        {
            // Sends the selected count as text with the event.
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Select-Photos/Send[Event]", "cm2", Selected.ToString());
            if (RequestCloseDialog != null)
            {
                RequestCloseDialog(this, new DialogResultEventArgs(true));
            }

        }

        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(Cancel);
                return _cancelCommand;
            }
        }

        private void Cancel()
        {
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trades/Trade/Step-1/Cancel[Event]");
            // Clearing the caller's collection before closing means a cancelled dialog leaves no
            // photos selected, including those Init added on a fresh open.
            _selectedPhotoes.Clear();
            if (RequestCloseDialog != null)
            {
                RequestCloseDialog(this, new DialogResultEventArgs(false));
            }
        }

        private void CreateSelectablePhotoList(bool isBack)
        {
            // Both lists are rebuilt from scratch on each Init, so SelectablePhoto instances from
            // an earlier call are no longer shown.
            _photos = new Collection<SelectablePhoto>();
            _tradedPhotos  = new Collection<SelectablePhoto>();
            SelectablePhoto sp;

            if (_tradeline != null && _tradeline.SendedItems != null) //protect against old contract
            {
                // Each traded item becomes a photo built from its path's directory and file name,
                // with no repository lookup. Items with blank paths are skipped.
                foreach (var i in _tradeline.SendedItems.Where(item => !string.IsNullOrEmpty(item.path)).Select(item => new SelectablePhoto(new Photo() { Path = Path.GetDirectoryName(item.path), Name = Path.GetFileName(item.path) })))
                {
                    sp = i;
                    _tradedPhotos.Add(sp);
                    // Traded photos are subscribed as well, but the handler recounts only _photos,
                    // so toggling a traded photo leaves Selected unchanged.
                    sp.PropertyChanged += UpdateSelectedPhotoCount;
                }
            }

            // Candidates come from the trade line's pending items when a line is given. Otherwise
            // each trade photo is mapped to an item that holds its id and full path.
            foreach (var pp in _tradeline != null ? _tradeline.ToSendItems : _trade.Photos.Select(p => new ToSendItem { pid = p.ZalmetoId, path = p.FullPath }))
            {
                if (string.IsNullOrEmpty(pp.path)) continue;

                // The stored repository photo is preferred. When none exists, a bare photo is
                // built from the path and the item's id.
                Photo p = _photoRepository.GetPhotoByPath(pp.path);
                if (p == null) p = new Photo() {Path = Path.GetDirectoryName(pp.path), Name = Path.GetFileName(pp.path), ZalmetoId = pp.pid};

                sp = new SelectablePhoto(p);
                // On return the flag is restored by comparing FullPath with the shared collection.
                // On a fresh open the photo is appended to that collection and its flag is left
                // unchanged.
                if (isBack)
                    sp.Selected = _selectedPhotoes.Any(selected => selected.FullPath == p.FullPath);
                else
                    _selectedPhotoes.Add(p);
                _photos.Add(sp);
                sp.PropertyChanged += UpdateSelectedPhotoCount;
            }
            // Sets the starting count from the flags, which also re-queries NextCommand if it
            // already exists.
            Selected = _photos.Count(photo => photo.Selected);
        }

        private void UpdateSelectedPhotoCount(object sender, PropertyChangedEventArgs e)
        {
            // Recounts rather than stepping by one, so the count stays right however the flag
            // changed. Other property names are ignored.
            if(e.PropertyName == "Selected")
                Selected = _photos.Count(sp => sp.Selected);
        }
    }

}
