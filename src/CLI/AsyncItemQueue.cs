/*
 * Hands items from producers to consumers that wait for them. A lock guards the queue, and a
 * completion source shared by all current waiters is completed to wake them. Enqueue adds an item
 * and completes that source. NextItem runs a blocking retrieval on a pool thread, which dequeues
 * or, while the queue is empty, releases the lock and waits on the source. After Dispose, new
 * items are dropped and waits on an empty queue fail.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AX.Simatic.Monitor.CLI
{
    internal class AsyncItemQueue<T> : IDisposable where T : class
    {
        private TaskCompletionSource<bool> _completionSource;

        private readonly Queue<T> _queue = new Queue<T>();
        private readonly object _lock = new object();
        private bool _disposed;

        /// <summary>
        /// Retrieves the next item from the queue.
        /// Can be cancelled by passing a <see cref="CancellationToken"/>.
        /// </summary>
        /// <returns>The item.</returns>
        public Task<T> NextItem(CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() => RetrieveNextItem(cancellationToken),
                TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private T RetrieveNextItem(CancellationToken cancellationToken)
        {
            System.Threading.Monitor.Enter(_lock);

            while (true)
            {
                if (_queue.TryDequeue(out T result))
                {
                    System.Threading.Monitor.Exit(_lock);
                    return result;
                }

                _completionSource ??= new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                var completionSource = _completionSource;

                // The lock is released by hand so Enqueue can run while this thread waits; if the
                // token is canceled, Wait throws with the lock already released.
                System.Threading.Monitor.Exit(_lock);
                completionSource.Task.Wait(cancellationToken);
                System.Threading.Monitor.Enter(_lock);
            }
        }

        public void Enqueue(T data)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                _queue.Enqueue(data);

                if (_completionSource != null)
                {
                    var completionSource = _completionSource;
                    _completionSource = null;
                    // Every waiter wakes; each re-checks the queue, one gets the item, and the
                    // rest create a new source and wait again.
                    completionSource.SetResult(true);
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                // The canceled source stays in place, and a pre-canceled one is installed when
                // nobody waits, so any later wait on an empty queue throws at once.
                if (_completionSource != null && _completionSource.TrySetCanceled())
                    return;

                _completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _completionSource.SetCanceled();
            }
        }
    }
}
