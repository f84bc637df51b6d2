/*
 * Exercises the ILocalDB that the platform LocalDB plugin provides, against a database in a
 * temporary app-data folder. Photos, clusters, contacts, stored actions and credentials are saved,
 * updated, refused or deleted. Most tests read their results back after Reopen, which closes the
 * database and loads the plugin again, so the values come from disk. Refused saves are checked
 * against the errors that TestLogger collects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ActionManager;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.Wpf.LocalDB.Shared;

namespace Zalmeto.Tests
{
    // SiaqodbFactory keeps one database per process (its folder comes from the first IConfiguration it sees),
    // so these tests use their own ids and run one at a time.
    [Collection("LocalDB")]
    public class LocalDbTests : IDisposable
    {
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "zalmeto-db-" + Guid.NewGuid().ToString("N"));
        private readonly TestLogger _logger = new TestLogger();
        /// <summary>
        /// Reopen reassigns this field, so calls made after a reopen in the same test use the new
        /// instance.
        /// </summary>
        private ILocalDB _db;

        public LocalDbTests()
        {
            // Registered before Open, since the plugin and its provider take these from Mvx.
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
            Mvx.RegisterSingleton<IConfiguration>(new TestConfiguration(_appData, AppDomain.CurrentDomain.BaseDirectory));
            Mvx.RegisterSingleton<ILogger>(_logger);
            _db = Open();
        }

        public void Dispose()
        {
            // Closed before the folder is deleted, so no database file is still held open.
            SiaqodbFactory.CloseDatabase();
            if (Directory.Exists(_appData))
                Directory.Delete(_appData, true);
        }

        // As the program loads it: the platform LocalDB plugin registers SiaqodbProvider as ILocalDB.
        private static ILocalDB Open()
        {
            new Zalmeto.Core.Plugins.Wpf.LocalDB.Plugin().Load();
            return Mvx.Resolve<ILocalDB>();
        }

        private ILocalDB Reopen()
        {
            SiaqodbFactory.CloseDatabase();
            return _db = Open();
        }

        [Fact]
        public void PhotosAreSavedFoundUpdatedAndDeletedAcrossAReopen()
        {
            var taken = new DateTime(2001, 2, 3, 4, 5, 6);
            var photo = new Photo { Name = "a.jpg", Path = "/photos", TakenDate = taken, Title = "first" };
            _db.SavePhoto(photo);
            // A second Photo object carries the first one's Id. Saving it replaces the stored
            // record instead of adding one, so the fetch finds a single photo titled "second".
            _db.SavePhoto(new Photo { Id = photo.Id, Name = "a.jpg", Path = "/photos", TakenDate = taken, Title = "second" });

            // The window is one minute either side of the taken time. A window a day later must
            // not include the photo.
            var found = Reopen().FetchPhotoByDateRang(taken.AddMinutes(-1), taken.AddMinutes(1)).Where(p => p.Id == photo.Id).ToList();
            Assert.Single(found);
            Assert.Equal("second", found[0].Title);
            Assert.Equal("/photos", found[0].Path);
            Assert.DoesNotContain(_db.FetchPhotoByDateRang(taken.AddDays(1), taken.AddDays(2)), p => p.Id == photo.Id);

            _db.DeletePhotos(found);
            Assert.DoesNotContain(Reopen().FetchAllPhotos(), p => p.Id == photo.Id);
        }

        [Fact]
        public void APhotoPathOverTheMaximumLengthIsRefusedAndLogged()
        {
            // A path of 1001 characters. The save is expected to store nothing and to log an error
            // starting with "SavePhoto", rather than throw.
            var photo = new Photo { Name = "long.jpg", Path = new string('p', 1001) };
            _db.SavePhoto(photo);

            Assert.DoesNotContain(_db.FetchAllPhotos(), p => p.Id == photo.Id);
            Assert.Contains(_logger.Errors, e => e.StartsWith("SavePhoto"));
        }

        [Fact]
        public void ClustersAreSavedFoundUpdatedAndMarkedDeletedAcrossAReopen()
        {
            // The title is unique because other tests' clusters may already be in the shared
            // database.
            var title = "Trip " + Guid.NewGuid();
            var cluster = new Cluster { Title = title, Type = ClusterType.PhotoAlbum, Photos = new List<Photo> { new Photo { Name = "x.jpg" } } };
            _db.SaveCluster(cluster);
            cluster.Title = title + " renamed";
            // Saving the same object again updates it. After the reopen the old title finds
            // nothing, and the id finds the renamed cluster.
            _db.SaveCluster(cluster);

            var db = Reopen();
            Assert.Empty(db.FetchClustersByName(title));
            var found = db.FetchClusterById(cluster.Id);
            Assert.Equal(title + " renamed", found.Title);
            Assert.Contains(db.FetchAllClustersByType(ClusterType.PhotoAlbum), c => c.Id == cluster.Id);
            Assert.Equal("x.jpg", db.FetchPhotoByCluster(found).Single().Name);

            db.DeleteCluster(found);
            // DeleteCluster only flags the record. FetchClusterById still returns it, with
            // IsDeleted set.
            Assert.True(Reopen().FetchClusterById(cluster.Id).IsDeleted);
        }

        [Fact]
        public void ANewClusterWithATakenIdIsRefused()
        {
            var cluster = new Cluster { Title = "one" };
            _db.SaveCluster(cluster);
            // A different object that reuses a stored Id is rejected by SaveClusters and logged as
            // "SaveObjects". The stored title stays "one".
            _db.SaveClusters(new List<Cluster> { new Cluster { Id = cluster.Id, Title = "two" } });

            Assert.Equal("one", _db.FetchAllClusters().Single(c => c.Id == cluster.Id).Title);
            Assert.Contains(_logger.Errors, e => e.StartsWith("SaveObjects"));
        }

        [Fact]
        public void AContactGetsItsNameOnceAndIsDroppedWithAllContent()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            // There are three saves for one email. The first has no name and the second gives
            // "Ann". The third brings "Bob", which does not replace the name, along with a null
            // entry that must not stop the save. One contact named "Ann" remains.
            _db.SaveContacts(new List<Contact> { new Contact { Email = email, Provider = ContactProvider.Yahoo } });
            _db.SaveContacts(new List<Contact> { new Contact { Email = email, Name = "Ann", Provider = ContactProvider.Yahoo } });
            _db.SaveContacts(new List<Contact> { new Contact { Email = email, Name = "Bob", Provider = ContactProvider.Yahoo }, null });

            var found = Reopen().FetchContactByType(ContactProvider.Yahoo).Where(c => c.Email == email).ToList();
            Assert.Equal("Ann", found.Single().Name);

            _db.DeleteAllContent();
            Assert.DoesNotContain(Reopen().FetchAllContacts(), c => c.Email == email);
        }

        [Fact]
        public void AStoredActionIsDroppedWithAllContent()
        {
            var action = new ActionItem { Id = Guid.NewGuid() };
            _db.SaveAction(action);

            _db.DeleteAllContent();
            Assert.DoesNotContain(Reopen().GetActions(), a => a.Id == action.Id);
        }

        [Fact]
        public void TheCredentialSavedAtSignInIsFoundAtStartAndRemoved()
        {
            // The credential is saved as Cloud, then found and removed as Zalmeto, so the test
            // relies on both names reaching the same stored credential. The second save replaces
            // the first, which leaves the "new" token.
            _db.SaveCredential(new Credential { Email = "a@example.com", Token = "old", Type = LoginType.Cloud });
            _db.SaveCredential(new Credential { Email = "a@example.com", Token = "new", Type = LoginType.Cloud });

            Assert.Equal("new", Reopen().FetchCredentialByType(LoginType.Zalmeto).Token);
            Assert.Null(_db.FetchCredentialByType(LoginType.Facebook));

            _db.RemoveCredentialByType(LoginType.Zalmeto);
            Assert.Null(Reopen().FetchCredentialByType(LoginType.Cloud));
        }
    }
}
