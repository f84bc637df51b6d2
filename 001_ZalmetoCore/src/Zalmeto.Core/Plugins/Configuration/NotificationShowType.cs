/*
 * Notification display choice: Show is 0 and the default, Disable is 1.
 */
namespace Zalmeto.Core.Plugins.Configuration
{
    public enum NotificationShowType
    {
        Show,
        Disable
    }
}
