/*
 * Splits large multi-day clusters into one virtual cluster per calendar day and folder path. Only
 * when RefreshLocal is set does Execute select clusters through ClusterNeedBreakUp and hand their
 * photos to BreakUpLargeCluster, which fills the shared _breakUpClusters list. It then rebuilds
 * request.Clusters from the new clusters followed by the clusters that were not split. Ids of
 * matching clusters from ExistClusters are carried over, so a cluster split again on a later run
 * keeps its previous Id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Cirrious.CrossCore;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Utility.CoR;

namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    public class BreakUpLargeClusterHeuristic : ChainCommand<ClusterAnalysisRequestArgs>
    {
        /// <summary>
        /// Inclusive bound: a cluster of 49 photos never qualifies, while one of 50 can.
        /// </summary>
        private const uint PhotoCountClusterNeedBreakUp = 50;

        public BreakUpLargeClusterHeuristic()
        {
            var config = Mvx.Resolve<IConfiguration>();
            var regexList = config.LargeClusterBreakUpNamesRegex;
            // Patterns match case-insensitively, while LargeClusterBreakUpNames is matched by
            // exact, case-sensitive equality with the title.
            _qualifiedFolderNameregexes = regexList.Select(reg =>new Regex(reg,RegexOptions.IgnoreCase)).ToList();
            _qualifiedClusterNames = config.LargeClusterBreakUpNames;
            Name = "Breakup Large Cluster Heuristic";
        }

        public override void Execute(ClusterAnalysisRequestArgs request)
        {
            if (request.RefreshLocal && request.Clusters != null)
            {
                if (request.ExistClusters==null)
                {
                    _existingClusters = new Collection<Cluster>();
                }
                else
                {
                    _existingClusters = request.ExistClusters;
                }
                // Shared by all clusters split in one run, so photos from two split clusters with
                // the same day and path land in one new cluster, titled after whichever was split
                // first.
                _breakUpClusters = new List<Cluster>();
                List<string> clustersToIgnoreOnUnion = new List<string>();
                foreach (var cluster in request.Clusters.Where(ClusterNeedBreakUp))
                {
                    BreakUpLargeCluster(cluster);
                    clustersToIgnoreOnUnion.Add(cluster.Id);
                }
                // Example: splitting A across three days and keeping B yields [A-day1, A-day2,
                // A-day3, B]; the originals that were split are excluded by Id.
                request.Clusters = _breakUpClusters.Union(request.Clusters.Where(c=>!clustersToIgnoreOnUnion.Contains(c.Id))).ToList();
            }

            base.Execute(request);
        }

        private bool ClusterNeedBreakUp(Cluster cluster)
        {
            if (cluster.Count < PhotoCountClusterNeedBreakUp)
            {
                return false;
            }
            if (cluster.StartDate.Date==cluster.EndDate.Date)
            {
                return false;
            }
            return (_qualifiedClusterNames.Any(path => path == cluster.Title) ||
                    _qualifiedFolderNameregexes.Any(reg => reg.IsMatch(cluster.Title)));
        }

        private void BreakUpLargeCluster(Cluster cluster)
        {
            foreach (var photo in cluster.Photos)
            {
                // A photo joins a split cluster when that cluster's StartDate date and FullPath
                // equal the photo's TakenDate date and Path.
                var cl = _breakUpClusters.FirstOrDefault(c => c.StartDate.Date == photo.TakenDate.Date && c.FullPath==photo.Path);
                if (cl != null)
                {
                    cl.AddPhoto(photo);
                }
                else                {
                    var newCluster = new Cluster
                    {
                        Type=ClusterType.LocalVirtual,
                        FullPath = photo.Path,
                        Title = cluster.Title + "-" + photo.TakenDate.ToString("yyyy-MM-dd"),
                    };
                    // The Id is copied from a LocalVirtual cluster with the same day and path, and
                    // it is set before AddPhoto so that the photos receive it as their ClusterId.
                    var existC =
                    _existingClusters.FirstOrDefault(
                        c =>
                            c.StartDate.Date == photo.TakenDate.Date && c.Type == ClusterType.LocalVirtual &&
                            c.FullPath == photo.Path);
                    if (existC != null)
                    {
                        newCluster.Id = existC.Id;
                    }
                    newCluster.AddPhoto(photo);
                    _breakUpClusters.Add(newCluster);
                }
            }

        }

        private readonly ICollection<string> _qualifiedClusterNames;
        private List<Cluster> _breakUpClusters;
        private ICollection<Cluster> _existingClusters;
        private readonly ICollection<Regex> _qualifiedFolderNameregexes;
    }
}
