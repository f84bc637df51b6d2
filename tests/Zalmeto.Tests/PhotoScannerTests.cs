/*
 * Checks the photo scanner, the cluster analysis chain and the photo utilities, each loaded
 * through the real plugin loaders into the static Mvx container. The constructor points
 * XDG_CONFIG_HOME at a fresh temp folder before loading, so the configuration's app data lands
 * under it. Dispose puts the variable back, clears the container and deletes the folder. Test
 * photos are real JPEGs written by WriteJpeg, which can splice in a minimal EXIF segment built by
 * ExifSegment and then sets the file's write time. That puts both date sources the scanner may
 * read under the test's control.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Xunit;
using Zalmeto.Core.Logic.ClusterAnalysis;
using Zalmeto.Core.Logic.ClusterAnalysis.Heuristics;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.PhotoScanner;
using Zalmeto.Core.Plugins.PhotoUtilities;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Tests
{
    // Uses the static Mvx container, as LocalDbTests does: same collection, so they do not run at once.
    [Collection("LocalDB")]
    public class PhotoScannerTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so runs never share photos or app data; Dispose deletes the
        /// whole tree recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "zalmeto-scan-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read in a field initializer, which runs before the constructor body overwrites the
        /// variable, so Dispose can restore the caller's value (null if it was unset).
        /// </summary>
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        // The plugins as the program loads them, with ApplicationData (XDG_CONFIG_HOME on Mono) in a temp folder.
        public PhotoScannerTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "appdata"));
            // Drops whatever an earlier test in the collection registered, so each plugin below is
            // loaded fresh against this test's config folder.
            Mvx.ClearAll();
            var plugins = new MvxPluginManager();
            plugins.AddPlatformPlugin<Core.Plugins.Logging.PluginLoader, Core.Plugins.Wpf.Logging.Plugin>();
            plugins.AddPlatformPlugin<Core.Plugins.Configuration.PluginLoader, Core.Plugins.Wpf.Configuration.Plugin>();
            plugins.AddPlatformPlugin<Core.Plugins.PhotoUtilities.PluginLoader, Core.Plugins.Wpf.PhotoUtilities.Plugin>();
            plugins.AddPlatformPlugin<Core.Plugins.PhotoScanner.PluginLoader, Core.Plugins.Wpf.PhotoScanner.Plugin>();
            // Registered before the EnsureLoaded calls below, which load the platform plugin
            // paired with each loader above through this manager.
            Mvx.RegisterSingleton<IMvxPluginManager>(plugins);
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
            Core.Plugins.Logging.PluginLoader.Instance.EnsureLoaded();
            Core.Plugins.Configuration.PluginLoader.Instance.EnsureLoaded();
            Core.Plugins.PhotoUtilities.PluginLoader.Instance.EnsureLoaded();
            Core.Plugins.PhotoScanner.PluginLoader.Instance.EnsureLoaded();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Mvx.ClearAll();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void FindsThePhotosOfTheFoldersAndClustersThemByTheHeuristics()
        {
            var photos = Path.Combine(_root, "photos");
            var party = Path.Combine(photos, "Birthday Party");
            var beach = Path.Combine(photos, "Trip", "Beach");
            var exifDate = new DateTime(2019, 7, 4, 10, 11, 12);
            // a.jpg has a 2020 file time but a 2019-07-04 EXIF date; the party cluster's StartDate
            // below only matches if the EXIF date wins over the file time.
            WriteJpeg(Path.Combine(party, "a.jpg"), 64, 48, new DateTime(2020, 1, 1), exifDate);
            WriteJpeg(Path.Combine(party, "b.jpg"), 64, 48, new DateTime(2019, 7, 5, 9, 0, 0), null);
            WriteJpeg(Path.Combine(beach, "c.jpg"), 64, 48, new DateTime(2019, 8, 1), null);
            // d.jpg sits directly in Trip while c.jpg is in Trip/Beach, and Trip and Beach are
            // reported as separate clusters.
            WriteJpeg(Path.Combine(photos, "Trip", "d.jpg"), 64, 48, new DateTime(2019, 8, 2), null);
            // Not a JPEG, so it must not count among the four photos found.
            File.WriteAllText(Path.Combine(party, "notes.txt"), "not a photo");

            var config = Mvx.Resolve<IConfiguration>();
            // Confirms the XDG_CONFIG_HOME override took effect before anything is written to app
            // data.
            Assert.Equal(Path.Combine(_root, "appdata", "Zalmeto"), config.AppDataPath);
            config.PhotoSearchPaths = new List<string> { photos };

            var scanner = Mvx.Resolve<IPhotoScanner>();
            var found = new List<Cluster>();
            var foundPhotos = 0;
            scanner.FoundClusterEvent += (s, e) => found.Add(e.Cluster);
            scanner.FoundPhotoEvent += (s, e) => foundPhotos++;
            // c.jpg is loaded up front and handed in as a known database photo; Assert.Same below
            // requires the scanner to put that same object in the Beach cluster rather than a new
            // one.
            var known = scanner.LoadPhotoInfo(Path.Combine(beach, "c.jpg"));
            // A database entry whose file does not exist: it is the only key left in dbPhotos
            // after the scan, so every entry found on disk is removed from the dictionary and the
            // rest are kept.
            var gone = new Photo { Path = photos, Name = "gone.jpg" };
            gone.Id = gone.FullPath;
            var dbPhotos = new Dictionary<string, Photo> { { known.Id, known }, { gone.Id, gone } };
            var updates = new BlockingCollection<PhotoItemUpdateMessage>();

            // Raises FoundPhotoEvent per photo and FoundClusterEvent per cluster while it runs,
            // queues a New update per cluster, and returns the clusters keyed by their full paths.
            var clusters = scanner.ScanForAllPhotos(dbPhotos, updates);

            Assert.Equal(4, foundPhotos);
            Assert.Equal(new[] { "Beach", "Birthday Party", "Trip" }, found.Select(c => c.Title).OrderBy(t => t));
            Assert.Equal(found.Select(c => c.FullPath).OrderBy(p => p), clusters.Keys.OrderBy(p => p));
            Assert.Equal(3, updates.Count(m => m.Operation == PhotoItemUpdateOperation.New && m.Payload is Cluster));

            var partyCluster = found.Single(c => c.Title == "Birthday Party");
            Assert.Equal(2, partyCluster.Count);
            // StartDate comes from the EXIF date of a.jpg and EndDate from the file time of b.jpg,
            // which has no EXIF: 2019-07-04 10:11:12 to 2019-07-05 09:00.
            Assert.Equal(exifDate, partyCluster.StartDate);
            Assert.Equal(new DateTime(2019, 7, 5, 9, 0, 0), partyCluster.EndDate);
            // The folder name is split on its space into one EventName category per word.
            Assert.Equal(new[] { "Birthday", "Party" }, partyCluster.Categories
                .Where(c => c.ClusterCategoryType == ClusterCategoryType.EventName).Select(c => c.Value));
            var beachCluster = found.Single(c => c.Title == "Beach");
            // Beach's only category is a PlaceName, unlike the event words of Birthday Party.
            Assert.Equal(ClusterCategoryType.PlaceName, beachCluster.Categories.Single().ClusterCategoryType);
            Assert.Same(known, beachCluster.Photos.Single());
            Assert.Equal(new[] { gone.Id }, dbPhotos.Keys);
        }

        // Photos of one folder (a Windows path, as the scanner gives it), taken on one day.
        private static IEnumerable<Photo> Taken(string folder, DateTime day, int count)
        {
            // Every photo gets the same TakenDate, and names such as 1-0.jpg (day of month, then
            // index) stay unique within one folder.
            return Enumerable.Range(0, count).Select(i => new Photo { Path = folder, Name = day.Day + "-" + i + ".jpg", TakenDate = day });
        }

        // The shipped settings' heuristics chain: a folder named like a camera's (by name or pattern), of 50 photos or
        // more over several days, is split by day; every day gets a super-day cluster; all are ordered by count and age.
        [Fact]
        public void ALargeCameraFolderOverSeveralDaysIsSplitByDayAndTheClustersAreOrdered()
        {
            var july = new DateTime(2014, 7, 1, 12, 0, 0);
            // DCIM and 100CANON hold 50 photos over two days each and are split; Photos has 50 on
            // one day, Camera Roll only 49, and Birthday Party is no camera name, so those three
            // stay whole Local clusters.
            var photos = Taken(@"C:\Users\Ann\DCIM", july, 30).Concat(Taken(@"C:\Users\Ann\DCIM", july.AddDays(1), 20))
                .Concat(Taken(@"C:\Users\Ann\100CANON", july.AddDays(5), 25)).Concat(Taken(@"C:\Users\Ann\100CANON", july.AddDays(6), 25))
                .Concat(Taken(@"C:\Users\Ann\Photos", july.AddDays(8), 50))
                .Concat(Taken(@"C:\Users\Ann\Camera Roll", july.AddDays(10), 25)).Concat(Taken(@"C:\Users\Ann\Camera Roll", july.AddDays(11), 24))
                .Concat(Taken(@"C:\Users\Ann\Birthday Party", july.AddDays(20), 30)).Concat(Taken(@"C:\Users\Ann\Birthday Party", july.AddDays(21), 30))
                .ToList();
            var manager = new ClusterAnalysisManager(Mvx.Resolve<IConfiguration>());
            manager.Initialize();
            // Starts from no existing clusters, so all sixteen titles asserted below come from
            // this one run.
            var request = new ClusterAnalysisRequestArgs { Photos = photos, ExistClusters = new List<Cluster>(), RefreshLocal = true };

            // Counts run from 20 to 60 and mean dates from July 1 to July 22, so Photos scores
            // (50-20)/40 + (22-9)/21 ≈ 0.75 + 0.62 = 1.37 and DCIM-2014-07-01 scores 0.25 + 1 =
            // 1.25, putting Photos first; a super-day of the same day and count ties and follows.
            manager.ExecuteChain(request);

            // Weight: (count - lowest) / (highest - lowest) + (latest mean date - mean date) / (latest - earliest).
            // Local has other names (ImagesFromPhone, DIRECTORY_WEB) that ToString may give: it is written as Local.
            Assert.Equal(new[]
            {
                "Photos Local 50", "2014-07-09 SuperDay 50", "DCIM-2014-07-01 LocalVirtual 30", "2014-07-01 SuperDay 30",
                "Camera Roll Local 49", "Birthday Party Local 60", "DCIM-2014-07-02 LocalVirtual 20", "2014-07-02 SuperDay 20",
                "100CANON-2014-07-06 LocalVirtual 25", "2014-07-06 SuperDay 25", "100CANON-2014-07-07 LocalVirtual 25",
                "2014-07-07 SuperDay 25", "2014-07-11 SuperDay 25", "2014-07-12 SuperDay 24", "2014-07-21 SuperDay 30",
                "2014-07-22 SuperDay 30"
            }, request.Clusters.Select(c => c.Title + " " + (c.Type == ClusterType.Local ? "Local" : c.Type.ToString()) + " " + c.Count));
        }

        [Fact]
        public void ResizeShrinksOnlyLargePhotosAndRotateTurnsTheFile()
        {
            var utilities = Mvx.Resolve<IPhotoUtilities>();
            var large = Path.Combine(_root, "large.jpg");
            var small = Path.Combine(_root, "small.jpg");
            // 4000 by 1000 is over the resize limit; 64 by 48 is under it.
            WriteJpeg(large, 4000, 1000, DateTime.Now, null);
            WriteJpeg(small, 64, 48, DateTime.Now, null);

            using (var original = File.OpenRead(large))
            using (var resized = new MemoryStream())
            {
                // The longer side is scaled down to 2048 and the 4:1 ratio is kept: 4000x1000
                // becomes 2048x512.
                Assert.True(utilities.Resize(original, resized));
                Assert.Equal(2048, utilities.Width);
                Assert.Equal(512, utilities.Height);
                // The output is encoded as JPEG again, not some other bitmap format.
                using (var image = Image.FromStream(resized))
                    Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
            }
            using (var original = File.OpenRead(small))
            {
                // A small photo is not resized: false is returned, the input stream is left at
                // position 0 and Width still reports the original 64.
                Assert.False(utilities.Resize(original, new MemoryStream()));
                Assert.Equal(0, original.Position);
                Assert.Equal(64, utilities.Width);
            }

            // Rotating by 270 degrees rewrites the file in place, which swaps width and height.
            Assert.True(utilities.RotateImage(large, 270));
            using (var image = new Bitmap(large))
                Assert.Equal(new Size(1000, 4000), image.Size);
        }

        // A JPEG with the given file time; with exifDate, an EXIF block holding only DateTimeOriginal
        // (System.Drawing cannot write EXIF on Mono).
        private static void WriteJpeg(string path, int width, int height, DateTime fileTime, DateTime? exifDate)
        {
            // Creates any missing folders, so callers can name nested paths such as Trip/Beach.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var jpeg = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
                bitmap.Save(jpeg, ImageFormat.Jpeg);
            var bytes = jpeg.ToArray();
            using (var file = File.Create(path))
            {
                // The first two bytes are the JPEG start-of-image marker; the EXIF segment is
                // spliced in right after it, ahead of the encoder's own segments.
                file.Write(bytes, 0, 2);
                if (exifDate.HasValue)
                {
                    var app1 = ExifSegment(exifDate.Value);
                    file.Write(app1, 0, app1.Length);
                }
                file.Write(bytes, 2, bytes.Length - 2);
            }
            // Set once the file is closed, because writing would bump the time again; b.jpg, which
            // has no EXIF, gets its date from this time.
            File.SetLastWriteTime(path, fileTime);
        }

        /// <summary>
        /// Builds a little-endian TIFF structure inside an APP1 segment: one directory pointing to
        /// a second, which holds a single ASCII entry with the date text.
        /// </summary>
        private static byte[] ExifSegment(DateTime taken)
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // Marker plus two placeholder length bytes, filled in at the end once the size is
            // known.
            writer.Write(new byte[] { 0xFF, 0xE1, 0, 0 });
            writer.Write(Encoding.ASCII.GetBytes("Exif\0\0II*\0"));
            // BinaryWriter writes little-endian, matching the II byte order; offsets from here on
            // count from the start of that II header, and the first directory starts at 8, right
            // after the header.
            writer.Write(8);
            writer.Write((ushort)1);
            writer.Write((ushort)0x8769);
            writer.Write((ushort)4);
            writer.Write(1);
            // 26 = 8 + 2-byte entry count + 12-byte entry + 4-byte next-directory offset: where
            // the second directory begins.
            writer.Write(26);
            writer.Write(0);
            writer.Write((ushort)1);
            writer.Write((ushort)0x9003);
            writer.Write((ushort)2);
            // 20 bytes: the 19-character yyyy:MM:dd HH:mm:ss text plus its terminating zero, found
            // at 44 = 26 + 2 + 12 + 4, just past the second directory, where the text is written.
            writer.Write(20);
            writer.Write(44);
            writer.Write(0);
            writer.Write(Encoding.ASCII.GetBytes(taken.ToString("yyyy:MM:dd HH:mm:ss") + "\0"));
            var segment = data.ToArray();
            // The length field is big-endian and counts itself and the payload but not the two
            // marker bytes, hence Length - 2.
            segment[2] = (byte)((segment.Length - 2) >> 8);
            segment[3] = (byte)(segment.Length - 2);
            return segment;
        }
    }
}
