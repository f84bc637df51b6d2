/*
 * Messenger message that reports scan progress as processed and total photo counts. A whole-number
 * percentage is derived from these counts on each read.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class FaceScannerProgress : MvxMessage
    {
        public int NumberProcessed { get; private set; }
        public int TotalNumberOfPhotos { get; private set; }
        public int PercentComplete
        {
            get
            {
                // A zero total would divide by zero, so both zero cases return 0 early.
                if (NumberProcessed == 0 || TotalNumberOfPhotos == 0)
                    return 0;
                // Multiplying before dividing keeps precision, but the result is still truncated:
                // 7 of 9 gives 700/9 = 77.
                return NumberProcessed*100/TotalNumberOfPhotos;
            }
        }

        public FaceScannerProgress(object sender, int numberProcessed, int totalPhotos) : base(sender)
        {
            NumberProcessed = numberProcessed;
            TotalNumberOfPhotos = totalPhotos;
        }
    }
}
