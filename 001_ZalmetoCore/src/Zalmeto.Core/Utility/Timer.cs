/*
 * Wraps System.Threading.Timer behind an internal callback delegate. dueTime and period are in
 * milliseconds, and -1 (Timeout.Infinite) disables either one.
 */
using System;

namespace Zalmeto.Core.Utility
{
    internal delegate void TimerCallback( object state );

    internal sealed class ZalmetoTimer : IDisposable
    {
        private readonly System.Threading.Timer _timer;

        public ZalmetoTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            // The lambda adapts the internal TimerCallback to the framework's delegate. Callbacks
            // run on thread-pool threads and can overlap if one outlasts period. Negative values
            // other than -1 throw ArgumentOutOfRangeException.
            _timer = new System.Threading.Timer(s => callback(s), state, dueTime, period);
        }

        public void Dispose()
        {
            // After Dispose no new callbacks start, but one that is already running can still
            // finish.
            _timer.Dispose();
        }
    }
}
