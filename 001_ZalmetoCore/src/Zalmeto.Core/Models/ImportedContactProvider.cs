/*
 * Pairs a contact provider with an imported flag; the provider is stored as its integer value and
 * cast back on read.
 */
using Newtonsoft.Json;

namespace Zalmeto.Core.Models {
    public class ImportedContactProvider {
        private int _id;

        public ContactProvider Provider {
            get {
                return (ContactProvider)_id;
            }
            set {
                _id = (int) value;
            }
        }

        public bool IsImported { get; set; }
    }
}
