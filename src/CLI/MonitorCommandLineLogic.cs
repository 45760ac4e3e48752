/*
 * Connects a monitor to a result handler for one run of the command line. The handler blocks in
 * WaitToWriteResults while the monitor raises results, and the finally block always stops the
 * monitor and disposes the handler, even when Start throws.
 */
using System.Collections.Generic;
using AX.Simatic.Monitor.Results;
using AX.Simatic.Monitor.Results.Monitor;

namespace AX.Simatic.Monitor.CLI
{
    internal class MonitorCommandLineLogic
    {
        private readonly PlcCommands.Monitor _monitor;
        private readonly IResultHandler<IInterpretedMonitorResult> _resultHandler;

        /// <summary>
        /// True while the monitor runs and the results are written.
        /// </summary>
        public bool IsRunning { get; private set; }

        public MonitorCommandLineLogic(PlcCommands.Monitor monitor,
            IResultHandler<IInterpretedMonitorResult> resultHandler)
        {
            _monitor = monitor;
            _resultHandler = resultHandler;
        }

        public void RunMonitoring(List<string> symbols)
        {
            // Subscribes before Start because Start raises its first result before it returns, and
            // a later subscription would miss it.
            _monitor.NewResult += _resultHandler.OnNewResult;
            IsRunning = true;
            try
            {
                _monitor.Start(symbols);
                _resultHandler.WaitToWriteResults();
            }
            finally
            {
                IsRunning = false;
                // Stop tolerates a monitor whose Start failed early.
                _monitor.Stop();
                _resultHandler.Dispose();
            }
        }
    }
}
