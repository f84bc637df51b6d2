/*
 * Stores a contact-to-dates map as two parallel lists, so entry i of keys pairs with entry i of
 * values. The dictionary constructor splits a map into these lists, and toDictionary rebuilds the
 * map from them.
 */
using System;
using System.Collections.Generic;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.Core.Models
{
    public class ExchangedPhotosDate
    {
        private List<ZalmetoContact> _keys;
        private List<List<DateTime>> _values;

        public List<ZalmetoContact> keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public List<List<DateTime>> values
        {
            get { return _values; }
            set { _values = value; }
        }

        public ExchangedPhotosDate() { }

        public ExchangedPhotosDate(Dictionary<ZalmetoContact, List<DateTime>> dic)
        {
            this.keys = new List<ZalmetoContact>(dic.Keys);
            // Dictionary Keys and Values enumerate in the same order, which keeps the pairs
            // aligned; only the outer list is new, and the inner date lists are shared.
            this.values = new List<List<DateTime>>(dic.Values);
        }

        /// <summary>
        /// Throws if keys holds a duplicate contact or if values is shorter than keys.
        /// </summary>
        public Dictionary<ZalmetoContact, List<DateTime>> toDictionary()
        {
            Dictionary<ZalmetoContact, List<DateTime>> dic = new Dictionary<ZalmetoContact, List<DateTime>>();
            for (int i = 0; i < keys.Count; i++)
            {
                dic.Add(keys[i], values[i]);
            }
            return dic;
        }
    }
}
