/*
 * Cluster category kinds: EventName is 0, PersonName 1, PlaceName 2.
 */
namespace Zalmeto.Core.Models
{
    public enum ClusterCategoryType
    {
        EventName,
        PersonName,
        PlaceName
    }
}
