/*
 * Carries a collection of matched photo strings through the messenger and logs a debug line with
 * its size when constructed. Because the constructor reads matchedPhotos.Count and resolves
 * ILogger from the Mvx container, it needs a non-null collection and a registered logger.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Repositories.Messages
{
    public class MeFinderScanFinishedMessage : MvxMessage
    {
        private ICollection<string> _matchedPhotos;

        public ICollection<string> MatchedPhotos
        {
            get
            {
                return _matchedPhotos;
            }
            set
            {
                _matchedPhotos = value;
            }
        }

        public MeFinderScanFinishedMessage(object sender, ICollection<string> matchedPhotos)
            : base(sender)
        {
            Mvx.Resolve<ILogger>().Debug("MeFinderScanFinished , found : " + matchedPhotos.Count + " matches");
            _matchedPhotos = matchedPhotos;
        }
    }
}
