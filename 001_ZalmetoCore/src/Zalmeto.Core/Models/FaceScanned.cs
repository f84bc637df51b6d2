/*
 * Records a file path string and whether it has been marked as scanned, false by default.
 */
namespace Zalmeto.Core.Models
{
    public class FaceScanned
    {
        public string File
        {
            get { return _file; }
            set { _file = value; }
        }

        private string _file;

        public bool Scanned
        {
            get { return _scanned; }
            set { _scanned = value; }
        }

        private bool _scanned;
    }
}
