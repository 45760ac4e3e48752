/*
 * Holds a fixed warning banner for the command line.
 */
using System;

namespace AX.Verifier
{
    internal static class CliConfiguration
    {
        /// <summary>
        /// The text is built once, when the class is first used. Each line ends with
        /// Environment.NewLine, so the line breaks match the running platform, and the ruler lines
        /// at the top and bottom frame the notice.
        /// </summary>
        public static readonly string PrerollMessage = $"=============================| Attention |==============================={Environment.NewLine}"
                                                     + $"  This is a prototype version only and not allowed for productive usage.{Environment.NewLine}"
                                                     + $"  Siemens takes no liability for damages or injuries that might result{Environment.NewLine}"
                                                     + $"  in improper usage.{Environment.NewLine}"
                                                     + $"  Please keep this prototype and all information about it confidential.{Environment.NewLine}"
                                                     + $"========================================================================={Environment.NewLine}";
    }
}
