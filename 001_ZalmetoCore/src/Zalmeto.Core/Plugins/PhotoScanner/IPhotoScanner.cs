/*
 * Declares loading and scanning of photos: info for a single path, EXIF and taken-date loading, a
 * photo type check, cancellation, and folder or full scans. The scans report through two events
 * and through a caller-supplied BlockingCollection.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Core.Plugins.PhotoScanner
{
    public delegate void FoundClusterEventHandler(object sender, FoundClusterEventArg e);

    public delegate void FoundPhotoEventHandler(object sender, FoundPhotoEventArg e);

    public interface IPhotoScanner
    {
        Photo LoadPhotoInfo(string path);
        /// <summary>
        /// LoadExif and GetTakenDate return void, so they can report only through the Photo they
        /// are given.
        /// </summary>
        void LoadExif(Photo photo);
        void GetTakenDate(Photo photo);
        bool IsPhoto(string path);
        void CancelScanning();
        /// <summary>
        /// ScanForPhotos returns void and takes the clusters dictionary as a parameter, whereas
        /// ScanForAllPhotos returns a dictionary; both take the caller's BlockingCollection, which
        /// another thread can consume at the same time.
        /// </summary>
        void ScanForPhotos(string path, Dictionary<string, Cluster> clusters, Dictionary<string, Photo> dbPhotos, BlockingCollection<PhotoItemUpdateMessage> updateItemCollection);
        Dictionary<string, Cluster> ScanForAllPhotos(Dictionary<string, Photo> dbPhotos, BlockingCollection<PhotoItemUpdateMessage> updateItemCollection);
        event FoundPhotoEventHandler FoundPhotoEvent;
        event FoundClusterEventHandler FoundClusterEvent;
    }
}
