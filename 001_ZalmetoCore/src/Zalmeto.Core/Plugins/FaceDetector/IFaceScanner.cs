/*
 * Declares a photo scan for faces that returns an int.
 */
namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFaceScanner
    {
        int ScanPhotosForFaces();
    }
}
