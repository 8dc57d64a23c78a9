/*
 * A byte ring buffer between one producer and one consumer. ProduceOnce copies bytes in under
 * _lock and releases a semaphore. ConsumeOnce waits on that semaphore and drains the whole backlog
 * in one copy. Unread bytes are never overwritten, because input that does not fit is dropped.
 * SharedBufferConsumer calls ConsumeOnce in a loop on a background thread.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    /// <summary>
    /// Ring buffer between the port reader (producer) and the frame parser (consumer).
    /// </summary>
    public class SharedCircularBuffer : ISharedCircularBuffer
    {
        private readonly byte[] _buffer;
        private readonly object _lock = new object();
        /// <summary>
        /// Released once for each non-empty write. Its count only signals that data is waiting, not
        /// how many bytes.
        /// </summary>
        private readonly SemaphoreSlim _dataReady = new SemaphoreSlim(0);
        private readonly IRefClock _refClock;
        private int _read;
        private int _write;
        private int _count;

        public SharedCircularBuffer(int size, IRefClock refClock)
        {
            _buffer = new byte[size];
            _refClock = refClock;
        }

        public int Size => _buffer.Length;

        public int GetFreeSpace() { lock (_lock) return _buffer.Length - _count; }

        public int GetWritePointer() { lock (_lock) return _write; }

        public int GetReadPointer() { lock (_lock) return _read; }

        public int GetNumberOfBytesReadyToConsume() { lock (_lock) return _count; }

        /// <summary>
        /// True when the unread bytes run past the end of the array. For example, with size 10,
        /// _read 8 and _count 4, the bytes are at indexes 8, 9, 0 and 1.
        /// </summary>
        public bool IsWrapped() { lock (_lock) return _count > 0 && _read + _count > _buffer.Length; }

        public void ConsumeOnce(Action<byte[], int, ISharedCircularBuffer> consumer, CancellationToken cancellationToken, TimeSpan maxWaitTime)
        {
            try
            {
                // A timeout or cancellation just returns, so the caller's loop can check its token
                // again.
                if (!_dataReady.Wait(maxWaitTime, cancellationToken))
                {
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            byte[] data;
            lock (_lock)
            {
                data = new byte[_count];
                // With size 10, _read 8 and _count 4, first is 2, taken from indexes 8-9, and the
                // second copy takes the remaining 2 from indexes 0-1.
                var first = Math.Min(_count, _buffer.Length - _read);
                Array.Copy(_buffer, _read, data, 0, first);
                Array.Copy(_buffer, 0, data, first, _count - first);
                _read = (_read + _count) % _buffer.Length;
                // Having taken every buffered byte, the loop that follows clears any extra
                // releases, so the next wait does not wake for bytes already consumed.
                _count = 0;
                while (_dataReady.CurrentCount > 0) _dataReady.Wait(0);
            }
            if (data.Length > 0)
            {
                // The consumer runs outside the lock, so the producer can keep writing while it
                // parses.
                consumer(data, data.Length, this);
            }
        }

        public int ProduceOnce(IPollableReadable readable)
        {
            if (!readable.IsOpen)
            {
                return 0;
            }
            var available = readable.BytesToRead;
            if (available <= 0)
            {
                return 0;
            }
            // The read is capped at the current free space, so the whole chunk fits unless another
            // writer fills the buffer first. Bytes beyond that stay in the port for the next call.
            var chunk = new byte[Math.Min(available, GetFreeSpace())];
            var read = readable.Read(chunk, 0, chunk.Length);
            return ProduceOnce(chunk, 0, read);
        }

        public int ProduceOnce(byte[] srcBuffer, int srcOffset, int srcCount)
        {
            lock (_lock)
            {
                // Input beyond the free space is dropped, and the returned count says how much was
                // kept.
                var count = Math.Min(srcCount, _buffer.Length - _count);
                for (var i = 0; i < count; i++)
                {
                    _buffer[(_write + i) % _buffer.Length] = srcBuffer[srcOffset + i];
                }
                _write = (_write + count) % _buffer.Length;
                _count += count;
                if (count > 0) _dataReady.Release();
                return count;
            }
        }

        public string Dump(int charsToDump)
        {
            lock (_lock)
            {
                var n = Math.Min(charsToDump, _buffer.Length);
                var sb = new StringBuilder(n);
                for (var i = n; i > 0; i--)
                {
                    // Shows the n bytes just before the write pointer, consumed or not. With size
                    // 10, _write 2 and n 4, it reads indexes 8, 9, 0 and 1.
                    sb.Append((char)_buffer[(_write - i + _buffer.Length) % _buffer.Length]);
                }
                return $"{_refClock.ElapsedTime} w={_write} r={_read}: {sb}";
            }
        }
    }

    /// <summary>
    /// Runs the consumer of a SharedCircularBuffer on its own thread until cancelled.
    /// </summary>
    public class SharedBufferConsumer
    {
        private readonly ISharedCircularBuffer _buffer;
        private readonly IRefClock _refClock;
        private readonly Action<byte[], int, ISharedCircularBuffer> _consumer;
        private readonly CancellationToken _token;

        public SharedBufferConsumer(ISharedCircularBuffer buffer, IRefClock refClock, Action<byte[], int, ISharedCircularBuffer> consumer, CancellationToken token)
        {
            _buffer = buffer;
            _refClock = refClock;
            _consumer = consumer;
            _token = token;
        }

        public Task StartAsync()
        {
            // The returned task completes when the thread starts, not when it ends.
            // RunContinuationsAsynchronously keeps awaiting code off the consumer thread.
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                started.TrySetResult(true);
                while (!_token.IsCancellationRequested)
                {
                    _buffer.ConsumeOnce(_consumer, _token, TimeSpan.FromMilliseconds(100));
                }
            }) { Name = "SP-CONSUMER", IsBackground = true };
            thread.Start();
            return started.Task;
        }
    }
}
