/*
 * Drives a status widget from five kinds of messenger message: upload progress, auto-upload
 * progress, backup end, backup preparation and network notifications. All of them arrive on the
 * main thread and update bindable flags, text and a percentage. A manual upload takes priority:
 * starting one clears the prepare-backup and auto-backup flags, and the handlers set those flags
 * only while not uploading. Their raw states are kept in fields so the flags can be restored when
 * uploading stops. The cancel-all command pauses the execution manager and asks for confirmation
 * in a modal dialog, then either cancels and restarts or simply continues.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories.Messages;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class StatusWidgetViewModel : MvxViewModel
    {
        /// <summary>
        /// Every subscription delivers on the main thread, so the handlers can set bound properties
        /// directly.
        /// </summary>
        public StatusWidgetViewModel(IMvxMessenger messenger, IExecutionManager executionManager,
            IUiDialogService uiDialogService)
        {
            _messenger = messenger;
            _executionManager = executionManager;
            _uiDialogService = uiDialogService;
            _token = messenger.SubscribeOnMainThread<UploadMessage>(OnProgressChanged);
            _tokenAutoUpload = messenger.SubscribeOnMainThread<AutoUploadMessage>(OnAutoUploadChanged);
            _tokenBackup = messenger.SubscribeOnMainThread<BackupMessage>(OnBackupMessage);
            _tokenPrepare = messenger.SubscribeOnMainThread<PrepareForAutoBackup>(OnPreparingBackup);
            _tokenNofication = messenger.SubscribeOnMainThread<NotificationMessage>(OnNofication);
        }

        /// <summary>
        /// Only Completed and Cancelled matter here: both end manual uploading and hide the panel.
        /// Any other backup state is ignored.
        /// </summary>
        private void OnBackupMessage(BackupMessage message)
        {
            if (message.State == BackupState.Completed || message.State == BackupState.Cancelled)
            {   
                IsUploading = false;
                ShowUploadProgress = false;
            }
        }

        private void OnAutoUploadChanged(AutoUploadMessage message)
        {
            var progress = message.UploadProgress;
            // This is true only while the state is InProgress and items remain. For example, 3 of
            // 10 gives true, and 10 of 10 gives false.
            _isAutoUploading = (message.UploadState == UploadState.InProgress) && progress.Uploaded < progress.Total;
            // The visible flag is raised only when no manual upload is showing. The raw state
            // stays in _isAutoUploading so that the IsUploading setter can raise the flag later.
            if (_isAutoUploading && !IsUploading && !IsAutoBackupInProgress)
            {
                IsAutoBackupInProgress = true;
                RaisePropertyChanged(() => IsAutoBackupInProgress);
            }
            else if (!_isAutoUploading && IsAutoBackupInProgress)
            {
                IsAutoBackupInProgress = false;
                RaisePropertyChanged(()=>IsAutoBackupInProgress);
            }
            AutoBackupMessage = string.Format("Uploading {0} of {1}",
                progress.Uploaded, progress.Total);
            RaisePropertyChanged(() => AutoBackupMessage);
        }
        

        private void OnProgressChanged(UploadMessage message)
        {
            var progress = message.UploadProgress;
            // Equal counts mean the upload has finished, including 0 of 0, and this clears the
            // uploading state and the panel.
            var done = progress.Uploaded == progress.Total;
            if (done)
            {
                IsUploading = false;
                ShowUploadProgress = false;
            }
            else
            {
                if (!IsUploading)
                {
                    IsUploading = true;    
                }
                
                // Guards against division by zero when Uploaded is non-zero but Total is zero.
                // Integer division truncates, so 3 of 8 gives 300/8 = 37.
                if (progress.Total != 0)
                    ProgressPercentage = progress.Uploaded*100/progress.Total;

                UploadFileName = FormatUploadPath(progress.CurrentPath);
                UploadedCount = string.Format("Uploading {0} of {1}", progress.Uploaded, progress.Total);
                RaisePropertyChanged(()=>UploadedCount); 
            }
        }

        private void OnPreparingBackup(PrepareForAutoBackup message)
        {
            // The raw flag is kept so the IsUploading setter can restore IsPrepareBackup when a
            // manual upload ends. While uploading, the visible flag stays false.
            _isPrepaingBackup = message.IsPreparing;
            if (_isPrepaingBackup && !IsUploading)            
                IsPrepareBackup = true;            
            else
                IsPrepareBackup = false;            
            RaisePropertyChanged(() => IsPrepareBackup);
        }

        public bool IsPrepareBackup { get; set; }

        public bool IsAutoBackupInProgress { get; set; }

        public string AutoBackupMessage { get; set; }

        public string ScanMessage { get; set; }

        public bool IsUploading
        {
            get
            {
                // Reports false while offline even if an upload is stored as running. The setter
                // compares only the stored flag, not this result.
                return _isUploading && !IsOffline;
            }
            set
            {
                if (_isUploading == value) return;
                _isUploading = value;
                // if not uploading, restore the prepare-to-backup and auto backup states.
                if (!_isUploading)
                {
                    if (_isPrepaingBackup)
                        IsPrepareBackup = true;

                    if(_isAutoUploading)
                        IsAutoBackupInProgress = true;
                }
                else
                {
                    // Starting a manual upload hides both the prepare-backup and the auto-backup
                    // indicators.
                    IsPrepareBackup = IsAutoBackupInProgress = false;
                }
               
                // All three are announced because the two flags are auto-properties, which raise
                // nothing when assigned.
                RaisePropertyChanged(() => IsAutoBackupInProgress);
                RaisePropertyChanged(() => IsPrepareBackup);
                RaisePropertyChanged(() => IsUploading);
            }
        }

        /// <summary>
        /// Any notification other than NetworkNotAvailable marks the widget online again.
        /// </summary>
        private void OnNofication(NotificationMessage message)
        {
            if (message.NotificationState == NotificationState.NetworkNotAvailable)
                IsOffline = true;
            else
                IsOffline = false;
        }

        /// <summary>
        /// Returns only the file name for display. If that fails, it falls back to shortening the
        /// full path; a null path stays null.
        /// </summary>
        private string FormatUploadPath(string path)
        {
            // Exceptions from Path.GetFileName are swallowed so that a malformed path still
            // reaches the regex fallback.
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    return Path.GetFileName((path));
                }
            }
            catch(Exception)
            {}

            // Keeps the root and the last segment and elides the middle, e.g.
            // C:\Data\Set\Pics\a.jpg becomes C:\...\a.jpg. Paths with fewer segments, and empty
            // paths, are returned unchanged.
            if (path != null && Regex.IsMatch(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*(\\[^\\]+)$"))
            {
                return Regex.Replace(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*(\\[^\\]+)$", @"$1\...$3");
            }
           return path;
        }

        public bool ShowUploadProgress
        {
            get
            {
                return _showUpload;
            }
            set
            {
                if (_showUpload == value) return;
                _showUpload = value;
                RaisePropertyChanged(() => ShowUploadProgress);
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return _progressPercentage;
            }
            set
            {
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;
                    RaisePropertyChanged(() => ProgressPercentage);
                }
            }
        }

        public string UploadFileName
        {
            get
            {
                return _uploadFile;
            }
            set
            {
                if (_uploadFile != value)
                {
                    _uploadFile = value;
                    RaisePropertyChanged(() => UploadFileName);
                }
            }
        }

        public ICommand ShowUploadCommand
        {
            get
            {
                _showUploadCommand = _showUploadCommand ?? new MvxCommand<string>(ShowUploadStatus);
                return _showUploadCommand;
            }
        }

        public string UploadedCount { get; set; }

        /// <summary>
        /// Shows the panel only while uploading and only when the parameter parses as true
        /// (Boolean.TryParse ignores case). Every other case hides it.
        /// </summary>
        private void ShowUploadStatus(string param)
        {
            if (IsUploading)
            {
                bool show;
                if (Boolean.TryParse(param, out show) && show)
                {
                    ShowUploadProgress = true;
                    return;
                }
            }
            ShowUploadProgress = false;
        }

        public bool IsOffline
        {
            get { return _isOffline; }
            set
            {
                if (_isOffline == value) return;
                _isOffline = value;
                RaisePropertyChanged(() => IsOffline);
                // IsUploading reads this flag in its getter, so bindings to it are notified too.
                RaisePropertyChanged(() => IsUploading);
            }
        }

        public bool ShowCancelAllToolTip
        {
            get
            {
                return _showCancelAllToolTip;
            }
            set
            {
                if (_showCancelAllToolTip == value) return;
                _showCancelAllToolTip = value;
                RaisePropertyChanged(() => ShowCancelAllToolTip);
            }
        }

        public ICommand CancelAllCommand
        {
            get
            {
                _cancelAllCommand = _cancelAllCommand ?? new MvxCommand(CancelAllConfirmation);
                return _cancelAllCommand;
            }
        }

        /// <summary>
        /// ShowDialog returns the answer directly, so executions stay paused for as long as the
        /// dialog is open. The modal on and off messages bracket that call.
        /// </summary>
        private void CancelAllConfirmation()
        {
            //pause existing execution
            _executionManager.Pause();

            //turn on modal
            _messenger.Publish(new SwitchtoModalMessage(this, true));
            // The confirmation view model is resolved from the Mvx container each time the command
            // runs and shown in a 320 by 195 borderless, fixed-size dialog.
            ConfirmCancelViewModel viewModel = Mvx.Resolve<ConfirmCancelViewModel>();
            var r = new UiDialogServiceRequest(viewModel) { Title = "Cancellation", Width = 320, Height = 195, HasBorder = false, CanResize = false };
            var result = _uiDialogService.ShowDialog(r);

            //turn off modal
            _messenger.Publish(new SwitchtoModalMessage(this, false));

            //cancel or restart executions
            if (result != null && result.Value)
            {
                // Only an explicit true cancels; null or false just resumes. After cancelling,
                // Continue lifts the earlier pause before Restart is called.
                _executionManager.Cancel();
                _executionManager.Continue();
                _executionManager.Restart();
            }
            else
                _executionManager.Continue();
        }

        public ICommand ShowCancelToolTipCommand
        {
            get
            {
                _showCancelToolTipCommand = _showCancelToolTipCommand ?? new MvxCommand<string>(ToggleShowCancelToolTip);
                return _showCancelToolTipCommand;
            }
        }

        /// <summary>
        /// Unlike ShowUploadStatus, this compares against the exact string "true", so "True" or
        /// null hides the tooltip.
        /// </summary>
        private void ToggleShowCancelToolTip(string parameterValue)
        {
            if (parameterValue == "true")
                ShowCancelAllToolTip = true;
            else
                ShowCancelAllToolTip = false;
        }

        /// <summary>
        /// MvvmCross messenger subscriptions are weak by default and end when their token is
        /// collected. These fields keep the five subscriptions alive for as long as the view model
        /// lives.
        /// </summary>
        private MvxSubscriptionToken _token;
        private MvxSubscriptionToken _tokenAutoUpload;
        private MvxSubscriptionToken _tokenBackup;
        private MvxSubscriptionToken _tokenNofication;
        private MvxSubscriptionToken _tokenPrepare;
        private IMvxMessenger _messenger;
        private IExecutionManager _executionManager;
        private IUiDialogService _uiDialogService;
        /// <summary>
        /// Raw states from the prepare and auto-upload messages, kept apart from the visible flags
        /// that manual uploading suppresses.
        /// </summary>
        private bool _isPrepaingBackup;        
        private bool _isAutoUploading;
        private bool _isUploading;        
        private bool _showUpload;
        private int _progressPercentage;
        private string _uploadFile;
        private MvxCommand<string> _showUploadCommand;
        private bool _isOffline;
        private bool _showCancelAllToolTip;
        private MvxCommand _cancelAllCommand;
        private MvxCommand<string> _showCancelToolTipCommand;
    }
}
