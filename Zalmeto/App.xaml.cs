using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.Wpf.UIDialogService;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels;
using Zalmeto.UI.ViewModels.ViewModels;
using NotificationType = Zalmeto.UI.ViewModels.ViewModels.NotificationType;

namespace Zalmeto
{
    public partial class App : Application
    {
        private MvxSubscriptionToken _friendRequestToken;
        private MvxSubscriptionToken _notificationToken;
        private int _friendRequests;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The messenger posts main-thread deliveries to the context current when Setup creates it.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher));
            var window = new Window { Title = "Zalmeto", Width = 1100, Height = 760 };
            // The Windows Run key that Settings writes starts the program with /StartMinimized.
            if (e.Args.Contains("/StartMinimized"))
                window.WindowState = WindowState.Minimized;
            window.Show();
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(OnWindowMessage);

            new Setup().Initialize();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new WpfPresenter(window));
            _friendRequestToken = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<NewFriendRequestMessage>(OnNewFriendRequest, MvxReference.Strong);
            _notificationToken = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<NotificationReceivedMessage>(OnNotificationReceived, MvxReference.Strong);
            Mvx.Resolve<IMvxAppStart>().Start();
        }

        // The user's close (title bar, Alt+F4, taskbar) asks first: Stop closes the window and ends the program, Resume
        // keeps it open. The program's own Shutdown (sign-out, update) closes the window without asking.
        private IntPtr OnWindowMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SYSCOMMAND = 0x0112, SC_CLOSE = 0xF060;
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_CLOSE)
                handled = Mvx.Resolve<IUiDialogService>().ShowDialog(new UiDialogServiceRequest(new ConfirmCloseAppViewModel())
                {
                    Title = "", Width = 360, Height = 160, HasBorder = false, CanResize = false
                }) != true;
            return IntPtr.Zero;
        }

        // New friend requests while the program is in the background open the tray popup (unless notifications are off).
        private void OnNewFriendRequest(NewFriendRequestMessage message)
        {
            var more = message.Count > _friendRequests;
            _friendRequests = message.Count;
            if (more)
                ShowTrayPopup(new NotificationViewModel { Type = NotificationType.NewFriend, Count = message.Count });
        }

        // So do the server's notifications of a new trade, a friend to trade with and an accepted invitation.
        private void OnNotificationReceived(NotificationReceivedMessage message)
        {
            foreach (var notification in message.NewNotifications)
            {
                switch (notification.Type)
                {
                    case "new_trade":
                        var trade = (tradeNotificationData)notification.Data;
                        ShowTrayPopup(new NotificationViewModel { Type = NotificationType.Trade, Contact = new Contact { Name = trade.fullname, Email = trade.email } });
                        break;
                    case "recommendation":
                        var match = (RecommandationNotificationData)notification.Data;
                        ShowTrayPopup(new NotificationViewModel { Type = NotificationType.Match, Contact = new Contact { Name = match.matchFullname } });
                        break;
                    case "invite_accepted":
                        var friend = (FriendRequestNotificationData)notification.Data;
                        ShowTrayPopup(new NotificationViewModel { Type = NotificationType.Contact, Contact = new Contact { Name = friend.fullname, Email = friend.email } });
                        break;
                }
            }
        }

        private void ShowTrayPopup(NotificationViewModel popup)
        {
            var show = string.Equals(Mvx.Resolve<IConfiguration>().NotificationShowType, NotificationShowType.Show.ToString(), StringComparison.OrdinalIgnoreCase);
            var dialogs = Mvx.Resolve<IUiDialogService>() as WpfUiDialogService;
            if (show && dialogs != null && !MainWindow.IsActive)
                dialogs.ShowTrayPopup(popup);
        }
    }
}
