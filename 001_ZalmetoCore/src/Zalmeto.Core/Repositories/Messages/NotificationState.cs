namespace Zalmeto.Core.Repositories.Messages
{
    public enum NotificationState
    {
        None,
        NetworkOn,
        NetworkOff
    }
}
