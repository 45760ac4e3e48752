using System;

namespace AX.Simatic.Monitor.OMSImplementation
{
    /// <summary>
    /// An error of the monitor that the user can mend.
    /// </summary>
    public class MonitorException : Exception
    {
        public MonitorException(string message) : base(message)
        {
        }
    }
}
