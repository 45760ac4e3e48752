using System;

namespace AX.Simatic.Monitor.Results
{
    internal interface IResultHandler<T> : IDisposable
    {
        /// <summary>
        /// Takes a new result; fits the event of the monitor.
        /// </summary>
        void OnNewResult(object sender, T result);

        /// <summary>
        /// Writes the results as they come, till the handler is done.
        /// </summary>
        void WaitToWriteResults();
    }
}
