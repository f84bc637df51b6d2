/*
 * Defines the data passed around the dialog plugin: a boolean dialog result, a request holding a
 * title, message, size, window options and the context to notify, display events pairing an action
 * with a result, and tray balloon details. The plugin's loader is also defined here; it resolves
 * the MvvmCross plugin manager and has it load the platform adaptation.
 */
using System;
using Cirrious.CrossCore.Plugins;

namespace Zalmeto.Core.Plugins.UIDialogService
{
    public class DialogResultEventArgs : EventArgs
    {
        public DialogResultEventArgs(bool dialogResult)
        {
            this.DialogResult = dialogResult;
        }

        public bool DialogResult { get; private set; }
    }

    public class UiDialogServiceRequest
    {
        public UiDialogServiceRequest(IDialogResultNotify context)
        {
            Context = context;
            // New requests default to a bordered, resizable window, while Width and Height stay
            // zero until set.
            HasBorder = true;
            CanResize = true;
        }

        public IDialogResultNotify Context { get; private set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool HasBorder { get; set; }

        public bool CanResize { get; set; }
    }

    public class DialogDispalyEventArgs : EventArgs
    {
        public DialogAction Action { get; set; }

        public DialogResult Result { get; set; }
    }

    public class TrayBalloonEventArgs : EventArgs
    {
        public int Timeout;
        public TrayBalloonType Type;
        public string Message;
    }


    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Cirrious.CrossCore.Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
