/*
 * A form request whose body is built by plain concatenation of its parameters; it defaults to POST
 * with an application/json Accept value.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cirrious.MvvmCross.Plugins.Network.Rest;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class MvxWwwFormRestRequestEx : MvxWwwFormRestRequest<string>
    {
        public MvxWwwFormRestRequestEx(string url, string verb = "POST", string accept = "application/json", string tag = null) : base(url, verb, accept, tag)
        {
        }

        public MvxWwwFormRestRequestEx(System.Uri url, string verb = "POST", string accept = "application/json", string tag = null) : base(url, verb, accept, tag)
        {
        }

        /// <summary>
        /// Joins parameters as key=value pairs separated by &amp;, in enumeration order, using
        /// their ToString text without URL encoding. For example, a=1 and b=x give a=1&amp;b=x, and
        /// no parameters give an empty body.
        /// </summary>
        public override void ProcessRequestStream(Stream stream)
        {
            var body = new StringBuilder();
            foreach (KeyValuePair<string, object> keyValuePair in Parameters)
            {
                if (body.Length > 0)
                    body.Append("&");
                body.Append(keyValuePair.Key);
                body.Append("=");
                body.Append(keyValuePair.Value);
            }
            WriteTextToStream(stream, body.ToString());
        }
    }
}
