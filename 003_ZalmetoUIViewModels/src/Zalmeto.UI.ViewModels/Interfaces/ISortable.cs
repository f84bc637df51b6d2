/*
 * Contract for sorting by a numeric code and listing the available sort options.
 */
using System.Collections.Generic;

namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface ISortable
    {
        void Sort(int sortType);
        List<SortFilter> GetSortList();
    }
}
