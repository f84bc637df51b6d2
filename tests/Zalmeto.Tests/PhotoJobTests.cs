/*
 * Runs whole user tasks against a started program: indexing a photo folder, first-run setup,
 * browsing backed-up photos by month, manual, automatic and cancelled backups, and renaming an
 * album. PhotoJob starts the program, signs up an account, and sends every photo-item notification
 * into Updates, whose WaitFor blocks until a matching notification has arrived. Its helpers write
 * JPEG files, load them as the scanner does, and index Root/photos. The tests act through
 * repositories, view models and messenger messages, then check the local database and the server
 * through IZalmetoService. Every class is in the LocalDB collection, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.PhotoItemListener;
using Zalmeto.Core.Plugins.PhotoScanner;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels;
using static Zalmeto.Tests.StartedProgram;

namespace Zalmeto.Tests
{
    // The started program with a signed-in account and a folder of photos. Photo.FullPath joins Path and Name with
    // '\' (Windows): where the upload reads a photo, Alias copies it to that name.
    public abstract class PhotoJob : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the program is up before the
        /// account is created and services are resolved.
        /// </summary>
        internal readonly StartedProgram Program = new StartedProgram();
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "zalmeto-photos-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Keeps every notification since the constructor, so a test can wait for one that has
        /// already arrived.
        /// </summary>
        protected readonly Updates Items = new Updates();

        protected PhotoJob()
        {
            // Every test starts signed in with this account, and a failed sign-up stops the test
            // here.
            Assert.True(Zalmeto.CreateAccount("Ann Lee", "ann@example.com", "secret1").Succeed);
            // Registered before any test code runs, so no notification from indexing or uploading
            // is missed.
            Mvx.Resolve<IPhotoItemListener>().Listen(Items);
        }

        public void Dispose()
        {
            Program.Dispose();
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        /// <summary>
        /// Each of these is resolved from Mvx on every use, so it reads whatever service the
        /// current program registered.
        /// </summary>
        protected static IZalmetoService Zalmeto { get { return Mvx.Resolve<IZalmetoService>(); } }
        protected static IPhotoRepository Photos { get { return Mvx.Resolve<IPhotoRepository>(); } }
        protected static IMvxMessenger Messenger { get { return Mvx.Resolve<IMvxMessenger>(); } }

        // A small JPEG whose colour comes from its path, so each file has its own hash.
        internal static string Jpeg(string path, DateTime taken)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(64, 48))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.FromArgb(path.GetHashCode() | unchecked((int)0xFF000000)));
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            // Set after the save, since writing the file stamps the current time.
            File.SetLastWriteTime(path, taken);
            return path;
        }

        internal static Photo Alias(Photo photo)
        {
            // The copy overwrites any earlier one, so aliasing the same photo twice does not
            // throw.
            File.Copy(Path.Combine(photo.Path, photo.Name), photo.FullPath, true);
            return photo;
        }

        // A photo in Root/photos as the scanner reads it, ready to upload.
        protected Photo LocalPhoto(string name, DateTime taken)
        {
            // Writes the file, reads it back through IPhotoScanner as a Photo, and aliases it so
            // the upload can open it.
            return Alias(Mvx.Resolve<IPhotoScanner>().LoadPhotoInfo(Jpeg(Path.Combine(Root, "photos", name), taken)));
        }

        // Indexes Root/photos as the main view's InitiateSystemCommand does, and returns the folder clusters the
        // listener receives.
        protected List<Cluster> Index(params string[] titles)
        {
            // The search paths become the single photos folder before the monitor starts and the
            // clusters are refreshed.
            Mvx.Resolve<IConfiguration>().PhotoSearchPaths = new Collection<string> { Path.Combine(Root, "photos") };
            Photos.StartMonitorFileSystem();
            Photos.GetAllClusters(true, refreshLocal: true);
            // The returned list follows the order of titles, not the order in which clusters
            // arrive. Each title waits up to the Updates deadline for a New notification carrying
            // a cluster with that title.
            return titles.Select(t => (Cluster)Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.New
                && m.Payload is Cluster && ((Cluster)m.Payload).Title == t).Payload).ToList();
        }

        public class Updates : IPhotoNotification
        {
            private readonly List<PhotoItemUpdateMessage> _items = new List<PhotoItemUpdateMessage>();

            /// <summary>
            /// Adds the notification under the lock and wakes every thread blocked in WaitFor, so
            /// each one rescans the list.
            /// </summary>
            public void NotifyPhotoOperation(PhotoItemUpdateMessage item)
            {
                lock (_items)
                {
                    _items.Add(item);
                    Monitor.PulseAll(_items);
                }
            }

            /// <summary>
            /// Scans the whole history, oldest first, so an earlier notification can satisfy the
            /// wait. Otherwise Monitor.Wait releases the lock until the next notification or the
            /// 20-second deadline, and after the deadline the assertion fails the test.
            /// </summary>
            public PhotoItemUpdateMessage WaitFor(Func<PhotoItemUpdateMessage, bool> match)
            {
                var until = DateTime.Now.AddSeconds(20);
                lock (_items)
                {
                    while (true)
                    {
                        var item = _items.FirstOrDefault(match);
                        if (item != null)
                            return item;
                        var left = until - DateTime.Now;
                        Assert.True(left > TimeSpan.Zero, "the photo-item update did not come");
                        Monitor.Wait(_items, left);
                    }
                }
            }
        }

        // The album and date pages are WPF-bound here; this page keeps only what they share: the photo gallery,
        // the light box, and backup and share through the execution manager.
        public class GalleryPage : GalleryPageViewModel
        {
            public GalleryPage(IMvxMessenger messenger, IConfiguration config, IPhotoRepository photo, IUploadRepository upload,
                ITradeRepository trade, IContactRepository contact, IAnalyticsService analysts, IExecutionManager executionManager)
                : base(messenger, config, photo, upload, trade, contact, analysts, executionManager)
            {
            }

            /// <summary>
            /// Left empty, so gallery navigation does nothing in these tests.
            /// </summary>
            public override void GotoGallery()
            {
            }

            // As MyZalmetoViewModel: the page's photo gallery is the date gallery.
            public CalenderPhotoGalleryViewModel ShowDates()
            {
                var dates = Mvx.Resolve<CalenderPhotoGalleryViewModel>();
                dates.SetNavigator(this);
                PhotoGalleryViewModel = dates;
                return dates;
            }
        }
    }

    [Collection("LocalDB")]
    public class FirstRunTests : PhotoJob
    {
        // What the welcome page's ShowNextCommand does with "back up automatically" and one added folder.
        [Fact]
        public void TheWelcomeChoicesAreSavedAndTheChosenFolderIsIndexedAndBackedUp()
        {
            // Still true, since nothing has marked first-time setup as done yet.
            var config = Mvx.Resolve<IConfiguration>();
            Assert.True(config.ShowFirstTimeSetupDialog);
            LocalPhoto("a.jpg", new DateTime(2014, 7, 1, 12, 0, 0));
            Mvx.Resolve<IUploadRepository>(); // made with the main view, before its welcome page is left

            // The steps follow the welcome page: the server's auto-backup flag, the config-changed
            // message, the upload type and the folder, then ResetClusters. After that the listener
            // sees DeleteAll before the new folder cluster.
            Assert.True(Zalmeto.UpdateAutoBackupStatus(true));
            Messenger.Publish(new AutoUpdateConfigChangedMessage(this, true));
            config.AutoUploadType = AutoUploadType.FullBackup.ToString();
            config.PhotoSearchPaths = new Collection<string> { Path.Combine(Root, "photos") };
            Photos.ResetClusters();

            Assert.Equal(AutoUploadType.FullBackup, (AutoUploadType)Enum.Parse(typeof(AutoUploadType), config.AutoUploadType, true));
            Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.DeleteAll);
            var found = Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.New && m.Payload is Cluster);
            Assert.Equal("photos", ((Cluster)found.Payload).Title);
            // An Update carrying a Photo marks the upload. Its ZalmetoId must match the one photo
            // the server now holds.
            var uploaded = (Photo)Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.Update && m.Payload is Photo).Payload;
            Assert.Equal(uploaded.ZalmetoId, Zalmeto.FetchPhotos().Single().id);
        }
    }

    [Collection("LocalDB")]
    public class IndexTests : PhotoJob
    {
        [Fact]
        public void IndexingFindsTheFolderClustersSavesAndDescribesThePhotosAndFollowsANewFile()
        {
            var july = new DateTime(2014, 7, 1, 12, 0, 0);
            Jpeg(Path.Combine(Root, "photos", "Birthday Party", "a.jpg"), july);
            Jpeg(Path.Combine(Root, "photos", "Birthday Party", "b.jpg"), july);
            Jpeg(Path.Combine(Root, "photos", "Trip", "c.jpg"), july);

            // Each folder under Root/photos becomes a cluster titled with the folder's name. With
            // the titles given in this order, the counts read 2 for Birthday Party and 1 for Trip.
            var clusters = Index("Birthday Party", "Trip");

            Assert.Equal(new[] { 2, 1 }, clusters.Select(c => c.Photos.Count));
            var found = clusters.SelectMany(c => c.Photos).ToList();
            var saved = Mvx.Resolve<ILocalDB>().FetchAllPhotos().Select(p => p.Id).ToList();
            Assert.All(found, p => Assert.Contains(p.Id, saved));
            // Uploaded is set in the background on the same objects the listener received, so the
            // check repeats until it holds.
            Until(() => found.All(p => p.Uploaded), "the photos' metadata was not sent");
            Assert.True(Mvx.Resolve<IAWSService>().IsInited);

            // The file is written outside the watched folder and then moved into Trip, so the
            // monitor sees one new file. The New notification's Path is Trip's FullPath and its
            // Name is the file name.
            var outside = Jpeg(Path.Combine(Root, "d.jpg"), july);
            File.Move(outside, Path.Combine(clusters[1].FullPath, "d.jpg"));
            var added = (Photo)Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.New && m.Payload is Photo).Payload;
            Assert.Equal(new[] { clusters[1].FullPath, "d.jpg" }, new[] { added.Path, added.Name });
            Until(() => Mvx.Resolve<ILocalDB>().FetchAllPhotos().Any(p => p.Id == added.Id), "the new photo was not saved");
        }

        // Removing a folder keeps the sibling folder whose name begins with its name: a file added there later joins it.
        [Fact]
        public void RemovingAFolderKeepsTheSiblingWhoseNameBeginsWithIts()
        {
            var july = new DateTime(2014, 7, 1, 12, 0, 0);
            Jpeg(Path.Combine(Root, "photos", "Trip", "a.jpg"), july);
            Jpeg(Path.Combine(Root, "photos", "Trip 2", "b.jpg"), july);
            var clusters = Index("Trip", "Trip 2");

            Directory.Delete(clusters[0].FullPath, true);
            // Waits only for the Delete of the removed folder's cluster, matched by full path, so
            // the Trip 2 cluster is not taken for it.
            Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.Delete && m.Payload is Cluster && ((Cluster)m.Payload).FullPath == clusters[0].FullPath);
            File.Move(Jpeg(Path.Combine(Root, "d.jpg"), july), Path.Combine(clusters[1].FullPath, "d.jpg"));

            // The wait accepts either a New photo or a cluster holding d.jpg, so the type
            // assertion tells which one arrived. The file must join Trip 2 as a photo, not come as
            // a new cluster.
            var added = Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.New && m.Payload is Photo && ((Photo)m.Payload).Name == "d.jpg"
                || m.Payload is Cluster && ((Cluster)m.Payload).Photos.Any(p => p.Name == "d.jpg"));
            Assert.IsType<Photo>(added.Payload);
            // Trip 2's first photo must still be in the local database after Trip was removed.
            Assert.Contains(clusters[1].Photos.Single().Id, Mvx.Resolve<ILocalDB>().FetchAllPhotos().Select(p => p.Id));
        }

        // Metadata the server could not take is not taken for sent: the next scan sends it.
        [Fact]
        public void MetadataNotSentWhileTheServerIsDownIsSentByTheNextScan()
        {
            Jpeg(Path.Combine(Root, "photos", "a.jpg"), new DateTime(2014, 7, 1, 12, 0, 0));
            // With the server stopped, three seconds pass without Uploaded being set, which shows
            // a failed send is not recorded as sent.
            Program.Server.Stop();
            var photo = Index("photos").Single().Photos.Single();
            Assert.False(SpinWait.SpinUntil(() => photo.Uploaded, 3000), "the metadata was taken for sent");

            Program.Server.Start();
            // A second scan after the server is back sends the metadata again. The check reads the
            // database, not the photo held in memory.
            Photos.GetAllClusters(true, refreshLocal: true);
            Until(() => Mvx.Resolve<ILocalDB>().FetchAllPhotos().Any(p => p.Id == photo.Id && p.Uploaded), "the metadata was not sent");
        }
    }

    [Collection("LocalDB")]
    public class BrowseByDateTests : PhotoJob
    {
        // The date pages after a backup: the timeline, a month's photos from Zeus, and a photo opened in the light box.
        [Fact]
        public void AMonthOfBackedUpPhotosOpensAndAPhotoIsRotatedRetitledAndCommented()
        {
            var taken = new[] { new DateTime(2014, 7, 10, 12, 0, 0), new DateTime(2014, 7, 20, 12, 0, 0), new DateTime(2013, 3, 5, 12, 0, 0) };
            // The files are 0.jpg, 1.jpg and 2.jpg: two taken in July 2014, and 2.jpg taken on 5
            // March 2013.
            var photos = taken.Select((t, i) => LocalPhoto(i + ".jpg", t)).ToList();
            Mvx.Resolve<IUploadRepository>().UploadPhotos(photos);

            var months = Photos.GetAllYearMonthHavePhotosAsync().Result;
            // Months come back newest first, one for each month with photos: July 2014, then March
            // 2013.
            Assert.Equal(new[] { new DateTime(2014, 7, 1), new DateTime(2013, 3, 1) }, months);
            // Searching all of 2014 gives one month cluster, July, which holds the two July
            // photos.
            var july = Photos.GetMonthClustersHavePhotosInPeriod(new DateTime(2014, 1, 1), new DateTime(2014, 12, 31)).Result.Single();
            Assert.Equal(2, july.Count);

            var page = Mvx.IocConstruct<GalleryPage>();
            var gallery = page.ShowDates();
            july.Type = ClusterType.CLUSTER; // as the date page shows the server's month clusters
            Published<GetAllPhotosForLinkedAlbumMessage>(
                () => gallery.SetMonthClusters(new Dictionary<int, ICollection<Cluster>> { { 2014, new List<Cluster> { july } } }, july, months), m => true);
            Assert.Equal(photos.Take(2).Select(p => p.ZalmetoId).OrderBy(id => id), gallery.DisplayPhotos.Select(p => p.Photo.ZalmetoId).OrderBy(id => id));
            // March 2013 lies before July and nothing lies after it, so only the previous-month
            // arrow is on.
            Assert.True(gallery.IsCalPrevious);
            Assert.False(gallery.IsCalNext);

            page.CurrentPage = GalleryPages.Photo;
            Published<GetPhotoCommentsMessage>(() => gallery.DisplayPhotos[0].OpenCommand.Execute(null), m => true);
            var lightBox = page.LightBoxViewModel;
            Assert.Equal(gallery.DisplayPhotos[0].Photo.Name, lightBox.OriginalFileName);
            // The light box steps through photos in the gallery's display order.
            lightBox.GotoNextPhotoCommand.Execute(null);
            Assert.Equal(gallery.DisplayPhotos[1].Photo.Name, lightBox.OriginalFileName);

            // March 2013 has no month cluster on this computer: it opens with the online photos taken in it, whose
            // edits and download go to the server.
            page.CurrentPage = GalleryPages.Photo;
            Published<ListServerAlbumMessage>(() => gallery.GotoPreviousCalenderCommand.Execute(null), m => true);
            var march = gallery.DisplayPhotos.Single().Photo;
            Assert.Equal(photos[2].ZalmetoId, march.ZalmetoId);
            Published<GetPhotoCommentsMessage>(() => gallery.DisplayPhotos[0].OpenCommand.Execute(null), m => true);
            lightBox.AddCommentCommand.Execute("Nice light");
            lightBox.EditableTitle = "Snow";
            lightBox.SavePhotoInfoCommand.Execute(null);
            lightBox.RotateRight();
            lightBox.GotoNextPhotoCommand.Execute(null);
            Program.Dialogs.Folder = Root;
            // With Program.Dialogs.Folder set to Root, the downloaded copy of 2.jpg is expected at
            // a path joined with '\', as this class's note describes, and must match the original
            // bytes.
            Published<NotificationMessage>(lightBox.Download, m => m.Message == "SingleDownloaded");

            Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "photos", "2.jpg")), File.ReadAllBytes(Root + "\\2.jpg"));
            Until(() => Zalmeto.FetchPhotoById(march.ZalmetoId).title == "Snow", "the title was not saved");
            // One RotateRight gives 90 degrees. The title, rotation and comment reach the server
            // in the background, so each one is polled.
            Until(() => Zalmeto.FetchPhotoById(march.ZalmetoId).rotation == 90, "the rotation was not saved");
            Until(() => Photos.GetAllCommentsForPhoto(march).Result.Any(c => c.Message == "Nice light" && c.FullName == "You"),
                "the comment was not saved");

            // Forward to July on this computer: a photo never rotated opens unrotated, whatever the last one showed.
            page.CurrentPage = GalleryPages.Photo;
            Published<GetAllPhotosForLinkedAlbumMessage>(() => gallery.GotoNextCalenderCommand.Execute(null), m => true);
            Published<GetPhotoCommentsMessage>(() => gallery.DisplayPhotos[0].OpenCommand.Execute(null), m => true);
            Assert.Equal(0, lightBox.RotateAngle);
            lightBox.RotateRight();
            Assert.Equal(90, lightBox.RotateAngle);
        }
    }

    [Collection("LocalDB")]
    public class BackupTests : PhotoJob
    {
        // An album opened in the backup page, its photos selected and backed up.
        [Fact]
        public void SelectedPhotosOfAnAlbumAreBackedUpThroughTheExecutionQueue()
        {
            var july = new DateTime(2014, 7, 1, 12, 0, 0);
            Jpeg(Path.Combine(Root, "photos", "a.jpg"), july);
            Jpeg(Path.Combine(Root, "photos", "b.jpg"), july);
            // One folder gives one album. Each photo is aliased so the upload can read it.
            var album = Index("photos").Single();
            album.Photos.ForEach(p => Alias(p));
            // The album page (WPF-bound here) enables Backup for DIRECTORY_WEB albums and backs up ImagesFromPhone ones.
            Assert.All(new[] { ClusterType.DIRECTORY_WEB, ClusterType.ImagesFromPhone }, t => Assert.Equal(t, album.Type));

            var page = Mvx.IocConstruct<GalleryPage>();
            var gallery = page.PhotoGalleryViewModel;
            gallery.InitPhotoData(album, album.Photos);
            gallery.SelectAllPhotos();
            // Backup goes through the execution queue. The "PhotoUploaded" notification carries
            // "2" in Params, one for each of the two photos.
            var done = Published<NotificationMessage>(gallery.Backup, m => m.Message == "PhotoUploaded");

            Assert.Equal("2", done.Params);
            // After the upload, each display photo is both local and online, and the server holds
            // exactly the album's ids.
            Assert.All(gallery.DisplayPhotos, p => Assert.Equal(StorageState.Both, p.StorageState));
            Assert.Equal(album.Photos.Select(p => p.ZalmetoId).OrderBy(id => id), Zalmeto.FetchPhotos().Select(p => p.id).OrderBy(id => id));
        }

        // Renaming a backed-up folder album renames the folder and the online album of the same name.
        [Fact]
        public void RenamingABackedUpAlbumRenamesItsFolderAndItsOnlineAlbum()
        {
            // Root/photos/x\y/Beach: the part after the last '\' of its path is renamed (the folder lands in Root/photos/x).
            Directory.CreateDirectory(Path.Combine(Root, "photos", "x"));
            Jpeg(Path.Combine(Root, "photos", "x\\y", "Beach", "a.jpg"), new DateTime(2014, 7, 1, 12, 0, 0));
            var album = Index("Beach").Single();
            // The album is uploaded first, then the server's albums are fetched with remote
            // fetching switched on. That way the online album with the folder's name is known
            // before the rename.
            Mvx.Resolve<IUploadRepository>().UploadPhotos(album.Photos.Select(Alias).ToList());
            ((PhotoRepository)Photos).IsRemoteAlbumFetchEnabled = true;
            Photos.GetServerAlbumAsync().Wait();
            var old = album.FullPath;

            var shown = DisplayCluster.Create(album, Photos);
            // Waits for the message "AlbumNameChnaged", spelled exactly so. The same Cluster
            // object then carries the new FullPath.
            Published<NotificationMessage>(() => shown.SubmitTitleChangeCommand.Execute("Party"), m => m.Message == "AlbumNameChnaged");

            Assert.Equal("Party", shown.Title);
            Assert.Equal("Party", Path.GetFileName(album.FullPath));
            Assert.False(Directory.Exists(old));
            Assert.True(File.Exists(Path.Combine(album.FullPath, "a.jpg")));
            Assert.Equal("Party", Zalmeto.FetchAllAlbums().Single().name);
        }
    }

    [Collection("LocalDB")]
    public class AutoBackupTests : PhotoJob
    {
        // Turning automatic backup on uploads the new photos and the status widget shows the progress.
        [Fact]
        public void NewPhotosAreUploadedOnceAutomaticBackupIsOnAndTheWidgetShowsTheProgress()
        {
            // Both photos are dated now. Resolving IUploadRepository creates it, so it is
            // subscribed before the messages below.
            var photos = new List<Photo> { LocalPhoto("a.jpg", DateTime.Now), LocalPhoto("b.jpg", DateTime.Now) };
            Mvx.Resolve<IUploadRepository>();
            var widget = Mvx.Resolve<StatusWidgetViewModel>();
            var shown = new List<string>();
            // Records each change of AutoBackupMessage, marked when it comes while the backup is
            // in progress.
            widget.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "AutoBackupMessage")
                    shown.Add(widget.AutoBackupMessage + (widget.IsAutoBackupInProgress ? " (in progress)" : ""));
            };
            // As the photo repository announces the photos it finds, on each of two scans (the second reads them anew).
            photos.ForEach(p => Messenger.Publish(new NewPhotoMessage(this, p)));
            photos.ForEach(p => Messenger.Publish(new NewPhotoMessage(this, Mvx.Resolve<IPhotoScanner>().LoadPhotoInfo(Path.Combine(p.Path, p.Name)))));

            // Turning automatic backup on starts the upload. The wait ends on the progress message
            // that counts 2 uploaded.
            Published<AutoUploadMessage>(() => Messenger.Publish(new AutoUpdateConfigChangedMessage(this, true)), m => m.UploadProgress.Uploaded == 2);

            // Only two progress lines appear, though each photo was announced twice, so each photo
            // is uploaded once. The last line comes after the backup is no longer in progress.
            Assert.Equal(new[] { "Uploading 1 of 2 (in progress)", "Uploading 2 of 2" }, shown);
            Assert.All(photos, p => Items.WaitFor(m => m.Operation == PhotoItemUpdateOperation.Update && m.Payload == p));
            Assert.Equal(photos.Select(p => p.ZalmetoId).OrderBy(id => id), Zalmeto.FetchPhotos().Select(p => p.id).OrderBy(id => id));
        }

        // The widget's "preparing the backup" state follows the prepare messages, on and off.
        [Fact]
        public void TheWidgetShowsAndHidesThatTheAutomaticBackupIsBeingPrepared()
        {
            var widget = Mvx.Resolve<StatusWidgetViewModel>();
            var shown = new List<bool>();
            widget.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsPrepareBackup")
                    shown.Add(widget.IsPrepareBackup);
            };

            // The Scan stage with true turns the flag on, and the Finish stage with false turns it
            // off. Each change raises one PropertyChanged.
            Messenger.Publish(new PrepareForAutoBackup(this, InitClusterStage.Scan, true));
            Messenger.Publish(new PrepareForAutoBackup(this, InitClusterStage.Finish, false));

            Assert.Equal(new[] { true, false }, shown);
        }

        // "Cancel all" during a backup asks first, stops the rest of it, and later backups still run.
        [Fact]
        public void CancelAllStopsTheRunningBackupAndTheNextOneRuns()
        {
            var photos = new List<Photo> { LocalPhoto("a.jpg", DateTime.Now), LocalPhoto("b.jpg", DateTime.Now) };
            var page = Mvx.IocConstruct<GalleryPage>();
            var widget = Mvx.Resolve<StatusWidgetViewModel>();
            var first = new ManualResetEventSlim();
            var cancelled = new ManualResetEventSlim();
            // Subscribed with a strong reference, so MvvmCross does not drop the handler while the
            // test runs. On the first upload message that carries a ZalmetoId, the handler blocks
            // for up to 20 seconds. That holds the backup after one photo until the cancel has
            // been requested.
            var token = Messenger.Subscribe<UploadMessage>(m =>
            {
                if (!string.IsNullOrEmpty(m.UploadProgress.ZalmetoId) && !first.IsSet)
                {
                    first.Set();
                    cancelled.Wait(20000);
                }
            }, MvxReference.Strong);

            Published<BackupMessage>(() =>
            {
                page.DoBackup(new Share { Photos = photos }, 2, 1);
                Assert.True(first.Wait(20000));
                // Cancel all shows ConfirmCancelViewModel before cancelling, as the later check of
                // the dialogs shows. Then the held handler is released.
                widget.CancelAllCommand.Execute(null);
                cancelled.Set();
            }, m => m.State == BackupState.Cancelled);

            Assert.IsType<ConfirmCancelViewModel>(Program.Dialogs.Shown.Last());
            Until(() => !widget.IsUploading, "the widget still shows the upload");
            // Only the first photo reached the server before the cancel.
            Assert.Equal(new[] { photos[0].ZalmetoId }, Zalmeto.FetchPhotos().Select(p => p.id));
            // A new backup of the remaining photo still runs after the cancel, which brings the
            // server to two photos.
            Published<NotificationMessage>(() => page.DoBackup(new Share { Photos = photos.Skip(1).ToList() }, 1, 1), m => m.Message == "PhotoUploaded");
            Assert.Equal(2, Zalmeto.FetchPhotos().Count);
            // Unsubscribes the strongly held handler.
            token.Dispose();
        }
    }
}
