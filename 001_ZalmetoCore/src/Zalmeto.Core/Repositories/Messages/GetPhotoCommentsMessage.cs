/*
 * Carries a collection of PhotoComment objects through the messenger. The collection is set once
 * in the constructor and passed on as given.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetPhotoCommentsMessage : MvxMessage
    {

        public GetPhotoCommentsMessage(object sender, ICollection<PhotoComment> comments)
            : base(sender)
        {
            Comments = comments;
        }

        public ICollection<PhotoComment> Comments { get; private set; }
    }
}
