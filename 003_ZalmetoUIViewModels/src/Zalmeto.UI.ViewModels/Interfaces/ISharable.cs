/*
 * Contract for sharing asynchronously and counting the photos to be shared.
 */
using System.Threading.Tasks;

namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface ISharable
    {
        Task Share();
        int GetForSharePhotosCount(); 
    }
}
