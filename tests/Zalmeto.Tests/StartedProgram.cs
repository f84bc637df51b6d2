using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Views;
using Xunit;
using Zalmeto.Core.Plugins.UIDialogService;

namespace Zalmeto.Tests
{
    // The program started through its own Setup and App against a server stand-in, in a temporary app-data folder,
    // with only the WPF presenter and dialog service replaced by ones that record what they are asked.
    internal class StartedProgram : IDisposable
    {
        public readonly ZalmetoServer.Server Server;
        public readonly string AppData = Path.Combine(Path.GetTempPath(), "zalmeto-program-" + Guid.NewGuid().ToString("N"));
        public readonly Presenter Shown = new Presenter();
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        // latestVersion: the version the server offers as an update (none by default).
        public StartedProgram(string latestVersion = null)
        {
            Server = new ZalmetoServer.Server(ZalmetoServer.Server.FindFreePort(), latestVersion);
            Server.Start();
            // Set before the configuration and Setup run, so the program's settings land in
            // AppData; Dispose puts back the earlier value, which may be null.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            // Built only for what it writes into AppData; the object itself is not kept.
            new TestConfiguration(AppData, Server.ZalmetoUrl, Server.ZeusUrl);
            new TestSetup().Initialize();
            // Registered after Initialize, so it replaces the presenter Setup registers, and
            // before Start, so the first view model shown is already recorded.
            Mvx.RegisterSingleton<IMvxViewDispatcher>(Shown);
            Mvx.Resolve<IMvxAppStart>().Start();
        }

        // Runs the action and returns the first message of that type (and matching the filter) published after it,
        // waiting 60 s at most.
        public static TMessage Published<TMessage>(Action action, Func<TMessage, bool> filter = null) where TMessage : MvxMessage
        {
            TMessage received = null;
            using (var done = new ManualResetEventSlim())
            using (Mvx.Resolve<IMvxMessenger>().Subscribe<TMessage>(m =>
            {
                // Only the first matching message is kept, so later ones cannot overwrite it after
                // done is set.
                if (received != null || (filter != null && !filter(m)))
                    return;
                received = m;
                done.Set();
            }, MvxReference.Strong))
            {
                // Runs only after subscribing, so a message published synchronously inside the
                // action is not missed.
                action();
                Assert.True(done.Wait(60000), typeof(TMessage).Name + " did not come");
            }
            return received;
        }

        // For results no message announces: waits 20 s at most.
        public static void Until(Func<bool> condition, string failure = "the condition never held")
        {
            Assert.True(SpinWait.SpinUntil(condition, 20000), failure);
        }

        public Dialogs Dialogs
        {
            // The cast holds only while the instance registered by DialogPlugin is the one
            // resolved.
            get { return (Dialogs)Mvx.Resolve<IUiDialogService>(); }
        }

        public void Dispose()
        {
            Server.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
        }

        private class TestSetup : Setup
        {
            protected override void InitializePlugins(MvxPluginManager pluginManager)
            {
                base.InitializePlugins(pluginManager);
                // Maps the dialog service's plugin loader to DialogPlugin, so loading it registers
                // Dialogs instead of the WPF service.
                pluginManager.AddPlatformPlugin<Zalmeto.Core.Plugins.UIDialogService.PluginLoader, DialogPlugin>();
            }
        }

        public class DialogPlugin : IMvxPlugin
        {
            public void Load()
            {
                Mvx.RegisterSingleton<IUiDialogService>(new Dialogs());
            }
        }
    }

    internal class Presenter : List<Type>, IMvxViewDispatcher
    {
        public bool ShowViewModel(MvxViewModelRequest request)
        {
            // Locked because view models may be shown from more than one thread, and List is not
            // thread-safe.
            lock (this)
                Add(request.ViewModelType);
            return true;
        }
    }

    // Dialogs answer yes; the browser and the dialogs shown are recorded.
    internal class Dialogs : IUiDialogService
    {
        public readonly List<string> Browsed = new List<string>();
        public readonly List<object> Shown = new List<object>();
        public event TrayBalloonEventHandler OnTrayBalloonEvent;
        public event DialogDispalyEventHandler OnDialogDisplayEvent;
        /// <summary>
        /// Virtual so a test can give another answer; true stands for yes.
        /// </summary>
        public virtual bool? ShowDialog(UiDialogServiceRequest request) { Shown.Add(request.Context); return true; }
        public bool? ShowMessageBox(string message) { return true; }
        public bool ShowBrowser(string url) { Browsed.Add(url); return true; }
        public void ShowShareImageBox(string url) { }
        public void ShowShareLocalImageBox(string file) { }
        public string Folder;
        /// <summary>
        /// Returns null until a test sets Folder.
        /// </summary>
        public string SelectFileSystemFolder() { return Folder; }
        public void ExitApp(int exitCode = 0) { }
        public void ShowAppWindow() { }
        public bool IsAppWindowVisable() { return true; }
        public void ShowTrayBalloon(string message, TrayBalloonType type, int timeout) { }
        public void CloseTrayPopup() { }
    }
}
