using System.Reflection;

namespace AX.Verifier.Null
{
    /// <summary>
    /// For systems that have no signature to check.
    /// </summary>
    internal class NullVerifier : IVerifier
    {
        public (bool, string) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) =>
            (true, null);
    }
}
