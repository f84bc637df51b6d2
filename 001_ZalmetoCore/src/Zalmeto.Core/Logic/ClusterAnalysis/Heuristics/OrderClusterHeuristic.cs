/*
 * Reorders the working clusters by a score that adds size and age, each scaled to 0..1 across the
 * current list; the highest score comes first, and ties keep their input order.
 */
using System.Collections.Generic;
using System.Linq;
using Zalmeto.Core.Models;
using Zalmeto.Core.Utility.CoR;

namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    public class OrderClusterHeuristic : ChainCommand<ClusterAnalysisRequestArgs>
    {
        public OrderClusterHeuristic()
        {
            Name = "Order Cluster Heuristic";
        }
        
        public override void Execute(ClusterAnalysisRequestArgs request)
        {
            var clusters = request.Clusters;
            // With fewer than two clusters the list is left as it is, and the request is not
            // passed on to later commands.
            if (clusters == null) return;
            if (clusters.Count <= 1) return;
            var highCount = clusters.Max(x => x.Count);
            var lowCount = clusters.Min(x => x.Count);
            var highDate = clusters.Max(x=>x.MeanDate);
            var lowDate = clusters.Min(x => x.MeanDate);
            var result = new List<Cluster>();
            result.AddRange(clusters.OrderByDescending(
                x => GetWeight(x, highCount, lowCount, highDate, lowDate)));
            request.Clusters = result;
            base.Execute(request);
        }

        /// <summary>
        /// Example: counts from 10 to 50 give a 30-photo cluster 0.5; mean dates spanning 10 days,
        /// with this one 2 days before the newest, give 0.2, for a total of 0.7. A zero range drops
        /// that term.
        /// </summary>
        protected double GetWeight(Cluster cluster, int highCount, int lowCount, System.DateTime highDate, System.DateTime lowDate)
        {
            var weightOfCount = highCount - lowCount;
            var timeSpan = (highDate - lowDate).TotalSeconds;
            var weight1 = weightOfCount > 0 ? (double)(cluster.Count - lowCount)/weightOfCount : 0;
            var weight2 = timeSpan > 0 ? (highDate - cluster.MeanDate).TotalSeconds/timeSpan : 0;
            return weight1 + weight2;
        }
    }
}
