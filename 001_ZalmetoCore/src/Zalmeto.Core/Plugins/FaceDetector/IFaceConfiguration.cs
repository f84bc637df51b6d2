/*
 * Declares read-only id, file name and file path strings for a classifier.
 */
namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFaceConfiguration
    {
        string ClassifierId { get;  }
        string ClassifierFileName{ get; }
        string ClassifierFilePath { get; }
    }
}
