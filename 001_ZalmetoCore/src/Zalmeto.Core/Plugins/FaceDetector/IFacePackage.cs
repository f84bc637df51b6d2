/*
 * Declares adding photos and attached image files to a package, plus an Upload call.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFacePackage
    {
        void AddPhoto(MeFinderPhoto photo);
        void AttachImage(string fullPath, string fileName);
        void Upload();
    }
}
