/*
 * Notification kinds, numbered from Trade (0) to NewFriend (4) in order.
 */
namespace Zalmeto.Core.Models
{
    public enum NotificationType
    {
        Trade,
        View,
        Match,
        Contact,
        NewFriend
    }
}
