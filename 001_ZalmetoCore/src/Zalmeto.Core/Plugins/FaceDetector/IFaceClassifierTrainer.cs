/*
 * Declares building a classifier from positive and optional negative image paths, returning a
 * string.
 */
namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFaceClassifierTrainer
    {
        string MakeClassifierFromImages(string filename, string[] positiveImages, string[] negativeImages = null);
    }
}
