/*
 * Messenger message that reports face-scan progress as a count scanned so far and a total. A
 * whole-number percentage is computed from them on each read.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class MeFinderStepTwoProgressMessage : MvxMessage
    {
        public int NumberOfFacesScannedSoFar { get; private set; }
        public int TotalNumberOfFaces { get; private set; }
        public int PercentComplete
        {
            get
            {
                // A zero total would throw on division, so both zero cases report 0.
                if (NumberOfFacesScannedSoFar == 0 || TotalNumberOfFaces == 0)
                    return 0;
                // Integer division truncates: 5 of 8 faces gives 500/8 = 62. A count above the
                // total yields more than 100.
                return NumberOfFacesScannedSoFar*100/TotalNumberOfFaces;
            }
        }

        public MeFinderStepTwoProgressMessage(object sender, int numberOfFacesScannedSoFar, int totalNumberOfFaces) : base(sender)
        {
            NumberOfFacesScannedSoFar = numberOfFacesScannedSoFar;
            TotalNumberOfFaces = totalNumberOfFaces;
        }
    }
}
