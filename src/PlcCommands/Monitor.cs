/*
 * Checks each requested symbol against the debug information and the PLC's block list, then reads
 * its bytes from the session and raises NewResult with the interpreted values. The first read
 * happens synchronously in Start, and later reads repeat on a background task until Stop cancels
 * it. All symbols are checked before any read, so an unknown symbol, unsupported type or missing
 * block throws MonitorException before monitoring begins. Every cycle reuses the list resolved in
 * Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AX.Simatic.Debug;
using AX.Simatic.Monitor.OMSImplementation;
using AX.Simatic.Monitor.OMSImplementation.PlcExplore;
using AX.Simatic.Monitor.Results.Monitor;
using AX.Simatic.OMS.Utils.SessionHandling;

namespace AX.Simatic.Monitor.PlcCommands
{
    internal class Monitor
    {
        /// <summary>
        /// The delay follows each read, so reads are 500 ms plus the read time apart.
        /// </summary>
        private static readonly TimeSpan CycleTime = TimeSpan.FromMilliseconds(500);

        private readonly OmsSession _session;
        private readonly DebugInformations _debugInformations;
        private readonly IPlcBlockInfos _blockInfos;
        /// <summary>
        /// Both fields are set by Start and stay null before it, which is why Stop uses
        /// null-conditional calls.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private Task _cycles;

        /// <summary>
        /// Raised first on the thread calling Start, then on a thread-pool thread, so handlers must
        /// cope with both.
        /// </summary>
        public event EventHandler<IInterpretedMonitorResult> NewResult;

        public Monitor(OmsSession session, DebugInformations debugInformations, IPlcBlockInfos blockInfos)
        {
            _session = session;
            _debugInformations = debugInformations;
            _blockInfos = blockInfos;
        }

        /// <summary>
        /// Reads the values of the symbols and raises <see cref="NewResult"/> once before it returns,
        /// then again each cycle until <see cref="Stop"/>.
        /// </summary>
        /// <exception cref="MonitorException">A symbol can't be monitored.</exception>
        public void Start(List<string> symbols)
        {
            // ToList forces every symbol to resolve now, so a bad symbol throws here before any
            // read.
            var resolvedSymbols = symbols.Select(Resolve).ToList();
            // A read failure here propagates out of Start to the caller.
            NewResult?.Invoke(this, Read(resolvedSymbols));

            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            // The loop ends only by exception: cancellation makes Task.Delay throw, and a failing
            // read faults the task.
            _cycles = Task.Run(async () =>
            {
                while (true)
                {
                    // The delay comes first because the initial read was already done above.
                    await Task.Delay(CycleTime, cancellationToken);
                    NewResult?.Invoke(this, Read(resolvedSymbols));
                }
            }, cancellationToken);
        }

        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
            try
            {
                // Waiting ensures no NewResult fires after Stop returns. A cancelled or faulted
                // task surfaces here as AggregateException.
                _cycles?.Wait();
            }
            catch (AggregateException)
            {
                // Cancelled, or the connection is lost, which the session tells through its Disconnected event
            }
        }

        private (SymbolInformation Symbol, int BlockNumber) Resolve(string symbol)
        {
            // The first symbol with exactly this name, compared case-sensitively.
            var information = _debugInformations.Symbols.Find(s => s.Name == symbol) ??
                              throw new MonitorException($"The PLC's program has no symbol '{symbol}'.");

            // Sizes also serves as the list of supported types, so Read can index it without a
            // check.
            if (!InterpretedMonitorResult.Sizes.ContainsKey(information.Type))
                throw new MonitorException($"The type {information.Type} of symbol '{symbol}' can't be monitored.");

            // Maps the symbol's block name to the number the session reads by.
            if (!_blockInfos.TryGetValue(information.Block, out var blockNumber))
                throw new MonitorException($"The PLC has no block '{information.Block}' of symbol '{symbol}'.");

            return (information, blockNumber);
        }

        private InterpretedMonitorResult Read(List<(SymbolInformation Symbol, int BlockNumber)> resolvedSymbols)
        {
            var result = new InterpretedMonitorResult();
            foreach (var (symbol, blockNumber) in resolvedSymbols)
            {
                // Reads the type's size from the symbol's offset in its block, e.g. a DInt at
                // offset 4 reads bytes 4 to 7. A Bool reads its whole byte, and Add picks out the
                // bit.
                var bytes = _session.ReadBytes(blockNumber, symbol.Offset, InterpretedMonitorResult.Sizes[symbol.Type]);
                result.Add(symbol.Name, symbol.Type, bytes, symbol.Bit);
            }

            return result;
        }
    }
}
