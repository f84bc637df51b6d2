/*
 * Declares a two-pass search: the first pass yields a PredictionsCluster and the second a Cluster.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.FaceDetector
{
    public interface IFaceFinder
    {
        PredictionsCluster FindMyFacesFirstPass();
        Cluster FindMyFacesSecondPass();
    }
}
