/*
 * Declares reset, training, prediction and saving for a recognizer; Predict gives a double and
 * PredictBool gives a bool, each from an image path or an image object.
 */
namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFaceRecognizer
    {
        void Reset();
        void ResetAndTrain(string filename = null);
        void TrainFromFile(string filename = null);
        void Train(object[] bitmaps, int[] labels);
        bool IsTrained();
        double Predict(object bitmap);
        /// <summary>
        /// A string argument binds to this overload rather than Predict(object), because string is
        /// the more specific type.
        /// </summary>
        double Predict(string imageFile);
        bool PredictBool(string imageFile);
        bool PredictBool(object bitmap);
        void Save(string filename = null);
    }
}
