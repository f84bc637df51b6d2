/*
 * Extends Response with a result list of ZalmetoRecommandation items, held in _results and null
 * until set.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class FetchSuggestionsResponse : Response
	{
		private List<ZalmetoRecommandation> _results;
		public List<ZalmetoRecommandation> result
		{
			get { return _results; }
			set { _results = value; }
		}
	}
}
