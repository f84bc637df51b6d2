/*
 * Drives a tray notification popup. Type and Count choose the title, message, image key and action
 * caption. For every type except NewFriend, ContactName supplies the name that the message
 * fragments follow. The action and settings commands publish a SwitchTabMessage, bring up the main
 * window through the dialog service and close the popup through OnClose.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories.Messages;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels.ViewModels
{
    public class NotificationViewModel : MvxViewModel
    {
        /// <summary>
        /// Raised with null event arguments whenever the popup should close.
        /// </summary>
        public event CloseEventHandler OnClose;
        private readonly IUiDialogService _uiService;
        private readonly IMvxMessenger _messenger;

        public NotificationViewModel()
        {
            _uiService = Mvx.Resolve<IUiDialogService>();
            _messenger = Mvx.Resolve<IMvxMessenger>();
            // With the flag false, a Match notification uses the single-partner wording.
            isMulMatch = false;
        }

        private MvxCommand _closeNotificationCommand;
        private MvxCommand _notificationCommand;
        private MvxCommand _changeSettingsCommand;

        /// <summary>
        /// Contact can only be set from outside and is read by ContactName and the View action. It
        /// must therefore be set for every type except NewFriend before either is used.
        /// </summary>
        public Contact Contact { private get; set; }

        public string Title
        {
            get
            {
                // A Count of 1 gives "New Friend Request!", while any other count, zero included,
                // gives "New Friend Requests!". Types not listed, such as Contact, fall through to
                // "New Connection!".
                if (Type == NotificationType.NewFriend)
                    return "New Friend Request" + (Count == 1 ? "!" : "s!");
                else if (Type == NotificationType.View || Type == NotificationType.Match)
                    return "New Photos!";
                else if (Type == NotificationType.Trade)
                    return "New Trade!";
                else
                    return "New Connection!";
            }
        }

        public bool isMulMatch { get; set; }

        public int Count { get; set; }

        public string Message
        {
            get
            {
                // With Count 3 this reads "You have 3 Friend Requests!". The other fragments start
                // with a space or comma because they continue after a name.
                if (Type == NotificationType.NewFriend)
                    return string.Format("You have {0} Friend Request{1}!", Count, (Count == 1 ? "" : "s"));
                else if (Type == NotificationType.View)
                    return " shared photos with you. View them now.";
                else if (Type == NotificationType.Trade)
                    return " has sent photos to you. View them and send yours now.";
                else if (Type == NotificationType.Match)
                {
                    if (isMulMatch)
                    {
                        return ", you and others have photos to trade.";
                    }
                    else
                    {
                        return " and you have photos to trade.";
                    }
                }

                else
                    return " and you are now connected. Share some photos now.";
            }
        }

        public NotificationType Type { get; set; }

        public ICommand CloseNotificationCommand
        {
            get
            {
                _closeNotificationCommand = _closeNotificationCommand ?? new MvxCommand(CloseTrayPopup);
                return _closeNotificationCommand;
            }
        }

        public string ThumbNail { get; set; }

        public string PhotoPath
        {
            get
            {
                // Only View and Trade return the real thumbnail path; every other type returns a
                // fixed key.
                if (Type == NotificationType.View || Type == NotificationType.Trade)
                {
                    return ThumbNail;
                }
                else if (Type == NotificationType.Match)
                {
                    return "Exchange";
                }

                else if (Type == NotificationType.NewFriend)
                {
                    return Count == 1 ? "DefaultThumbnail_Friend" : "DefaultThumbnail_Friends";
                }

                else
                    return "Exchange";
            }
        }

        public ICommand NotificationCommand
        {
            get
            {
                _notificationCommand = _notificationCommand ?? new MvxCommand(NotificationAction);
                return _notificationCommand;
            }
        }

        public string ContactName
        {
            get
            {
                // For NewFriend the name is empty and Contact is never read, so it may be null.
                if (NotificationType.NewFriend == Type)
                    return string.Empty;

                return Contact.Name;
            }
        }

        public string ActionTitle
        {
            get
            {
                // Contact and any other unlisted type fall through to "Share".
                if (Type == NotificationType.NewFriend)
                    return "View Now";
                else if (Type == NotificationType.View)
                    return "View";
                else if (NotificationType.Match == Type || NotificationType.Trade == Type)
                    return "Trade";

                return "Share";
            }
        }

        private void CloseTrayPopup()
        {
            // Nothing is raised when no handler is attached, so closing is then a no-op.
            if (OnClose != null)
                OnClose(this, null);
        }

        private void NotificationAction()
        {
            // Each branch publishes a tab switch with two numbers defined by the receiver, then
            // shows the app window and closes the popup. View also asks for the contact's people
            // cluster by email. Any other type does nothing and leaves the popup open.
            if (Type == NotificationType.View)
            {
                _messenger.Publish(new SwitchTabMessage(this, 1, 1));
                _messenger.Publish(new OpenPeopleClusterMessage(this, Contact.Email));

                _uiService.ShowAppWindow();
                CloseTrayPopup();
            }
            else if (NotificationType.Match == Type || NotificationType.Trade == Type)
            {
                _messenger.Publish(new SwitchTabMessage(this, 2, 1));

                _uiService.ShowAppWindow();
                CloseTrayPopup();
            }
            else if (Type == NotificationType.Contact || Type == NotificationType.NewFriend)
            {
                _messenger.Publish(new SwitchTabMessage(this, 2, 0));

                _uiService.ShowAppWindow();
                CloseTrayPopup();
            }
        }

        public ICommand ChangeSettingsCommand
        {
            get
            {
                _changeSettingsCommand = _changeSettingsCommand ?? new MvxCommand(ChangeSettings);
                return _changeSettingsCommand;
            }
        }

        private void ChangeSettings()
        {
            // Settings follows the same publish, show and close order, always with the arguments 4
            // and 0.
            _messenger.Publish(new SwitchTabMessage(this, 4, 0));

            _uiService.ShowAppWindow();
            CloseTrayPopup();
        }
    }
}
