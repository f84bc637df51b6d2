/*
 * Wraps the ILocalDB plugin as the store for detected faces and for per-image records of whether
 * face scanning has run. Face reads and writes pass straight through, and the scan flag lives in
 * FaceScanned records looked up by image path.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.LocalDB;

namespace Zalmeto.Core.Repositories
{
    public class FaceRepository : IFaceRepository
    {
        private readonly ILocalDB _localDb;

        public FaceRepository(ILocalDB localDb)
        {
            _localDb = localDb;
        }

        public ICollection<Face> GetAll()
        {
            return _localDb.GetAllFaces();
        }

        public void Save(Face f)
        {
            _localDb.SaveFace(f);
        }

        public void Save(IEnumerable<Face> faces)
        {
            foreach (var f in faces)
                Save(f);
        }

        public bool ImageScannedForFaces(string image)
        {
            var fs = _localDb.GetFaceScanned(image);
            // An image with no FaceScanned record counts as not scanned.
            return fs != null && fs.Scanned;
        }

        public void SetScannedForFaces(string image, bool scanned)
        {
            // A missing record is created for this image. An existing one is reused, so the save
            // call gets it back with only Scanned changed.
            var fs = _localDb.GetFaceScanned(image) ?? new FaceScanned {File = image, Scanned = scanned};
            fs.Scanned = scanned;
            _localDb.SaveFaceScanned(fs);
        }

        public void ResetImageScannedForFaceList()
        {
           var faceScanned = _localDb.GetAllScannedFaces();
            // Resetting deletes each record instead of setting Scanned to false, so later checks
            // fall into the missing-record case above.
            foreach (var f in faceScanned)
            {
                _localDb.DeleteFaceScanned(f);
            }
            
        }
    }
}
