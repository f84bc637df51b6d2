/*
 * Drives the startup screen: when the view fires LoadedCommand, it ensures desktop and start-menu
 * shortcuts exist, checks for an update, and then signs in with a saved token. The update step can
 * end startup: if the update dialog is not confirmed, no connection is made and Show stays true.
 * Connect clears Show and then moves to the main view or the sign-in view, depending on whether
 * the token login counts as successful.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.UpdateManager;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using System.Runtime.InteropServices;
using System.IO;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.UI.ViewModels
{
	public class SplashViewModel : MvxViewModel
    {
        private readonly IZalmetoService _zalmetoService;
        private readonly ILocalDB _localDb;
        private readonly IUpdateManager _update;
        private readonly IUiDialogService _dialogService;
        private readonly IMvxMessenger _messenger;
        private IConfiguration _configuration;

        public SplashViewModel(IZalmetoService zalmeto, ILocalDB db, IUpdateManager update, IUiDialogService dialog, IMvxMessenger messenger, IConfiguration configuration)
        {
            _zalmetoService = zalmeto;
            _localDb = db;
            _update = update;
            _dialogService = dialog;
            _messenger = messenger;
            _configuration = configuration;

            Show = true;
        }

        /// <summary>
        /// Returns null when no credential of type LoginType.Zalmeto is stored, and Connect then
        /// goes straight to the sign-in view.
        /// </summary>
        private string GetPrevSigninToken()
        {
            var credential = _localDb.FetchCredentialByType(LoginType.Zalmeto);
            return credential != null ? credential.Token : null;
        }

        private MvxCommand _loadedCommand;
        private bool _show = true;

        public ICommand LoadedCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                _loadedCommand = _loadedCommand ?? new MvxCommand(Onloaded);
                return _loadedCommand;
            }
        }

        /// <summary>
        /// Creates the shortcut only in the current-user folder, and only when neither the
        /// current-user nor the all-users folder already contains a file with that name.
        /// </summary>
        private void CreateShortcut(string currentUserFolder, string allUsersFolder, string shortcutName)
        {
            Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            IWshRuntimeLibrary.IWshShell wsh = (IWshRuntimeLibrary.IWshShell)Activator.CreateInstance(t);
            var shortcutPath_CurrentUser = currentUserFolder + @"\" + shortcutName;
            var shortcutPath_AllUsers = allUsersFolder + @"\" + shortcutName;

            if ((!System.IO.File.Exists(shortcutPath_CurrentUser)) && (!System.IO.File.Exists(shortcutPath_AllUsers)))
            {
                // The start-menu paths end in a subfolder that may not exist yet, so it is created
                // before the shortcut is saved there.
                if (!Directory.Exists(currentUserFolder))
                    Directory.CreateDirectory(currentUserFolder);

                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath_CurrentUser);
                shortcut.Description = "";
                shortcut.TargetPath = AppDomain.CurrentDomain.BaseDirectory + @"\Zalmeto.exe";
                shortcut.Save();
            }
        }

        private void CreateShortcutForPhotoFinder()
        {
            // SpecialFolders.Item takes its key as a ref object, so the folder names are held in
            // object locals.
            object currentUserDesktop = "Desktop";
            object allUsersDesktop = "AllUsersDesktop";
            object currentUserStartMenu = "Programs";
            object allUsersStartMenu = "AllUsersPrograms";
            Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            IWshRuntimeLibrary.IWshShell wsh = (IWshRuntimeLibrary.IWshShell)Activator.CreateInstance(t);
            var CurrentUserDesktopPath = (string)wsh.SpecialFolders.Item(ref currentUserDesktop);
            var AllUsersDesktopPath = (string)wsh.SpecialFolders.Item(ref allUsersDesktop);
            var CurrentUserStartMenuPath = ((string)wsh.SpecialFolders.Item(ref currentUserStartMenu)) + @"\Clickfree\Zalmeto";
            var AllUsersStartMenuPath = ((string)wsh.SpecialFolders.Item(ref allUsersStartMenu)) + @"\Clickfree\Zalmeto";
            //Create Desktop shortcuts
            CreateShortcut(CurrentUserDesktopPath, AllUsersDesktopPath, @"Zalmeto.lnk");
            //Create Startup menu shortcuts
            CreateShortcut(CurrentUserStartMenuPath, AllUsersStartMenuPath, @"Zalmeto.lnk");

        }

        private async void Onloaded()
        {
            // The order matters: shortcuts are made first, and Connect runs only when CheckUpdate
            // returns true.
            CreateShortcutForPhotoFinder();
            bool isSucess = await CheckUpdate();
            if (isSucess)
            {
                await Connect();
            }
        }

        private async Task<bool> CheckUpdate()
        {
            UpdateInfo info;
             // The update check runs on a thread-pool thread through Task.Run, so it does not
             // block the calling thread.
             info = await Task.Run(() =>_update.CheckUpdate());
            // A null UpdateInfo means there is nothing to offer, so startup goes on without
            // showing the dialog.
            return info == null || ShowUpdateNotifyWindow(info); 
        }


        private bool ShowUpdateNotifyWindow(UpdateInfo info)
        {
            var vm = Mvx.Resolve<NewVersionNotifyViewModel>();
            vm.UpdateInfo = info;
            var req = new UiDialogServiceRequest(vm)
            {
                HasBorder = false,
                CanResize = false,
                Title = "Zalmeto Photo Finder",
                Width = 530,
                Height = 260,
            };
            var result = _dialogService.ShowDialog(req);

            // ShowDialog returns a nullable bool; GetValueOrDefault treats null as false, so a
            // dialog closed without a result stops startup.
            if (result.GetValueOrDefault())
            {
                // A confirmed dialog publishes the message with false and returns true; otherwise
                // the message carries true and false is returned.
                _messenger.Publish<LaterUpdateMessage>(new LaterUpdateMessage(this, false));
                return true;
            }
            else
            {
                _messenger.Publish<LaterUpdateMessage>(new LaterUpdateMessage(this, true));
                return false;
            }
        }

        private async Task Connect()
        {
            var token = GetPrevSigninToken();
            bool login = false;
            if (!string.IsNullOrEmpty(token))
            {
                var result = await System.Threading.Tasks.Task.Factory.StartNew(() =>
                _zalmetoService.LoginWithToken(token, "PC"));
                // An entry also counts as logged in when the login failed but the server cannot be
                // reached. For example, Succeed false with CanConnectServer false still opens
                // MainViewModel, while Succeed false with a reachable server opens
                // AuthenticateViewModel.
                if (result.Succeed || !_zalmetoService.CanConnectServer)
                {
                    login = true;
                    // The configuration flags are changed only after a real login success, not for
                    // the unreachable-server case.
                    if (result.Succeed)
                    {
                        _configuration.UsedTokenLoginSuccess = true;
                        _configuration.ShowFirstTimeSetupDialog = false;
                    }
                }
            }

            // Show is cleared before navigating, on both branches.
            Show = false;
            if (login)
            {
                _zalmetoService.AcceptAll();
                ShowViewModel<MainViewModel>();
            }
            else
            {
                ShowViewModel<AuthenticateViewModel>();
            }
        }

        public bool Show
        {
            get { return _show; }
            // The change notification is raised only when the value actually changes.
            private set { if (value != _show) { _show = value; RaisePropertyChanged(() => Show); } }
        }
    }
}
