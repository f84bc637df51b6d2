/*
 * Contract for the photo library: watching the file system, building and fetching clusters
 * (including month, day and people clusters within a date range), and loading photos for server
 * and linked online albums. It also covers comments, rotation, downloads and title changes. Most
 * operations return Tasks. StartMonitorFileSystem and StopMonitorFileSystem form a pair. Photo
 * item updates are handed out through the UpdateItemCollection queue rather than through events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Repositories
{
    public interface IPhotoRepository
    {
        void StartMonitorFileSystem();
        void StopMonitorFileSystem();
        void Rescan();
        void ResetClusters();
        Cluster GetCluster(string id);
        /// <summary>
        /// All three flags default to false, so a bare call asks for clusters without refreshing
        /// from the server or local data and without resetting.
        /// </summary>
        Task<ICollection<Cluster>> GetAllClusters(bool refreshServer = false, bool refreshLocal = false, bool reset = false);

        Task<ICollection<Cluster>> GetMonthClustersHavePhotosInPeriod(DateTime start, DateTime end);

        Task<ICollection<Cluster>> GetDayClustersHavePhotosInPeriod(DateTime start, DateTime end);

        Task<ICollection<DateTime>> GetAllYearMonthHavePhotosAsync();

        ILogger GetLogger();
        /// <summary>
        /// A BlockingCollection lets a producer add PhotoItemUpdateMessage items while a consumer
        /// blocks in Take until one arrives. Because the property has a setter, callers can swap in
        /// a shared queue, and producer and consumer must then hold the same instance.
        /// </summary>
        BlockingCollection<PhotoItemUpdateMessage> UpdateItemCollection { get; set; }

        Task<ICollection<Photo>> LoadPhotosForServerAlbumAsync(Cluster cluster);
        
        Task<ICollection<Photo>> LoadPhotosForServerAlbumAsync(Cluster cluster, DateTime start, DateTime end);
        Task GetServerAlbumAsync();
        Task<IEnumerable<Photo>> GetAllPhotosForLinkedAlbumAsync(Cluster cluster, string linkOnlineAlbumId);

        Task<IEnumerable<Photo>> GetAllPhotosForLinkedAlbumAsync(Cluster cluster, string linkOnlineAlbumId, DateTime start, DateTime end);

        string GetWebPhotoUrl(string zalmetoId, int i, int i1);

        Task<ICollection<PhotoComment>> GetAllCommentsForPhoto(Photo photo);
        
        Task<ICollection<PhotoComment>> AddCommentsForPhoto(Photo photo, string comment);

        void UpdateCluster(Cluster cluster);

        Task<Boolean> UpdatePhoto(Photo photo, bool IsRemote);

        Task<Boolean> RotatePhoto(Photo photo, bool IsRemote);
       
        Task<Boolean> DownloadPhoto(Photo photo, string path, bool isRemote);

        void DownloadMultiplePhotos(List<Photo> photos, string path);

        Task<ICollection<Cluster>> GetAllPeopleClustersAsync(string seq = null);
        
        Task<ICollection<Photo>> GetPeopleClusterPhotosAsync(Cluster cluster, string email);

        Task<ICollection<Photo>> GetPeopleClusterPhotos2Async(Cluster cluster, string seq);
        
        /// <summary>
        /// Unlike the other queries, this returns a Collection&lt;Photo&gt; rather than an
        /// ICollection.
        /// </summary>
        Task<Collection<Photo>> GetAllPhotos(bool refreshServer = false, bool refreshLocal = false);

        Task<Boolean> ChangeTitleAsync(Cluster cluster, string oldTitle);

        Photo GetPhotoByPath(string path);
    }
}
