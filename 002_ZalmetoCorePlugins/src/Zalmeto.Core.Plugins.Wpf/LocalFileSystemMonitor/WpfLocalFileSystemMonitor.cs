/*
 * Watches the configured photo folders and turns file system notifications into batched, merged
 * change reports. Watcher callbacks build FileSystemChange records, for photo files by extension
 * and for every folder, and append them to a raw queue. A background worker wakes when that queue
 * goes from empty to non-empty, drains it and folds each change into a per-path dictionary. After
 * each drain a one-shot timer is armed. When it fires, the merged changes go to
 * OnLocalFileSystemMonitorEvent as one list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.LocalFileSystemMonitor;

namespace Zalmeto.Core.Plugins.Wpf.LocalFileSystemMonitor
{
    public class WpfLocalFileSystemMonitor : ILocalFileSystemMonitor
    {
        /// <summary>
        /// _syncObj guards _rawChangesQueue and the reset of the work event; _syncObj2 guards the
        /// merged _changes dictionary.
        /// </summary>
        private readonly object _syncObj = new object();
        private readonly object _syncObj2 = new object();

        /// <summary>
        /// Runs the drain loop on its own background thread and owns the debounce timer, calling
        /// back into the monitor to read the queue and to raise the event.
        /// </summary>
        internal class FileSystemChangeWorker : IDisposable
        {
            private Thread _workThread;
            private readonly WpfLocalFileSystemMonitor _monitor;
            private readonly ManualResetEvent _eventWork = new ManualResetEvent(false);
            private readonly ManualResetEvent _eventStop = new ManualResetEvent(false);
            private readonly Timer _timer;

            public FileSystemChangeWorker(WpfLocalFileSystemMonitor monitor)
            {
                // The default delay between a drain and the event is 5000 ms. The timer starts
                // disabled, with -1 as both due time and period, until a drain arms it.
                WaitInterval = 5000;
                _monitor = monitor;
                _timer = new Timer(OnTimer, null, -1, -1);
            }

            public void Start()
            {
                Stop();
                _workThread = new Thread(DoWork) {IsBackground = true};
                _workThread.Start();
            }

            private void DoWork(object param)
            {
                var handles = new WaitHandle[2];
                handles[0] = _eventWork;
                handles[1] = _eventStop;

                while (true)
                {
                    // WaitAny returns the index of the signalled handle. Index 1 is the stop event
                    // and ends the thread. Index 0 is the work event, which stays set until
                    // GetOneChange finds the queue empty and resets it, so the loop then blocks
                    // again.
                    var h = WaitHandle.WaitAny(handles);
                    if(h == 1) return;
                    if(h==0)
                        ProcessChanges();
                    
                }

            }

            private void ProcessChanges()
            {
                while(true)
                {
                    var change = _monitor.GetOneChange();
                    if (change == null)
                    {
                        break;
                    }
                    _monitor.ProcessChange(change);
                }

                // Rearming on every drain pushes the event back. With the 5000 ms default, drains
                // at 0 s and at 3 s are reported together at about 8 s.
                _timer.Change(WaitInterval, -1);
            }

            private void OnTimer(object state)
            {
                // Disabling the timer first makes each arming fire at most once.
                _timer.Change(-1, -1);
                _monitor.RaiseFileSystemChangeEvent();
            }

            public int WaitInterval { get; set; }

            public void Stop()
            {
                if (_workThread != null)
                {
                    _eventStop.Set();
                    _workThread.Abort();
                    _workThread = null;
                }
                // Both events are reset even when no thread was running, so a new thread starts
                // waiting with neither one signalled.
                _eventStop.Reset();
                _eventWork.Reset();
            }

            public void ResetWorkEvent()
            {
                _eventWork.Reset();
            }

            public void SetWorkEvent()
            {
                _eventWork.Set();
            }

            public void Dispose()
            {
                _eventWork.Close();
                _eventStop.Close();
                _timer.Dispose();
            }
        }

        private readonly FileSystemChangeWorker _worker;

        private readonly IConfiguration _configuration;

        private readonly ILogger _logger;

        /// <summary>
        /// Holds the merged changes keyed by path. The worker fills it, and it is emptied when the
        /// event is raised.
        /// </summary>
        private readonly Dictionary<string, FileSystemChange> _changes = new Dictionary<string, FileSystemChange>();
        /// <summary>
        /// Holds the unmerged changes in arrival order. Watcher callbacks append to it, and the
        /// worker consumes it from the front.
        /// </summary>
        private readonly List<FileSystemChange> _rawChangesQueue = new List<FileSystemChange>();
        private readonly List<FileSystemWatcher> _watches = new List<FileSystemWatcher>();

        private readonly string[] _photoExts = new[] {"jpg", "jpeg", "jpe"};

        public WpfLocalFileSystemMonitor(IConfiguration config, ILogger logger)
        {
            _configuration = config;
            _logger = logger;
            _worker = new FileSystemChangeWorker(this);
        }

        /// <summary>
        /// Runs on the timer callback. The dictionary is copied and cleared under its lock, and
        /// handlers are invoked outside that lock. Nothing is raised for an empty batch.
        /// </summary>
        private void RaiseFileSystemChangeEvent()
        {
            var changes = new List<FileSystemChange>();
            lock (_syncObj2)
            {
                _logger.Debug("RaiseFileSystemChangeEvent");
                foreach (var change in _changes.Values)
                {
                    _logger.Debug("Change {0} - {1}", change.Type, change.Path);
                    changes.Add(change);
                }
                _changes.Clear();
            }

            if (OnLocalFileSystemMonitorEvent!=null && changes.Count>0)
            {
                OnLocalFileSystemMonitorEvent(this, new LocalFileSystemMonitorEventArg(changes));
            }
        }

        /// <summary>
        /// Folds a change into the one already held for its path. Added over a held entry becomes
        /// Modified. Modified keeps the held type. Removed drops a held Added entirely and
        /// otherwise marks the entry Removed. For example, Added, Modified and Removed on one file
        /// within a batch leave no entry, so nothing is reported. Any other type on a path already
        /// held is ignored.
        /// </summary>
        private void ProcessChange(FileSystemChange change)
        {
            lock (_syncObj2)
            {
                if (!_changes.ContainsKey(change.Path))
                {
                    _changes.Add(change.Path, change);
                    return;
                }

                var cachedChange = _changes[change.Path];
                switch (change.Type)
                {
                    case FileSystemChangeType.Added:
                        cachedChange.Type = FileSystemChangeType.Modified;
                        break;
                    case FileSystemChangeType.Modified:
                        break;
                    case FileSystemChangeType.Removed:
                        if (cachedChange.Type == FileSystemChangeType.Added)
                            _changes.Remove(change.Path);
                        else
                            cachedChange.Type = FileSystemChangeType.Removed;
                        break;
                }
            }
        }

        private FileSystemChange GetOneChange()
        {
            lock (_syncObj)
            {
                // The work event is reset under the same lock that ReportChange takes. A change
                // queued right after this therefore sees an empty queue and sets the event again.
                if(_rawChangesQueue.Count == 0)
                {
                    _worker.ResetWorkEvent();
                    return null;
                }

                var change = _rawChangesQueue[0];
                _rawChangesQueue.RemoveAt(0);
                return change;
            }
        }

        public void Start()
        {
            // Stopping first makes a restart replace the watchers and the worker instead of adding
            // to them.
            Stop();

            _worker.Start();

            // Search paths that do not exist when Start runs are skipped.
            foreach (var folder in _configuration.PhotoSearchPaths.Where(Directory.Exists))
            {
                WatchFodler(folder);
                _logger.Debug("[WATCH] started " + folder);
            }
        }

        /// <summary>
        /// Creates two watchers for the folder, both covering subfolders with a 64 KB buffer. One
        /// reports file names, size and last write; the other reports directory names. Raising is
        /// enabled only after the handlers are attached and both watchers are tracked in _watches
        /// for Stop.
        /// </summary>
        private void WatchFodler(string folder)
        {
            var watchFile = new FileSystemWatcher
                                {
                                    Path = folder,
                                    IncludeSubdirectories = true,
                                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                                    InternalBufferSize = 65536
                                };
            watchFile.Created += OnFileCreated;
            watchFile.Deleted += OnFileDeleted;
            watchFile.Changed += OnFileChanged;
            watchFile.Renamed += OnFileRenamed;
            _watches.Add(watchFile);

            var watchFolder = new FileSystemWatcher
                                  {
                                      Path = folder,
                                      IncludeSubdirectories = true,
                                      NotifyFilter = NotifyFilters.DirectoryName,
                                      InternalBufferSize = 65536
                                  };
            watchFolder.Created += OnFolderCreated;
            watchFolder.Deleted += OnFolderDeleted;
            watchFolder.Renamed += OnFolderRenamed;
            _watches.Add(watchFolder);

            watchFile.EnableRaisingEvents = true;
            watchFolder.EnableRaisingEvents = true;
        }

        public bool IsPhoto(string path)
        {
            var file = new FileInfo(path);
            var ext = Path.GetExtension(file.Name);
            // The extension is compared without its dot and in lower case. For example, IMG.JPG
            // gives jpg and matches, and a name with no extension gives an empty string and fails.
            return ext.Length> 0 && _photoExts.Contains(ext.Substring(1).ToLower());
        }

        private void OnFolderRenamed(object sender, RenamedEventArgs e)
        {
            var change = new FileSystemChange {Time = DateTime.Now, Type = FileSystemChangeType.RenamedFolder, Path = e.OldFullPath, NewPath = e.FullPath};
            ReportChange(change);
        }

        private void OnFolderDeleted(object sender, FileSystemEventArgs e)
        {
            var change = new FileSystemChange { Time = DateTime.Now, Type = FileSystemChangeType.RemovedFolder, Path = e.FullPath };
            ReportChange(change);
        }

        private void OnFolderCreated(object sender, FileSystemEventArgs e)
        {
            var change = new FileSystemChange { Time = DateTime.Now, Type = FileSystemChangeType.AddedFolder, Path = e.FullPath };
            ReportChange(change);
        }


        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // Renames are sorted by photo status. Photo to non-photo reports only Removed for the
            // old path, non-photo to photo reports only Added for the new path, and photo to photo
            // reports both.
            var oldIsPhoto = IsPhoto(e.OldFullPath);
            var newIsPhoto = IsPhoto(e.FullPath);
            if (!oldIsPhoto && !newIsPhoto)
                return;

            FileSystemChange change;
            if (oldIsPhoto)
            {
                change = new FileSystemChange { Time = DateTime.Now, Type = FileSystemChangeType.Removed, Path = e.OldFullPath };
                ReportChange(change); 
            }

            if (newIsPhoto)
            {
                change = new FileSystemChange { Time = DateTime.Now, Type = FileSystemChangeType.Added, Path = e.FullPath };
                ReportChange(change); 
            }
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (!IsPhoto(e.FullPath)) return;
            // A change event for a path that no longer exists is reported as RenamedFile rather
            // than Modified.
            var change = new FileSystemChange { Time = DateTime.Now, Type = File.Exists(e.FullPath)?FileSystemChangeType.Modified:FileSystemChangeType.RenamedFile, Path = e.FullPath };
            ReportChange(change);
        }

        private void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            if (!IsPhoto(e.FullPath)) return;
            var change = new FileSystemChange { Time = DateTime.Now, Type = FileSystemChangeType.Removed, Path = e.FullPath };
            ReportChange(change);
        }

        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            if (!IsPhoto(e.FullPath)) return;
            var change = new FileSystemChange { Time = DateTime.Now, Type = FileSystemChangeType.Added, Path = e.FullPath };
            ReportChange(change);
        }

        private void ReportChange(FileSystemChange change)
        {
            lock (_syncObj)
            {
                _logger.Debug("Monitor Report Change {0} - {1}", change.Type, change.Path);
                // The worker is signalled only when the queue goes from empty to non-empty. While
                // items remain, the worker is still draining and will reach them.
                if (_rawChangesQueue.Count == 0)
                    NotifyWorker();

                _rawChangesQueue.Add(change);
            }
           
        }

        private void NotifyWorker()
        {
            _worker.SetWorkEvent();
        }

        public void Stop()
        {
            // The worker stops before the watchers are disposed, and the raw queue is cleared
            // last. Merged entries already in _changes are kept.
            _worker.Stop();

            foreach (var watch in _watches)
            {
                watch.Dispose();
            }

            _watches.Clear();

            lock (_syncObj)
            {
                _rawChangesQueue.Clear();
            }
        }

        public int WaitInterval
        {
            set { _worker.WaitInterval = value; }
        }

        public event LocalFileSystemMonitorEventHandler OnLocalFileSystemMonitorEvent;
    }
}
