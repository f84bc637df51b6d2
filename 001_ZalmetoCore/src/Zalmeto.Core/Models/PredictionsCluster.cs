/*
 * Pairs a Cluster with a list of face predictions for it.
 */
using System.Collections.Generic;
namespace Zalmeto.Core.Models {
    public class PredictionsCluster
    {
        public Cluster Cluster { get; set; }
        public List<FacePrediction> Predictions { get; set; }
    }
}
