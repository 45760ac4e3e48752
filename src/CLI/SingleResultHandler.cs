/*
 * Waits for the first result and writes only that one; later results are ignored because
 * TrySetResult leaves an already set source unchanged.
 */
using System.Threading.Tasks;
using AX.Simatic.Monitor.Results;

namespace AX.Simatic.Monitor.CLI
{
    internal class SingleResultHandler<TResultType> : IResultHandler<TResultType> where TResultType : class
    {
        private readonly IResultWriter<TResultType> _resultWriter;
        private readonly TaskCompletionSource<TResultType> _taskCompletionSource;

        public SingleResultHandler(IResultWriter<TResultType> resultWriter)
        {
            _resultWriter = resultWriter;
            _taskCompletionSource = new TaskCompletionSource<TResultType>();
        }

        public void WaitToWriteResults()
        {
            // Blocks the caller until a result is set; if Dispose canceled the source first,
            // Result throws AggregateException instead.
            _resultWriter.WriteToOutput(_taskCompletionSource.Task.Result);
        }

        public void OnNewResult(object sender, TResultType monitorResult)
        {
            _taskCompletionSource.TrySetResult(monitorResult);
        }

        public void Dispose()
        {
            _taskCompletionSource.TrySetCanceled();
        }
    }
}
