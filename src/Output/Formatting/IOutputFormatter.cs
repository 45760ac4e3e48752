/*
 * Turns one monitor snapshot into the text written to standard output.
 */
using AX.Simatic.Monitor.Output.Models;

namespace AX.Simatic.Monitor.Output.Formatting
{
    internal interface IOutputFormatter
    {
        string CreateMessage(MonitorOutputInfo monitorOutputInfo);
    }
}
