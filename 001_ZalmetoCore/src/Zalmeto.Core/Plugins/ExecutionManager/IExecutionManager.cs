/*
 * Declares a run controller that exposes a CancellationToken and a ManualResetEvent, with push,
 * pause, continue, cancel, start and restart calls.
 */
using System;
using System.Threading;

namespace Zalmeto.Core.Plugins.ExecutionManager
{
    /// <summary>
    /// Upload has the same value as Backup, and ChargeableApiCall and FileHash both equal Trade, so
    /// a comparison cannot tell these apart.
    /// </summary>
    public enum ExecutionType { Trade, Backup, Download, Upload = Backup, ChargeableApiCall = Trade, FileHash = Trade };

    public interface IExecutionManager
    {
        CancellationToken CancellationToken { get; }
        ManualResetEvent PauseResetEvent { get; }

        void PushAction(ExecutionItem action);
        void Pause();
        void Continue();
        void Cancel();
        void Start();
        void Restart();
        bool IsThereRunningTask();
        void StartAutoBackup(Action action);
    }
}
