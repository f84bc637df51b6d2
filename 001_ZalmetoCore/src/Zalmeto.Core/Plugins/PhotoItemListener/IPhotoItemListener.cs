/*
 * Declares a listener that is handed an IPhotoNotification, which in turn receives
 * PhotoItemUpdateMessage items.
 */
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Core.Plugins.PhotoItemListener
{
    public interface IPhotoItemListener
    {
        void Listen(IPhotoNotification obj);
    }

    public interface IPhotoNotification
    {
        void NotifyPhotoOperation(PhotoItemUpdateMessage item);
    }
}
