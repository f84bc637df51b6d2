/*
 * Drives a month-by-month photo gallery with a calendar picker, on top of PhotoGalleryViewModel.
 * SetMonthClusters supplies local clusters grouped by year plus months known only remotely. These
 * are merged into one sorted month list, which every next/previous check and navigation step
 * reads, and then the starting cluster is loaded. LoadCluster is the single path that makes a
 * month current: it sets the current year, the month flags and the title, and either filters local
 * photos or starts an async repository load. The calendar grid is two twelve-entry flag lists
 * rebuilt by SetCalender. While the calendar is open, a separate preview year can be browsed
 * without changing the loaded month until a month is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.Messenger.Messages;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;

namespace Zalmeto.UI.ViewModels
{
    public class CalenderPhotoGalleryViewModel : PhotoGalleryViewModel
    {
        /// <summary>
        /// Local clusters keyed by year. This is null until SetMonthClusters runs, and most
        /// navigation members do nothing or return false while it is null.
        /// </summary>
        protected Dictionary<int, ICollection<Cluster>> _monthYearClusters;
        /// <summary>
        /// Months available remotely. It may be null, which every reader here treats as empty.
        /// </summary>
        private ICollection<DateTime> _remoteMonth;
        /// <summary>
        /// Kept sorted ascending, so FirstOrDefault on a filtered query gives the nearest later
        /// entry and LastOrDefault the nearest earlier one.
        /// </summary>
        private ICollection<DateTime> _allMonths; // all available month merged from local and remote
        /// <summary>
        /// Loaded month as 1-12; 0 means no month has been loaded yet.
        /// </summary>
        private int _selectedMonth;
        private int _currentYear;
        /// <summary>
        /// Year shown in the calendar grid. It equals _currentYear except while browsing years in
        /// preview mode.
        /// </summary>
        private int _previewYear;
        /// <summary>
        /// Twelve flags, index 0 for January, true where the grid year has a local cluster starting
        /// in that month.
        /// </summary>
        private IList<bool> _hasYearMonthPics;
        /// <summary>
        /// Twelve flags marking the loaded month; all are false when the grid shows a year chosen
        /// through the year arrows.
        /// </summary>
        private IList<bool> _currentMonth;
        private bool _showCalender;
        private bool _isPreviewMode = false; // preview a year's calender merely

        public CalenderPhotoGalleryViewModel(IMvxMessenger messenger, IPhotoRepository photo,
            IUploadRepository uploadRepository,
            IAnalyticsService analysts,ZalmetoShareViewModel shareViewModel, IConfiguration configuration)
            : base(messenger, photo, uploadRepository, analysts, shareViewModel, configuration)
        {
            _allMonths = new List<DateTime>();
            // Pads both flag lists to twelve entries here, so every later index 0-11 is valid.
            InitCalender();
        }

        /// <summary>
        /// Entry point for fresh data. Closing the calendar first leaves preview mode. The months
        /// must be merged and _remoteMonth set before LoadCluster, because LoadCluster checks
        /// remote months and raises property changes that read _allMonths. The final SetCalender
        /// rebuilds the has-photos flags from the new clusters, which LoadCluster only does when
        /// the year changes.
        /// </summary>
        public void SetMonthClusters(Dictionary<int, ICollection<Cluster>> yearMonthCluster, Cluster currentCluster , ICollection<DateTime> remoteMonths)
        {
            ShowCalender = false;
            _monthYearClusters = yearMonthCluster;
            _remoteMonth = remoteMonths;
            MergeAllMonths();
            LoadCluster(currentCluster);
            SetCalender();
        }

        /// <summary>
        /// Rebuilds _allMonths as the distinct union of local cluster months and remote months,
        /// sorted ascending.
        /// </summary>
        private void MergeAllMonths()
        {
            _allMonths.Clear();
            foreach (var kv in _monthYearClusters)
            {
                foreach (var cluster in kv.Value)
                {
                    // Normalises to the first of the month at midnight. A cluster starting on the
                    // 17th of March counts as the 1st of March, so several clusters in one month
                    // add only one entry.
                    var month = new DateTime(cluster.StartDate.Year, cluster.StartDate.Month, 1);
                    if (!_allMonths.Contains(month))
                    {
                        _allMonths.Add(month);
                    }
                }
            }

            if (_remoteMonth != null)
            {
                foreach (var month in _remoteMonth)
                {
                    // Remote values are compared and added as given, so one only merges with a
                    // local month when it is exactly the first of that month at midnight.
                    if (!_allMonths.Contains(month))
                    {
                        _allMonths.Add(month);
                    }
                }
            }

            // Replaces the list with a new sorted one; the navigation members depend on this
            // ascending order.
            _allMonths = _allMonths.OrderBy(d => d).ToList();
        }

        /// <summary>
        /// Makes month dt current. The first local cluster, in any year bucket, whose start matches
        /// dt's year and month wins. Failing that, a remotely listed month gets a placeholder
        /// server-album cluster with a null Id. If neither exists, nothing changes.
        /// </summary>
        private void LoadClusterForMonth(DateTime dt)
        {
            Cluster ct = null;
            foreach (var kv in _monthYearClusters)
            {
                var monthCluster = kv.Value.Where(cl => cl.StartDate.Year == dt.Year && cl.StartDate.Month == dt.Month);
                var localCluster = monthCluster.FirstOrDefault();
                if (localCluster != null)
                {
                    ct = localCluster;
                    LoadCluster(ct);
                    break;
                }
            }

            if (ct == null && IsRemoteMonthAvailable(dt))
            {
                ct = new Cluster { StartDate = dt , Type = ClusterType.ServerAlbum, Id = null };
                LoadCluster(ct);
            }
        }


        /// <summary>
        /// Covers the half-open window from the first of the cluster's month to the first of the
        /// next, e.g. March 1 up to but not including April 1. Server albums, and local months also
        /// listed remotely, are requested asynchronously with DataReady cleared. Purely local
        /// months are filtered from cluster.Photos at once.
        /// </summary>
        private void LoadCluster(Cluster cluster)
        {
            // Loading a month always ends year browsing.
            _isPreviewMode = false;

            var startDateTime = new DateTime(cluster.StartDate.Year, cluster.StartDate.Month, 1);
            var endDateTime = startDateTime.AddMonths(1);

            // Runs before the month flag is set, because a year change makes SetCalender clear the
            // flags.
            SetCurrentYear(cluster.StartDate.Year);

            ResetCurrentMonthSelected();
            _currentMonth[startDateTime.Month - 1] = true;
            _selectedMonth = startDateTime.Month;


            if (cluster.Type == ClusterType.ServerAlbum)
            {
                DataReady = false;
                _photoRepository.LoadPhotosForServerAlbumAsync(cluster, startDateTime, endDateTime);
            }
            else
            {
                if (!IsRemoteMonthAvailable(startDateTime))
                {
                    InitPhotoData(cluster,
                        cluster.Photos.Where(p => p.TakenDate >= startDateTime && p.TakenDate < endDateTime));
                }
                else
                {
                    DataReady = false;
                    _photoRepository.GetAllPhotosForLinkedAlbumAsync(cluster, string.Empty, startDateTime, endDateTime);
                }
            }

            // Title is the full month name and four-digit year, formatted with the current
            // culture.
            this.CurrenMonthYear = startDateTime.ToString("MMMM yyyy");
            // Refreshes every binding, including IsCalNext and IsCalPrevious, which get no
            // individual notifications.
            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Acts only when the year changes. It moves the preview year along and rebuilds the grid
        /// for the new year.
        /// </summary>
        private void SetCurrentYear(int year)
        {
            if (_currentYear != year)
            {
                _previewYear = _currentYear = year;
                SetCalender(0);
            }
        }

        /// <summary>
        /// True when dt matches a remote month exactly, date and time included.
        /// </summary>
        private bool IsRemoteMonthAvailable(DateTime dt)
        {
            if (_remoteMonth != null && _remoteMonth.Count > 0)
            {
                if (_remoteMonth.Where(d => d == dt).FirstOrDefault() != DateTime.MinValue) return true;
            }
            return false;
        }

        /// <summary>
        /// Relies on InitCalender having sized _currentMonth to twelve entries.
        /// </summary>
        private void ResetCurrentMonthSelected()
        {
            for (int i = 0; i < 12; i++)
            {
                _currentMonth[i] = false;
            }
        }

        /// <summary>
        /// Appends false entries until _hasYearMonthPics holds twelve, adding to _currentMonth in
        /// step, so both end with twelve when they start empty.
        /// </summary>
        private void InitCalender()
        {
            if(_hasYearMonthPics == null) _hasYearMonthPics = new List<bool>();
            if(_currentMonth == null) _currentMonth = new List<bool>();
            if (_hasYearMonthPics.Count < 12)
            {
                for (int i = _hasYearMonthPics.Count; i < 12; i++)
                {
                    _hasYearMonthPics.Add(false);
                    _currentMonth.Add(false);
                }
            }
        }

        /// <summary>
        /// Grid year as text for the calendar header.
        /// </summary>
        public string PreviewYear
        {
            get { return _previewYear.ToString(); }
        }

        /// <summary>
        /// Set by LoadCluster; its change is announced through RaiseAllPropertiesChanged rather
        /// than by this setter.
        /// </summary>
        public string CurrenMonthYear { get; set; }

        public IList<bool> HasMonthPic
        {
            get { return _hasYearMonthPics; }
        }

        public IList<bool> CurrentMonth
        {
            get { return _currentMonth; }
        }

        /// <summary>
        /// Opening enters preview mode and rebuilds the grid for the current year; closing leaves
        /// preview mode. Both reset the preview year to the current year.
        /// </summary>
        public bool ShowCalender
        {
            get { return _showCalender; }
            set
            {
                if (value != _showCalender)
                {
                    _showCalender = value;
                    _isPreviewMode = _showCalender;
                    _previewYear = _currentYear;
                    if (_showCalender)
                    {
                        SetCalender();
                        RaisePropertyChanged(() => HasMonthPic);
                    }
                    RaisePropertyChanged(() => ShowCalender);
                }
            }
        }

        /// <summary>
        /// Rebuilds both flag lists. With 0 the grid shows the current year and highlights the
        /// loaded month; with a year it switches the preview to that year and highlights nothing.
        /// Only local clusters set the has-photos flags, so months known only remotely stay
        /// unmarked.
        /// </summary>
        private void SetCalender(int previewYear = 0)
        {
            for (int i = 0; i < 12; i++)
            {
                _hasYearMonthPics[i] = false;
                _currentMonth[i] = false;
            }

            var year = _currentYear;
            if (previewYear != 0)
            {
                year = _previewYear = previewYear;
            }
            else
                if (_selectedMonth > 0) _currentMonth[_selectedMonth - 1] = true;

            var localClusters = GetClusterForYear(year);
            foreach (var local in localClusters )
            {
                _hasYearMonthPics[local.StartDate.Month - 1] = true;
            }

            // The year arrows depend on the preview year, so they are re-announced here.
            RaisePropertyChanged(() => IsCalYearNext);
            RaisePropertyChanged(() => IsCalYearPrevious);
            RaisePropertyChanged(() => PreviewYear);
            RaisePropertyChanged(() => HasMonthPic);
            RaisePropertyChanged(() => CurrentMonth);
        }

        /// <summary>
        /// Returns a new list of that year's local clusters ordered by month. It returns an empty
        /// list when the year is 0 or below, no data is set, or the year has no entry.
        /// </summary>
        private ICollection<Cluster> GetClusterForYear(int year)
        {
            if (year > 0)
            {
                if (_monthYearClusters != null && _monthYearClusters.ContainsKey(year))
                {
                    var prepareLocal = _monthYearClusters[year];
                    return prepareLocal.OrderBy(x => x.StartDate.Month).ToList();
                }
            }
            return new List<Cluster>();
        }

        /// <summary>
        /// True when any known month, local or remote, lies in a year before the grid year.
        /// </summary>
        public bool IsCalYearPrevious
        {
            get
            {
                if (_monthYearClusters != null)
                {
                    var prevCluster = _allMonths.Where(m => m.Year < _previewYear).FirstOrDefault();
                    if (prevCluster != DateTime.MinValue) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True when a known month comes after the loaded one. Reading it also sets ShowNextButton
        /// on the base class, so the button state follows each evaluation of this getter.
        /// </summary>
        public bool IsCalNext
        {
            get
            {
                if (_monthYearClusters != null && _selectedMonth > 0)
                {
                    var monthDt = new DateTime(_currentYear, _selectedMonth, 1);
                    var nextMonth = _allMonths.Where(m => m > monthDt).FirstOrDefault();
                    if (nextMonth != DateTime.MinValue)
                    {
                        base.ShowNextButton = true;
                        return true;
                    }
                }

                base.ShowNextButton = false;
                return false;
            }
        }

        /// <summary>
        /// Same test as IsCalNext for an earlier month, without touching ShowNextButton.
        /// </summary>
        public bool IsCalPrevious
        {
            get
            {
                if (_monthYearClusters != null && _selectedMonth > 0)
                {
                    var monthDt = new DateTime(_currentYear, _selectedMonth, 1);
                    var previousMonth = _allMonths.Where(m => m < monthDt).FirstOrDefault();
                    if (previousMonth != DateTime.MinValue) return true;
                }

                return false;
            }
        }

        public bool IsCalYearNext
        {
            get
            {
                if (_monthYearClusters != null)
                {
                    var nextCluster = _allMonths.Where(m => m.Year > _previewYear).FirstOrDefault();
                    if (nextCluster != DateTime.MinValue) return true;
                }

                return false;
            }
        }

        private MvxCommand<string> _selectMonthCommand;
        /// <summary>
        /// The command object is created on first access and reused afterwards; every command below
        /// follows the same pattern.
        /// </summary>
        public ICommand SelectMonthCommand
        {
            get
            {
                _selectMonthCommand = _selectMonthCommand ?? new MvxCommand<string>(SelectMonth);
                return _selectMonthCommand;
            }
        }

        /// <summary>
        /// The parameter is a zero-based month index as text. For example, "0" logs
        /// Calendar-Nav/January[Event] and loads the current year's local cluster starting in month
        /// 1. Empty or non-numeric input only clears the month flags and closes the calendar.
        /// </summary>
        private void SelectMonth(string parameter)
        {
            int month;
            for (int i = 0; i < _currentMonth.Count; i++)
            {
                _currentMonth[i] = false;
            }

            if (!string.IsNullOrEmpty(parameter) && Int32.TryParse(parameter, out month))
            {
                // A new DateTimeFormatInfo uses invariant-culture names, so the analytics label is
                // the English month name in any locale.
                var dfi = new System.Globalization.DateTimeFormatInfo();
                string monthName = dfi.GetMonthName(month + 1);
                _analyticsService.FirePageAction(string.Format("Calendar-Nav/{0}[Event]" , monthName));

                // In preview mode, picking a month first makes the browsed year the current year.
                if (_isPreviewMode) SetCurrentYear(_previewYear);
                var toBePickedCluster = GetClusterForYear(_currentYear); // Make sure choose one month cluster cause WF pics are different from WEB.
                // Only local clusters are searched here, so a month listed only remotely is not
                // loaded from the grid; with no matching cluster nothing is loaded.
                foreach (var cluster in toBePickedCluster)
                {
                    if (cluster.StartDate.Month == (month + 1))
                    {
                        LoadCluster(cluster);
                        break;
                    }
                }

                RaisePropertyChanged(() => CurrentMonth);
            }

            // Closing runs whether or not the parameter parsed.
            ShowCalender = false;
        }

        private MvxCommand _showCalenderCommand;
        public ICommand ShowCalenderCommand
        {
            get
            {
                _showCalenderCommand = _showCalenderCommand ?? new MvxCommand(ShowCalenderExecute);
                return _showCalenderCommand;
            }
        }
        /// <summary>
        /// Toggles the calendar and logs Open or Close according to the new state.
        /// </summary>
        private void ShowCalenderExecute()
        {
            ShowCalender = !ShowCalender;
            _analyticsService.FirePageAction(ShowCalender ? "Calendar-Nav/Open[Event]" : "Calendar-Nav/Close[Event]");
        }

        private MvxCommand _hideCalenderCommand;
        public ICommand HideCalenderCommand
        {
            get
            {
                _hideCalenderCommand = _hideCalenderCommand ?? new MvxCommand(HideCalenderExecute);
                return _hideCalenderCommand;
            }
        }

        private void HideCalenderExecute()
        {
            ShowCalender = false;
            _analyticsService.FirePageAction("Calendar-Nav/Close[Event]");
        }


        private MvxCommand _gotoNextCalenderCommand;
        public ICommand GotoNextCalenderCommand
        {
            get
            {
                _gotoNextCalenderCommand = _gotoNextCalenderCommand ?? new MvxCommand(GotoNextCalender);
                return _gotoNextCalenderCommand;
            }
        }

        /// <summary>
        /// Logs the event before checking data, then loads the nearest later known month.
        /// </summary>
        private void GotoNextCalender()
        {
            _analyticsService.FirePageAction("Calendar-Nav/Next-Month[Event]");
            if (_monthYearClusters != null)
            {
                var monthDt = new DateTime(_currentYear, _selectedMonth, 1);
                var nextMonth = _allMonths.Where(m => m > monthDt).FirstOrDefault();
                if (nextMonth != DateTime.MinValue) LoadClusterForMonth(nextMonth);
            }
        }

        private MvxCommand _gotoNextCalenderYearCommand;
        public ICommand GotoNextCalenderYearCommand
        {
            get
            {
                _gotoNextCalenderYearCommand = _gotoNextCalenderYearCommand ?? new MvxCommand(GotoNextCalenderYear);
                return _gotoNextCalenderYearCommand;
            }
        }

        /// <summary>
        /// Moves the grid to the nearest later year holding any known month; the loaded month is
        /// unchanged.
        /// </summary>
        private void GotoNextCalenderYear()
        {
            if (_monthYearClusters != null)
            {
                var nextCluster = _allMonths.Where(m => m.Year > _previewYear).FirstOrDefault();
                if (nextCluster != DateTime.MinValue) SetCalender(nextCluster.Year);
            }
        }

        private MvxCommand _gotoPreviousCalenderCommand;
        public ICommand GotoPreviousCalenderCommand
        {
            get
            {
                _gotoPreviousCalenderCommand = _gotoPreviousCalenderCommand ?? new MvxCommand(GotoPreviousCalender);
                return _gotoPreviousCalenderCommand;
            }
        }

        /// <summary>
        /// LastOrDefault on the ascending list picks the nearest earlier month.
        /// </summary>
        private void GotoPreviousCalender()
        {
            if (_monthYearClusters != null)
            {
                var monthDt = new DateTime(_currentYear, _selectedMonth, 1);
                var previousMonth = _allMonths.Where(m => m < monthDt).LastOrDefault();
                if (previousMonth != DateTime.MinValue) LoadClusterForMonth(previousMonth);
            }
        }

        private MvxCommand _gotoPreCalenderYearCommand;
        public ICommand GotoPreCalenderYearCommand
        {
            get
            {
                _gotoPreCalenderYearCommand = _gotoPreCalenderYearCommand ?? new MvxCommand(GotoPreCalenderYear);
                return _gotoPreCalenderYearCommand;
            }
        }

        /// <summary>
        /// Moves the grid to the nearest earlier year holding any known month, without loading
        /// anything.
        /// </summary>
        private void GotoPreCalenderYear()
        {
            if (_monthYearClusters != null)
            {
                var prevCluster = _allMonths.Where(m => m.Year < _previewYear).LastOrDefault();
                if (prevCluster != DateTime.MinValue) SetCalender(prevCluster.Year);
            }
        }
    }
}
