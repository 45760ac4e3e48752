using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier.Linux
{
    /// <summary>
    /// Checks the Authenticode signature by reading the PE file itself, so its outcome rests on the
    /// file's bytes alone.
    /// </summary>
    internal class LinuxVerifier : IVerifier
    {
        /// <summary>
        /// The size of the WIN_CERTIFICATE header (length, revision, type) before its PKCS#7 blob.
        /// </summary>
        private const int CertificateHeaderSize = 8;

        /// <summary>
        /// The offsets in the optional header of the checksum and of the certificate table's entry (PE32, PE32+).
        /// </summary>
        private const int ChecksumOffset = 64;
        /// <summary>
        /// The certificate table is data directory 4 of 8 bytes each, after directories starting at
        /// 96 (PE32) or 112 (PE32+): 96 + 4 * 8 = 128 and 112 + 4 * 8 = 144.
        /// </summary>
        private const int CertificateEntryOffset32 = 128;
        private const int CertificateEntryOffset64 = 144;

        public (bool, string) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) =>
            SignatureCheck.CheckFiles(assembly, VerifierConfiguration.PublicKey, ReadEmbeddedCertificates);

        /// <summary>
        /// Reads the signer's certificate of the Authenticode signature in the file's PE certificate table,
        /// as Windows' API is not on Linux, once the signature and the file's digest that it signs are checked.
        /// </summary>
        internal static IEnumerable<X509Certificate> ReadEmbeddedCertificates(string file)
        {
            var bytes = File.ReadAllBytes(file);
            using var peReader = new PEReader(new MemoryStream(bytes));
            // A file with no optional header or no certificate table gives a zero-sized entry. A
            // size of 8 or less holds no PKCS#7 blob, so the file counts as unsigned.
            var table = peReader.PEHeaders.PEHeader?.CertificateTableDirectory ?? default;
            if (table.Size <= CertificateHeaderSize)
                return Array.Empty<X509Certificate>();

            // The certificate table's address is a file offset
            var signature = new SignedCms();
            signature.Decode(bytes.AsSpan(table.RelativeVirtualAddress + CertificateHeaderSize,
                table.Size - CertificateHeaderSize));
            // True checks only the signature against its embedded certificate, not the
            // certificate's chain. Whom to accept rests on the public key compared by the caller.
            // A bad signature throws CryptographicException.
            signature.CheckSignature(true);

            // The signed content (SpcIndirectDataContent) holds the digest of the file
            var content = new AsnReader(signature.ContentInfo.Content, AsnEncodingRules.DER).ReadSequence();
            // Skips the data field of SpcIndirectDataContent, so the next sequence is its
            // DigestInfo: the algorithm, then the digest.
            content.ReadEncodedValue();
            var digestInfo = content.ReadSequence();
            var algorithm = digestInfo.ReadSequence().ReadObjectIdentifier();
            // The digest is compared with one computed here, so a file changed after signing fails
            // even though its signature itself still verifies.
            if (!digestInfo.ReadOctetString().AsSpan().SequenceEqual(HashImage(bytes, peReader.PEHeaders, table, algorithm)))
                throw new CryptographicException($"{file} was changed after it was signed.");

            return signature.SignerInfos.Cast<SignerInfo>().Select(signer => signer.Certificate);
        }

        /// <summary>
        /// The Authenticode digest of the file: all its bytes but the checksum, the certificate table's entry and the table.
        /// </summary>
        private static byte[] HashImage(byte[] bytes, PEHeaders headers, DirectoryEntry table, string algorithm)
        {
            // Example for PE32 with the optional header at 152: the checksum is at 216, the table
            // entry at 280. Hashed are 0-215, 220-279, 288 up to the table, and all after it.
            var checksum = headers.PEHeaderStartOffset + ChecksumOffset;
            var tableEntry = headers.PEHeaderStartOffset +
                             (headers.PEHeader.Magic == PEMagic.PE32Plus ? CertificateEntryOffset64 : CertificateEntryOffset32);

            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.FromOid(algorithm));
            hash.AppendData(bytes, 0, checksum);
            hash.AppendData(bytes, checksum + 4, tableEntry - checksum - 4);
            // The ranges assume the table lies after its entry. Bytes after the table are hashed
            // as well.
            hash.AppendData(bytes, tableEntry + 8, table.RelativeVirtualAddress - tableEntry - 8);
            hash.AppendData(bytes.AsSpan(table.RelativeVirtualAddress + table.Size));
            return hash.GetHashAndReset();
        }
    }
}
