/*
 * Carries a notification type, a NotificationState, a text message and a parameter string through
 * the messenger. Params takes a default when the caller leaves it out. Message and Params are
 * fixed after construction, while NotificationType and NotificationState have public setters.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NotificationMessage : MvxMessage
    {
        public NotificationMessage(object sender, NotificationTypeEnum notificationType, NotificationState noficationState, string message, string parameters="")
            : base(sender)
        {
            Message = message;
            NotificationType = notificationType;
            NotificationState = noficationState;
            Params = parameters;
        }

        public string Message { get; private set; }


        public NotificationTypeEnum NotificationType { get; set; }
        public NotificationState NotificationState { get; set; }
        public string Params { get; private set; }
    }
}
