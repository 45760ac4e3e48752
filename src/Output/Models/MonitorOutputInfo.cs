/*
 * One output snapshot: values read per symbol, plus the PLC.
 */
using System.Collections.Generic;

namespace AX.Simatic.Monitor.Output.Models
{
    internal record MonitorOutputInfo(List<SymbolValue> Values, PLCInfo Plc);
}
