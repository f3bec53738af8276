/*
 * A small async queue that carries acknowledgements from writers to a reader, with a timeout on
 * reads. WriteAsync enqueues under a lock and releases the read semaphore once per item, so that
 * semaphore's count tracks the number of unread items; ReadAsync waits on it for up to the timeout
 * before dequeuing. Complete marks the channel closed and disposes both semaphores, and Reset
 * swaps in new semaphores and empties the queue. The queue has no size limit, which is what
 * CreateUnbounded returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Common;

namespace ValriRex.Devices.Universals.Commoms
{
    public static class AckChannel
    {
        public static AckChannel<T> CreateUnbounded<T>()
        {
            return new AckChannel<T>();
        }
    }

    public class AckChannel<T>
    {
        /// <summary>
        /// Starts at 0, so a reader waits until a write has released it.
        /// </summary>
        private SemaphoreSlim _readSemaphore = new SemaphoreSlim(0);
        /// <summary>
        /// Starts at 1, acting as a one-writer gate around the enqueue.
        /// </summary>
        private SemaphoreSlim _writeSemaphore = new SemaphoreSlim(1);
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly object _locker = new object();
        private bool _completed;

        public async Task WriteAsync(T item)
        {
            if (_completed)
            {
                Logger.WriteLine("Channel has been completed.");
                return;
            }

            await _writeSemaphore.WaitAsync();
            lock (_locker)
            {
                _queue.Enqueue(item);
                _readSemaphore.Release();
                _writeSemaphore.Release();
            }
        }

        public async Task<T> ReadAsync(int timeount = 500)
        {
            if (_completed)
            {
                Logger.WriteLine("Channel has been completed.");
                return default;
            }

            // On timeout the queue is untouched and default is returned, which is null for
            // reference types such as ResponseAck.
            if (!await _readSemaphore.WaitAsync(TimeSpan.FromMilliseconds(timeount)))
                return default;
            lock (_locker)
            {
                return _queue.Dequeue();
            }
        }

        public void Complete()
        {
            _completed = true;
            // After this, the _completed check turns later writes into no-ops and later reads into
            // default.
            _readSemaphore.Dispose();
            _writeSemaphore.Dispose();
        }

        internal void Reset()
        {
            lock (_locker)
            {
                // Replaces the semaphores, so counts for unread items are dropped along with the
                // queued items.
                _readSemaphore = new SemaphoreSlim(0);
                _writeSemaphore = new SemaphoreSlim(1);
                _queue.Clear();
            }
        }
    }

    public class ResponseAck
    {
        internal int ReportID { get; set; }
        internal int SubReportID { get; set; }
        internal AckResult Result { get; set; }
    }
}
