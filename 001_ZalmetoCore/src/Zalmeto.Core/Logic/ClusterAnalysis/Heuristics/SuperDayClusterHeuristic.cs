/*
 * When RefreshLocal is set, groups the request's photos by the calendar day of TakenDate into
 * SuperDay clusters, appends them to the existing Clusters list and calls base.Execute; otherwise
 * it does nothing and base.Execute is not called.
 */
using System;
using System.Collections.Generic;
using Zalmeto.Core.Models;
using Zalmeto.Core.Utility.CoR;

namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    public class SuperDayClusterHeuristic : ChainCommand<ClusterAnalysisRequestArgs>
    {
        public SuperDayClusterHeuristic()
        {
            Name = "Super Day Cluster Heuristic";
        }
        public override void Execute(ClusterAnalysisRequestArgs request)
        {
            if (request.RefreshLocal)
            {
                // Keys use TakenDate.Date, so two photos taken at different times on the same day
                // share one cluster titled with that day in yyyy-MM-dd form.
                Dictionary<DateTime, Cluster> dicCluster = new Dictionary<DateTime, Cluster>();

                foreach (var photo in request.Photos)
                {
                    var date = photo.TakenDate.Date;
                    if (dicCluster.ContainsKey(date))
                        dicCluster[date].AddPhoto(photo);
                    else
                    {
                        var tempcluster = new Cluster
                        {
                            Title = date.ToString("yyyy-MM-dd"),
                            Type = ClusterType.SuperDay
                        };
                        tempcluster.AddPhoto(photo);
                        tempcluster.MainImage = photo.Path + "\\" + photo.Name;
                        dicCluster.Add(date, tempcluster);
                    }
                }
                // Clusters must already be a list, such as the one an earlier step builds, and
                // these day clusters are added after its entries.
                request.Clusters.AddRange(dicCluster.Values);
                base.Execute(request);
            }
        }
    }
}
