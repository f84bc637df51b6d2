/*
 * Declares push setup, register and unregister calls, a notification handler and a read-only
 * PushEnabled flag.
 */
namespace Zalmeto.Core.Plugins.PushService
{
    public interface IPushService
    {
        bool PushEnabled { get; }
        void InitialSetup();
        void RegisterForPush();
        void UnRegisterFromPush();
        void HandlePushNotification();
    }
}
