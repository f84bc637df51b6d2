/*
 * Appends the server albums to the working Clusters list before passing the request on; Clusters
 * must already be non-null whenever ServerAlbums is set, since AddRange is called on it.
 */
using Zalmeto.Core.Models;
using Zalmeto.Core.Utility.CoR;

namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    internal class ServerAlbumClusterHeuristic : ChainCommand<ClusterAnalysisRequestArgs>
    {
        public ServerAlbumClusterHeuristic()
        {
            Name = "Server Album Cluster Heuristic";
        }

        public override void Execute(ClusterAnalysisRequestArgs request)
        {
            if (request.ServerAlbums != null)
            {
                request.Clusters.AddRange(request.ServerAlbums);
            }
            base.Execute(request);
        }
    }
}
