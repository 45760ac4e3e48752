/*
 * Picks the formatter for an output format.
 */
namespace AX.Simatic.Monitor.Output.Formatting
{
    internal static class OutputFormatterFactory
    {
        /// <summary>
        /// Any value but Json gets the table formatter.
        /// </summary>
        public static IOutputFormatter GetFormatter(OutputFormats outputFormat) =>
            outputFormat == OutputFormats.Json ? new JsonOutputFormatter() : new TableOutputFormatter();
    }
}
