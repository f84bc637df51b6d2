/*
 * Names two action kinds: Trade (value 0) and Backup (value 1).
 */
namespace Zalmeto.Core.Plugins.ActionManager
{
    public enum ActionType
    {
        Trade,
        Backup
    }
}
