using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.FacebookService;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.LocalFileSystemMonitor;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.PhotoItemListener;
using Zalmeto.Core.Plugins.PhotoScanner;
using Zalmeto.Core.Plugins.PhotoUtilities;
using Zalmeto.Core.Plugins.ThumbnailCache;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.UpdateManager;
using Zalmeto.Core.Plugins.Wpf.FacebookService.Shared;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Utility.Cryptography;
using Zalmeto.UI.ViewModels;

namespace Zalmeto.Tests
{
    // Starts the program through its own Setup and App, with only the WPF presenter and dialog service replaced.
    [Collection("LocalDB")]
    public class StartTests : IDisposable
    {
        private readonly ZalmetoServer.Server _server = new ZalmetoServer.Server(ZalmetoServer.Server.FindFreePort());
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "zalmeto-start-" + Guid.NewGuid().ToString("N"));
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly Presenter _presenter = new Presenter();

        public StartTests()
        {
            _server.Start();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
            new TestConfiguration(_appData, _server.ZalmetoUrl, _server.ZeusUrl);
            new TestSetup().Initialize();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(_presenter);
            Mvx.Resolve<IMvxAppStart>().Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
        }

        private class TestSetup : Setup
        {
            protected override void InitializePlugins(MvxPluginManager pluginManager)
            {
                base.InitializePlugins(pluginManager);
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

        private class Presenter : IMvxViewDispatcher
        {
            public readonly List<Type> Shown = new List<Type>();

            public bool ShowViewModel(MvxViewModelRequest request)
            {
                lock (Shown)
                    Shown.Add(request.ViewModelType);
                return true;
            }
        }

        private class Dialogs : IUiDialogService
        {
            public event TrayBalloonEventHandler OnTrayBalloonEvent;
            public event DialogDispalyEventHandler OnDialogDisplayEvent;
            public bool? ShowDialog(UiDialogServiceRequest request) { return true; }
            public bool? ShowMessageBox(string message) { return true; }
            public bool ShowBrowser(string url) { return true; }
            public void ShowShareImageBox(string url) { }
            public void ShowShareLocalImageBox(string file) { }
            public string SelectFileSystemFolder() { return null; }
            public void ExitApp(int exitCode = 0) { }
            public void ShowAppWindow() { }
            public bool IsAppWindowVisable() { return true; }
            public void ShowTrayBalloon(string message, TrayBalloonType type, int timeout) { }
            public void CloseTrayPopup() { }
        }

        // Where WPF does not run, the view models that hold WPF types (or such view models) do not load.
        private static bool NeedsWpf(Exception e)
        {
            for (; e != null; e = e.InnerException)
                if (e is TypeLoadException || e is FileNotFoundException && e.Message.Contains("Presentation"))
                    return true;
            return false;
        }

        [Fact]
        public void TheStartShowsTheSplashAndEveryServiceAndViewModelResolves()
        {

            Assert.Equal(new[] { typeof(SplashViewModel) }, _presenter.Shown);

            var services = new[]
            {
                typeof(ILogger), typeof(IConfiguration), typeof(ILocalDB), typeof(ICryptUtility), typeof(IPhotoUtilities),
                typeof(IAWSService), typeof(IZalmetoService), typeof(IAnalyticsService), typeof(IGaAnalyticsService),
                typeof(IUiDialogService), typeof(IUpdateManager), typeof(IExecutionManager), typeof(IThumbnailCache),
                typeof(ILocalFileSystemMonitor), typeof(IPhotoScanner), typeof(IImportContactService), typeof(IUiService),
                typeof(IFacebookService), typeof(IAuthenticateRepository), typeof(IPhotoRepository), typeof(IUploadRepository),
                typeof(INotificationRepository), typeof(ITradeRepository), typeof(IContactRepository), typeof(IPhotoItemListener)
            };
            foreach (var service in services)
                Assert.NotNull(Mvx.Resolve(service));
            Assert.Same(Mvx.Resolve<IAnalyticsService>(), Mvx.Resolve<IGaAnalyticsService>());
            var queue = ((PhotoItemListener)Mvx.Resolve<IPhotoItemListener>()).Collection;
            Assert.Same(queue, Mvx.Resolve<IPhotoRepository>().UpdateItemCollection);
            Assert.Same(queue, Mvx.Resolve<IUploadRepository>().UpdateItemCollection);

            Type[] types;
            try
            {
                types = typeof(SplashViewModel).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var resolved = 0;
            foreach (var viewModel in types.Where(t => t.IsSubclassOf(typeof(MvxViewModel)) && !t.IsAbstract))
            {
                try
                {
                    Assert.IsAssignableFrom(viewModel, Mvx.Resolve(viewModel));
                    resolved++;
                }
                catch (Exception e) when (NeedsWpf(e))
                {
                }
            }
            Assert.True(resolved > 20, resolved + " view models resolved");
        }
    }
}
