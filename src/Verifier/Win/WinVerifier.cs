using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier.Win
{
    internal class WinVerifier : IVerifier
    {
        private readonly string _publicKey;

        public WinVerifier(string publicKey)
        {
            _publicKey = publicKey;
        }

        public (bool, string) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) =>
            SignatureCheck.CheckFiles(assembly, _publicKey,
                file => new[] { X509Certificate.CreateFromSignedFile(file) });
    }
}
