/*
 * An interface with no members, so implementers owe callers nothing.
 */
namespace Zalmeto.Core.Logic.ClusterAnalysis
{
    public interface IClusterAnalysisManager
    {
    }
}
