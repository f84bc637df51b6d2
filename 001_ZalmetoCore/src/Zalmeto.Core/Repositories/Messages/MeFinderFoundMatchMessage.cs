/*
 * Carries one matched photo as a string through the messenger, and MatchedPhoto has a public
 * setter.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class MeFinderFoundMatchMessage : MvxMessage
    {
        public string MatchedPhoto { get; set; }

        public MeFinderFoundMatchMessage(object sender, string matchedPhoto)
            : base(sender)
        {
            MatchedPhoto = matchedPhoto;
        }
    }
}
