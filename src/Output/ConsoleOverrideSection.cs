using System;
using System.Text;

namespace AX.Simatic.Monitor.Output
{
    /// <summary>
    /// A section of the console whose text each <see cref="WriteLine"/> overwrites in place.
    /// </summary>
    internal class ConsoleOverrideSection : IDisposable
    {
        private const string Escape = "\u001b[";

        private int _lineCount;

        public void WriteLine(string text)
        {
            var output = new StringBuilder();
            if (_lineCount > 0)
                output.Append($"{Escape}{_lineCount}F"); // back to the start of the text written before

            output.Append($"{Escape}J").AppendLine(text); // clears the rest of the screen first
            Console.Out.Write(output);
            _lineCount = text.Split('\n').Length;
        }

        public void Dispose()
        {
            // Nothing to release: the section stays usable
        }
    }
}
