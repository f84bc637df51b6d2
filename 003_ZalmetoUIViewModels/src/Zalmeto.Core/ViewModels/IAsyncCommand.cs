/*
 * Defines an awaitable command that can be queried for enablement, exposes a bindable ICommand and
 * announces enablement changes.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Zalmeto.Core.ViewModels
{
    public interface IAsyncCommand<in T> : IRaiseCanExecuteChanged
    {
        Task ExecuteAsync(T obj);
        bool CanExecute(object obj);
        ICommand Command { get; }       
    }

    public interface IRaiseCanExecuteChanged
    {
        void RaiseCanExecuteChanged();
    }
}
