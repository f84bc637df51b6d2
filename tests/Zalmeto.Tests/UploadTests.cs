using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Wpf.ExecutionManager;
using Zalmeto.Core.Plugins.Wpf.LocalDB.Shared;
using Zalmeto.Core.Plugins.Wpf.PhotoUtilities;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Utility.Cryptography;

namespace Zalmeto.Tests
{
    // Shares the process's one local database with the other LocalDB tests.
    [Collection("LocalDB")]
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each fact, so every test gets its own server.
        /// </summary>
        private readonly ZalmetoServer.Server _server = new ZalmetoServer.Server(ZalmetoServer.Server.FindFreePort());
        /// <summary>
        /// The Guid in N format (32 hex digits, no dashes) keeps the folders of separate runs
        /// apart.
        /// </summary>
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "zalmeto-upload-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only the photo test sets this. The S3-only test never opens the database, so Dispose
        /// leaves it alone then.
        /// </summary>
        private bool _usedDb;

        public UploadTests()
        {
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            if (_usedDb)
                SiaqodbFactory.CloseDatabase();
            // The check is needed because only the photo test creates this folder. The recursive
            // delete also removes the photo written inside it.
            if (Directory.Exists(_appData))
                Directory.Delete(_appData, true);
        }

        /// <summary>
        /// A decorator that forwards every member to the wrapped service and counts only the
        /// UploadFileToS3 calls.
        /// </summary>
        private class CountingAws : IAWSService
        {
            private readonly IAWSService _inner;
            public int Uploads;

            public CountingAws(IAWSService inner)
            {
                _inner = inner;
            }

            public bool IsInited { get { return _inner.IsInited; } }

            public bool Initialize(string uploadPath, string bucket, string key, string secret)
            {
                return _inner.Initialize(uploadPath, bucket, key, secret);
            }

            public string UploadFileToS3(MemoryStream stream, string fileName)
            {
                // The count goes up before forwarding, so a call that throws is still counted.
                Uploads++;
                return _inner.UploadFileToS3(stream, fileName);
            }
        }

        [Fact]
        public void TheAwsServicePutsAStreamOnTheStandInS3()
        {
            var aws = new AWSService(new TestLogger());
            // The server's s3/ path acts as the upload endpoint. The bucket comes from the server,
            // and the key and secret are arbitrary.
            Assert.True(aws.Initialize(_server.ZalmetoUrl + "s3/", ZalmetoServer.Server.Bucket, "k", "s"));
            Assert.True(aws.IsInited);

            var bytes = Encoding.UTF8.GetBytes("{\"uid\":\"u1\",\"metadata\":[]}");
            var stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            // The same stream is uploaded twice with an empty name. The asserts expect a non-empty
            // generated name that differs between calls, while a given name comes back unchanged.
            var first = aws.UploadFileToS3(stream, "");
            var second = aws.UploadFileToS3(stream, "");
            Assert.False(string.IsNullOrEmpty(first));
            Assert.NotEqual(first, second);
            Assert.Equal("named.jpg", aws.UploadFileToS3(stream, "named.jpg"));

            using (var web = new WebClient())
            {
                // Downloading by bucket and returned name shows that the returned name is the
                // stored key and the bytes match exactly.
                Assert.Equal(bytes, web.DownloadData(_server.ZalmetoUrl + "s3/" + ZalmetoServer.Server.Bucket + "/" + first));
                Assert.Equal(bytes, web.DownloadData(_server.ZalmetoUrl + "s3/" + ZalmetoServer.Server.Bucket + "/named.jpg"));
            }
        }

        [Fact]
        public void APhotoIsUploadedOnceAndTheSameFileAgainIsKnownByItsHash()
        {
            var logger = new TestLogger();
            var store = new MvxFileStore();
            var config = new TestConfiguration(_appData, _server.ZalmetoUrl, _server.ZeusUrl);
            Mvx.RegisterSingleton<IConfiguration>(config);
            Mvx.RegisterSingleton<IMvxFileStore>(store);
            // This is set right after registration, before any step that can fail, so Dispose
            // still closes the shared database if an assert below throws.
            _usedDb = true;
            var messenger = new MvxMessengerHub();
            var aws = new CountingAws(new AWSService(logger));
            var crypt = new CryptUtility();
            var zalmeto = new ZalmetoService(config, store, new WpfPhotoUtilities(), crypt, logger, messenger, aws);
            // The uploads below run under this newly created account.
            Assert.True(zalmeto.CreateAccount("Ann Lee", "ann@example.com", "secret1").Succeed);
            var uploads = new UploadRepository(messenger, zalmeto, new SiaqodbProvider(logger), logger, new ExecutionManager());

            // FullPath joins Path and Name with '\' (Windows paths): the file is written wherever that points.
            var photo = new Photo { Path = Path.Combine(_appData, "Beach"), Name = "sea.jpg", TakenDate = new DateTime(2014, 7, 1, 12, 0, 0, DateTimeKind.Utc) };
            Directory.CreateDirectory(photo.Path);
            // A blank 2400x1200 bitmap is saved as JPEG. It is larger than what the server ends up
            // storing, as the later size checks show.
            using (var image = new Bitmap(2400, 1200))
            {
                image.Save(photo.FullPath, ImageFormat.Jpeg);
            }
            // The hash comes from the bytes on disk before any upload, for comparison with the
            // server's record.
            var hash = crypt.ComputeSha1String(File.ReadAllBytes(photo.FullPath));

            uploads.UploadPhotos(new List<Photo> { photo });
            Assert.False(string.IsNullOrEmpty(photo.ZalmetoId));
            Assert.Equal(1, aws.Uploads);

            // This is a new Photo object with no ZalmetoId, pointing at the same file, so only the
            // file content can tie it to the first upload.
            var again = new Photo { Path = photo.Path, Name = photo.Name, TakenDate = photo.TakenDate };
            uploads.UploadPhotos(new List<Photo> { again });
            Assert.Equal(photo.ZalmetoId, again.ZalmetoId);
            // Still one put: the second call reused the first result instead of uploading again.
            Assert.Equal(1, aws.Uploads);

            var stored = zalmeto.FetchPhotos().Single();
            Assert.Equal(photo.ZalmetoId, stored.id);
            Assert.Equal(hash, stored.hash);
            // 2400x1200 becomes 2048x1024, so the width is capped at 2048 and the 2:1 aspect ratio
            // is kept.
            Assert.Equal(new[] { 2048, 1024 }, new[] { stored.width, stored.height });
            using (var web = new WebClient())
            using (var image = Image.FromStream(new MemoryStream(web.DownloadData(stored.url))))
            {
                // The image served at stored.url is itself the scaled one, not the original
                // 2400-pixel file.
                Assert.Equal(2048, image.Width);
            }
        }
    }
}
