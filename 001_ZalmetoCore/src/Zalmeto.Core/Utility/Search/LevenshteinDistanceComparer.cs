/*
 * Fuzzy word matching for search by edit distance, computed with two rolling rows instead of a
 * full table.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Utility.Search
{
    /// <summary>
    /// Two words are equal when their edit distance, ignoring case, is at most MaxDistance.
    /// </summary>
    public class LevenshteinDistanceComparer : IEqualityComparer<string>
    {
        public int MaxDistance { get; set; }

        public bool Equals(string x, string y)
        {
            // Null equals only null; a null and a non-null word never match.
            if (x == null || y == null)
                return x == y;
            return Distance(x.ToLowerInvariant(), y.ToLowerInvariant()) <= MaxDistance;
        }

        public int GetHashCode(string obj)
        {
            // A constant hash puts every word in one bucket, so hash-based collections compare
            // each pair through Equals; differing hashes would keep close words apart.
            return 0;
        }

        private static int Distance(string a, string b)
        {
            var previous = new int[b.Length + 1];
            var current = new int[b.Length + 1];
            for (var j = 0; j <= b.Length; j++)
                previous[j] = j;
            for (var i = 1; i <= a.Length; i++)
            {
                current[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    // The cheapest of insert, delete or substitute. For example, "cat" to "cut"
                    // costs 1, so the words are equal when MaxDistance is at least 1.
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }
            // After the last swap, previous holds the final row; for an empty a it is the first
            // row, giving b.Length.
            return previous[b.Length];
        }
    }
}
