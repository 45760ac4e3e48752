using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier.Linux
{
    internal class LinuxVerifier : IVerifier
    {
        /// <summary>
        /// The size of the WIN_CERTIFICATE header (length, revision, type) before its PKCS#7 blob.
        /// </summary>
        private const int CertificateHeaderSize = 8;

        public (bool, string) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) =>
            SignatureCheck.CheckFiles(assembly, VerifierConfiguration.PublicKey, ReadEmbeddedCertificates);

        /// <summary>
        /// Reads the certificates of the Authenticode signature in the file's PE certificate table,
        /// as Windows' API is not on Linux.
        /// </summary>
        private static IEnumerable<X509Certificate> ReadEmbeddedCertificates(string file)
        {
            var bytes = File.ReadAllBytes(file);
            using var peReader = new PEReader(new MemoryStream(bytes));
            var table = peReader.PEHeaders.PEHeader?.CertificateTableDirectory ?? default;
            if (table.Size <= CertificateHeaderSize)
                return Array.Empty<X509Certificate>();

            // The certificate table's address is a file offset
            var certificates = new X509Certificate2Collection();
            certificates.Import(bytes.AsSpan(table.RelativeVirtualAddress + CertificateHeaderSize,
                table.Size - CertificateHeaderSize));
            return certificates;
        }
    }
}
