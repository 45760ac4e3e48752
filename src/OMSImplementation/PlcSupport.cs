/*
 * Rejects any PLC whose Mlfb does not start with the prefix constant and throws a
 * MonitorException, which names the PLC and its Mlfb so the user can act on it.
 */
using AX.Simatic.OMS.Utils.SessionHandling;

namespace AX.Simatic.Monitor.OMSImplementation
{
    internal static class PlcSupport
    {
        private const string S71500MlfbPrefix = "6ES7 5";

        /// <exception cref="MonitorException">The PLC is no S7-1500.</exception>
        public static void VerifyPlcSupport(this OmsSession omsSession)
        {
            var plc = omsSession.IdentifyPlc();
            if (!plc.Mlfb.StartsWith(S71500MlfbPrefix))
                throw new MonitorException(
                    $"The PLC {plc.Name} ({plc.Mlfb}) is not supported: only S7-1500 PLCs can be monitored.");
        }
    }
}
