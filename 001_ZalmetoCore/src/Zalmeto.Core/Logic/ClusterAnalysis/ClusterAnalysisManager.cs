/*
 * Builds the cluster-analysis chain from configuration: Initialize resolves each name in
 * DefaultHeurisitcsChain to a type in the Heuristics namespace and appends it, so that list's
 * order is the execution order, and calling it again appends the commands a second time.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using Zalmeto.Core.Logic.ClusterAnalysis.Heuristics;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Utility.CoR;

namespace Zalmeto.Core.Logic.ClusterAnalysis
{
    public class ClusterAnalysisManager : ChainCommandContainer<ClusterAnalysisRequestArgs>, IClusterAnalysisManager
    {
        public ClusterAnalysisManager(IConfiguration config)
        {
            this._configuration = config;
        }

        public void Initialize()
        {
            AutoBuild("Zalmeto.Core.Logic.ClusterAnalysis.Heuristics",
                _configuration.DefaultHeurisitcsChain);
        }

        private readonly IConfiguration _configuration;
    }


}
