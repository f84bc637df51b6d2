/*
 * Notification states; Normal equals None (0) and NetworkNotAvailable equals NetworkOff (2), so
 * each pair is one value.
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum NotificationState
    {
        None,
        NetworkOn,
        NetworkOff,
        Info,
        InfoKey,
        Error,
        Success,
        Start,
        Out,
        Empty,
        Normal = None,
        NetworkNotAvailable = NetworkOff
    }
}
