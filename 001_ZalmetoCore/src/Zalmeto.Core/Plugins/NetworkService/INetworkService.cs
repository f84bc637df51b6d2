/*
 * Declares two bool checks: whether the network is reachable and whether Wi-Fi is on.
 */
namespace Zalmeto.Core.Plugins.NetworkService
{
    public interface INetworkService
    {
        bool IsNetworkReachable();
        bool IsWifiOn();
    }
}
