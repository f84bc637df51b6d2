/*
 * Holds the URLs of photos tagged for one owner, identified by OwnerId.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.Wpf.FacebookService
{
    public class Tags
    {
        #region Properties

        public string OwnerId { get; set; }

        public List<string> PhotoUrls;

        #endregion
    }
}
