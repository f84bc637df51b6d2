/*
 * Messenger message that carries one Photo, fixed at construction for subscribers to read.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewPhotoMessage : MvxMessage
    {
        public Photo Photo { get; private set; }

        public NewPhotoMessage(object sender, Photo photo) : base(sender)
        {
            Photo = photo;
        }
    }
}
