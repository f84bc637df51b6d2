namespace Zalmeto.Core.Repositories.Messages
{
    public enum NotificationTypeEnum
    {
        Info,
        Error,
        Warning,
        Success,
    }
}
