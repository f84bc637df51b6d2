/*
 * Carries a count of newly found faces and a cluster id through the messenger, both fixed at
 * construction. Neither value is checked, so a zero count or null id passes as given.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class FaceFinderCompletedMessage : MvxMessage
    {



        public FaceFinderCompletedMessage(object sender, int newFacesFound , string clusterId)
            : base(sender)
        {
            NewFacesFound = newFacesFound;
            ClusterId = clusterId;
        }

        public int NewFacesFound { get; private set; }

        public string ClusterId { get; private set; }
    }
}
