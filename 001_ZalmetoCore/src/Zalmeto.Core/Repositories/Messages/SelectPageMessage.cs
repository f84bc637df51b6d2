/*
 * Carries one AppPage value through the messenger, set only in the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SelectPageMessage : MvxMessage
    {


        public SelectPageMessage(object sender, AppPage page)
            : base(sender)
        {
            Page = page;
        }

        public AppPage Page { get; private set; }
    }
}
