/*
 * Holds a suggested person's name, email, last update time and a count, without logic.
 */
using System;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class ZalmetoSuggestion
	{
        public String Name { set; get; }
        public String Email { set; get; }
        public DateTime UpdateTime { set; get; }
        public int Count { set; get; }
	}
}
