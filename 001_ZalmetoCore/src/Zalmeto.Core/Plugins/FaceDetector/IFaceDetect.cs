/*
 * Declares face detection that returns rectangles, either from an already loaded image object or
 * from a file path.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFaceDetect
    {
        IEnumerable<Rectangle> MultiFaceDetect(object image);
        IEnumerable<Rectangle> MultiFaceDetectFromFile(string imagePath);
    }
}
