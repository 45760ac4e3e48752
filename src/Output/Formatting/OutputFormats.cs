/*
 * Names the formats a formatter can produce.
 */
namespace AX.Simatic.Monitor.Output.Formatting
{
    internal enum OutputFormats
    {
        Json,
        Table
    }
}
