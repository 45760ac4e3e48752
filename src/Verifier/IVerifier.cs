using System.Reflection;

namespace AX.Verifier
{
    internal interface IVerifier
    {
        /// <summary>
        /// Checks that each file of <see cref="GetReferencedAssemblies.GetReferencedAssembliesRecursive"/> is signed
        /// with the correct certificate.
        /// </summary>
        /// <param name="assembly">The assembly to be checked; null: the program's entry assembly.</param>
        /// <returns>True when all are, else false and a message naming the file that is not.</returns>
        (bool, string) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly);
    }
}
