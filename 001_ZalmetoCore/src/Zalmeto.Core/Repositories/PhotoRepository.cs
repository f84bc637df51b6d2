/*
 * Keeps an in-memory map of local photo folders (clusters keyed by directory path) in step with
 * the file system and a local database, and fronts a remote photo service for albums, calendar
 * groupings, comments, shared photos and edits. Scanner events and file-system monitor events
 * update _localClusters, save photos to the local DB, push PhotoItemUpdateMessage items into the
 * caller-supplied UpdateItemCollection, and queue photos for remote metadata upload or deletion. A
 * long-running worker started by the constructor drains those queues: it sends pending deletions
 * first, then uploads in batches of up to 500. Most public methods run on Task.Factory.StartNew,
 * and many also publish their result over the MvvmCross messenger. UpdateItemCollection must be
 * set before scans or file changes run, because most paths add to it without a null check.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;

using Cirrious.MvvmCross.Plugins.Network.Reachability;
using Cirrious.MvvmCross.Plugins.Messenger;

using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.PhotoScanner;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Plugins.PhotoUtilities;
using Zalmeto.Core.Logic.ClusterAnalysis;
using Zalmeto.Core.Plugins.LocalFileSystemMonitor;
using Zalmeto.Core.Plugins.Logging;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Plugins.LocalDB;

namespace Zalmeto.Core.Repositories
{
    public class PhotoRepository : IPhotoRepository
    {
        private const int _event_interval = 2;
        private readonly IPhotoScanner _photoScanner;
        private readonly IPhotoUtilities _photoUtilities;
        private readonly ILocalDB _localDb;
        private readonly IZalmetoService _kooboodelService;
        private readonly IMvxMessenger _messenger;
        private readonly ILocalFileSystemMonitor _monitor;
        private readonly ILogger _logger;
        private readonly IMvxFileStore _fileStore;
        /// <summary>
        /// Keyed by each cluster's directory path (FullPath), so a file's cluster is found with
        /// Path.GetDirectoryName of the file path. As a ConcurrentDictionary it can be read and
        /// written by scanner callbacks, file-change tasks and rescans on different threads. Key
        /// lookups are case-sensitive, although photo matching inside a cluster is not.
        /// </summary>
        private IDictionary<string, Cluster> _localClusters = new ConcurrentDictionary<string, Cluster>();
        /// <summary>
        /// Each monitor event is handled on its own task; this lock makes the batches apply one at
        /// a time. The order they run in follows who takes the lock first, which need not be the
        /// order they arrived in.
        /// </summary>
        private readonly object _fileSystemChangeLock = new object();
        /// <summary>
        /// Holds the last remote album list built by GetServerAlbumAsync. It is used to send Delete
        /// items for old albums before new ones, and by ChangeTitleAsync to find the server album
        /// that matches a local cluster's old title.
        /// </summary>
        private List<Cluster> _serverClusters;
        private LinkedAlbumPhotoEqualityComparer _linkedAlbumPhotoEqualityComparer = new LinkedAlbumPhotoEqualityComparer();
        /// <summary>
        /// The worker waits on this. Because it is auto-reset, several Set calls made while the
        /// worker is busy collapse into one wakeup. No work is lost, because DoUpload keeps looping
        /// until the upload queue is empty.
        /// </summary>
        private readonly AutoResetEvent _eventWork = new AutoResetEvent(false);
        /// <summary>
        /// Signalling this makes UploadWorker return and ends the background upload loop.
        /// </summary>
        private readonly ManualResetEvent _eventStop = new ManualResetEvent(false);
        private readonly object _uploadListLock = new object();
        /// <summary>
        /// Holds metadata uploads that are waiting, keyed by photo FullPath, so repeat requests for
        /// the same file collapse into one entry. Both dictionaries are read and written only under
        /// _uploadListLock.
        /// </summary>
        private Dictionary<string, Photo> _uploadDictionary = new Dictionary<string, Photo>();
        /// <summary>
        /// Holds remote metadata deletions that are waiting, keyed by FullPath. A path present here
        /// cancels a pending upload for the same path, and keeps new uploads for it from being
        /// queued.
        /// </summary>
        private Dictionary<string, Photo> _deleteDictionary = new Dictionary<string, Photo>();
        /// <summary>
        /// The most photos sent in one UploadPhotoMetaData call. A queue larger than this is sent
        /// at once, without the waiting passes counted by _maxSkip.
        /// </summary>
        private const int _packSize = 500;
        /// <summary>
        /// When false, GetServerAlbums makes no service call and returns an empty list, so
        /// GetServerAlbumAsync posts no remote albums. If albums were posted before, it posts
        /// Delete items for them.
        /// </summary>
        private bool _isRemoteAlbumFetchEnabled;

        public bool IsRemoteAlbumFetchEnabled
        {
            get
            {
                return _isRemoteAlbumFetchEnabled;
            }
            set
            {
                _isRemoteAlbumFetchEnabled = value;
            }
        }

        /// <summary>
        /// This is how many DoUpload passes may leave a small queue waiting for more photos before
        /// it is sent anyway. For example, with 200 queued and skipCount at 0, passes 1 to 11 only
        /// raise skipCount to 11. Pass 12 sees 11 &gt; 10 and sends all 200. With the 100 ms pause
        /// per pass, that is a wait of about 1.1 seconds.
        /// </summary>
        private const int _maxSkip = 10;

        /// <summary>
        /// Subscribes to scanner and monitor events, then starts the upload worker. The monitor is
        /// not started here; StartMonitorFileSystem does that. UpdateItemCollection stays null
        /// until a caller assigns it.
        /// </summary>
        public PhotoRepository(IMvxMessenger messenger, IMvxFileStore file, IPhotoScanner scanner, IPhotoUtilities utility, ILocalDB db, IZalmetoService zalmeto, ILocalFileSystemMonitor monitor, ILogger logger)
        {
            _photoScanner = scanner;
            _photoScanner.FoundPhotoEvent += _photoScanner_FoundPhotoEvent;
            _photoScanner.FoundClusterEvent += _photoScanner_FoundClusterEvent;
            _fileStore = file;
            _messenger = messenger;
            _localDb = db;
            _kooboodelService = zalmeto;
            _monitor = monitor;
            _monitor.OnLocalFileSystemMonitorEvent += OnLocalFileSystemMonitorEvent;
            _logger = logger;
            _photoUtilities = utility;
            StartUploader();
        }

        /// <summary>
        /// Raised by the scanner for each photo it finds, on the scanner's thread. It reports
        /// e.Total as the scan-stage progress figure, then publishes the photo itself.
        /// </summary>
        void _photoScanner_FoundPhotoEvent(object sender, FoundPhotoEventArg e)
        {
            _messenger.Publish<InitClusterProgressMessage>(new InitClusterProgressMessage(this, InitClusterStage.Scan, e.Total));
            _messenger.Publish<NewPhotoMessage>(new NewPhotoMessage(this, e.Photo));
        }

        private void OnLocalFileSystemMonitorEvent(object sender, LocalFileSystemMonitorEventArg e)
        {
            // Queues the batch on a task so the monitor's callback returns at once. The work then
            // waits on _fileSystemChangeLock.
            Task.Factory.StartNew(() => { lock (_fileSystemChangeLock) OnFileSystemChanged(e); });
        }

        /// <summary>
        /// Applies the changes in the order the batch lists them. A folder rename is handled as a
        /// delete of the old tree followed by a fresh scan of the new path, so the clusters under
        /// the new path are rebuilt, not moved.
        /// </summary>
        void OnFileSystemChanged(LocalFileSystemMonitorEventArg arg)
        {
            foreach (FileSystemChange change in arg.Changes)
            {
                _logger.Info("[OnFileSystemChanged] Type= " + change.Type.ToString());
                switch (change.Type)
                {
                    case FileSystemChangeType.CreateFolder:
                        ProcessCreateFolder(change.Path);
                        break;
                    case FileSystemChangeType.CreateFile:
                        ProcessNewFile(change);
                        break;
                    case FileSystemChangeType.DeleteFile:
                        ProcessDeletedFile(change);
                        break;
                    case FileSystemChangeType.RenameFile:
                        ProcessRenamedFile(change);
                        break;
                    case FileSystemChangeType.DeleteFolder:
                        ProcessDeleteFolder(change.Path);
                        break;
                    case FileSystemChangeType.RenameFolder:
                        ProcessDeleteFolder(change.Path);
                        ProcessCreateFolder(change.NewPath);
                        break;
                    case FileSystemChangeType.ModifyFile:
                        ProcessUpdateFile(change);
                        break;
                    default:
                        break;
                }

                // This is inside the loop, so a batch of three changes publishes three Finish
                // messages, one after each change.
                _messenger.Publish<InitClusterProgressMessage>(new InitClusterProgressMessage(this, InitClusterStage.Finish, 0));
            }
        }

        void ProcessRenamedFolder(FileSystemChange change)
        {

        }

        /// <summary>
        /// Scans the new folder into a local dictionary, then copies the result into
        /// _localClusters, overwriting any entry with the same path. It passes an empty photo
        /// dictionary where GetLocalPhoto passes the photos known from the database. The scanner
        /// also gets UpdateItemCollection to post its own items.
        /// </summary>
        void ProcessCreateFolder(string path)
        {
            var clusterDict = new Dictionary<string, Cluster>();
            _photoScanner.ScanForPhotos(path, clusterDict, new Dictionary<string, Photo>(), UpdateItemCollection);
            foreach (KeyValuePair<string, Cluster> pair in clusterDict)
            {
                _localClusters[pair.Key] = pair.Value;
            }
        }

        void ProcessDeleteFolder(string path)
        {
            try
            {
                var deletedClusters = new List<Cluster>();
                // Matches the folder itself and everything below it. Adding the separator keeps
                // siblings out: deleting "/a/b" removes "/a/b" and "/a/b/c" but not "/a/bc".
                // ToList takes a snapshot first, so removing entries inside the loop does not
                // disturb the enumeration.
                foreach (Cluster cluster in _localClusters.Values.ToList().Where(cluster => cluster.FullPath == path || cluster.FullPath.StartsWith(path + Path.DirectorySeparatorChar)))
                {
                    _localClusters.Remove(cluster.FullPath);
                    deletedClusters.Add(cluster);

                    UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                    {
                        Payload = cluster,
                        Operation = PhotoItemUpdateOperation.Delete
                    });
                }
                // The database and remote deletions run only after every matching cluster has left
                // the in-memory map. DeletePhotoMetadata also drops any queued upload for these
                // paths.
                foreach (var deletedCluster in deletedClusters)
                {
                    //remove from database
                    _localDb.DeletePhotos(deletedCluster.Photos);
                    DeletePhotoMetadata(deletedCluster.Photos);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed. Clusters removed before the failure stay
                // removed, even if their database rows were not deleted.
                _logger.Error("ProcessDeleteFolder wrong", e);
            }
        }

        /// <summary>
        /// Handled as a delete of the old path followed by a create at the new one. If NewPath is
        /// null the old path is created again, so the file is read back in as a new photo.
        /// </summary>
        void ProcessRenamedFile(FileSystemChange change)
        {
            ProcessDeletedFile(change);
            ProcessNewFile(new FileSystemChange { Type = FileSystemChangeType.CreateFile, Path = change.NewPath ?? change.Path });
        }

        /// <summary>
        /// Reloads file info and EXIF, then copies them into the existing Photo object, so the
        /// cluster's list keeps the same instance. That instance is saved and queued for upload.
        /// The UI item, however, carries the freshly loaded photo.
        /// </summary>
        void ProcessUpdateFile(FileSystemChange change)
        {
            Cluster cluster;
            Photo foundPhoto;
            GetPhotoAndCluster(change.Path, out cluster, out foundPhoto);

            if (cluster != null && foundPhoto != null)
            {
                // The path is rebuilt from the stored photo's Path and Name rather than taken from
                // change.Path.
                Photo photo = _photoScanner.LoadPhotoInfo(Path.Combine(foundPhoto.Path, foundPhoto.Name));
                if (photo != null)
                {
                    _photoScanner.LoadExif(photo);
                    foundPhoto.Update(photo);

                    _localDb.SavePhoto(foundPhoto);
                    UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                    {
                        Payload = photo,
                        Operation = PhotoItemUpdateOperation.Update
                    });
                    List<Photo> photos = new List<Photo>();
                    photos.Add(foundPhoto);
                    // If this path is already waiting to upload, the entry already queued stays as
                    // it is. If a deletion for the path is pending, nothing is queued.
                    UploadPhotoMetadata(photos);
                }
            }
        }

        void ProcessDeletedFile(FileSystemChange change)
        {          
            _logger.Info("[ProcessDeletedFile] Type= " + change.Path);
            Cluster cluster;
            Photo foundPhoto;
            GetPhotoAndCluster(change.Path, out cluster, out foundPhoto);
            if (cluster != null && foundPhoto != null)
            {
                // Removes the photo by reference from the cluster's list.
                cluster.Photos.Remove(foundPhoto);
                // When the last photo goes, the whole cluster is removed from the map and the UI
                // is told to delete the cluster. Otherwise only the photo is deleted.
                if (cluster.Photos.Count == 0)
                {
                    // The key comes from the directory of change.Path, the same key
                    // GetPhotoAndCluster used to find the cluster.
                    _localClusters.Remove(Path.GetDirectoryName(change.Path));
                    UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                    {
                         Payload=cluster,
                          Operation=PhotoItemUpdateOperation.Delete
                    });
                }
                else
                {
                    // Local photo Ids are full file paths, and MainImage stores such an Id. If the
                    // deleted photo was the cover, the first remaining photo becomes the cover, so
                    // MainImage never points at a file that is gone.
                    if (cluster.MainImage == foundPhoto.Id)
                        cluster.MainImage = cluster.Photos[0].Id;
                    UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                    {
                        Payload = foundPhoto,
                        Operation = PhotoItemUpdateOperation.Delete

                    });
                }
                // Both branches end here: the photo leaves the database, and its remote metadata
                // is queued for deletion, which also cancels any pending upload.
                var deletedPhotos = new List<Photo>() { foundPhoto };
                _localDb.DeletePhotos(deletedPhotos);
                DeletePhotoMetadata(deletedPhotos);
            }
        }

        void ProcessNewFile(FileSystemChange change)
        {
            _logger.Info("[ProcessNewFile] File= " + change.Path);
            bool newCluster = false;
            // A null result means the scanner could not read the file as a photo. The method
            // returns before any message is sent.
            var photo = _photoScanner.LoadPhotoInfo(change.Path);
            if (photo == null)
                return;
            // This is published before the duplicate check, so a file that is already in its
            // cluster still produces a NewPhotoMessage.
            _messenger.Publish<NewPhotoMessage>(new NewPhotoMessage(this, photo));

            Cluster cluster = FindContainingCluster(photo);
            // Duplicates are matched by file name within the same folder, ignoring case. For
            // example, with IMG_1.JPG already in the cluster, a create event for img_1.jpg returns
            // here without saving or queuing anything.
            if (cluster != null && cluster.Photos.Find((p) => string.Compare(p.Name, photo.Name, StringComparison.OrdinalIgnoreCase) == 0) != null)
            {
                return;
            }
            if (cluster == null)
            {
                // A new cluster takes the file's directory as FullPath, the last folder name as
                // Title, and this file's path as the cover.
                cluster = CreateClusterFromPath(change.Path);
                newCluster = true;
            }

            // The taken date is filled in before the photo is added to the cluster, saved and
            // queued.
            _photoScanner.GetTakenDate(photo);
            cluster.AddPhoto(photo);
            if (newCluster)
            {
                // Keyed by photo.Path, the same key FindContainingCluster looked up and found
                // empty. Dictionary Add throws if the key already exists.
                _localClusters.Add(photo.Path, cluster);
                _logger.Info("[ProcessNewFile ] Update new Cluster  "+cluster.FullPath);
                UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                {
                    Payload = cluster.Clone(),
                    Operation = PhotoItemUpdateOperation.New
                });
            }
            else
            {
                UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                {
                    Payload = photo,
                    Operation = PhotoItemUpdateOperation.New
                });
            }
           
            // The photo is saved and queued for upload only after its UI item has been posted.
            _localDb.SavePhoto(photo);
            var photos = new Collection<Photo>();
            photos.Add(photo);
            UploadPhotoMetadata(photos);
        }

        /// <summary>
        /// Finds the cluster by the file's directory, then the photo whose Id equals the full path,
        /// ignoring case. For example, "C:\Pics\a.jpg" looks up key "C:\Pics" and matches Id
        /// "c:\pics\A.JPG". The cluster can be non-null while the photo is null; callers check
        /// both.
        /// </summary>
        private void GetPhotoAndCluster(string path, out Cluster cluster, out Photo foundPhoto)
        {
            string dirPath = Path.GetDirectoryName(path);
            if (_localClusters.TryGetValue(dirPath, out cluster))
            {
                foundPhoto = cluster.Photos.Where(p => string.Compare(p.Id, path, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
            }
            else
            {
                cluster = null;
                foundPhoto = null;
            }
        }

        /// <summary>
        /// This is an exact key match on the photo's directory. Parent folders are not searched.
        /// </summary>
        private Cluster FindContainingCluster(Photo p)
        {
            Cluster target;
            return _localClusters.TryGetValue(p.Path, out target) ? target : null;
        }

        /// <summary>
        /// Each call makes a new Guid Id, so a folder that is deleted and created again gets a
        /// different cluster Id.
        /// </summary>
        private Cluster CreateClusterFromPath(string path)
        {
            return new Cluster()
            {
                Id = Guid.NewGuid().ToString(),
                Type = ClusterType.Local,
                FullPath = System.IO.Path.GetDirectoryName(path),
                Title = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path)),
                Count = 0,
                MainImage = path,
                Thumbnails = new List<string>(),
                Photos = new List<Photo>()
            };
        }

        public void StartMonitorFileSystem()
        {
            _monitor.Start();
        }

        public void StopMonitorFileSystem()
        {
            _monitor.Stop();
        }

        /// <summary>
        /// Consumed outside this class. BlockingCollection.Add blocks when a bounded collection is
        /// full and throws once adding has been completed.
        /// </summary>
        BlockingCollection<PhotoItemUpdateMessage> _updateItemCollection;

        public BlockingCollection<PhotoItemUpdateMessage> UpdateItemCollection
        {
            get
            {
                return _updateItemCollection;
            }
            set
            {
                _updateItemCollection = value;
            }
        }

        /// <summary>
        /// Fetches remote albums, then posts Delete items for every album sent last time before
        /// posting New items for each album and each of its photos. The collection is touched only
        /// when it is set, but _serverClusters is replaced either way. The task's result is a
        /// List&lt;Cluster&gt;, typed here as Task.
        /// </summary>
        public Task GetServerAlbumAsync()
        {
            return Task<List<Cluster>>.Factory.StartNew(() =>
            {
                List<Cluster> albums = GetServerAlbums();
                if (UpdateItemCollection != null)
                {
                    if (_serverClusters != null)
                    {
                        foreach (var album in _serverClusters)
                        {
                            UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                            {
                                Payload = album,
                                Operation = PhotoItemUpdateOperation.Delete
                            });
                        }
                    }
                    foreach (var album in albums)
                    {
                        UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                        {
                            Payload = album,
                            Operation = PhotoItemUpdateOperation.New
                        });
                        foreach (var photo in album.Photos)
                        {
                            // Stamps each photo with its album's Id, so a consumer of the flat
                            // stream can attach the photo to the album posted just before it.
                            photo.ClusterId = album.Id;
                            UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                            {
                                Payload = photo,
                                Operation = PhotoItemUpdateOperation.New
                            });
                        }
                    }
                }
                _serverClusters = albums;
                return albums;
            });
        }

        public Cluster GetCluster(string id)
        {
            return GetAllClusters(false, false, false).Result.Where(c => c.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Publishes Scan progress, rebuilds the local clusters from the photos stored in the
        /// database through GetLocalPhoto, then publishes Finish. The list GetLocalPhoto returns is
        /// then removed from the database and queued for remote deletion.
        /// </summary>
        public Task<ICollection<Cluster>> GetAllClusters(bool refreshServer = false, bool refreshLocal = false, bool reset = false)
        {
            return Task<ICollection<Cluster>>.Factory.StartNew(() =>
            {
                _messenger.Publish<InitClusterProgressMessage>(new InitClusterProgressMessage(this, InitClusterStage.Scan, 0));
                List<Photo> deletePhotos = GetLocalPhoto(_localDb.FetchAllPhotos());
                _messenger.Publish<InitClusterProgressMessage>(new InitClusterProgressMessage(this, InitClusterStage.Finish, 0));
                if (deletePhotos.Count > 0)
                {
                    _localDb.DeletePhotos(deletePhotos);
                    DeletePhotoMetadata(deletePhotos);
                }
                return null;
            });
        }

        /// <summary>
        /// The scanner raises this once per folder. Folders with no photos are ignored. A found
        /// cluster overwrites any entry at the same path, and its photos are saved and queued.
        /// Exceptions are logged rather than passed back into the scanner.
        /// </summary>
        void _photoScanner_FoundClusterEvent(object sender, FoundClusterEventArg e)
        {
            try
            {
                Cluster cluster = e.Cluster;
                if (cluster == null || cluster.Photos == null || cluster.Photos.Count == 0)
                    return;
                _localClusters[e.Cluster.FullPath] = cluster;
                AnalyzePhotos(cluster);
            }
            catch (Exception ex)
            {
                _logger.Error("scan {0} event fail {1}", e.Cluster.FullPath, ex);
            }
        }

        /// <summary>
        /// Saves every photo, but queues only those not yet uploaded. For example, in a folder of
        /// 10 photos with 7 already marked Uploaded, 3 are queued.
        /// </summary>
        private void AnalyzePhotos(Cluster cluster)
        {
            _localDb.SavePhotos(cluster.Photos);
            UploadPhotoMetadata(cluster.Photos.Where(p => !p.Uploaded));

        }

        /// <summary>
        /// Walks all clusters instead of using a key lookup. Both the directory and the photo
        /// FullPath are compared with exact case, unlike GetPhotoAndCluster. It returns null when
        /// no cluster or no photo matches.
        /// </summary>
        public Photo GetPhotoByPath(string path)
        {
            string dirPath = Path.GetDirectoryName(path);
            var cluster = _localClusters.Values.ToList().Where(c => c.FullPath.Equals(dirPath)).FirstOrDefault();
            if (cluster != null)
            {
                return cluster.Photos.Where(p => p.FullPath == path).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Clears every cluster first; the scan then refills _localClusters through
        /// FoundClusterEvent. Only database photos whose Id equals their FullPath, meaning local
        /// files, go into the dictionary; other records are left out. If two records share an Id,
        /// the later one wins.
        /// </summary>
        private List<Photo> GetLocalPhoto(IEnumerable<Photo> photos)
        {
            _localClusters.Clear();
            var photoDict = new Dictionary<string, Photo>();
            foreach (Photo p in photos)
            {
                if (p.Id == p.FullPath)
                    photoDict[p.Id] = p;
            }

            _photoScanner.ScanForAllPhotos(photoDict, UpdateItemCollection);
            // Returns whatever entries are still in the dictionary after ScanForAllPhotos has run
            // with it.
            return photoDict.Values.ToList();
        }

        /// <summary>
        /// Requests all albums with previews, passing 4. Albums with a zero count or no preview
        /// items are dropped. The rest become Remote clusters whose photos are stubs carrying only
        /// a ZalmetoId and the album Id; StartDate and EndDate are both the album's update time.
        /// Any exception returns an empty list, which looks the same as having no albums.
        /// </summary>
        private List<Cluster> GetServerAlbums()
        {
            if (!IsRemoteAlbumFetchEnabled)
                return new List<Cluster>();
            try
            {
                var albums = _kooboodelService.FetchAllAlbumsWithPreviews(null, null, 4).Where(album => album.count != 0 && album.items.Count != 0).Select(album => new { album, thumbnails = album.items.Select(item => item.pid).ToList() }).Select(a => new Cluster
                {
                    Type = ClusterType.Remote,
                    Id = a.album.aid,
                    Title = a.album.name,
                    Count = a.album.count,
                    EndDate = a.album.updateTime,
                    StartDate = a.album.updateTime,
                    Photos = a.thumbnails.Select(t => new Photo() { ZalmetoId = t, IsRemote = true,ClusterId=a.album.aid}).ToList(),
                    MainImage = a.thumbnails.FirstOrDefault(),
                    Thumbnails = a.thumbnails.Take(4).ToList(),
                    Shared = a.album.shared > 0
                });
                return albums.ToList();
            }
            catch (Exception)
            {
                return new List<Cluster>();
            }
        }
        /// <summary>
        /// Cancels the scan, starts the monitor, and starts the local rebuild through
        /// GetAllClusters without waiting for it.
        /// </summary>
        public void Rescan()
        {
            new Task(() =>
            {
                _photoScanner.CancelScanning();
                StartMonitorFileSystem();
                GetAllClusters(false, false, false);
            }).Start();

        }
        /// <summary>
        /// Spins without sleeping until the consumer has taken every queued item. It then posts a
        /// DeleteAll marker and spins until that is taken too, so the UI is cleared before new
        /// items arrive. It needs something actively draining UpdateItemCollection in order to
        /// return.
        /// </summary>
        private void CancelScanning()
        {
            while (UpdateItemCollection.Count > 0)
            {
            }
            UpdateItemCollection.Add(new PhotoItemUpdateMessage()
            {
                Payload = new Cluster(),
                Operation = PhotoItemUpdateOperation.DeleteAll
            });

            while (UpdateItemCollection.Count > 0)
            {
            }
        }
        /// <summary>
        /// Runs in this order: stop scanning, clear the cluster map, start the monitor, drain the
        /// UI queue and post DeleteAll, pause one second, start the local rebuild, then fetch
        /// server albums synchronously.
        /// </summary>
        public void ResetClusters()
        {
            new Task(() =>
            {
                _photoScanner.CancelScanning();
                if (_localClusters != null)
                    _localClusters.Clear();
                StartMonitorFileSystem();
                CancelScanning();
                Task.Delay(1000).Wait();
                GetAllClusters(false, false, false);
                GetServerAlbums();
            }).Start();
        }

        /// <summary>
        /// Fetches the photo ids for the period, then fetches each photo with its own service call.
        /// Ids whose fetch returns null are skipped. An id that appears twice makes dict.Add throw,
        /// which faults the task. The photos are then grouped into one Remote cluster per calendar
        /// month.
        /// </summary>
        public Task<ICollection<Cluster>> GetMonthClustersHavePhotosInPeriod(DateTime start, DateTime end)
        {
            return Task<ICollection<Cluster>>.Factory.StartNew(() =>
            {
                var kphotos = _kooboodelService.FetchPhotosIdInPeriod(start, end);
                var dict = new Dictionary<string, Photo>();
                foreach (var kphoto in kphotos)
                {
                    ZalmetoPhoto photo = _kooboodelService.FetchPhotoById(kphoto.pid);
                    if (photo != null)
                        dict.Add(kphoto.pid, CreatePhotoFromKPhoto(photo));
                    else
                        continue;
                }
                var clusters = new Collection<Cluster>();
                // Groups by TakenDate formatted as "MMMM yyyy" in the current culture, for example
                // "March 2014". Sorting first makes the groups come out in date order, since
                // GroupBy keeps first-seen order, and makes photos[0] the earliest photo in each
                // group.
                foreach (var group in from p in dict.Values orderby p.TakenDate group p by p.TakenDate.ToString(@"MMMM yyyy") into monthGroup select monthGroup)
                {
                    var photos = group.ToList();
                    if (photos.Count == 0)
                    {
                        continue;
                    }
                    // Uses the remote id when there is one and falls back to Id, so both MainImage
                    // and Thumbnails hold displayable ids.
                    var feature = photos.Select(p => string.IsNullOrEmpty(p.ZalmetoId) ? p.Id : p.ZalmetoId).ToList();
                    var cluster = new Cluster()
                    {
                        StartDate = photos[0].TakenDate,
                        Type = ClusterType.Remote,
                        Title = group.Key,
                        MainImage = feature.First(),
                        Count = photos.Count,
                        Photos = photos
                    };
                    // Thumbnails hold at most four ids. For example, 7 photos give the first 4
                    // ids, and 2 photos give both.
                    if (photos.Count >= 4)
                    {
                        IList<String> subFeatures = feature.Take(4).ToList();
                        cluster.Thumbnails = subFeatures.ToList();
                    }
                    else
                    {
                        IList<String> subFeatures = feature.ToList();
                        cluster.Thumbnails = subFeatures.ToList();
                    }
                    clusters.Add(cluster);
                }
                // The message date is the first day of the month of the earliest cluster. With no
                // clusters, DateTime.MinValue marks an empty result.
                if (clusters.Count > 0)
                {
                    var first = clusters.First();
                    var date = new DateTime(first.StartDate.Year, first.StartDate.Month, 1);
                    _messenger.Publish<CalenderClusterMessage>(new CalenderClusterMessage(this, clusters, date));
                }
                else
                {
                    _messenger.Publish<CalenderClusterMessage>(new CalenderClusterMessage(this, clusters, DateTime.MinValue));
                }
                return clusters;
            });
        }

        /// <summary>
        /// Works the same way as the month version, but groups by day using "MMM d, yyyy", for
        /// example "Mar 5, 2014".
        /// </summary>
        public Task<ICollection<Cluster>> GetDayClustersHavePhotosInPeriod(DateTime start, DateTime end)
        {
            return Task<ICollection<Cluster>>.Factory.StartNew(() =>
            {
                var kphotos = _kooboodelService.FetchPhotosIdInPeriod(start, end);
                var dict = new Dictionary<string, Photo>();
                foreach (var kphoto in kphotos)
                {
                    ZalmetoPhoto photo = _kooboodelService.FetchPhotoById(kphoto.pid);
                    if (photo != null)
                        dict.Add(kphoto.pid, CreatePhotoFromKPhoto(photo));
                    else
                        continue;
                }
                var clusters = new Collection<Cluster>();
                foreach (var grouping in from p in dict.Values orderby p.TakenDate group p by p.TakenDate.ToString(@"MMM d, yyyy") into dayGroup select dayGroup)
                {
                    var photos = grouping.ToList();
                    if (photos.Count == 0)
                    {
                        continue;
                    }
                    var feature = photos.Select(p => string.IsNullOrEmpty(p.ZalmetoId) ? p.Id : p.ZalmetoId).ToList();
                    var cluster = new Cluster()
                    {
                        StartDate = photos[0].TakenDate,
                        Type = ClusterType.Remote,
                        Title = grouping.Key,
                        MainImage = feature.First(),
                        Count = photos.Count,
                        Photos = photos
                    };
                    if (photos.Count >= 4)
                    {
                        IList<String> subFeatures = feature.Take(4).ToList();
                        cluster.Thumbnails = subFeatures.ToList();
                    }
                    else
                    {
                        IList<String> subFeatures = feature.ToList();
                        cluster.Thumbnails = subFeatures.ToList();
                    }
                    clusters.Add(cluster);
                }
                if (clusters.Count > 0)
                {
                    var first = clusters.First();
                    // This is still the first day of the month of the earliest day-cluster, not
                    // the day itself.
                    var date = new DateTime(first.StartDate.Year, first.StartDate.Month, 1);
                    _messenger.Publish<CalenderClusterMessage>(new CalenderClusterMessage(this, clusters, date));
                }
                else
                {
                    _messenger.Publish<CalenderClusterMessage>(new CalenderClusterMessage(this, clusters, DateTime.MinValue));
                }
                return clusters;

            });
        }

        public Task<ICollection<DateTime>> GetAllYearMonthHavePhotosAsync()
        {
            return Task<ICollection<DateTime>>.Factory.StartNew(GetAllYearMonthHavePhotos);
        }
        /// <summary>
        /// Turns each year/month pair into the first day of that month, publishes the list, and
        /// returns the same list.
        /// </summary>
        private ICollection<DateTime> GetAllYearMonthHavePhotos()
        {
            var yms = _kooboodelService.FetchYearMonthHasPhotos();
            var dateTimes = yms.Select(y => new DateTime(y.Year, y.Month, 1)).ToList();
            _messenger.Publish<GetAllYearMonthMessage>(new GetAllYearMonthMessage(this, dateTimes));
            return dateTimes;
        }

        public ILogger GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Loads the album's full photo list and replaces cluster.Photos with it.
        /// </summary>
        public Task<ICollection<Photo>> LoadPhotosForServerAlbumAsync(Cluster cluster)
        {
            return Task<ICollection<Photo>>.Factory.StartNew(() => GetAllPhotoFromServerAlbum(cluster));
        }

        /// <summary>
        /// Same as the overload above, but keeps only photos taken from start inclusive to end
        /// exclusive.
        /// </summary>
        public Task<ICollection<Photo>> LoadPhotosForServerAlbumAsync(Cluster cluster, DateTime start, DateTime end)
        {
            return Task<ICollection<Photo>>.Factory.StartNew(() => GetAllPhotoFromServerAlbum(cluster, start, end));
        }

        public Task<IEnumerable<Photo>> GetAllPhotosForLinkedAlbumAsync(Cluster cluster, string linkOnlineAlbumId)
        {
            return Task<IEnumerable<Photo>>.Factory.StartNew(() => this.GetAllPhotosForLinkedAlbum(cluster, linkOnlineAlbumId, DateTime.MinValue, DateTime.MaxValue));
        }

        public Task<IEnumerable<Photo>> GetAllPhotosForLinkedAlbumAsync(Cluster cluster, string linkOnlineAlbumId, DateTime start, DateTime end)
        {
            return Task<IEnumerable<Photo>>.Factory.StartNew(() => this.GetAllPhotosForLinkedAlbum(cluster, linkOnlineAlbumId, start, end));
        }

        /// <summary>
        /// Merges the local cluster's photos with the linked online album's photos. Photos that
        /// share a non-empty ZalmetoId are counted once, and the local copy wins because it comes
        /// first. The date filter excludes both ends, unlike GetAllPhotoFromServerAlbum. It is
        /// skipped only when both bounds are the MinValue/MaxValue defaults.
        /// </summary>
        private IEnumerable<Photo> GetAllPhotosForLinkedAlbum(Cluster cluster, string linkOnlineAlbumId, DateTime start, DateTime end)
        {
            IEnumerable<Photo> union = cluster.Photos.Union(from p in this._kooboodelService.FetchAlbumPhotos(linkOnlineAlbumId) select this.CreatePhotoFromKPhoto(p), this._linkedAlbumPhotoEqualityComparer);
            List<Photo> photos;
            if (start != DateTime.MinValue || end != DateTime.MaxValue)
            {
                photos = union.Where((Photo p) => p.TakenDate > start && p.TakenDate < end).ToList();
            }
            else
            {
                photos = union.ToList();
            }
            this._messenger.Publish<GetAllPhotosForLinkedAlbumMessage>(new GetAllPhotosForLinkedAlbumMessage(this, photos, cluster));
            return photos;
        }
        public String GetWebPhotoUrl(String pid, int width, int height)
        {
            return _kooboodelService.GetPhotoDisplayUrl(pid, width, height);
        }

        public Task<ICollection<PhotoComment>> GetAllCommentsForPhoto(Photo photo)
        {
            return Task<ICollection<PhotoComment>>.Factory.StartNew(() => GetAllComments(photo));
        }

        public Task<ICollection<PhotoComment>> AddCommentsForPhoto(Photo photo, string comment)
        {
            return Task<ICollection<PhotoComment>>.Factory.StartNew(() => AddComments(photo, comment));
        }
        /// <summary>
        /// If the photo has no remote id, it is uploaded first and the returned id stored on it. An
        /// empty id ends the call without posting the comment. The task result is null on every
        /// path.
        /// </summary>
        private ICollection<PhotoComment> AddComments(Photo photo, string comment)
        {
            if (string.IsNullOrEmpty(photo.ZalmetoId))
            {
                var photoid = _kooboodelService.UploadPhoto(photo);
                if (string.IsNullOrEmpty(photoid))
                    return null;
                photo.ZalmetoId = photoid;
            }

            _kooboodelService.AddCommentsForPhoto(photo.ZalmetoId, comment);
            return null;
        }
        /// <summary>
        /// A photo whose ZalmetoId is null gets an empty list, which is still published. For
        /// received shared photos the contact id is sent along, or "" when it is null; otherwise
        /// null is sent.
        /// </summary>
        private ICollection<PhotoComment> GetAllComments(Photo photo)
        {
            ICollection<PhotoComment> comments = new Collection<PhotoComment>();
            if (photo.ZalmetoId != null)
            {
                string uid = null;
                var shared = photo as SharedPhoto;
                if (shared != null && shared.IsReceived)
                {
                    uid = (shared.ContactId == null) ? "" : shared.ContactId;
                }
                foreach (ZalmetoPhotoComment comment in _kooboodelService.FetchAllCommentsForPhoto(photo.ZalmetoId, uid))
                {
                    comments.Add(CreatePhotoCommentFromZalmetoComment(comment));
                }
            }
            _messenger.Publish<GetPhotoCommentsMessage>(new GetPhotoCommentsMessage(this, comments.ToList()));
            return comments;
        }
        private PhotoComment CreatePhotoCommentFromZalmetoComment(ZalmetoPhotoComment kcomment)
        {
            return new PhotoComment()
            {
                FullName = kcomment.fullname,
                Message = kcomment.message,
                Time = kcomment.timestamp,
                UserId = kcomment.uid,
            };
        }

        /// <summary>
        /// Only Remote clusters are sent to the service, as a fire-and-forget task; local clusters
        /// are ignored.
        /// </summary>
        public void UpdateCluster(Cluster cluster)
        {
            if (cluster.Type == ClusterType.Remote)
            {
                Task.Factory.StartNew(() => this._kooboodelService.UpdateCluster(cluster));
            }
        }

        /// <summary>
        /// Remote photos go to the service and its result is returned. Local photos are saved to
        /// the database, and any exception is logged and turned into false.
        /// </summary>
        public Task<bool> UpdatePhoto(Photo photo, bool IsRemote)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                if (IsRemote)
                    return _kooboodelService.UpdatePhoto(photo);
                else
                {
                    try
                    {
                        _localDb.SavePhoto(photo);
                        return true;
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Exception on saving photo " + e.Message);
                        return false;
                    }
                }

            });
        }
        /// <summary>
        /// A local rotate applies RotateAngle to the file on disk. The angle is then reset to 0
        /// whether or not the rotation succeeded.
        /// </summary>
        public Task<bool> RotatePhoto(Photo photo, bool IsRemote)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                if (IsRemote)
                    return _kooboodelService.RotatePhoto(photo);
                else
                {
                    var result = _photoUtilities.RotateImage(photo.FullPath, photo.RotateAngle);
                    photo.RotateAngle = 0;
                    return result;
                }
            });
        }

        /// <summary>
        /// A local download reads the whole source file into memory, removes any existing file at
        /// the target, and writes the bytes. A failed read or any exception during the write
        /// returns false.
        /// </summary>
        public Task<bool> DownloadPhoto(Photo photo, string path, bool isRemote)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                if (isRemote)
                {
                    return _kooboodelService.DownloadPhoto(photo, path);
                }
                else
                {
                    byte[] content;
                    if (! _fileStore.TryReadBinaryFile(photo.FullPath, out content))
                        return false;
                    try
                    {
                        if (_fileStore.Exists(path))
                        {
                            _fileStore.DeleteFile(path);
                        }
                        _fileStore.WriteFile(path,content);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;   
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the caller's thread, with no task around it.
        /// </summary>
        public void DownloadMultiplePhotos(List<Photo> photos, string path)
        {
            _kooboodelService.DownloadMultiplePhotos(photos, path);
        }

        private ICollection<Photo> GetAllPhotoFromServerAlbum(Cluster cluster)
        {
            ICollection<ZalmetoPhoto> kPhotos = _kooboodelService.FetchAlbumPhotos(cluster.Id);
            var photos = kPhotos.Select(kp=>CreatePhotoFromKPhoto(kp)).ToList();
            cluster.Photos = photos;
            _messenger.Publish<ListServerAlbumMessage>(new ListServerAlbumMessage(this, cluster, photos));
            return photos;
        }

        private ICollection<Photo> GetAllPhotoFromServerAlbum(Cluster cluster, DateTime start, DateTime end)
        {
            var kPhotos = _kooboodelService.FetchAlbumPhotos(cluster.Id);
            var photos = kPhotos.Select(kp => CreatePhotoFromKPhoto(kp)).Where(t => t.TakenDate >= start && t.TakenDate < end).ToList();
            cluster.Photos = photos;
            _messenger.Publish<ListServerAlbumMessage>(new ListServerAlbumMessage(this, cluster, photos));
            return photos;
        }

        /// <summary>
        /// CreateDate is built from separate year/month/day fields, so an invalid combination
        /// throws. dateTaken is read as seconds since the Unix epoch and moved to local time; for
        /// example, "86400" gives 1970-01-02 00:00 UTC in local time. A null or non-numeric
        /// dateTaken makes int.Parse throw.
        /// </summary>
        private Photo CreatePhotoFromKPhoto(ZalmetoPhoto zalmetoPhoto)
        {
            var photo = new Photo();
            photo.Title = zalmetoPhoto.title;
            photo.ZalmetoId = zalmetoPhoto.id;
            photo.Url = zalmetoPhoto.pathBase;
            photo.RotateAngle = zalmetoPhoto.rotation;
            photo.Name = zalmetoPhoto.filenameOriginal;
            photo.CreateDate = new DateTime(zalmetoPhoto.dateUploadedYear, zalmetoPhoto.dateUploadedMonth, zalmetoPhoto.dateUploadedDay);

            photo.TakenDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(int.Parse(zalmetoPhoto.dateTaken)).ToLocalTime();
            return photo;
        }

        #region Private Methods

        /// <summary>
        /// LongRunning asks the scheduler for a dedicated thread, since the worker blocks on
        /// WaitAny for the repository's whole lifetime.
        /// </summary>
        private void StartUploader()
        {
            Task.Factory.StartNew(UploadWorker, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// When both events are set, WaitAny returns the lowest index. Putting _eventWork first
        /// means pending work is processed before a stop is honoured.
        /// </summary>
        private void UploadWorker()
        {
            WaitHandle[] handles = new WaitHandle[2];
            handles[0] = _eventWork;  // Order matters
            handles[1] = _eventStop;

            while (true)
            {
                int returnValue = WaitHandle.WaitAny(handles);
                if (returnValue == 1)
                {
                    // _eventStop
                    return;
                }
                if (returnValue == 0)
                {
                    // _eventWork                    
                    DoUpload();
                }
            }
        }

        private enum UploadType
        {
            New,
            Delete,
            Update,
            AddPhoto,
            DeletePhoto,
        }

        /// <summary>
        /// Each pass sends all pending deletions, then either sends a batch of up to _packSize
        /// uploads or counts one waiting pass. It returns as soon as the upload queue is empty.
        /// Service calls happen outside the lock, so producers can keep queuing. For example, 1,200
        /// queued go out as 500 and 500 in the first two passes, then the remaining 200 after 11
        /// waiting passes.
        /// </summary>
        private void DoUpload()
        {
            int skipCount = 0;
            while (true)
            {
                IList<Photo> beDeletePhotos;
                //deletions go first, since a photo in the delete list overrides its pending upload
                lock (_uploadListLock)
                {
                    // Takes a snapshot and clears it under the lock, so deletions queued during
                    // the service call wait for the next pass.
                    beDeletePhotos = _deleteDictionary.Values.ToList();
                    _deleteDictionary.Clear();
                }
                if (beDeletePhotos.Count > 0)
                {
                    _kooboodelService.DeletePhotoMetaData(beDeletePhotos);
                }
                List<Photo> beUploadPhotos = new List<Photo>();
                lock (_uploadListLock)
                {
                    if (_uploadDictionary.Count > 0)
                    {
                        // Sends when the queue is larger than a full batch, or once it has waited
                        // more than _maxSkip passes.
                        if (_uploadDictionary.Count > _packSize || skipCount > _maxSkip)
                        {
                            beUploadPhotos = _uploadDictionary.Values.Take(_packSize).ToList();
                            foreach (Photo photo in beUploadPhotos)
                            {
                                // Removing the sent photos under the lock keeps the next pass from
                                // sending them again.
                                _uploadDictionary.Remove(photo.FullPath);
                            }
                        }
                        else
                        {
                            skipCount++;
                        }
                    }
                    else
                        return;
                }

                if (beUploadPhotos.Count > 0)
                {
                    skipCount = 0;
                    foreach (Photo photo in beUploadPhotos)
                        _photoScanner.LoadExif(photo);
                    var uploaded = _kooboodelService.UploadPhotoMetaData(beUploadPhotos);
                    foreach (Photo photo in beUploadPhotos)
                    {
                        photo.Exif = null;
                        // The |= keeps an earlier Uploaded=true from being cleared by a failed
                        // batch. Failed photos are not queued again here; they stay
                        // Uploaded=false, so AnalyzePhotos queues them again on a later scan.
                        photo.Uploaded |= uploaded;
                    }
                    if (uploaded)
                        _localDb.SavePhotos(beUploadPhotos);
                }
                // The 100 ms pause per pass sets the pace of the waiting-pass count behind
                // _maxSkip.
                Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// The first request for a path wins, and later ones are ignored while it waits. A path
        /// already pending deletion is added and then removed at once, so it never uploads. The
        /// worker is woken only when something is waiting to upload.
        /// </summary>
        private void UploadPhotoMetadata(IEnumerable<Photo> photos)
        {
            lock (_uploadListLock)
            {
                foreach (Photo p in photos)
                {
                    if (!_uploadDictionary.ContainsKey(p.FullPath))
                        _uploadDictionary[p.FullPath] = p;
                    if (_deleteDictionary.ContainsKey(p.FullPath))//delete and upload in same time
                        _uploadDictionary.Remove(p.FullPath);
                }
                if (_uploadDictionary.Count > 0)
                    _eventWork.Set();
            }
        }

        /// <summary>
        /// A deletion replaces any pending upload for the same path. The worker is always woken,
        /// even for an empty input.
        /// </summary>
        private void DeletePhotoMetadata(IEnumerable<Photo> photos)
        {
            lock (_uploadListLock)
            {
                foreach (Photo p in photos)
                {
                    if (!_deleteDictionary.ContainsKey(p.FullPath))
                        _deleteDictionary[p.FullPath] = p;
                    if (_uploadDictionary.ContainsKey(p.FullPath))
                        _uploadDictionary.Remove(p.FullPath);
                }
                _eventWork.Set();
            }
        }

        private bool UploadPhotosMetadata(ICollection<Photo> photos)
        {
            try
            {
                foreach (Photo photo in photos)
                {
                    _photoScanner.LoadExif(photo);
                }
                if (_kooboodelService.UploadPhotoMetaData(photos))
                {
                    foreach (Photo photo in photos)
                        photo.Uploaded = true;
                    _localDb.SavePhotos(photos);
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error("UploadClusterMetadata fail - {0}", e);
            }
            finally
            {
                foreach (Photo photo in photos)
                    photo.Exif.Clear();
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Builds the people clusters, publishes them, and returns them.
        /// </summary>
        public Task<ICollection<Cluster>> GetAllPeopleClustersAsync(string seq = null)
        {
            return Task<ICollection<Cluster>>.Factory.StartNew(() =>
            {
                ICollection<Cluster> clusters = GetAllPeopleClusters(seq);
                this._messenger.Publish<GetAllPeopleClusterMessage>(new GetAllPeopleClusterMessage(this, clusters));
                return clusters;
            });
        }

        /// <summary>
        /// Publishes the raw friend list first. It then builds one cluster per friend, each needing
        /// its own photo fetch, and drops friends with no shared photos, for which the builder
        /// returns null.
        /// </summary>
        private ICollection<Cluster> GetAllPeopleClusters(string seq = null)
        {
            var shareFriends = _kooboodelService.FetchAllShareFriends();
            this._messenger.Publish<GetAllPeopleClusterRawMessage>(new GetAllPeopleClusterRawMessage(this, shareFriends));
            return shareFriends.Select(kContact => CreatePeopleClusterFromShareFriends(kContact)).Where(c => !(c == null)).ToList();
        }

        /// <summary>
        /// Requests pages from 1 until the service reports no more, publishing each page with seq
        /// as it arrives. The cluster's count, cover, thumbnails and photos are then set from all
        /// pages. Unlike the calendar clusters, Thumbnails is not capped at four.
        /// </summary>
        public Task<ICollection<Photo>> GetPeopleClusterPhotos2Async(Cluster cluster, string seq)
        {
            return Task<ICollection<Photo>>.Factory.StartNew(() =>
            {
                var photos = new List<Photo>();
                int page = 1;
                while (true)
                {
                    bool hasMore;
                    var newphotos = GetPeopleClusterPhotos2(cluster.Id, page, out hasMore);
                    this._messenger.Publish<GetPeopleClusterPhotos2Message>(new GetPeopleClusterPhotos2Message(this, cluster, newphotos,seq));
                    photos.AddRange(newphotos);
                    if (!hasMore)
                        break;
                    ++page;
                }
                var thumbnails = photos.Select(p => p.ZalmetoId).ToList();

                cluster.Count = thumbnails.Count;
                cluster.MainImage = thumbnails.FirstOrDefault();
                cluster.Thumbnails = thumbnails.ToList();
                cluster.Photos = photos;
                this._messenger.Publish<GetPeopleClusterPhotosMessage>(new GetPeopleClusterPhotosMessage(this, cluster));

                return photos;
            });
        }

        private List<Photo> GetPeopleClusterPhotos2(string contactid, int page, out bool hasMore)
        {
            return _kooboodelService.FetchExchangedPhotosForContact2(contactid, page, out hasMore).Select(kPhoto => CreatePhotoFromKExchangePhoto(kPhoto, contactid)).ToList();

        }

        /// <summary>
        /// Resolves the email to a uid first. An unknown email gives "", which yields an empty
        /// photo list without a service call, so the cluster ends up with Count 0 and a null
        /// MainImage.
        /// </summary>
        public Task<ICollection<Photo>> GetPeopleClusterPhotosAsync(Cluster cluster, string email)
        {
            return Task<ICollection<Photo>>.Factory.StartNew(() =>
            {
                 string uid = getUidFromEmail(email);
                 var photos = GetPeopleClusterPhotos(uid);

                 var thumbnails = photos.Select(p => p.ZalmetoId).ToList();

                 cluster.Count = thumbnails.Count;
                 cluster.MainImage = thumbnails.FirstOrDefault();
                 cluster.Thumbnails = thumbnails.ToList();
                 cluster.Photos = photos;
                 this._messenger.Publish<GetPeopleClusterPhotosMessage>(new GetPeopleClusterPhotosMessage(this, cluster));

                 return photos;
            });
        }
        
        /// <summary>
        /// Fetches the full friend list and returns the uid of the first exact, case-sensitive
        /// email match.
        /// </summary>
        private string getUidFromEmail(string email)
        {
            //先读取所有的，然后逐个比较
            List<ShareFriend> shareFriends = _kooboodelService.FetchAllShareFriends();
            foreach (var share in shareFriends)
            {
                if (share.email == email)
                {
                    return share.uid;
                }
            }
            //如果没有找到，就返回空
            return "";
        }
        
        /// <summary>
        /// Waits inside its own task for GetAllClusters, passing the refresh flags with reset
        /// false, and collects the photos of every returned cluster in cluster order.
        /// </summary>
        public Task<Collection<Photo>> GetAllPhotos(bool refreshServer = false, bool refreshLocal = false)
        {
            return Task.Factory.StartNew(() =>
            {
                Collection<Photo> photos = new Collection<Photo>();
                var clusters = this.GetAllClusters(refreshServer, refreshLocal, false).Result;
                foreach (Cluster c in clusters)
                {
                    foreach (Photo p in c.Photos)
                    {
                        photos.Add(p);
                    }
                }
                return photos;
            });
        }

        /// <summary>
        /// A local cluster's folder is renamed by replacing the last path segment with the title;
        /// for example, "C:\Pics\Trip" becomes "C:\Pics\Beach". On success the title and paths are
        /// updated, and each photo's Id is reset from its new FullPath. The new title is then sent
        /// to the server album, if one is found.
        /// </summary>
        public Task<bool> ChangeTitleAsync(Cluster cluster, string title)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                var ret = true;
                var old_title = cluster.Title;
                if(cluster.Type == ClusterType.Local)
                {
                    // The parent is found by the last backslash. A path with no backslash gives
                    // -1, Substring then throws, and the task faults.
                    var lastslash = cluster.FullPath.LastIndexOf('\\');
                    var newdir = _fileStore.PathCombine(cluster.FullPath.Substring(0, lastslash), title);
                    ret = _photoUtilities.RenameFolder(cluster.FullPath, newdir);
                    if(ret)
                    {
                        cluster.Title = title;
                        cluster.FullPath = newdir;
                        foreach (Photo x in cluster.Photos)
                        { 
                            x.Path = newdir;
                            x.Id = x.FullPath;
                        }
                    }
                }
                // A failed rename skips the server update, and the task returns false.
                if(ret && _serverClusters != null)
                {
                    // A remote cluster updates itself. A local cluster updates the first server
                    // album that had the old title, so if several albums share that title, only
                    // one is renamed.
                    var serverCluster = cluster.Type == ClusterType.Remote ? cluster : _serverClusters.FirstOrDefault(c => c.Title == old_title);
                    if(serverCluster != null)
                    {
                        serverCluster.Title = title;
                        _kooboodelService.UpdateCluster(serverCluster);
                    }
                }
                return ret;
            });
        }

        private Cluster CreatePeopleClusterFromZalmetoContact(ZalmetoBririroContact kContact)
        {
           var photos= GetPeopleClusterPhotos(kContact.id);
            if (photos.Count == 0) return null;
            var thumbnails = photos.Select(p => p.ZalmetoId).ToList();

            var cluster = new Cluster()
            {
                Id = kContact.id,
                Type = ClusterType.PeopleWhoSharedWithMe,
                Title = kContact.name,
                Count = thumbnails.Count,
                MainImage = thumbnails.First(),
                Thumbnails = thumbnails.ToList(),
                Photos = photos
            };
            return cluster;
        }

        /// <summary>
        /// A friend without a uid is looked up by email, with 4 passed as the limit argument; Id
        /// and Title are then the email. A friend with a uid uses the uid, with 100 passed, and the
        /// friend's full name as Title. It returns null when there are no photos, so First() below
        /// always has an element.
        /// </summary>
        private Cluster CreatePeopleClusterFromShareFriends(ShareFriend shareFriend)
        {
            List<Photo> photos;
            if (string.IsNullOrEmpty(shareFriend.uid))
            {
                photos = GetPeopleClusterPhotosByEmail(shareFriend.email);
            }
            else { 
                photos = GetPeopleClusterPhotosByUid(shareFriend.uid);
            }
            if (photos.Count == 0) return null;
            var thumbnails = photos.Select(p => p.ZalmetoId).ToList();

            var cluster = new Cluster()
            {
                Type = ClusterType.PeopleWhoSharedWithMe,
                Count = thumbnails.Count,
                MainImage = thumbnails.First(),
                Thumbnails = thumbnails.ToList(),
                Photos = photos
            };
            if (string.IsNullOrEmpty(shareFriend.uid))
            {
                cluster.Id = shareFriend.email;
                cluster.Title = shareFriend.email;
            }
            else { 
                cluster.Id = shareFriend.uid;
                cluster.Title = shareFriend.fullname;
            }
            return cluster;
        }

        /// <summary>
        /// Looks photos up by uid; the argument is treated as a uid.
        /// </summary>
        private List<Photo> GetPeopleClusterPhotos(string contactid)
        {
            return GetPeopleClusterPhotosByUid(contactid);
        }

        /// <summary>
        /// An empty email returns an empty list without calling the service. Each shared object can
        /// hold several photos, and all of them are flattened into one list.
        /// </summary>
        private List<Photo> GetPeopleClusterPhotosByEmail(string email)
        {
            if (String.IsNullOrEmpty(email))
            {
                return new List<Photo>();
            }
            var sharedPhotos = _kooboodelService.FetchExchangedPhotosForContactEmail(email, false, 4);
            var photoData = new List<Photo>();
            foreach (var zalmetoSharedObj in sharedPhotos)
            {
                photoData.AddRange(CreatePhotosFromZalmetoSharedObj(zalmetoSharedObj, email));
            }
            return photoData;

        }
        
        /// <summary>
        /// An empty uid returns an empty list without calling the service, so callers that resolved
        /// no uid get no photos.
        /// </summary>
        private List<Photo> GetPeopleClusterPhotosByUid(string uid)
        {
            if (String.IsNullOrEmpty(uid))
            {
                return new List<Photo>();
            }

            var sharedPhotos = _kooboodelService.FetchExchangedPhotosForContactUid(uid, false, 100);
            var photoData = new List<Photo>();
            foreach (var zalmetoSharedObj in sharedPhotos)
            {
                photoData.AddRange(CreatePhotosFromZalmetoSharedObj(zalmetoSharedObj, uid));
            }
            return photoData;
        }

        /// <summary>
        /// A null, empty or non-numeric value becomes 0, which the callers turn into the Unix
        /// epoch. For example, "abc" maps to 1970-01-01 UTC in local time.
        /// </summary>
        private long ValidateTimeStamp(string timestamp)
        {
            long x;
            if (long.TryParse(timestamp, out x))
                return x;
            else
                return 0;
        }

        /// <summary>
        /// Each photo is built in its own try block, so one bad value, such as a rotation string
        /// int.Parse rejects, only drops that photo after logging it. Timestamps go through
        /// ValidateTimeStamp, so bad ones become the epoch instead of throwing. IsReceived is true
        /// when the owner differs from the current user id.
        /// </summary>
        private IEnumerable<SharedPhoto> CreatePhotosFromZalmetoSharedObj(ZalmetoSharedObj zalmetoSharedObj, string contactId)
        {
            var photos = new List<SharedPhoto>();
            foreach (ZalmetoSharedPhoto zalmetoPhoto in zalmetoSharedObj.photos)
            {
                try
                {
                    photos.Add(new SharedPhoto
                    {
                        ShareId = zalmetoSharedObj.shareId,
                        ShareTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(ValidateTimeStamp(zalmetoSharedObj.timestamp)).ToLocalTime(),
                        IsReceived = zalmetoPhoto.ownerUid != _kooboodelService.GetUserId(),
                        ContactId = (contactId == null) ? "" : contactId,
                        Title = (zalmetoPhoto.title == null) ? "" : zalmetoPhoto.title,
                        ZalmetoId = zalmetoPhoto.pid,
                        Url = zalmetoPhoto.pathBase,
                        RotateAngle = int.Parse(zalmetoPhoto.rotation),
                        Name = zalmetoPhoto.filenameOriginal,
                        CreateDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(ValidateTimeStamp(zalmetoPhoto.dateUploaded)).ToLocalTime(),
                        TakenDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(ValidateTimeStamp(zalmetoPhoto.dateTaken)).ToLocalTime()
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error("create sharephoto error", ex);
                }
            }
            return photos;
        }

        /// <summary>
        /// Unlike the shared-object path, there is no per-photo catch here. A bad lastUpdateTime
        /// for DateTime.Parse, or a bad dateTaken for int.Parse, throws out of the Select in
        /// GetPeopleClusterPhotos2 and faults the paging task.
        /// </summary>
        private Photo CreatePhotoFromKExchangePhoto(ZalmetoExcahngedPhoto zalmetoPhoto, string contactId)
        {
            var photo = new SharedPhoto
            {
                ShareId = zalmetoPhoto.shareid,
                ShareTime = DateTime.Parse(zalmetoPhoto.lastUpdateTime),
                IsReceived = zalmetoPhoto.owner != _kooboodelService.GetUserId(),
                ContactId = contactId,
                Title = zalmetoPhoto.title,
                ZalmetoId = zalmetoPhoto.id,
                Url = zalmetoPhoto.pathBase,
                RotateAngle = zalmetoPhoto.rotation,
                Name = zalmetoPhoto.filenameOriginal,
                CreateDate = new DateTime(zalmetoPhoto.dateUploadedYear, zalmetoPhoto.dateUploadedMonth, zalmetoPhoto.dateUploadedDay),
                TakenDate = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(int.Parse(zalmetoPhoto.dateTaken)).ToLocalTime()
            };

            return photo;
        }

        /// <summary>
        /// Photos without a ZalmetoId never compare equal to anything, not even themselves, so
        /// Union keeps every such local photo. GetHashCode returns 0 for a null id; this does not
        /// conflict with Equals, since those photos never match.
        /// </summary>
        private class LinkedAlbumPhotoEqualityComparer : IEqualityComparer<Photo>
        {
            public bool Equals(Photo x, Photo y)
            {
                if (string.IsNullOrEmpty(x.ZalmetoId) || string.IsNullOrEmpty(y.ZalmetoId))
                    return false;
                return x.ZalmetoId == y.ZalmetoId;
            }
            public int GetHashCode(Photo obj)
            {
                return obj.ZalmetoId == null ? 0 : obj.ZalmetoId.GetHashCode();
            }
        }

        /// <summary>
        /// Compares photos by their directory Path with exact case, so any two photos in the same
        /// folder count as equal.
        /// </summary>
        private class PhotoPathComparer : IEqualityComparer<Photo>
        {
            public bool Equals(Photo x, Photo y)
            {
                return x.Path.Equals(y.Path);
            }

            public int GetHashCode(Photo obj)
            {
                return obj.Path.GetHashCode();
            }

        }
    }
}
