// Stand-in for the Glob package (Ganss.IO.Glob): hands the matching on to Microsoft.Extensions.FileSystemGlobbing.
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Microsoft.Extensions.FileSystemGlobbing;

namespace Ganss.IO
{
    public static class Glob
    {
        /// <summary>
        /// The files that the pattern matches: relative to the current folder or absolute, ** for any depth of folders.
        /// </summary>
        public static IEnumerable<IFileSystemInfo> Expand(string pattern)
        {
            var fullPattern = Path.GetFullPath(pattern);
            var root = Path.GetPathRoot(fullPattern);
            var matcher = new Matcher();
            matcher.AddInclude(fullPattern.Substring(root.Length));

            var fileSystem = new FileSystem();
            return matcher.GetResultsInFullPath(root).Select(file => (IFileSystemInfo)fileSystem.FileInfo.New(file));
        }
    }
}
