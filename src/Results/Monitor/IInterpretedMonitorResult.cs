using System.Collections.Generic;
using AX.Simatic.Monitor.Output.Models;

namespace AX.Simatic.Monitor.Results.Monitor
{
    internal interface IInterpretedMonitorResult
    {
        /// <returns>The values read, one per symbol, as the output model.</returns>
        List<SymbolValue> GetDTO();
    }
}
