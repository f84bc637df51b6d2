/*
 * Carries one image object from a sender through the messenger. Bitmap is a public field typed
 * object, so any platform image fits.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ImageCapturedFromCamera : MvxMessage
    {
        public object Bitmap;

        public ImageCapturedFromCamera(object sender, object bitmap)
            : base(sender)
        {
            Bitmap = bitmap;
        }
    }
}
