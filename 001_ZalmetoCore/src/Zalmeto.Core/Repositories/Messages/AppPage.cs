/*
 * Names app pages; Null is 0, the default value of an unset AppPage.
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum AppPage
    {
        Null,
        Settings
    }
}
