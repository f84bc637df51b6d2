/*
 * Kinds of notification, numbered from Info (0) to AutoUploadStateChangeNotification (10) in
 * declaration order, with no aliases.
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum NotificationTypeEnum
    {
        Info,
        Error,
        Warning,
        Success,
        New,
        Send,
        Notification,
        Backup,
        ClusterGalleryPage,
        Reminder,
        AutoUploadStateChangeNotification
    }
}
