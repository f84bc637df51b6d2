/*
 * Maps the JSON fields email and oid onto two string properties through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Zalmeto.Core.Models
{ 
    public class Extras
    {
        [JsonProperty("email")]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        private string _email;

        [JsonProperty("oid")]
        public string Oid
        {
            get { return _oid; }
            set { _oid = value; }
        }
        private string _oid;
    }
}
