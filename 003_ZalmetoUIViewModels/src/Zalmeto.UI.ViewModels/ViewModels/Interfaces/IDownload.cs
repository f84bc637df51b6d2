/*
 * Contract for a view model that can start downloads.
 */
namespace Zalmeto.UI.ViewModels.ViewModels.Interfaces
{
    public interface IDownload
    {
        void Downloads();
    }
}
