/*
 * Photos found on disk are grouped into one local cluster per folder, passed through the
 * cluster-analysis chain, and the results are reported. CollectFolders walks each tree
 * depth-first. It reuses records already in dbPhotos and removes them from it, loads new files
 * with their EXIF taken date, and raises FoundPhotoEvent with a running count. Analyze stores each
 * reported cluster by folder path, raises FoundClusterEvent and queues a New update message.
 * CancelScanning moves a generation counter; every scan compares it with the value it read at
 * start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Zalmeto.Core.Logic.ClusterAnalysis;
using Zalmeto.Core.Logic.ClusterAnalysis.Heuristics;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.PhotoScanner;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Core.Plugins.Wpf.PhotoScanner
{
    // Walks the photo folders, makes a folder cluster per folder with photos and runs them through the heuristics chain.
    public class WpfPhotoScanner : IPhotoScanner
    {
        /// <summary>
        /// EXIF tag id for the original capture date and time, stored as text in the form
        /// "yyyy:MM:dd HH:mm:ss".
        /// </summary>
        private const int DateTimeOriginal = 0x9003;
        /// <summary>
        /// Compared with the lowercased extension, so ".JPG" counts; a file without an extension
        /// gives "" and is not a photo.
        /// </summary>
        private static readonly string[] PhotoExtensions = { ".jpg", ".jpeg", ".jpe", ".png", ".bmp", ".gif" };
        private readonly IConfiguration _configuration;
        private readonly ILogger _logger;
        /// <summary>
        /// Scan generation. Each scan notes it at start and stops once CancelScanning has moved it
        /// on; Volatile and Interlocked make a change from another thread visible.
        /// </summary>
        private int _generation;

        public WpfPhotoScanner(IConfiguration configuration, ILogger logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        public event FoundPhotoEventHandler FoundPhotoEvent;

        public event FoundClusterEventHandler FoundClusterEvent;

        public bool IsPhoto(string path)
        {
            return PhotoExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        // The file's facts; TakenDate is the file time until GetTakenDate reads the EXIF date.
        public Photo LoadPhotoInfo(string path)
        {
            var file = new FileInfo(path);
            if (!file.Exists)
                return null;
            // Path holds the folder and Name the file name; Id is set from FullPath and is the key
            // FindPhoto looks up in dbPhotos.
            var photo = new Photo(_configuration.DeviceId)
            {
                Path = file.DirectoryName,
                Name = file.Name,
                Size = file.Length,
                CreateDate = file.CreationTime,
                TakenDate = file.LastWriteTime,
                FoundDate = DateTime.Now
            };
            photo.Id = photo.FullPath;
            return photo;
        }

        public void GetTakenDate(Photo photo)
        {
            try
            {
                // libgdiplus reads EXIF only from a file, not from a stream.
                using (var image = Image.FromFile(Path.Combine(photo.Path, photo.Name)))
                {
                    // Photos without the tag keep the file's last-write time as TakenDate.
                    if (!image.PropertyIdList.Contains(DateTimeOriginal))
                        return;
                    var text = ExifValue(image.GetPropertyItem(DateTimeOriginal));
                    DateTime taken;
                    // Any other layout, or an empty value, fails to parse and leaves TakenDate as
                    // it was.
                    if (DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out taken))
                        photo.TakenDate = taken;
                }
            }
            catch (Exception e)
            {
                // Unreadable or non-image files only log a warning; the scan goes on.
                _logger.Warn("GetTakenDate {0}: {1}", photo.Name, e.Message);
            }
        }

        // The text and whole-number EXIF tags, keyed by tag id ("0x9003").
        public void LoadExif(Photo photo)
        {
            var exif = new Dictionary<string, string>();
            try
            {
                using (var image = Image.FromFile(Path.Combine(photo.Path, photo.Name)))
                {
                    foreach (var item in image.PropertyItems)
                    {
                        var value = ExifValue(item);
                        if (value != null)
                            exif[string.Format("0x{0:X4}", item.Id)] = value;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("LoadExif {0}: {1}", photo.Name, e.Message);
            }
            // Set even when reading fails, so Exif then holds only the tags read before the error,
            // or none.
            photo.Exif = exif;
        }

        public void CancelScanning()
        {
            // A scan running with the old generation stops at its next check; scans started later
            // read the new value and run normally.
            Interlocked.Increment(ref _generation);
        }

        public void ScanForPhotos(string path, Dictionary<string, Cluster> clusters, Dictionary<string, Photo> dbPhotos, BlockingCollection<PhotoItemUpdateMessage> updateItemCollection)
        {
            // Read once before any work, so a cancel during this scan shows up as a different
            // value.
            var generation = Volatile.Read(ref _generation);
            var folders = new Dictionary<string, Cluster>();
            // Running count for FoundPhotoEvent, shared by every folder and root of one scan and
            // starting at 1.
            var found = 0;
            CollectFolders(path, folders, dbPhotos, generation, ref found);
            // The caller's clusters are passed to the chain as existing clusters and receive the
            // results.
            Analyze(folders.Values.ToList(), clusters, updateItemCollection, generation);
        }

        // Photos found in dbPhotos are taken out of it (and reused): what is left there no longer exists.
        public Dictionary<string, Cluster> ScanForAllPhotos(Dictionary<string, Photo> dbPhotos, BlockingCollection<PhotoItemUpdateMessage> updateItemCollection)
        {
            var generation = Volatile.Read(ref _generation);
            var folders = new Dictionary<string, Cluster>();
            var found = 0;
            foreach (var path in _configuration.PhotoSearchPaths)
                CollectFolders(path, folders, dbPhotos, generation, ref found);
            var clusters = new Dictionary<string, Cluster>();
            Analyze(folders.Values.ToList(), clusters, updateItemCollection, generation);
            return clusters;
        }

        private bool IsCancelled(int generation)
        {
            return Volatile.Read(ref _generation) != generation;
        }

        private void CollectFolders(string root, Dictionary<string, Cluster> folders, Dictionary<string, Photo> dbPhotos, int generation, ref int found)
        {
            // Seeded with folders that already have clusters, so a later root that overlaps an
            // earlier one skips them and the walk below them, which was covered already.
            var visited = new HashSet<string>(folders.Keys);
            var pending = new Stack<string>();
            // A missing root is not an error; the walk then finds nothing.
            if (Directory.Exists(root))
                pending.Push(Path.GetFullPath(root));
            // Cancellation is checked once per folder, so a cancel takes effect before the next
            // folder, not in the middle of one.
            while (pending.Count > 0 && !IsCancelled(generation))
            {
                var folder = pending.Pop();
                // Keeps a folder from being handled twice within one walk.
                if (!visited.Add(folder))
                    continue;
                string[] files;
                try
                {
                    files = Directory.GetFiles(folder);
                    foreach (var subFolder in Directory.GetDirectories(folder))
                        pending.Push(subFolder);
                }
                catch (Exception e)
                {
                    // A folder that cannot be listed is skipped whole, with its files and
                    // subfolders; the walk continues with the rest.
                    _logger.Warn("Scan {0}: {1}", folder, e.Message);
                    continue;
                }
                // Files are sorted by path, so photos enter the cluster in that order and the
                // first becomes MainImage.
                foreach (var file in files.Where(IsPhoto).OrderBy(f => f))
                {
                    var photo = FindPhoto(file, dbPhotos);
                    if (photo == null)
                        continue;
                    Cluster cluster;
                    // A cluster is made only when a folder's first photo is found, so folders
                    // without photos get none.
                    if (!folders.TryGetValue(folder, out cluster))
                    {
                        cluster = new Cluster
                        {
                            Type = ClusterType.Local,
                            FullPath = photo.Path,
                            Title = Path.GetFileName(photo.Path),
                            MainImage = photo.Id
                        };
                        folders[folder] = cluster;
                    }
                    cluster.AddPhoto(photo);
                    var handler = FoundPhotoEvent;
                    if (handler != null)
                        handler(this, new FoundPhotoEventArg(photo, ++found));
                }
            }
        }

        private Photo FindPhoto(string file, Dictionary<string, Photo> dbPhotos)
        {
            var photo = LoadPhotoInfo(file);
            if (photo == null)
                return null;
            Photo known;
            if (dbPhotos.TryGetValue(photo.Id, out known))
            {
                // The stored record is reused as is, and its file is not opened again for EXIF.
                dbPhotos.Remove(photo.Id);
                return known;
            }
            // Only photos new to dbPhotos have their files opened to read the EXIF date.
            GetTakenDate(photo);
            return photo;
        }

        // Runs the configured heuristics over the folder clusters and reports the clusters that hold folders
        // (the super-day clusters the chain adds have no folder and nothing shows them).
        private void Analyze(List<Cluster> folderClusters, Dictionary<string, Cluster> clusters, BlockingCollection<PhotoItemUpdateMessage> updateItemCollection, int generation)
        {
            // With no folders, or a cancel during the walk, the clusters and the queue are left
            // untouched.
            if (folderClusters.Count == 0 || IsCancelled(generation))
                return;
            // A new manager for each analysis, built from the current configuration.
            var manager = new ClusterAnalysisManager(_configuration);
            manager.Initialize();
            var request = new ClusterAnalysisRequestArgs
            {
                LocalClusters = folderClusters,
                Photos = folderClusters.SelectMany(c => c.Photos).ToList(),
                ExistClusters = clusters.Values.ToList(),
                RefreshLocal = true
            };
            manager.ExecuteChain(request);
            foreach (var cluster in request.Clusters.Where(c => c.Type != ClusterType.SuperDay))
            {
                // A cancel here stops reporting part way; clusters already stored and queued stay.
                if (IsCancelled(generation))
                    return;
                // Keyed by folder path, so a rescan replaces the stored cluster for that folder.
                clusters[cluster.FullPath] = cluster;
                var handler = FoundClusterEvent;
                if (handler != null)
                    handler(this, new FoundClusterEventArg(cluster));
                // updateItemCollection may be null; then the cluster is reported only through the
                // event.
                if (updateItemCollection != null)
                    updateItemCollection.Add(new PhotoItemUpdateMessage { Payload = cluster.Clone(), Operation = PhotoItemUpdateOperation.New });
            }
        }

        private static string ExifValue(PropertyItem item)
        {
            // EXIF type codes: 2 is ASCII text, 3 unsigned 16-bit, 4 unsigned 32-bit; every other
            // type, rationals included, gives null.
            switch (item.Type)
            {
                case 2:
                    // Removes the trailing NUL bytes that EXIF ASCII values end with.
                    return Encoding.ASCII.GetString(item.Value).TrimEnd('\0');
                case 3:
                    // Only the first of several values is read; a value too short for one number
                    // gives null.
                    return item.Value.Length >= 2 ? BitConverter.ToUInt16(item.Value, 0).ToString() : null;
                case 4:
                    return item.Value.Length >= 4 ? BitConverter.ToUInt32(item.Value, 0).ToString() : null;
                default:
                    return null;
            }
        }
    }
}
