/*
 * Uploads photos to the remote service in two ways: a manual batch in UploadPhotos, and an
 * auto-backup loop that drains a blocking queue filled from new-photo messages. Both paths wait on
 * the execution manager's pause event and check a cancellation token between photos. They store
 * each remote id back into the local database and publish progress and state messages through the
 * messenger. The batch counters _uploaded and _total are updated under lock(this) and reported in
 * each upload message. Configuration-change messages turn auto backup on and off, starting or
 * cancelling a background loop through a per-run CancellationTokenSource.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Repositories.Messages;
using Newtonsoft.Json;

namespace Zalmeto.Core.Repositories
{
    public class UploadRepository : IUploadRepository
    {
        private readonly IZalmetoService _zalmetoService;
        private readonly ILocalDB _localDb;
        private readonly IMvxMessenger _messenger;
        private readonly ILogger _logger;
        private readonly IExecutionManager _executionManager;
        private readonly MvxSubscriptionToken _token;
        private readonly MvxSubscriptionToken _tokenConfig;
        private int _uploaded;
        private int _total;
        /// <summary>
        /// Queue size recorded when a photo is queued or a run starts; auto-backup progress reports
        /// it minus the current queue size as the uploaded count.
        /// </summary>
        private int _totalphotos;
        private CancellationTokenSource _autoBackupCancellationTokenSource;
        public BlockingCollection<PhotoItemUpdateMessage> UpdateItemCollection { get; set; }
        private bool _autoBackup = false;
        private BlockingCollection<Photo> _autoBackupPhotos = new BlockingCollection<Photo>();
        public bool IsBackingup { get; private set; }

        public UploadRepository(IMvxMessenger messenger, IZalmetoService zalmeto, ILocalDB db, ILogger logger,
            IExecutionManager executionManager)
        {
            _messenger = messenger;
            _zalmetoService = zalmeto;
            _localDb = db;
            _logger = logger;
            _executionManager = executionManager;
            // The tokens are kept in fields because MvvmCross messenger subscriptions are weak by
            // default and end once their token is collected.
            _token = messenger.SubscribeOnMainThread<NewPhotoMessage>(OnNewPhotoMessage);
            _tokenConfig = messenger.SubscribeOnMainThread<AutoUpdateConfigChangedMessage>(
                OnAutoUpdateConfigChangedMessage);
        }

        /// <summary>
        /// Runs on the calling thread and uploads each photo in order, skipping the service call
        /// when a photo already has a remote id. With _total at 0 and three photos, the first
        /// status message reports 1 of 3.
        /// </summary>
        public void UploadPhotos(ICollection<Photo> photos)
        {
            var isCancelled = false;
            var failed = false;
            AddTotal(photos.Count);
            try
            {
                var token = _executionManager.CancellationToken;
                IsBackingup = true;
                RaiseBackupEvent();
                foreach (var photo in photos)
                {
                    // Blocks while paused, and cancellation is checked only after the wait
                    // returns, so CancelBackup must also release the pause for a paused batch to
                    // stop.
                    _executionManager.PauseResetEvent.WaitOne();
                    if (token.IsCancellationRequested)
                    {
                        isCancelled = true;
                        break;
                    }

                    IncreaseUploadCount();
                    RaiseUploadStatusEvent(photo, "");
                    var kId = string.IsNullOrEmpty(photo.ZalmetoId)
                        ? _zalmetoService.UploadPhoto(photo)
                        : photo.ZalmetoId;

                    // A null id ends the batch through the throw, so later photos are not tried
                    // and the finally block reports Failed.
                    if (kId != null)
                    {
                        photo.ZalmetoId = kId;
                        _localDb.SavePhoto(photo);
                    }
                    else
                    {
                        throw new Exception("upload fail");
                    }

                    RaiseUploadStatusEvent(photo, kId);
                }
            }
            catch (Exception e)
            {
                _logger.Error("UploadPhotoAsync exception({0})", e);
                failed = true;
                throw;
            }
            finally
            {
                // Cleared before RaiseBackupEvent so the final event reports Finish or Failed
                // rather than Backuping.
                IsBackingup = false;
                CleatTotal();
                if (isCancelled)
                {
                    CleatTotal();
                    RaiseBackupCancelledEvent();
                }
                else
                    RaiseBackupEvent(failed);
            }
        }

        public void CancelBackup()
        {
            // Cancel comes before Continue so a loop blocked on the pause event wakes and then
            // sees the cancelled token.
            _executionManager.Cancel();
            _executionManager.Continue();
            _executionManager.Restart();
        }
        private void OnNewPhotoMessage(NewPhotoMessage message)
        {
            var photo = message.Photo;
            // Queues only photos with no remote id that are not already queued by Id; All is true
            // on an empty queue, so the first such photo is always added.
            if (string.IsNullOrEmpty(photo.ZalmetoId) && _autoBackupPhotos.All(p => p.Id != photo.Id))
            {
                _autoBackupPhotos.Add(photo);
                _totalphotos = _autoBackupPhotos.Count;
            }
        }

        private void OnAutoUpdateConfigChangedMessage(AutoUpdateConfigChangedMessage message)
        {
            // Repeated messages with the same flag are ignored, so a second enable cannot start a
            // second loop.
            if (_autoBackup == message.AutoBackup)
                return;
            _autoBackup = message.AutoBackup;
            if (_autoBackup)
            {
                StartAutoBackup();
            }
            else
            {
                StopAutoBackup();
            }
        }

        public void StartAutoBackup()
        {
            // A new source per run; the loop captures its token, so it still sees cancellation
            // after StopAutoBackup clears this field.
            _autoBackupCancellationTokenSource = new CancellationTokenSource();
            _totalphotos = _autoBackupPhotos.Count;
            var token = _autoBackupCancellationTokenSource.Token;
            _executionManager.StartAutoBackup(() => AutoBackup(token));
        }

        /// <summary>
        /// Takes one photo at a time, blocking while the queue is empty; Take(token) throws
        /// OperationCanceledException if cancelled while waiting. Uploaded photos are posted to
        /// UpdateItemCollection, photos that fail or throw go back to the end of the queue, and
        /// photos whose file is missing are dropped.
        /// </summary>
        private void AutoBackup(CancellationToken token)
        {
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    SendAutoUpdateMessge(UploadState.Finish, 0, 0);
                    break;
                }
                var photo = _autoBackupPhotos.Take(token);
                _executionManager.PauseResetEvent.WaitOne();
                if (token.IsCancellationRequested)
                    _autoBackupPhotos.Add(photo);
                token.ThrowIfCancellationRequested();
                try
                {
                    if (UploadOnePhoto(photo))
                    {
                        this.UpdateItemCollection.Add(new PhotoItemUpdateMessage()
                        {
                            Payload = photo,
                            Operation = PhotoItemUpdateOperation.Update
                        });
                        // With _totalphotos at 5 and 3 photos still queued, this reports 2 of 5.
                        SendAutoUpdateMessge(UploadState.Uploading, _totalphotos - _autoBackupPhotos.Count,
                            _totalphotos);
                        continue;
                    }
                }
                catch (FileNotFoundException)
                {
                    // The photo is not re-added, so a missing file leaves the queue for good.
                    continue;
                }
                catch (Exception e)
                {
                    _logger.Error("AutoBackup exception({0})", e);
                }
                _autoBackupPhotos.Add(photo, token);
            }
        }

        /// <summary>
        /// Returns true without a service call for photos that already have an id; a null or empty
        /// id from the service means failure, and nothing is saved.
        /// </summary>
        private bool UploadOnePhoto(Photo photo)
        {
            if (!string.IsNullOrEmpty(photo.ZalmetoId))
                return true;
            var kId = _zalmetoService.UploadPhoto(photo);
            if (string.IsNullOrEmpty(kId))
                return false;
            photo.ZalmetoId = kId;
            _localDb.SavePhoto(photo);
            return true;
        }
        private void SendAutoUpdateMessge(UploadState state, int uploadedCount, int total)
        {
            _messenger.Publish(new AutoUploadMessage(this, state,
                new AutoUploadProgress()
                {
                    Total = total,
                    Uploaded = uploadedCount
                }));
        }
        public void PauseAutoBackup()
        {
            _executionManager.Pause();
        }

        public void ResumeAutoBackup()
        {
            _executionManager.Continue();
        }

        public void StopAutoBackup()
        {
            // The null check lets StopAutoBackup run before any start or twice in a row.
            if (_autoBackupCancellationTokenSource != null)
            {
                _autoBackupCancellationTokenSource.Cancel();
                _autoBackupCancellationTokenSource = null;
            }
            // Finish with zero counts is published even when no run was active.
            SendAutoUpdateMessge(UploadState.Finish, 0, 0);
        }

        public bool IsAutoBackup
        {
            get { return _autoBackup; }
            set { _autoBackup = value; }
        }

        public void RestartAutoBackup()
        {
            if (IsAutoBackup)
            {
                StopAutoBackup();
                // Replacing the queue discards photos still waiting, and StartAutoBackup then
                // resets _totalphotos to the new, empty count.
                _autoBackupPhotos = new BlockingCollection<Photo>();
                StartAutoBackup();
            }
        }

        public ILogger GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Returns the running total after adding; adding 4 and then 3 to zero gives 7.
        /// </summary>
        public int AddTotal(int count)
        {
            lock (this)
            {
                _total += count;
                return _total;
            }
        }

        private void CleatTotal()
        {
            lock (this)
            {
                _uploaded = 0;
                _total = 0;
            }
        }

        private void IncreaseUploadCount()
        {
            lock (this)
            {
                _uploaded++;
            }
        }

        private void RaiseBackupEvent(bool error = false)
        {
            _messenger.Publish(new BackupMessage(this,
                IsBackingup ? BackupState.Backuping : error ? BackupState.Failed : BackupState.Finish));
        }

        private void RaiseBackupCancelledEvent()
        {
            _messenger.Publish(new BackupMessage(this, BackupState.Cancelled));
        }

        /// <summary>
        /// Takes a failed batch out of the total, clamping it at zero and keeping uploaded no
        /// greater than total. With total 5, uploaded 4 and 3 failed photos, both become 2.
        /// </summary>
        public void RaiseUploadFailEvent(ICollection<Photo> photos)
        {
            var size = photos.Count;
            lock (this)
            {
                _total -= size;
                if (_total < 0)
                    _total = 0;
                if (_uploaded > _total)
                    _uploaded = _total;
            }
            var message = new UploadMessage(this,
                new UploadProgress()
                {
                    Total = _total,
                    CurrentPath = "",
                    Uploaded = _uploaded,
                    IsUploading = true,
                    ZalmetoId = ""
                });
            _messenger.Publish(message);
        }

        public void RaiseUploadStatusEvent(Photo photo, string kid)
        {
            // The counters are read outside the lock, so the message shows a point-in-time view
            // that concurrent updates may change.
            var message = new UploadMessage(this,
                new UploadProgress()
                {
                    Total = _total,
                    CurrentPath = photo.FullPath,
                    Uploaded = _uploaded,
                    IsUploading = true,
                    ZalmetoId = kid
                });
            _messenger.Publish(message);
        }
    }
}
