/*
 * Opens the login window modally and returns its dialog result, treating a null result as false.
 */
using Zalmeto.Core.Plugins.Wpf.FacebookService.Shared;

namespace Zalmeto.Core.Plugins.Wpf.FacebookService
{
    public class WpfService : IUiService
    {
        public bool LaunchLogin()
        {
            var uiWindow = new LoginWindow();
            return uiWindow.ShowDialog() ?? false;
        }
    }
}
