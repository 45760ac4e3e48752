using Ganss.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace AX.Simatic.Monitor.CLI.UserInputs
{
    /// <summary>
    /// Turns symbol input from strings or files into cleaned symbol lists, keeping their order and
    /// any duplicates.
    /// </summary>
    internal static class MonInputReader
    {
        /// <summary>
        /// Gets variables from a string and formats them (e.g. removes comments, empty strings and whitespace).
        /// </summary>
        /// <param name="input">String with multiple lines.</param>
        /// <returns>List of formatted lines.</returns>
        /// <exception cref="ArgumentException"></exception>
        public static List<string> GetInputFromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException($"'{nameof(input)}' cannot be null or whitespace.", nameof(input));

            // Splits on the platform newline and on single spaces, and drops empty pieces. For
            // example, "a  b" gives "a" and "b".
            string[] lines = input?.Split(new string[] { Environment.NewLine, " " }, StringSplitOptions.RemoveEmptyEntries);

            if (lines == null)
                throw new InvalidOperationException("No monitoring symbols found");

            return FormatLines(lines.ToList());
        }

        /// <summary>
        /// Gets variables from given files (including glob pattern) and formats them (e.g. removes comments, empty strings and whitespace).
        /// </summary>
        /// <param name="fileNames">File names, including glob pattern. E.g.: Test/**/*.mon</param>
        /// <returns>List of formatted lines.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        /// <seealso href="https://www.codeproject.com/Articles/635640/Files-Globbing-for-NET"/>
        public static List<string> GetInputFromFile(params string[] fileNames)
        {
            if (fileNames is null)
                throw new ArgumentNullException(nameof(fileNames));

            List<string> files = new List<string>();

            foreach (var fileName in fileNames)
            {
                // A null or blank pattern anywhere in the list aborts the whole read.
                if (string.IsNullOrWhiteSpace(fileName))
                    throw new ArgumentException($"'{nameof(fileNames)}' cannot contain elemets that are null or whitespace.", nameof(fileNames));

                // Directory matches are dropped and full paths kept. A file matched by two
                // patterns is read twice.
                files.AddRange(Glob.Expand(fileName).Where(match => match is IFileInfo).Select(match => match.FullName));
            }

            // Thrown only when no pattern matched any file. The message lists every pattern given.
            if (files.Count == 0)
                throw new FileNotFoundException(string.Format("No file matching {0} found. Make sure file exists.", string.Join(", ", fileNames)));

            return ParseFiles(files);
        }

        /// <summary>
        /// Parses files and combines the lines. Lines will be cleaned (empty lines, comments, whitespace).
        /// </summary>
        /// <param name="files">Names of files. Full path needed.</param>
        /// <returns>List of formatted lines in all given files</returns>
        /// <exception cref="ArgumentNullException"></exception>
        private static List<string> ParseFiles(IEnumerable<string> files)
        {
            if (files is null)
                throw new ArgumentNullException(nameof(files));

            List<string> lines = new List<string>();

            // Lines keep file match order, then line order within each file.
            foreach (string file in files)
                lines.AddRange(ParseFile(file));

            return lines;
        }

        /// <summary>
        /// Parses file and combines the lines. Lines will be cleaned (empty lines, comments, whitespace).
        /// </summary>
        /// <param name="file">Name of file. Full path needed.</param>
        /// <returns>List of formatted lines in given file</returns>
        /// <exception cref="ArgumentNullException"></exception>
        private static List<string> ParseFile(string file)
        {
            if (file is null)
                throw new ArgumentNullException(nameof(file));

            string[] lines = File.ReadAllLines(file);
            return FormatLines(lines.ToList());
        }

        /// <summary>
        /// Removes empty lines, comments and whitespace.
        /// </summary>
        /// <param name="lines">Lines to be formatted.</param>
        /// <returns>formatted input lines.</returns>
        private static List<string> FormatLines(List<string> lines)
        {
            var formattedLines = new List<string>();

            // Remove all comments, whitespaces and empty strings
            foreach (var line in lines)
            {
                var readLine = line;
                // Null and empty lines are skipped without further work.
                if (!string.IsNullOrEmpty(readLine))
                {
                    // Remove comment
                    int index = readLine.IndexOf('#');
                    // Everything from the first '#' onwards is dropped. For example, "var1 # note"
                    // becomes "var1".
                    if (index != -1)
                        readLine = readLine.Substring(0, index);

                    // Remove whitespaces
                    readLine = readLine.Trim();

                    // Empty string or comment line
                    if (readLine == string.Empty || readLine.StartsWith('#'))
                        continue;

                    // Cleaned lines keep their input order, and duplicates are not removed.
                    formattedLines.Add(readLine);
                }
            }

            return formattedLines;
        }
    }
}
