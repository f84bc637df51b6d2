/*
 * Names the five top-level tabs, from Home to Settings.
 */
namespace Zalmeto.UI.ViewModels
{
    public enum MainTabs { Home, MyZalmeto, Notification, Backup, Settings }
}
