/*
 * App start choices: Manu (0, the default) or AutoStart (1).
 */
namespace Zalmeto.Core.Plugins.Configuration
{
    public enum AppAutoStartType
    {
        Manu,
        AutoStart
    }
}
