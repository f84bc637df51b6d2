/*
 * Carries a sequence of selected photo strings and a face file name through the messenger, both
 * fixed at construction. The sequence is stored without being enumerated, so a lazy query runs
 * only when a subscriber reads it.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class StartSecondaryTrainingMessage : MvxMessage
    {
        public IEnumerable<string> SelectedPhotos { get; private set; }

        public string FaceFileName { get; private set; }

        public StartSecondaryTrainingMessage(object sender, IEnumerable<string> selectedPhotos, string faceFileName)
            : base(sender)
        {
            SelectedPhotos = selectedPhotos;
            FaceFileName = faceFileName;
        }
    }
}
