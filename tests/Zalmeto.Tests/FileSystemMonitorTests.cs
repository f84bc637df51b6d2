/*
 * Runs a WpfLocalFileSystemMonitor over a temporary photos folder and collects every change it
 * raises. The tests check that adding, renaming and deleting photo files are reported as Added and
 * Removed with their full paths, and that other files are not reported. The constructor starts the
 * monitor, and Dispose stops it before deleting the folder. The monitor's event fills a shared
 * change list from its own thread, and WaitFor polls that list under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zalmeto.Core.Plugins.LocalFileSystemMonitor;
using Zalmeto.Core.Plugins.Wpf.LocalFileSystemMonitor;

namespace Zalmeto.Tests
{
    public class FileSystemMonitorTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "zalmeto-watch-" + Guid.NewGuid().ToString("N"));
        private readonly string _photos;
        private readonly List<FileSystemChange> _changes = new List<FileSystemChange>();
        private readonly WpfLocalFileSystemMonitor _monitor;

        public FileSystemMonitorTests()
        {
            _photos = Path.Combine(_root, "photos");
            Directory.CreateDirectory(_photos);
            var config = new TestConfiguration(Path.Combine(_root, "appdata"), AppDomain.CurrentDomain.BaseDirectory);
            // The second search path is never created, so the monitor starts with one of its
            // configured folders missing.
            config.PhotoSearchPaths = new List<string> { _photos, Path.Combine(_root, "missing") };
            _monitor = new WpfLocalFileSystemMonitor(config, new TestLogger());
            _monitor.WaitInterval = 200;
            _monitor.OnLocalFileSystemMonitorEvent += (sender, e) =>
            {
                lock (_changes)
                    _changes.AddRange(e.Changes);
            };
            _monitor.Start();
        }

        public void Dispose()
        {
            _monitor.Stop();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Polls every 50 ms, for up to 10 seconds, for a change with the given type and exact
        /// path. It takes the lock on each pass, because the event handler adds changes from
        /// another thread. On timeout the message lists every change seen so far.
        /// </summary>
        private FileSystemChange WaitFor(FileSystemChangeType type, string path)
        {
            var until = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < until)
            {
                lock (_changes)
                {
                    var change = _changes.FirstOrDefault(c => c.Type == type && c.Path == path);
                    if (change != null)
                        return change;
                }
                Thread.Sleep(50);
            }
            lock (_changes) throw new TimeoutException(type + " " + path + " was not reported; got " + string.Join(", ", _changes.Select(c => c.Type + " " + c.Path)));
        }

        // Written outside and moved in: one event. (Mono may raise a new file's Created and Changed events
        // in either order, and the monitor then reports a file written in place as Modified.)
        private string AddPhoto(string name)
        {
            var outside = Path.Combine(_root, name);
            File.WriteAllBytes(outside, new byte[] { 1, 2, 3 });
            var path = Path.Combine(_photos, name);
            File.Move(outside, path);
            return path;
        }

        [Fact]
        public void APhotoAddedRenamedAndRemovedIsReported()
        {
            var first = AddPhoto("a.jpg");
            // The uppercase extension still counts as a photo. The rename is reported as the old
            // path Removed and the new path Added.
            var second = Path.Combine(_photos, "b.JPEG");
            WaitFor(FileSystemChangeType.Added, first);

            File.Move(first, second);
            WaitFor(FileSystemChangeType.Removed, first);
            WaitFor(FileSystemChangeType.Added, second);

            File.Delete(second);
            WaitFor(FileSystemChangeType.Removed, second);
        }

        [Fact]
        public void FilesThatAreNotPhotosAreIgnored()
        {
            var text = Path.Combine(_photos, "notes.txt");
            File.WriteAllText(text, "x");
            // The text file is written before the photo. So when the photo's Added arrives, the
            // monitor has already met the text file's events, and no change may carry the text
            // file's path.
            var photo = AddPhoto("c.jpe");

            WaitFor(FileSystemChangeType.Added, photo);
            lock (_changes)
                Assert.DoesNotContain(_changes, c => c.Path == text);
        }
    }
}
