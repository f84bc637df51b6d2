/*
 * Declares an update check that returns UpdateInfo, an immediate check, and a call that starts
 * polling.
 */
namespace Zalmeto.Core.Plugins.UpdateManager
{
    public enum UpdateType { Critical, Minor }

    public interface IUpdateManager
    {
        UpdateInfo CheckUpdate();
        void StartPolling();
        void CheckUpdateNow();
    }

}
