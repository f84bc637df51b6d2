/*
 * Extends Response with a result collection of YearMonth values, typed as ICollection and null
 * until assigned.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class YearMonthResponse : Response
	{
        private ICollection<YearMonth> _result;
        public ICollection<YearMonth> result
		{
            get { return _result; }
            set{ _result = value;}
		}
	}
}
