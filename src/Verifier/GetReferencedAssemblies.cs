/*
 * Lists DLL files found anywhere under the folder of the given assembly, not the assembly's actual
 * references, leaving out names that start with api, Microsoft or System.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AX.Verifier
{
    [ExcludeFromCodeCoverage]
    internal static class GetReferencedAssemblies
    {
        public static IEnumerable<string> GetReferencedAssembliesRecursive(this Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            var files =
                Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(assembly.Location), "*.dll",
                    SearchOption.AllDirectories);

            return files.Where(fullpath =>
            {
                var file = Path.GetFileName(fullpath);
                // The prefix checks are case-sensitive, so System.Runtime.dll is dropped but
                // system.dll or Api.dll is kept.
                return !file.StartsWith("api") && !file.StartsWith("Microsoft") && !file.StartsWith("System");
            });
        }
    }
}
