/*
 * Holds one sort option for a list: the sort kind, its display header, and whether it is selected
 * and enabled.
 */
namespace Zalmeto.UI.ViewModels
{
    public class SortFilter
    {
        private bool _isSelected;
        private string _header;
        private MyZalmetoSort _sortType;
        private bool _isEnabled;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public string Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public MyZalmetoSort SortType
        {
            get { return _sortType; }
            set { _sortType = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        /// <summary>
        /// The header is the enum name of the sort. By default an option starts unselected and
        /// enabled.
        /// </summary>
        public SortFilter(MyZalmetoSort sortType, bool isSelected = false, bool isEnable = true)
        {
            Header = sortType.ToString();
            IsSelected = isSelected;
            IsEnabled = isEnable;
            SortType = sortType;
        }

        /// <summary>
        /// Leaves Header null and SortType at its default value.
        /// </summary>
        public SortFilter(){}
    }
}
