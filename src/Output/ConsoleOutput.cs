using System;
using AX.Simatic.Monitor.Output.Formatting;
using AX.Simatic.Monitor.Output.Models;

namespace AX.Simatic.Monitor.Output
{
    /// <summary>
    /// Writes the results to standard output, info and errors to standard error.
    /// </summary>
    internal static class ConsoleOutput
    {
        public static IOutputFormatter Formatter { get; set; }

        public static void WriteMonitorOutputInfo(MonitorOutputInfo monitorOutputInfo)
        {
            Console.Out.WriteLine(Formatter.CreateMessage(monitorOutputInfo));
        }

        public static void WriteInfo(string message)
        {
            Console.Error.WriteLine(message);
        }

        /// <summary>
        /// Writes a known error: the command and the message.
        /// </summary>
        public static void WriteHandledCommandError(string command, Exception exception)
        {
            Console.Error.WriteLine($"{command}: {exception.Message}");
        }

        /// <summary>
        /// Writes an unexpected error, with the exception's details.
        /// </summary>
        public static void WriteCommandError(string command, Exception exception)
        {
            Console.Error.WriteLine($"{command}: unexpected error: {exception}");
        }
    }
}
