/*
 * Contract for storing detected faces and for recording, per image string, whether that image has
 * been scanned for faces.
 */
using Zalmeto.Core.Models;
using System.Collections.Generic;

namespace Zalmeto.Core.Repositories
{
    public interface IFaceRepository
    {
        ICollection<Face> GetAll();
        void Save(Face f);
        void Save(IEnumerable<Face> faces);

        bool ImageScannedForFaces(string image);

        void SetScannedForFaces(string image, bool scanned);

        void ResetImageScannedForFaceList();
    }
}
