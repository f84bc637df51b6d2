/*
 * Tags clusters with categories taken from the words of their titles. Each title is split on
 * single spaces, and every word is checked against the configured event, person and place name
 * lists. One word can add up to three categories, one for each list it matches. Apart from these
 * added categories the request is passed on unchanged.
 */
using System.Linq;
using Cirrious.CrossCore;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Utility.CoR;
using Zalmeto.Core.Utility.Search;

namespace Zalmeto.Core.Logic.ClusterAnalysis.Heuristics
{
    public class AlbumNameCategoriesClusterHeuristic : ChainCommand<ClusterAnalysisRequestArgs>
    {
        private readonly IConfiguration configuration;

        public AlbumNameCategoriesClusterHeuristic()
        {
            configuration = Mvx.Resolve<IConfiguration>();
            Name = "Album Name Categories Cluster Heuristic";

        }

        public override void Execute(ClusterAnalysisRequestArgs request)
        {
            var eventName = configuration.EventCategoryNames;
            var personName = configuration.PersonCategoryNames;
            var placeName = configuration.PlaceCategoryNames;
            // Enumerable.Contains uses this comparer instead of plain string equality, so whether
            // a word matches depends on the comparer's rule with MaxDistance 2.
            var comparer = new LevenshteinDistanceComparer {MaxDistance = 2};

            foreach (var cluster in request.Clusters)
            {
                // A null Title throws here; repeated spaces yield empty words, and a word that
                // appears twice in a title adds its categories twice.
                var words = cluster.Title.Split(' ');
                foreach (var word in words)
                {
                    if (eventName.Contains(word, comparer))
                    {
                        var category = new ClusterCategory(ClusterCategoryType.EventName, word);
                        cluster.Categories.Add(category);
                    }

                    if (personName.Contains(word, comparer))
                    {
                        var category = new ClusterCategory(ClusterCategoryType.PersonName, word);
                        cluster.Categories.Add(category);
                    }

                    if (placeName.Contains(word, comparer))
                    {
                        var category = new ClusterCategory(ClusterCategoryType.PlaceName, word);
                        cluster.Categories.Add(category);
                    }
                }
            }

            base.Execute(request);
        }
    }
}
