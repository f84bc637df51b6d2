/*
 * Carries a single Share object through the MvvmCross messenger, set once in the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ShareMessage : MvxMessage
    {
      
        public ShareMessage(object sender, Share share)
            : base(sender)
        {
            Share = share;
        }

        public Share Share { get; private set; }
    }
}
