/*
 * Carries the input and output of one run of the cluster-analysis chain. Every command receives
 * the same instance, reads its fields and replaces them in place, so each command sees whatever
 * earlier commands left. Clusters is the working list that heuristics append to, split and
 * reorder. RefreshLocal gates the large-cluster split, and ExistClusters supplies the clusters
 * whose Ids that split reuses.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    public sealed class ClusterAnalysisRequestArgs
    {
        public List<Cluster> ServerAlbums
        {
            get { return _serverAlbums; }
            set { _serverAlbums = value; }
        }

        public List<Photo> Photos
        {
            get { return _photos; }
            set { _photos = value; }
        }

        public List<Cluster> Clusters
        {
            get { return _clusters; }
            set { _clusters = value; }
        }

        public List<Cluster> LocalClusters
        {
            get { return _localClusters; }
            set { _localClusters = value; }
        }

        public ICollection<Cluster> ExistClusters
        {
            get { return _existClusters; }
            set { _existClusters = value; }
        }

        public bool RefreshLocal
        {
            get { return _refreshLocal; }
            set { _refreshLocal = value; }
        }

        private List<Cluster> _serverAlbums;
        private List<Photo> _photos;
        private List<Cluster> _clusters;
        private List<Cluster> _localClusters;
        private ICollection<Cluster> _existClusters;
        private bool _refreshLocal;
    }
}
