/*
 * A contract with one LaunchLogin call that answers with a bool.
 */
namespace Zalmeto.Core.Plugins.Wpf.FacebookService.Shared
{
    public interface IUiService
    {
        bool LaunchLogin();
    }
}
