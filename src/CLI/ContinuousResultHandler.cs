/*
 * Collects results pushed through an event into a queue and writes them one at a time, in arrival
 * order, until the token is canceled or the handler is disposed. WaitToWriteResults blocks the
 * calling thread while OnNewResult feeds the queue, and Dispose drops the queue so later results
 * are ignored.
 */
using System;
using System.Threading;
using AX.Simatic.Monitor.Output;
using AX.Simatic.Monitor.Results;

namespace AX.Simatic.Monitor.CLI
{
    internal class ContinuousResultHandler<TResultType> : IResultHandler<TResultType> where TResultType : class
    {
        private AsyncItemQueue<TResultType> _queue;
        private readonly IResultWriter<TResultType> _resultWriter;
        private readonly CancellationToken _cancellationToken;

        public ContinuousResultHandler(IResultWriter<TResultType> resultWriter, CancellationToken cancellationToken)
        {
            _resultWriter = resultWriter;
            _cancellationToken = cancellationToken;
            _queue = new AsyncItemQueue<TResultType>();
        }

        public void OnNewResult(object sender, TResultType monitorResult)
        {
            // The null check drops results that arrive after Dispose.
            _queue?.Enqueue(monitorResult);
        }

        public void WaitToWriteResults()
        {
            var request = _queue?.NextItem(_cancellationToken);

            ConsoleOutput.WriteInfo("Press 'x' to stop monitoring");
            try
            {
                while (!_cancellationToken.IsCancellationRequested && _queue != null)
                {
                    // Cancellation makes Wait throw OperationCanceledException, and a retrieval
                    // that failed because the queue was disposed surfaces as AggregateException;
                    // the catch below ends the loop quietly for both.
                    request.Wait(_cancellationToken);

                    _resultWriter.WriteToOutput(request.Result);
                    request = _queue?.NextItem(_cancellationToken);
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is AggregateException)
            {
                // Ignored
            }
        }


        public void Dispose()
        {
            _queue.Dispose();
            _queue = null;
        }
    }
}
