/*
 * Contract for photo backup: one-off uploads, plus an auto backup that can be started, paused,
 * resumed, stopped or restarted. IsAutoBackup and IsBackingup report its state, and
 * UpdateItemCollection carries PhotoItemUpdateMessage items to consumers.
 */
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories.Messages;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zalmeto.Core.Plugins.Logging;
using System;

namespace Zalmeto.Core.Repositories
{
    public interface IUploadRepository
    {
        void UploadPhotos(ICollection<Photo> photo);
        void CancelBackup();
        void StartAutoBackup();
        void PauseAutoBackup();
        void ResumeAutoBackup();
        void StopAutoBackup();
        Boolean IsAutoBackup { get; }
        Boolean IsBackingup { get; }
        ILogger GetLogger();
        void RestartAutoBackup();

        BlockingCollection<PhotoItemUpdateMessage> UpdateItemCollection{ get; set; }
    }
}
