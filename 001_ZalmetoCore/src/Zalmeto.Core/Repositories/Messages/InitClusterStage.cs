/*
 * Cluster setup stages; RetrivePhotoPath equals Scan (0), and ClusterPhotoDone and Step2Completed
 * both equal Finish (2).
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum InitClusterStage
    {
        Scan,
        Analyze,
        Finish,
        RetrivePhotoPath = Scan,
        ClusterPhotoDone = Finish,
        Step2Completed = Finish
    }
}
