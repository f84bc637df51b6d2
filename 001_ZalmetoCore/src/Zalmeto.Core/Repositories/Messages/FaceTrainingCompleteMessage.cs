/*
 * Carries the file path of a face classifier through the messenger. The path is set once in the
 * constructor and stored as given.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class FaceTrainingCompleteMessage : MvxMessage
    {
        public FaceTrainingCompleteMessage(object sender, string faceClassifierFilePath)
            : base(sender)
        {
            FaceClassifierFilePath = faceClassifierFilePath;
        }

        public string FaceClassifierFilePath { get; private set; }
    }
}
