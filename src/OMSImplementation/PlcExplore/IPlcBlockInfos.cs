using System.Collections.Generic;

namespace AX.Simatic.Monitor.OMSImplementation.PlcExplore
{
    /// <summary>
    /// The numbers of the PLC's blocks by their names.
    /// </summary>
    internal interface IPlcBlockInfos : IReadOnlyDictionary<string, int>
    {
    }
}
