/*
 * Defines photo viewer actions, of which only Upload returns an awaitable task.
 */
namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface ILightBox
    {
        void RotateLeft();
        void RotateRight();
        void Favorite();
        void Download();
        System.Threading.Tasks.Task Upload();
    }
}
