using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("ReSharper", "InconsistentNaming")]
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.255.64262")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The version number for this assembly.
    /// </summary>
    internal const string AssemblyVersion = "0.16.0.0";
    /// <summary>
    /// The version number for this assembly.
    /// </summary>
    internal const string AssemblyFileVersion = "0.16.1.23980";
    /// <summary>
    /// The informational version number for this assembly, which may include a semver prerelease identifier or build metadata.
    /// </summary>
    internal const string AssemblyInformationalVersion = "0.16.1+ac5d9b4e08";
    /// <summary>
    /// The name of this assembly.
    /// </summary>
    internal const string AssemblyName = "mon";
    /// <summary>
    /// The title for this assembly.
    /// </summary>
    internal const string AssemblyTitle = "mon";
    /// <summary>
    /// The build configuration for this assembly, such as "Debug" or "Release".
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The full commit hash of the most recent commit to influence the version stamp.
    /// </summary>
    internal const string GitCommitId = "ac5d9b4e08e9e3745b734a9aa4b793cb5f6265f6";
    /// <summary>
    /// The date (UTC) of the most recent commit to influence the version stamp.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637830308640000000, DateTimeKind.Utc);
    /// <summary>
    /// A value indicating whether this is a prerelease version.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// A value indicating whether this is a public release build.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// The root namespace of the assembly.
    /// </summary>
    internal const string RootNamespace = "AX.Simatic.Monitor.CLI";
}
