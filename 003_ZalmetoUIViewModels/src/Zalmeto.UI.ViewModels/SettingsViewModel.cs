/*
 * Backs a settings screen: property getters read stored preferences from the configuration or the
 * Zalmeto service and setters write them straight back, each applied change publishing a
 * "SettingsSuccess" notification through the messenger. Commands add, remove or restore photo
 * search folders, and every folder edit goes through SavePhotoPathSettings, which persists the
 * list and restarts backup and photo scanning. ResetSettings refills the plain fields and the
 * folder list from configuration; OnLoaded and Reset call it and then raise change notifications
 * for every property. Save writes the fields that are only kept in memory, such as
 * EmailNotification, back to configuration.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Input;
using System.Windows;

using Cirrious.CrossCore;
using Microsoft.Win32;
using System.ComponentModel;

namespace Zalmeto.UI.ViewModels
{
    public class SettingsViewModel : MvxViewModel
    {
        private readonly IConfiguration _config;
        private readonly IUiDialogService _dialogService;
        private readonly IPhotoRepository _photoRepository;
        private readonly IUploadRepository _uploadRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IZalmetoService _zalmetoService;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Drive list captured once in the constructor; IsRemovableFolder matches selected folders
        /// against it.
        /// </summary>
        private DriveInfo[] _allDrives;
        private bool _oldOptin;

        public SettingsViewModel(IConfiguration config, IUiDialogService dialog, IPhotoRepository photo, IUploadRepository upload, IAnalyticsService analysts, IZalmetoService zalmetoService, IMvxMessenger messenger)
        {
            _config = config;
            _dialogService = dialog;
            _photoRepository = photo;
            _uploadRepository = upload;
            _analyticsService = analysts;
            _zalmetoService = zalmetoService;
            // Drives attached after this point are not in the snapshot, so folders on them fall
            // through to the removable case.
            _allDrives = DriveInfo.GetDrives();
            _messenger = messenger;
            // The header is built here, so HeaderViewModel is set as soon as construction
            // finishes.
            InitializeHeader();
        }

        public void InitializeHeader()
        {
            // A header instance comes from the Mvx container and gets this view model as its
            // Session.
            HeaderViewModel = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            HeaderViewModel.Session = this;
            HeaderViewModel.HeaderTitle = "SettingsStr";

            HeaderViewModel.ShowDisableViewBtn = false;
            HeaderViewModel.ShowDisableBackupBtn = false;
            HeaderViewModel.ShowDisableShareBtn = false;
            // Raised once after the header's fields are set, so bindings refresh together.
            HeaderViewModel.RaiseAllPropertiesChanged();
        }

        private MyZalmetoHeaderViewModel _headerViewModel;
        public MyZalmetoHeaderViewModel HeaderViewModel
        {
            get { return _headerViewModel; }
            private set { _headerViewModel = value; }
        }

        /// <summary>
        /// Reloads every field-backed setting from configuration. The setters of AppID, AppVersion
        /// and EmailNotification raise no change events, so callers must raise them afterwards.
        /// </summary>
        private void ResetSettings()
        {
            AppID = _config.AppId;
            AppVersion = GetFileVersionInfo();
            EmailNotification = _config.EmailNotification;
            // A new collection replaces the old one; this also drops any in-memory folder edits
            // that were never saved.
            PhotoFolders = new ObservableCollection<FolderItem>();
            ErrorMsgExStorageVisibility = Visibility.Collapsed;
            ErrorMsgUnaccessVisibility = Visibility.Collapsed;
            EmailAddress = _zalmetoService.CurrentUser().Email;

            foreach (var path in _config.PhotoSearchPaths)
            {
                PhotoFolders.Add(new FolderItem { Path = path, Selected = false });
            }
        }

        /// <summary>
        /// Reads the file version of Zalmeto.exe in the directory of the executing assembly. If
        /// that file is absent, it returns the version stored in configuration instead.
        /// </summary>
        private string GetFileVersionInfo()
        {
            var targetDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var fileName = Path.Combine(targetDir, "Zalmeto.exe");
            if (File.Exists(fileName))
            {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
                return myFileVersionInfo.FileVersion;
            }
            else return _config.AppVer;
        }

        public string DisplayName
        {
            get { return "Settings"; }
        }

        public AutoUploadType AutoUploadType
        {
            // The stored string is parsed case-insensitively, so "automatically" and
            // "Automatically" give the same value.
            get { return (AutoUploadType)Enum.Parse(typeof(AutoUploadType), _config.AutoUploadType, true); }
            set
            {
                // Becomes true only for Automatically; Prompt and Disable both send false to the
                // service.
                var autoBck = false;

                // Choosing the current value does nothing, so no analytics, service call or
                // message is sent.
                if (value == AutoUploadType) return;
                if (value == AutoUploadType.Automatically)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Settings/Upload/change-to-start-automatically[Event]");
                    autoBck = true;
                }
                else if (value == AutoUploadType.Prompt)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Settings/Upload/change-to-prompt[Event]");
                }
                else if (value == AutoUploadType.Disable)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/Upload/change-to-disable[Event]");
                }
                _config.AutoUploadType = value.ToString();

                _zalmetoService.UpdateAutoBackupStatus(autoBck);
                // The message's flag carries the same automatic/not-automatic choice that the
                // service received.
                _messenger.Publish<AutoUpdateConfigChangedMessage>(new AutoUpdateConfigChangedMessage(this, value == AutoUploadType.Automatically));
                ShowToast();
            }
        }

        public AppAutoStartType AppAutoStartType
        {
            get 
            {
                // When the stored value is AutoStart, the getter also rewrites the Run registry
                // entry, so even a read needs registry write access.
                var appAutoStartType = (AppAutoStartType)Enum.Parse(typeof(AppAutoStartType), _config.AppAutoStartType, true);
                if (appAutoStartType == AppAutoStartType.AutoStart)
                {
                    var path = System.AppDomain.CurrentDomain.BaseDirectory;
                    var appPath = path + "Zalmeto.exe";
                    SetStartup(true, "Zalmeto", appPath);
                }
                return appAutoStartType;
            }
            set
            {
                if (value == AppAutoStartType) return;
                _config.AppAutoStartType = value.ToString();

                var enable = false;
                var path = System.AppDomain.CurrentDomain.BaseDirectory;
                // The executable path is the application base directory plus "Zalmeto.exe";
                // BaseDirectory normally ends in a separator, so plain concatenation is used.
                var appPath = path + "Zalmeto.exe";
                if (value == AppAutoStartType.AutoStart)
                {
                    enable = true;
                }
                else
                {
                    enable = false;
                }
                SetStartup(enable, "Zalmeto", appPath);
                ShowToast();
            }
        }

        public NotificationShowType NotificationShowType
        {
            get { return (NotificationShowType)Enum.Parse(typeof(NotificationShowType), _config.NotificationShowType, true); }
            set
            {
                if (NotificationShowType == value) return;

                // Disable is applied only after the warning dialog confirms it. Any other value is
                // stored without a prompt.
                if (value == NotificationShowType.Disable && !ComfirmedDisableNotification())
                {
                    // Nothing was stored, so this event makes the bound control read the old value
                    // back and undo the user's selection.
                    RaisePropertyChanged(new PropertyChangedEventArgs("NotificationShowType"));
                    return;
                }

                _config.NotificationShowType = value.ToString();
                
                ShowToast();
            }
        }

        public UploadRateType UploadRateType
        {
            get { return (UploadRateType)Enum.Parse(typeof(UploadRateType), _config.UploadRateType, true); }
            set
            {
                if (UploadRateType != value)
                {
                    _config.UploadRateType = value.ToString();
                    RaisePropertyChanged(new PropertyChangedEventArgs("UploadRateType"));
                    // EnableUpdateRateLimit is derived from UploadRateType, so it must be
                    // announced along with it.
                    RaisePropertyChanged(new PropertyChangedEventArgs("EnableUpdateRateLimit"));//refresh update rate limit value

                    ShowToast();
                }
            }
        }

        public string UploadRateLimit
        {
            get { return _config.UploadRateLimit; }
            set
            {
                // The limit is stored as a string and compared as text, so "100" and "0100" count
                // as different values.
                if (UploadRateLimit != value)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/UploadRateLimit/change[Event]");
                    _config.UploadRateLimit = value;
                    ShowToast();
                }
            }
        }

        private string _AppID;
        public string AppID
        {
            get { return _AppID; }
            set { _AppID = value; }
        }

        private string _AppVersion;
        public string AppVersion
        {
            get { return _AppVersion; }
            set { _AppVersion = value; }
        }

        public bool IsOptin
        {
            get
            {
                return _zalmetoService.IsOptIn();
            }
            set
            {
                // Each real change goes to the service at once; setting the value it already has
                // makes no call.
                if (value != IsOptin)
                {
                    _zalmetoService.UpdateOptIn(value);
                    ShowToast();
                }
            }
        }

        private bool _EmailNotification;
        public bool EmailNotification
        {
            get { return _EmailNotification; }
            set { _EmailNotification = value; }
        }

        private string _EmailAddress;
        public string EmailAddress
        {
            get { return _EmailAddress; }
            private set { _EmailAddress = value; }
        }

        /// <summary>
        /// True only for LimittedTo, where a numeric limit applies.
        /// </summary>
        public bool EnableUpdateRateLimit
        {
            get { return UploadRateType == UploadRateType.LimittedTo; }
        }

        private ObservableCollection<FolderItem> _photoFolders;
        public ObservableCollection<FolderItem> PhotoFolders
        {
            // The folder list is created on first read, so it is never null before ResetSettings
            // runs.
            get { return _photoFolders ?? (_photoFolders = new ObservableCollection<FolderItem>()); }
            private set { _photoFolders = value; }
        }
        
        private Visibility _ErrorMsgExStorageVisibility;
        public Visibility ErrorMsgExStorageVisibility
        {
            get { return _ErrorMsgExStorageVisibility; }
            set
            {
                _ErrorMsgExStorageVisibility = value;
                RaisePropertyChanged(new PropertyChangedEventArgs("ErrorMsgExStorageVisibility"));
            }
        }
        
        private Visibility _ErrorMsgUnaccessVisibility;
        public Visibility ErrorMsgUnaccessVisibility
        {
            get { return _ErrorMsgUnaccessVisibility; }
            set
            {
                _ErrorMsgUnaccessVisibility = value;
                RaisePropertyChanged(new PropertyChangedEventArgs("ErrorMsgUnaccessVisibility"));
            }
        }

        private MvxCommand _resetCommand;
        public ICommand ResetCommand
        {
            get
            {
                _resetCommand = _resetCommand ?? new MvxCommand(Reset);
                return _resetCommand;
            }
        }

        /// <summary>
        /// Reloads the stored settings without changing them, then publishes "SettingsResetDefault"
        /// instead of the usual success message.
        /// </summary>
        private void Reset()
        {
            ResetSettings();
            RaiseAllPropertiesChanged();

            var newMsg = new NotificationMessage(this, NotificationTypeEnum.Notification, NotificationState.Normal, "SettingsResetDefault");
            _messenger.Publish(newMsg);
        }

        private MvxCommand _addFolderCommand;

        public ICommand AddFolderCommand
        {
            get
            {
                _addFolderCommand = _addFolderCommand ?? new MvxCommand(AddFolder);
                return _addFolderCommand;
            }
        }

        /// <summary>
        /// Rejects an empty or cancelled selection first, then a folder whose access rules fail,
        /// then one on a non-fixed drive. Only a folder that passes all three checks is added.
        /// </summary>
        private void AddFolder()
        {
            _analyticsService.FirePageAction("Add-Folder/Initiate[Event]");
            var folder = _dialogService.SelectFileSystemFolder();
            if (string.IsNullOrEmpty(folder)) return;

            if (IsAccessableFolder(folder)) ErrorMsgUnaccessVisibility = Visibility.Collapsed;
            else
            {
                // The two error messages are mutually exclusive, so the other one is hidden
                // whenever one is shown.
                ErrorMsgExStorageVisibility = Visibility.Collapsed;
                ErrorMsgUnaccessVisibility = Visibility.Visible;
                _analyticsService.FirePageAction("Add-Folder/Error/Network-Folder-Not-Permitted[Event]");
                return;
            }

            if (IsRemovableFolder(folder))
            {
                ErrorMsgExStorageVisibility = Visibility.Visible;
                ErrorMsgUnaccessVisibility = Visibility.Collapsed;
                _analyticsService.FirePageAction("Add-Folder/Error/Removable-Folder-Not-Permitted[Event]");
            }
            else
            {
                ErrorMsgExStorageVisibility = Visibility.Collapsed;

                // Paths are compared case-insensitively. "C:\Photos" is skipped when "c:\photos"
                // is listed, but Success is still reported.
                if (PhotoFolders.All(f => string.Compare(f.Path, folder, StringComparison.OrdinalIgnoreCase) != 0))
                {
                    PhotoFolders.Add(new FolderItem { Path = folder, Selected = false });
                    SavePhotoPathSettings();
                }
                _analyticsService.FirePageAction("Add-Folder/Success[Event]");
            }
        }

        /// <summary>
        /// Returns false when the ACL cannot be read, for example on a path that is gone or not
        /// permitted. It also returns false when any explicit or inherited rule denies access.
        /// Otherwise it returns true only if at least one Allow rule exists, so an empty rule set
        /// gives false.
        /// </summary>
        private bool IsAccessableFolder(string folder)
        {
            AuthorizationRuleCollection collection;
            try
            {
                collection = Directory.GetAccessControl(folder).GetAccessRules(true, true, typeof(NTAccount));
            }
            catch (Exception)
            {
                return false;
            }
            var rules = collection.Cast<FileSystemAccessRule>();
            // Materialises the rules once, because the check below enumerates them twice.
            var fileSystemAccessRules = rules as FileSystemAccessRule[] ?? rules.ToArray();

            if (fileSystemAccessRules.Any(rule => rule.AccessControlType == AccessControlType.Deny) || fileSystemAccessRules.All(rule => rule.AccessControlType != AccessControlType.Allow))
                return false;

            return true;
        }

        /// <summary>
        /// The first drive whose root name starts the path decides the result. For example,
        /// "D:\Pics" on a Removable D: gives true, and on a Fixed D: gives false. A path that
        /// starts with no listed drive root, such as a UNC share, also gives true.
        /// </summary>
        private bool IsRemovableFolder(string folder)
        {
            foreach (var drive in _allDrives)
            {
                if (folder.StartsWith(drive.Name))
                {
                    if (drive.DriveType.Equals(DriveType.Fixed)) return false;
                    else return true;
                }
            }
            return true;
        }

        private MvxCommand<FolderItem> _removeFolderCommand;

        public ICommand RemoveFolderCommand
        {
            get
            {
                _removeFolderCommand = _removeFolderCommand ?? new MvxCommand<FolderItem>(RemoveFolder);
                return _removeFolderCommand;
            }
        }

        /// <summary>
        /// Removing the last folder leaves the list empty, and SavePhotoPathSettings then restores
        /// the stored folders.
        /// </summary>
        private void RemoveFolder(FolderItem itemToRemove)
        {
            PhotoFolders.Remove(itemToRemove);
            SavePhotoPathSettings();
            _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Settings/Delete-Folder/Success[Event]");
        }

        private MvxCommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                _saveCommand = _saveCommand ?? new MvxCommand(Save);
                return _saveCommand;
            }
        }

        private void SaveOptin()
        {
            // _oldOptin is updated only after the service reports success, so a failed update is
            // retried on the next Save.
            if (_oldOptin == IsOptin) return;
            var result = _zalmetoService.UpdateOptIn(IsOptin);
            if (result) _oldOptin = IsOptin;
        }

        private void Save()
        {
            SaveOptin();

            if (AutoUploadType != (AutoUploadType)Enum.Parse(AutoUploadType.GetType(), _config.AutoUploadType, true))
            {
                if (AutoUploadType == AutoUploadType.Automatically)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Settings/Upload/change-to-start-automatically[Event]");
                }
                else if (AutoUploadType == AutoUploadType.Prompt)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Settings/Upload/change-to-prompt[Event]");
                }
                else if (AutoUploadType == AutoUploadType.Disable)
                {
                    _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/Upload/change-to-disable[Event]");
                }
                _config.AutoUploadType = AutoUploadType.ToString();
                _messenger.Publish<AutoUpdateConfigChangedMessage>(new AutoUpdateConfigChangedMessage(this, AutoUploadType == AutoUploadType.Automatically));
            }

            if (AppAutoStartType != (AppAutoStartType)Enum.Parse(AppAutoStartType.GetType(), _config.AppAutoStartType, true))
            {
                _config.AppAutoStartType = AppAutoStartType.ToString();
                var enable = false;
                var path = System.AppDomain.CurrentDomain.BaseDirectory;
                var appPath = path + "Zalmeto.exe";
                if (AppAutoStartType == AppAutoStartType.AutoStart)
                {
                    enable = true;
                }
                else
                {
                    enable = false;
                }
                SetStartup(enable, "Zalmeto", appPath);
            }

            if (NotificationShowType != (NotificationShowType)Enum.Parse(NotificationShowType.GetType(), _config.NotificationShowType, true))
            {
                _config.NotificationShowType = NotificationShowType.ToString();
            }

            if (UploadRateType != (UploadRateType)Enum.Parse(UploadRateType.GetType(), _config.UploadRateType, true))
            {
                if (UploadRateType == UploadRateType.LimittedAutomatically)
                {
                    _analyticsService.FirePageAction("Upload-Rate/change-to-limit-automatically[Event]");
                }
                else if (UploadRateType == UploadRateType.LimittedTo)
                {
                    _analyticsService.FirePageAction("Upload-Rate/change-to-limit-to-value[Event]");
                }
                else if (UploadRateType == UploadRateType.Dont)
                {
                    _analyticsService.FirePageAction("Upload-Rate/Dont-Rate[Event]");
                }
                _config.UploadRateType = UploadRateType.ToString();
            }

            if (UploadRateLimit != _config.UploadRateLimit)
            {
                _analyticsService.SendPageviewAnalyticsRequest("[Desktop-PC]/Set-Up/UploadRateLimit/change[Event]");
                _config.UploadRateLimit = UploadRateLimit;
            }

            // EmailNotification is kept only in memory until this point, so changing it counts
            // only once Save has run.
            if (EmailNotification != _config.EmailNotification)
            {
                _analyticsService.SendPageviewAnalyticsRequest(EmailNotification
                    ? "[Desktop-PC]/Set-Up/Email/change-to-Enable[Event]"
                    : "[Desktop-PC]/Set-Up/Email/change-to-disable[Event]");
                _config.EmailNotification = EmailNotification;
            }
            // The success notification is published after all the checks, even when nothing
            // changed.
            var newMsg = new NotificationMessage(this, NotificationTypeEnum.Notification, NotificationState.Normal, "SettingsSuccess");
            _messenger.Publish(newMsg);
        }

        private void ShowToast()
        {
           var newMsg = new NotificationMessage(this, NotificationTypeEnum.Notification, NotificationState.Normal, "SettingsSuccess");
           _messenger.Publish(newMsg);
        }

        /// <summary>
        /// Compares the on-screen folders with the stored ones, ignoring case, and returns early
        /// when the sets match. A path removed from the stored list means clusters are reset and
        /// backup is cancelled; otherwise the folders are rescanned. For example, with stored [A,
        /// B] and shown [A], the counts differ and B is missing. [A] is then saved, auto backup
        /// restarts, clusters are reset and backup is cancelled.
        /// </summary>
        private void SavePhotoPathSettings()
        {
            var existPath = _config.PhotoSearchPaths;
            // A differing count alone marks a change; the loop below catches added paths when the
            // counts are equal.
            var foldersChanged = PhotoFolders.Count != existPath.Count;
            var folders = new Collection<string>();
            var folderRemoved = false;
            foreach (var folder in existPath)
            {
                if (PhotoFolders.Where(p => string.Compare(p.Path, folder, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault() == null)
                {
                    folderRemoved = true;
                    break;
                }
            }
            foreach (var folder in PhotoFolders)
            {
                if (!foldersChanged && existPath.All(p => string.Compare(p, folder.Path, StringComparison.OrdinalIgnoreCase) != 0)) foldersChanged = true;
                folders.Add(folder.Path);
            }
            if (!foldersChanged) return;

            // An empty list is never saved. The stored paths are re-added to the now-empty
            // collection, which restores what the user removed.
            if (folders.Count == 0)
            {
                _dialogService.ShowMessageBox("You must have at least one folder selected to continue!");
                foreach (var path in existPath)
                {
                    PhotoFolders.Add(new FolderItem { Path = path, Selected = false });
                }
                return;
            }

            _config.PhotoSearchPaths = folders;
            // Auto backup is restarted before the removal or rescan step runs.
            _uploadRepository.RestartAutoBackup();
            if (folderRemoved)
            {
                _photoRepository.ResetClusters();
                _uploadRepository.CancelBackup();
            }
            else _photoRepository.Rescan();
            ShowToast();
        }

        /// <summary>
        /// Edits the current user's Windows Run key. Enabling writes the quoted executable path
        /// with a /StartMinimized argument under appName. Disabling deletes that value only if it
        /// exists.
        /// </summary>
        private void SetStartup(bool enable, string appName, string path)
        {
            using (var rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                if (enable) rk.SetValue(appName, "\"" + path + "\" /StartMinimized");
                else { if (rk.GetValue(appName) != null) rk.DeleteValue(appName); }
            }
        }

        private MvxCommand _defaultSettingCommand;

        public ICommand DefaultSettingCommand
        {
            get
            {
                _defaultSettingCommand = _defaultSettingCommand ?? new MvxCommand(DefaultSetting);
                return _defaultSettingCommand;
            }
        }

        /// <summary>
        /// If the configured defaults are the same set as the stored paths, SavePhotoPathSettings
        /// returns without saving. If the defaults are empty but stored paths exist, the empty-list
        /// rule restores the stored paths.
        /// </summary>
        private void DefaultSetting()
        {
            PhotoFolders.Clear();
            foreach (var path in _config.DefaultPhotoSearchPaths)
            {
                PhotoFolders.Add(new FolderItem { Path = path, Selected = false });
            }
            SavePhotoPathSettings();
        }

        private MvxCommand _onLoadedCommand;
        public ICommand OnLoadedCommand
        {
            get
            {
                _onLoadedCommand = _onLoadedCommand ?? new MvxCommand(OnLoaded);
                return _onLoadedCommand;
            }
        }

        /// <summary>
        /// Runs when the view loads, so every opening shows the stored settings again and discards
        /// unsaved in-memory edits.
        /// </summary>
        private void OnLoaded()
        {
            ResetSettings();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Publishes a modal-on message, shows a 320 by 205 borderless, non-resizable warning
        /// dialog, then publishes modal-off. It returns true only if the dialog's CloseType is
        /// Disable afterwards.
        /// </summary>
        private bool ComfirmedDisableNotification()
        {
            var message = new SwitchtoModalMessage(this, true);
            _messenger.Publish(message);
            const int width = 320;
            const int height = 205;
            var localDialog = Mvx.Resolve<DisableNotificationWarningViewModel>();
            var dialogRequest = new UiDialogServiceRequest(localDialog) {HasBorder = false, CanResize = false, Title = "", Width = width, Height = height};
            var responce = _dialogService.ShowDialog(dialogRequest);
            var newMessage = new SwitchtoModalMessage(this, false);
            _messenger.Publish(newMessage);
            return localDialog.CloseType == DisableNotificationWarningViewModel.EnCloseType.Disable;
        }
    }
}
