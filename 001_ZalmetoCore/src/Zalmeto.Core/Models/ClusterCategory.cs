/*
 * Pairs a category kind with its string value; the parameterless constructor leaves both at their
 * defaults, the other sets both.
 */
namespace Zalmeto.Core.Models
{
    public class ClusterCategory
    {
        public ClusterCategory()
        {

        }

        public ClusterCategory( ClusterCategoryType categoryType, string value)
        {
            this.ClusterCategoryType = categoryType;
            this.Value = value;
        }

        public ClusterCategoryType ClusterCategoryType { get; set; }

        public string Value { get; set; }
    }
}
