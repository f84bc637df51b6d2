/*
 * Builds the option lists for the sort and filter menus and keeps their enabled and selected flags
 * in step. Each Get…SortList method adds its view's filter entries and order entries, with null
 * entries placed between groups, and then calls SetCommon to append the shared tail. A caller can
 * later enable, disable or select a group of entries by giving the enum values that bound it. Sort
 * applies an ordering key in the chosen direction to any sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmeto.UI.ViewModels
{
    public class SortHelper
    {
        public static List<SortFilter> GetClusterSortList()
        {
            List<SortFilter> list = new List<SortFilter>();
            // The second SortFilter flag is true for at most one entry in each null-split group,
            // for example All among the filters and DateTaken among the orders here.
            list.Add(new SortFilter(MyZalmetoSort.BestMatch, false, false));
            list.Add(new SortFilter(MyZalmetoSort.All, true, true));
            list.Add(new SortFilter(MyZalmetoSort.Uploaded, false, true));
            list.Add(new SortFilter(MyZalmetoSort.NotUploaded, false, true));
            list.Add(null);
            list.Add(new SortFilter(MyZalmetoSort.DateTaken, true, true));
            list.Add(new SortFilter(MyZalmetoSort.DateAdded, false, true));
            list.Add(new SortFilter(MyZalmetoSort.Alphabetical, false, true));
            list.Add(new SortFilter(MyZalmetoSort.PhotoCountSort, false, true));
            // After SetCommon the list holds 14 entries: 9 added here plus null, Ascending,
            // Descending, null and Reset.
            SetCommon(ref list);
            return list;
        }

        public static List<SortFilter> GetPhotoSortList()
        {
            List<SortFilter> list = new List<SortFilter>();
            list.Add(new SortFilter(MyZalmetoSort.All, true, true));
            list.Add(new SortFilter(MyZalmetoSort.NotShared, false, true));
            list.Add(new SortFilter(MyZalmetoSort.NotUploaded, false, true));
            list.Add(null);
            list.Add(new SortFilter(MyZalmetoSort.DateTaken, true, true));
            list.Add(new SortFilter(MyZalmetoSort.DateAdded, false, true));
            list.Add(new SortFilter(MyZalmetoSort.Alphabetical, false, true));
            SetCommon(ref list);
            return list;
        }

        public static List<SortFilter> GetSharedSortList()
        {
            List<SortFilter> list = new List<SortFilter>();
            list.Add(new SortFilter(MyZalmetoSort.All, true, true));
            list.Add(new SortFilter(MyZalmetoSort.ReceivedOnly, false, true));
            list.Add(new SortFilter(MyZalmetoSort.SendOnly, false, true));
            // With isOnlyReset set, only null and Reset are appended, giving 5 entries: All,
            // ReceivedOnly, SendOnly, null, Reset.
            SetCommon(ref list, true);
            return list;
        }

        public static List<SortFilter> GetCalenderSortList()
        {
            List<SortFilter> list = new List<SortFilter>();
            list.Add(new SortFilter(MyZalmetoSort.All, true, true));
            list.Add(new SortFilter(MyZalmetoSort.NotShared, false, true));
            list.Add(new SortFilter(MyZalmetoSort.NotUploaded, false, true));
            list.Add(null);
            list.Add(new SortFilter(MyZalmetoSort.Month, true, true));
            list.Add(new SortFilter(MyZalmetoSort.PhotoCountSort, false, true));
            // Passing isAscending true gives Ascending the true flag and Descending false; the
            // other lists get the reverse.
            SetCommon(ref list, false, true);
            return list;
        }

        /// <summary>
        /// Appends a null and then Reset, with an Ascending/Descending pair and a second null in
        /// between unless isOnlyReset is set; the two direction flags are always opposite.
        /// </summary>
        private static void SetCommon(ref List<SortFilter> list, bool isOnlyReset = false, bool isAscending = false)
        {
            list.Add(null);
            if (!isOnlyReset)
            {
                list.Add(new SortFilter(MyZalmetoSort.Ascending, isAscending, true));
                list.Add(new SortFilter(MyZalmetoSort.Descending, !isAscending, true));
                list.Add(null);
            }
            list.Add(new SortFilter(MyZalmetoSort.Reset, false, true));
        }

        /// <summary>
        /// Sets IsEnabled for every non-null entry whose SortType lies strictly between the two
        /// bounds, comparing the enum values; the bound values themselves are never touched, and a
        /// null list does nothing.
        /// </summary>
        public static void ChangeEnableGroup(ref List<SortFilter> list, bool isEnable, MyZalmetoSort sortGroupStart, MyZalmetoSort sortGroupEnd)
        {
            if (list != null)
                foreach (var item in list.Where(item => item != null && item.SortType > sortGroupStart && item.SortType < sortGroupEnd))
            {
                item.IsEnabled = isEnable;
                // Disabling also clears the selection, while enabling leaves IsSelected as it was.
                if (!isEnable)
                    item.IsSelected = isEnable;
            }
        }

        /// <summary>
        /// Marks only the in-range entry equal to currentlySelected as selected and clears the rest
        /// of the range; if currentlySelected lies outside the bounds, every entry in the range
        /// ends up unselected.
        /// </summary>
        public static void SetSelectedSortGroup(ref List<SortFilter> list, MyZalmetoSort currentlySelected, MyZalmetoSort sortGroupStart, MyZalmetoSort sortGroupEnd)
        {
            if (list != null)
                foreach (var item in list.Where(item => item != null && item.SortType > sortGroupStart && item.SortType < sortGroupEnd))
            {
                if (item.SortType == currentlySelected)
                    item.IsSelected = true;
                else
                    item.IsSelected = false;
            }
        }

        /// <summary>
        /// A Generic method to hangle sorting.
        /// </summary>
        /// <param name="sorter"> The expresstion contain the key to sort for types</param>
        /// <param name="direction"> IsAscedning if it's not its Descending</param>
        public static IEnumerable<T> Sort<T, TKey>(IEnumerable<T> list, Func<T, TKey> sorter, MyZalmetoSort direction)
        {
            // Only Ascending gives ascending order; any other value, Reset included, falls through
            // to OrderByDescending.
            if (direction == MyZalmetoSort.Ascending)
                return list.OrderBy(sorter);
            else
                return list.OrderByDescending(sorter);
        }
    }
}
