/*
 * Checks on Windows that each referenced assembly is Authenticode-signed with the configured key.
 * For each file, SignatureCheck.CheckFiles calls the lambda, which first asks WinVerifyTrust under
 * the generic verify policy whether the signature holds. Only then does the lambda read the
 * signer's certificate, whose public key CheckFiles compares with _publicKey. IsSignatureValid
 * copies a WinTrustFileInfo into unmanaged memory, points WinTrustData at it, and releases it in
 * finally whatever the call returns.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier.Win
{
    internal class WinVerifier : IVerifier
    {
        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode policy of <see cref="WinVerifyTrust"/>.
        /// </summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// WinTrustData's UI choice for showing no dialog, and its union choice saying that File
        /// points to a WinTrustFileInfo.
        /// </summary>
        private const int NoUserInterface = 2;
        private const int ChoiceFile = 1;

        /// <summary>
        /// Hex of the expected key; CheckFiles strips its spaces and compares it ignoring case.
        /// </summary>
        private readonly string _publicKey;

        public WinVerifier(string publicKey)
        {
            _publicKey = publicKey;
        }

        /// <summary>
        /// A rejected signature yields no certificate, so CheckFiles' Any is false and the file is
        /// reported as not signed with the correct certificate.
        /// </summary>
        public (bool, string) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) =>
            SignatureCheck.CheckFiles(assembly, _publicKey,
                file => IsSignatureValid(file)
                    ? new[] { X509Certificate.CreateFromSignedFile(file) }
                    : Array.Empty<X509Certificate>());

        /// <summary>
        /// Checks the file's Authenticode signature: that it signs the file as it is now, with a trusted certificate.
        /// </summary>
        private static bool IsSignatureValid(string file)
        {
            var fileInfo = new WinTrustFileInfo { StructSize = Marshal.SizeOf<WinTrustFileInfo>(), FilePath = file };
            var fileInfoPointer = Marshal.AllocHGlobal(fileInfo.StructSize);
            try
            {
                // The block is fresh from AllocHGlobal, so fDeleteOld must be false; true would
                // try to free pointers read from uninitialized memory.
                Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
                // The fields left zero mean no revocation check and no state action, so no state
                // has to be closed after the call.
                var data = new WinTrustData
                {
                    StructSize = Marshal.SizeOf<WinTrustData>(),
                    UIChoice = NoUserInterface,
                    UnionChoice = ChoiceFile,
                    File = fileInfoPointer
                };
                var action = GenericVerifyV2;
                // Zero is success; any other code, such as a missing signature, counts as invalid.
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                // Frees the unmanaged copy of FilePath that StructureToPtr made; this must run
                // before FreeHGlobal releases the block that holds its pointer.
                Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPointer);
                Marshal.FreeHGlobal(fileInfoPointer);
            }
        }

        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr window, ref Guid action, ref WinTrustData data);

        /// <summary>
        /// Unicode makes FilePath a wide string, as the native structure expects, and the
        /// sequential field order must match it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int StructSize;
            public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        /// <summary>
        /// StructSize tells WinVerifyTrust which layout it is given, so these fields must stay in
        /// native order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public int UIChoice;
            public int RevocationChecks;
            public int UnionChoice;
            public IntPtr File;
            public int StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public int ProvFlags;
            public int UIContext;
            public IntPtr SignatureSettings;
        }
    }
}
