/*
 * The PLC's state, Mlfb and name, shown with each output.
 */
namespace AX.Simatic.Monitor.Output.Models
{
    internal record PLCInfo(string State, string Mlfb, string Name);
}
