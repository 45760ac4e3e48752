/*
 * Chooses how results are handled: a single result, or a stream that is written until the user
 * presses 'x' or Ctrl+C.
 */
using System.Threading;
using AX.Simatic.Monitor.Results;
using AX.Simatic.Monitor.TUI;

namespace AX.Simatic.Monitor.CLI
{
    internal static class ResultHandlerFactory
    {
        public static IResultHandler<TResultType> CreateResultHandler<TResultType>(bool monitorContinuously,
            IResultWriter<TResultType> resultWriter) where TResultType : class
        {
            if (!monitorContinuously)
                return new SingleResultHandler<TResultType>(resultWriter);

            var cancellationTokenSource = new CancellationTokenSource();
            var quitSignalTask = new ConsoleQuitTask().WaitForQuitKey();

            var continuousResultHandler = new ContinuousResultHandler<TResultType>(resultWriter,
                cancellationTokenSource.Token);
            // When the quit task finishes, the token is canceled, which stops the continuous
            // handler's wait loop; the source is disposed right after, since only this
            // continuation cancels it.
            quitSignalTask.ContinueWith(_ =>
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                },
                cancellationTokenSource.Token);

            return continuousResultHandler;
        }
    }
}
