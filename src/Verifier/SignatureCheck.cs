using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier
{
    /// <summary>
    /// A file passes only if its signature reads without a CryptographicException and one of its
    /// certificates has the expected key.
    /// </summary>
    internal static class SignatureCheck
    {
        /// <summary>
        /// Checks that a certificate of each file's signature carries the public key.
        /// </summary>
        /// <param name="publicKey">The hex of the certificate's public key, as in <see cref="VerifierConfiguration"/>.</param>
        /// <param name="readCertificates">Reads the signer's certificate of a file's signature, once the signature is checked.</param>
        public static (bool, string) CheckFiles(Assembly assembly, string publicKey,
            Func<string, IEnumerable<X509Certificate>> readCertificates)
        {
            // The configured key may hold spaces, such as "30 82 01", while ToHexString gives
            // "308201". Case is ignored below.
            var key = publicKey.Replace(" ", "");
            foreach (var file in (assembly ?? Assembly.GetEntryAssembly()).GetReferencedAssembliesRecursive())
            {
                bool signed;
                try
                {
                    signed = readCertificates(file).Any(certificate =>
                        string.Equals(Convert.ToHexString(certificate.GetPublicKey()), key,
                            StringComparison.OrdinalIgnoreCase));
                }
                catch (CryptographicException)
                {
                    // A signature that cannot be read or checked counts as not signed. Other
                    // exceptions still propagate.
                    signed = false;
                }

                // The first failing file ends the check. A file list with nothing in it passes.
                if (!signed)
                    return (false, $"{file} is not signed with the correct certificate.");
            }

            return (true, null);
        }
    }
}
