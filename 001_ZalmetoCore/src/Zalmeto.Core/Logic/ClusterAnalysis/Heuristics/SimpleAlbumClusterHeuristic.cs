/*
 * Builds one album cluster per folder path from the request's photos, then calls base.Execute. If
 * LocalClusters is already set, it is copied into Clusters and no grouping runs. Otherwise photos
 * sharing a Path join one cluster. A cluster in ExistClusters with that FullPath supplies its Id,
 * and for a photo matching on FullPath, TakenDate and Size, it also supplies that photo's
 * ZalmetoId and Shared. The result fills both Clusters and LocalClusters, so a second run on the
 * same request takes the copy branch.
 */
using System.Collections.Generic;
using System.Linq;
using Zalmeto.Core.Models;
using Zalmeto.Core.Utility.CoR;


namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    public class SimpleAlbumClusterHeuristic : ChainCommand<ClusterAnalysisRequestArgs>
    {
        public SimpleAlbumClusterHeuristic()
        {
            Name = "Simple Album Cluster Heuristic";
        }

        public override void Execute(ClusterAnalysisRequestArgs request)
        {
            if (request.LocalClusters != null)
            {
                // The new list is separate from LocalClusters, so later chain steps that add to
                // Clusters leave LocalClusters unchanged, though the Cluster objects themselves
                // are shared.
                request.Clusters = new List<Cluster>(request.LocalClusters);
            }
            else
            {
                // Keyed by photo.Path with the default case-sensitive string comparison, so photos
                // in one folder path land in one cluster.
                Dictionary<string, Cluster> dicCluster = new Dictionary<string, Cluster>();
                var remoteClusters = request.ExistClusters;
                if (request.Photos != null)
                {
                    Cluster existCluster = null;
                    foreach (var photo in request.Photos)
                    {
                        if (dicCluster.ContainsKey(photo.Path))
                        {
                            // Here the remote match only contributes ZalmetoId and Shared; the
                            // cluster Id was already taken when the first photo with this Path
                            // created the cluster.
                            existCluster = remoteClusters.DefaultIfEmpty(new Cluster()).FirstOrDefault(c => c.FullPath == photo.Path);
                            if (existCluster != null)
                            {
                                var remotePhoto = existCluster.Photos.DefaultIfEmpty(null).FirstOrDefault(p => p.FullPath == photo.FullPath && p.TakenDate == photo.TakenDate && p.Size == photo.Size);
                                if (remotePhoto != null)
                                {
                                    photo.ZalmetoId = remotePhoto.ZalmetoId;
                                    photo.Shared = remotePhoto.Shared;
                                }
                            }
                            dicCluster[photo.Path].AddPhoto(photo);
                        }
                        else
                        {
                            existCluster = remoteClusters.DefaultIfEmpty(new Cluster()).FirstOrDefault(c => c.FullPath == photo.Path);
                            var tempcluster = new Cluster
                            {
                                Title = GetTitleFromPhotoPath(photo.Path),
                                FullPath = photo.Path
                            };
                            if (existCluster != null)
                            {
                                tempcluster.Id = existCluster.Id;
                                var remotePhoto = existCluster.Photos.FirstOrDefault(p => p.FullPath == photo.FullPath && p.TakenDate == photo.TakenDate && p.Size == photo.Size);
                                if (remotePhoto != null)
                                {
                                    photo.ZalmetoId = remotePhoto.ZalmetoId;
                                    photo.Shared = remotePhoto.Shared;
                                }
                            }
                            tempcluster.AddPhoto(photo);
                            // MainImage is the path and name of the photo that created the
                            // cluster, which is the first photo with this Path in Photos order.
                            tempcluster.MainImage = photo.Path + @"\" + photo.Name;
                            dicCluster.Add(photo.Path, tempcluster);
                        }
                    }
                }
                request.Clusters = dicCluster.Values.ToList();
                request.LocalClusters = new List<Cluster>(request.Clusters);
            }
            base.Execute(request);
        }

        /// <summary>
        /// Returns the text after the last backslash, so a Path of Photos\Holiday gives Holiday. A
        /// path with no backslash is returned whole, and one ending in a backslash gives an empty
        /// title.
        /// </summary>
        static string GetTitleFromPhotoPath(string photoPath)
        {
            var titles = photoPath.Split('\\');
            return titles[titles.Length - 1];
        }
    }
}
