/*
 * Names IAsyncCommand<object> as a plain IAsyncCommand and adds no members.
 */
namespace Zalmeto.Core.ViewModels
{
    public interface IAsyncCommand : IAsyncCommand<object>
    {
    }
}
