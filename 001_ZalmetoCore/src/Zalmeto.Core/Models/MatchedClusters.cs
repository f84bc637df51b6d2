/*
 * Declares a type with no members beyond a parameterless constructor.
 */
using Zalmeto.Core.Models;
namespace Zalmeto.Core.Models
{
    public class MatchedClusters
    {
        public MatchedClusters()
        {
        }
    }
}
