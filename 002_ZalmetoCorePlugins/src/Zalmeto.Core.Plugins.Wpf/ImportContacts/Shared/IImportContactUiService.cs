/*
 * A contract whose LaunchLogin takes a URL and a redirect URL and returns a Response.
 */
namespace Zalmeto.Core.Plugins.Wpf.ImportContacts.Shared
{
    public interface IImportContactUiService
    {
        Response LaunchLogin(string url, string redirectUrl);
    }
}
