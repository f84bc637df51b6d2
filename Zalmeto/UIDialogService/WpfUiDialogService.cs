/*
 * Implements the dialog service on WPF. Each call that touches windows goes through OnUi, which
 * runs synchronously on the application dispatcher, so a caller on any thread blocks until the UI
 * work is done. Modal dialogs close when their view model raises RequestCloseDialog, and
 * OnDialogDisplayEvent is raised before and after each dialog. Browser-style calls hand their
 * target to the shell. At most one tray popup is tracked in _trayPopup: a new popup replaces it,
 * and closing clears it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.UI.ViewModels.ViewModels;

namespace Zalmeto.Core.Plugins.Wpf.UIDialogService
{
    // Dialog requests become modal windows owned by the main window; the request's view model is the content.
    public class WpfUiDialogService : IUiDialogService
    {
        // The tray popup window, held as object: no WPF type in a field, so the plugin loads where WPF does not run.
        private object _trayPopup;

        /// <summary>
        /// This class shows no balloon itself; ShowTrayBalloon only raises this event on the
        /// caller's thread.
        /// </summary>
        public event TrayBalloonEventHandler OnTrayBalloonEvent;
        /// <summary>
        /// Raised on the UI thread, once with Open before a dialog shows and once with Close after
        /// it. The Open event always carries DialogResult.Cancel.
        /// </summary>
        public event DialogDispalyEventHandler OnDialogDisplayEvent;

        /// <summary>
        /// Read fresh on each use, so it follows whichever window the application currently calls
        /// main.
        /// </summary>
        private static Window MainWindow
        {
            get { return Application.Current.MainWindow; }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the function on the UI thread and waits for it. Called from the
        /// UI thread, it runs at once, so these methods may nest. An exception thrown inside
        /// reaches the caller.
        /// </summary>
        private static T OnUi<T>(Func<T> action)
        {
            return Application.Current.Dispatcher.Invoke(action);
        }

        public bool? ShowDialog(UiDialogServiceRequest request)
        {
            return OnUi(() =>
            {
                var window = new Window
                {
                    Title = request.Title ?? string.Empty,
                    Content = request.Context,
                    WindowStyle = request.HasBorder ? WindowStyle.SingleBorderWindow : WindowStyle.None,
                    ResizeMode = request.CanResize ? ResizeMode.CanResize : ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // A zero or negative size keeps WPF's default for that dimension.
                if (request.Width > 0) window.Width = request.Width;
                if (request.Height > 0) window.Height = request.Height;
                // An owner must be a window that has been shown, so a missing or hidden main
                // window leaves the dialog unowned and centered on the screen.
                if (MainWindow != null && MainWindow.IsVisible) window.Owner = MainWindow;
                else window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // The view model may ask to close from any thread, so the handler marshals to the
                // dialog's dispatcher. Setting DialogResult ends ShowDialog with that value. This
                // only works while the window is shown, hence the IsVisible check.
                EventHandler<DialogResultEventArgs> close = (s, e) => window.Dispatcher.Invoke(() =>
                {
                    if (window.IsVisible) window.DialogResult = e.DialogResult;
                });
                // Subscribed before the dialog shows, so a close request made during the modal
                // loop is seen.
                request.Context.RequestCloseDialog += close;
                RaiseDialogDisplay(DialogAction.Open, DialogResult.Cancel);
                bool? result;
                try
                {
                    result = window.ShowDialog();
                }
                finally
                {
                    // Removed even when ShowDialog throws, so the view model holds no reference to
                    // this window and a later request cannot reach it.
                    request.Context.RequestCloseDialog -= close;
                }
                // Only true counts as Ok; false and null both report Cancel.
                RaiseDialogDisplay(DialogAction.Close, result == true ? DialogResult.Ok : DialogResult.Cancel);
                return result;
            });
        }

        private void RaiseDialogDisplay(DialogAction action, DialogResult result)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call cannot leave it null.
            var handler = OnDialogDisplayEvent;
            if (handler != null) handler(this, new DialogDispalyEventArgs { Action = action, Result = result });
        }

        public bool? ShowMessageBox(string message)
        {
            return OnUi(() =>
            {
                // With no visible main window, the box has no owner.
                var result = MainWindow != null && MainWindow.IsVisible
                    ? MessageBox.Show(MainWindow, message, "Zalmeto", MessageBoxButton.OKCancel)
                    : MessageBox.Show(message, "Zalmeto", MessageBoxButton.OKCancel);
                // True only for OK; Cancel or closing the box gives false, never null.
                return (bool?)(result == MessageBoxResult.OK);
            });
        }

        public bool ShowBrowser(string url)
        {
            return Open(url);
        }

        public void ShowShareImageBox(string url)
        {
            Open(url);
        }

        public void ShowShareLocalImageBox(string file)
        {
            Open(file);
        }

        /// <summary>
        /// Process.Start lets the shell open a URL or file with its default handler. Any failure,
        /// such as a missing handler, returns false rather than throwing.
        /// </summary>
        private static bool Open(string target)
        {
            try
            {
                Process.Start(target);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // WPF on .NET Framework has no folder picker: a file dialog that accepts a made-up name picks its folder.
        public string SelectFileSystemFolder()
        {
            return OnUi(() =>
            {
                var dialog = new OpenFileDialog
                {
                    Title = "Select a folder",
                    FileName = "Select this folder",
                    CheckFileExists = false,
                    CheckPathExists = true,
                    ValidateNames = false
                };
                // Keeps only the folder part of the chosen path. For example, C:\Photos\Select
                // this folder gives C:\Photos. Cancelling gives null.
                return dialog.ShowDialog(MainWindow) == true ? Path.GetDirectoryName(dialog.FileName) : null;
            });
        }

        public void ExitApp(int exitCode = 0)
        {
            OnUi(() =>
            {
                // Application.Shutdown must run on the application's thread, and exitCode becomes
                // the process exit code. The returned true only fits OnUi's Func signature.
                Application.Current.Shutdown(exitCode);
                return true;
            });
        }

        public void ShowAppWindow()
        {
            OnUi(() =>
            {
                // Show undoes a Hide, restoring brings a minimized window back, and Activate
                // brings the window to the front.
                MainWindow.Show();
                if (MainWindow.WindowState == WindowState.Minimized) MainWindow.WindowState = WindowState.Normal;
                return MainWindow.Activate();
            });
        }

        public bool IsAppWindowVisable()
        {
            // Counts as visible only when shown and not minimized; a normal or maximized window
            // still counts when other windows cover it.
            return OnUi(() => MainWindow != null && MainWindow.IsVisible && MainWindow.WindowState != WindowState.Minimized);
        }

        public void ShowTrayBalloon(string message, TrayBalloonType type, int timeout)
        {
            var handler = OnTrayBalloonEvent;
            if (handler != null) handler(this, new TrayBalloonEventArgs { Message = message, Type = type, Timeout = timeout });
        }

        // The tray popup: a small window in the screen's corner hosting a NotificationViewModel, closed when it asks.
        public void ShowTrayPopup(NotificationViewModel notification)
        {
            OnUi(() =>
            {
                // Any popup still open is closed first, so at most one shows at a time.
                CloseTrayPopup();
                // The work area leaves out the taskbar, so the popup sits in the bottom-right
                // corner of the usable screen. For example, a 1920x1040 work area gives Left 1580
                // and Top 870.
                var area = SystemParameters.WorkArea;
                // ShowActivated false keeps focus on the user's current window, and Topmost keeps
                // the popup above other windows.
                var popup = new Window
                {
                    Title = "Zalmeto",
                    Content = notification,
                    Width = 340,
                    Height = 170,
                    WindowStyle = WindowStyle.ToolWindow,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true
                };
                popup.Left = area.Right - popup.Width;
                popup.Top = area.Bottom - popup.Height;
                // The view model may ask to close from any thread, so the close is marshalled to
                // the popup's dispatcher.
                CloseEventHandler close = (s, e) => popup.Dispatcher.Invoke(() => popup.Close());
                // Runs however the popup closes. It clears _trayPopup only while the field still
                // points at this popup, since a newer one may have replaced it. It also unhooks
                // the view model so it no longer holds this window.
                popup.Closed += (s, e) =>
                {
                    if (_trayPopup == popup) _trayPopup = null;
                    notification.OnClose -= close;
                };
                notification.OnClose += close;
                _trayPopup = popup;
                popup.Show();
                return true;
            });
        }

        public void CloseTrayPopup()
        {
            OnUi(() =>
            {
                // The field is cleared before Close, so the Closed handler finds nothing left to
                // clear. The as-cast gives null when no popup is open.
                var popup = _trayPopup as Window;
                _trayPopup = null;
                if (popup != null) popup.Close();
                return true;
            });
        }
    }
}
