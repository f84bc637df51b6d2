/*
 * Has no named members; any value, including the default 0, is unnamed.
 */
namespace Zalmeto.Core.Models
{
    public enum NotificationAction
    {
    }
}
