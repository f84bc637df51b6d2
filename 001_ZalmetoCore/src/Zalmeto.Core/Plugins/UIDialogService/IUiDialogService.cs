/*
 * Declares the UI-facing service: dialogs and message boxes that return a nullable bool, browser
 * and share boxes, folder picking, app exit, window and tray control. Two events report tray
 * balloons and dialog display.
 */
using System;

namespace Zalmeto.Core.Plugins.UIDialogService
{
    public enum DialogResult { Ok, Cancel, No }
    /// <summary>
    /// Show is an alias of Open and both equal 0, so a check for Show also matches Open.
    /// </summary>
    public enum DialogAction { Open, Close, Show = Open }
    public enum TrayBalloonType { Trade, View, NewContact }

    public delegate void TrayBalloonEventHandler(object sender, TrayBalloonEventArgs args);

    public delegate void DialogDispalyEventHandler(object sender, DialogDispalyEventArgs args);

    public interface IUiDialogService
    {
        event TrayBalloonEventHandler OnTrayBalloonEvent;
        event DialogDispalyEventHandler OnDialogDisplayEvent;
        /// <summary>
        /// The nullable bool allows a third result besides true and false, so callers must handle
        /// null.
        /// </summary>
        System.Nullable<Boolean> ShowDialog(UiDialogServiceRequest request);
        System.Nullable<Boolean> ShowMessageBox(string message);
        bool ShowBrowser(string url);
        void ShowShareImageBox(string url);
        void ShowShareLocalImageBox(string file);
        string SelectFileSystemFolder();
        void ExitApp(int exitCode = 0);
        void ShowAppWindow();
        bool IsAppWindowVisable();
        void ShowTrayBalloon(String message, TrayBalloonType type, Int32 timeout);
        void CloseTrayPopup();
    }

    public interface IDialogResultNotify
    {
        event EventHandler<DialogResultEventArgs> RequestCloseDialog;
    }    
}
