/*
 * Nests shares in three levels: ZalmetoSharedPhotos lists shares, and each share carries an id, a
 * timestamp string and its own photos list. Each photo keeps ids, paths, rotation and dates as
 * strings. Both lists stay null until assigned, so each level needs a check.
 */
using System.Collections.Generic;


namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoSharedPhotos
    {
        public List<ZalmetoSharedObj> shares { get; set; }
    }

    public class ZalmetoSharedObj
    {
        public string shareId { get; set; }
        public string timestamp { get; set; }
        public List<ZalmetoSharedPhoto> photos { get; set; }
    }

    public class ZalmetoSharedPhoto
    {
        public string pid { get; set; }
        public string ownerUid { get; set; }
        public string title { get; set; }
        public string pathBase { get; set; }
        public string filenameOriginal { get; set; }
        public string rotation { get; set; }
        public string dateTaken { get; set; }
        public string dateUploaded { get; set; }
    }
}
