/*
 * Pairs a full path with a file name as two plain string properties.
 */
namespace Zalmeto.Core.Models
{
    public class MeFinderFacePackageItem
    {
        public string FullPath
        {
            get { return _fullPath; }
            set { _fullPath = value; }
        }

        private string _fullPath;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private string _fileName;
    }
}
