/*
 * Turns each interpreted monitor result into a MonitorOutputInfo carrying its DTO and PLC details,
 * then hands it to the write delegate given at construction.
 */
using System;
using AX.Simatic.Monitor.Output.Models;
using AX.Simatic.Monitor.Results.Monitor;
using AX.Simatic.OMS.Commons;
using AX.Simatic.OMS.Utils.SessionHandling;

namespace AX.Simatic.Monitor.CLI
{
    internal class ResultWriter : IResultWriter<IInterpretedMonitorResult>
    {
        private readonly PlcIdentificationData _plcIdentification;
        private readonly Func<PlcState> _getPlcState;
        private readonly Action<MonitorOutputInfo> _write;

        public ResultWriter(PlcIdentificationData plcIdentification, Func<PlcState> getPlcState,
            Action<MonitorOutputInfo> write)
        {
            _plcIdentification = plcIdentification;
            _getPlcState = getPlcState;
            _write = write;
        }

        public void WriteToOutput(IInterpretedMonitorResult results)
        {
            // Identification is fixed at construction, but the PLC state is fetched anew on each
            // call, so every output shows the state at write time.
            var output = new MonitorOutputInfo(results.GetDTO(),
                new PLCInfo(_getPlcState().ToString(), _plcIdentification.Mlfb, _plcIdentification.Name));
            _write(output);
        }
    }
}
