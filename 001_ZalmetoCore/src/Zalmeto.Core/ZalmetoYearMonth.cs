/*
 * Pairs a year and a month as ints, both defaulting to zero; a Month of 13 would be accepted
 * unchecked.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class YearMonth
	{
        private int _year;
		public int Year
		{
            get { return _year; }
			set{_year = value;}
		}

        private int _month;
		public int Month
		{
            get { return _month; }
			set{_month = value;}
		}
	}
}
