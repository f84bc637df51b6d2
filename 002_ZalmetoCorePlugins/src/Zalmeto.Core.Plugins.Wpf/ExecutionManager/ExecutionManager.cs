/*
 * Each action is queued together with the cancellation token that is current when it is pushed. A
 * single long-running task, started on the first push, runs the actions. Pause and Continue gate
 * that task through a manual-reset event checked before each item, so an item already running is
 * not interrupted. Cancel marks the current token and empties the queue. Items pushed after a
 * Cancel carry the cancelled token and are skipped until Restart swaps in a fresh source.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Zalmeto.Core.Plugins.ExecutionManager;

namespace Zalmeto.Core.Plugins.Wpf.ExecutionManager
{
    // Runs pushed items one at a time, in order, on one background worker.
    public class ExecutionManager : IExecutionManager
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Starts signalled, so items run until Pause resets it.
        /// </summary>
        private readonly ManualResetEvent _pauseResetEvent = new ManualResetEvent(true);
        private readonly BlockingCollection<Tuple<ExecutionItem, CancellationToken>> _queue =
            new BlockingCollection<Tuple<ExecutionItem, CancellationToken>>();
        /// <summary>
        /// Read, cancelled and replaced only under _lock, by the CancellationToken property, Cancel
        /// and Restart.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private Task _worker;
        /// <summary>
        /// True while the worker holds a taken item, so IsThereRunningTask also covers the time
        /// between the dequeue and the end of the action.
        /// </summary>
        private volatile bool _isRunning;

        public static ExecutionItem CreateExecutionItem(ExecutionType type, Action action)
        {
            return new ExecutionItem
            {
                Type = type,
                Id = Guid.NewGuid(),
                ActionToExecute = action
            };
        }

        public CancellationToken CancellationToken
        {
            get
            {
                lock (_lock)
                {
                    return _cancellationTokenSource.Token;
                }
            }
        }

        public ManualResetEvent PauseResetEvent
        {
            get { return _pauseResetEvent; }
        }

        public void PushAction(ExecutionItem action)
        {
            // The token is captured at push time, so an item queued before a Cancel keeps the
            // cancelled token even after Restart.
            _queue.Add(Tuple.Create(action, CancellationToken));
            Start();
        }

        public void Pause()
        {
            _pauseResetEvent.Reset();
        }

        public void Continue()
        {
            _pauseResetEvent.Set();
        }

        // Cancels the running item's token and drops the queued items.
        public void Cancel()
        {
            lock (_lock)
            {
                _cancellationTokenSource.Cancel();
            }
            Tuple<ExecutionItem, CancellationToken> dropped;
            // An item the worker takes at the same moment still carries the cancelled token and is
            // skipped.
            while (_queue.TryTake(out dropped))
            {
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                // Only the first call creates the worker; later calls find it set and do nothing.
                if (_worker == null)
                {
                    _worker = Task.Factory.StartNew(Work, TaskCreationOptions.LongRunning);
                }
            }
        }

        // A fresh token after a cancel, so new items run again.
        public void Restart()
        {
            lock (_lock)
            {
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                }
            }
            Start();
        }

        public bool IsThereRunningTask()
        {
            return _isRunning || _queue.Count > 0;
        }

        public void StartAutoBackup(Action action)
        {
            // Runs outside the queue on its own task, so it is not paused, cancelled or counted by
            // IsThereRunningTask.
            Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
        }

        private void Work()
        {
            foreach (var entry in _queue.GetConsumingEnumerable())
            {
                _isRunning = true;
                try
                {
                    // Blocks here while paused; the item is already taken, so IsThereRunningTask
                    // reports true during a pause.
                    _pauseResetEvent.WaitOne();
                    // Cancellation is checked only before an item starts; a running action must
                    // watch CancellationToken itself to stop early.
                    if (!entry.Item2.IsCancellationRequested)
                    {
                        entry.Item1.ActionToExecute();
                    }
                }
                catch (Exception)
                {
                    // The items log their own failures; a cancelled item throws OperationCanceledException.
                }
                finally
                {
                    _isRunning = false;
                }
            }
        }
    }
}
