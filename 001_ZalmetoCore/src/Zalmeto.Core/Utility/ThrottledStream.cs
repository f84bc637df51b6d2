/*
 * Wraps a write-only Stream and slows the writer: after each write it sleeps until the total bytes
 * written fit the allowed rate, measured from construction. The rate is averaged over the stream's
 * whole life, so after an idle spell a later burst passes without any delay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Zalmeto.Core.Utility
{
    /// <summary>
    /// Writes through to the inner stream at no more than maxBytesPerSecond (0 or less: no limit).
    /// </summary>
    public class ThrottledStream : Stream
    {
        private readonly Stream _inner;
        private readonly long _maxBytesPerSecond;
        /// <summary>
        /// Started at construction, so the rate is measured from then and not from the first write.
        /// </summary>
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private long _written;

        public ThrottledStream(Stream inner, long maxBytesPerSecond)
        {
            _inner = inner;
            _maxBytesPerSecond = maxBytesPerSecond;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            // Counted only after the inner write returns, so a write that throws adds nothing.
            _written += count;
            if (_maxBytesPerSecond <= 0)
                return;
            // This is the time the bytes should have taken minus the time that has passed.
            // Example: at 1000 bytes/s, with 5000 bytes written and 2000 ms elapsed, due is
            // 5000*1000/1000 - 2000 = 3000 ms of sleep.
            var due = _written * 1000 / _maxBytesPerSecond - _watch.ElapsedMilliseconds;
            if (due > 0)
                Thread.Sleep((int)due);
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        /// <summary>
        /// The wrapper owns the inner stream, so disposing it also disposes the inner stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Reports the bytes written through this wrapper, not the inner stream's position.
        /// </summary>
        public override long Position { get { return _written; } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
