/*
 * Drives the ExecutionManager queue. Items pushed in order run one after another on a thread other
 * than the caller's. Cancel drops items that are still waiting, and Restart gives a fresh,
 * uncancelled token. Pause holds the worker until Continue. Each test gets a new manager and a new
 * record, because xUnit makes one instance per test.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.Wpf.ExecutionManager;

namespace Zalmeto.Tests
{
    public class ExecutionManagerTests
    {
        private readonly ExecutionManager _manager = new ExecutionManager();
        private readonly List<string> _ran = new List<string>();

        /// <summary>
        /// Makes a Backup item that adds its name to _ran under a lock, because it runs on the
        /// worker thread while the test reads the list. It then signals done, if one was given.
        /// </summary>
        private ExecutionItem Item(string name, ManualResetEvent done = null)
        {
            return ExecutionManager.CreateExecutionItem(ExecutionType.Backup, () =>
            {
                lock (_ran)
                    _ran.Add(name);
                if (done != null)
                    done.Set();
            });
        }

        [Fact]
        public void ItemsRunInOrderInTheBackground()
        {
            var done = new ManualResetEvent(false);
            var testThread = Thread.CurrentThread.ManagedThreadId;
            // Starts equal to the test thread, so the NotEqual check fails if the Trade item never
            // ran. It is read only after c signals, and items run in order, so the Trade item has
            // finished by then.
            var workerThread = testThread;
            _manager.PushAction(ExecutionManager.CreateExecutionItem(ExecutionType.Trade,
                () => workerThread = Thread.CurrentThread.ManagedThreadId));
            _manager.PushAction(Item("a"));
            _manager.PushAction(Item("b"));
            _manager.PushAction(Item("c", done));

            Assert.True(done.WaitOne(5000));
            Assert.Equal(new[] { "a", "b", "c" }, _ran);
            Assert.NotEqual(testThread, workerThread);
        }

        [Fact]
        public void CancelDropsQueuedItems()
        {
            var started = new ManualResetEvent(false);
            var gate = new ManualResetEvent(false);
            var done = new ManualResetEvent(false);
            // This item signals started and then blocks on gate. That keeps "queued" waiting in
            // the queue when Cancel is called, and the last assertion shows it was dropped rather
            // than run.
            _manager.PushAction(ExecutionManager.CreateExecutionItem(ExecutionType.Backup, () =>
            {
                started.Set();
                gate.WaitOne();
            }));
            _manager.PushAction(Item("queued"));
            Assert.True(started.WaitOne(5000));

            _manager.Cancel();
            Assert.True(_manager.CancellationToken.IsCancellationRequested);
            _manager.Restart();
            Assert.False(_manager.CancellationToken.IsCancellationRequested);
            gate.Set();
            _manager.PushAction(Item("after", done));

            Assert.True(done.WaitOne(5000));
            Assert.Equal(new[] { "after" }, _ran);
        }

        [Fact]
        public void PauseHoldsTheWorkerAndContinueReleasesIt()
        {
            var done = new ManualResetEvent(false);
            _manager.Pause();
            _manager.PushAction(Item("held", done));

            // While paused, 300 ms pass with no signal, yet the pending item still counts as a
            // running task.
            Assert.False(done.WaitOne(300));
            Assert.Empty(_ran);
            Assert.True(_manager.IsThereRunningTask());

            _manager.Continue();
            Assert.True(done.WaitOne(5000));
            Assert.Equal(new[] { "held" }, _ran);
        }
    }
}
