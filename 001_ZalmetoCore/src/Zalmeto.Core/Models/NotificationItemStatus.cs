/*
 * No members are declared, so every value, default 0 included, is unnamed.
 */
namespace Zalmeto.Core.Models
{
    public enum NotificationItemStatus
    {
    }
}
