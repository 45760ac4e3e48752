/*
 * Picks the signature verifier for the running operating system. Windows gets the configured
 * public key, Linux gets a verifier without one, and any other platform gets a NullVerifier.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using AX.Verifier.Linux;
using AX.Verifier.Null;
using AX.Verifier.Win;

namespace AX.Verifier
{
    [ExcludeFromCodeCoverage]
    internal static class VerifierFactory
    {
        public static IVerifier Create()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new WinVerifier(VerifierConfiguration.PublicKey);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return new LinuxVerifier();

            return new NullVerifier();
        }
    }
}
