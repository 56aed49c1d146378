/*
 * VerifyTorroraSignature sorts a file into one result. It is FileNotFound when the file is
 * missing, NotSigned when no signer certificate can be read, and UntrustedSignature when the
 * certificate chain does not build or WinVerifyTrust rejects the file. Only a file that passes
 * both checks is compared with Publisher, giving Success or WrongPublisher. HasValidSignature
 * marshals the WinTrust structures into unmanaged memory and calls WinVerifyTrust with no user
 * interface.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CalneVio.Services.Native
{
    /// <summary>Checks that a downloaded file is signed by the vendor.</summary>
    public static class FileVerification
    {
        /// <summary>The vendor's name in its code-signing certificates.</summary>
        public const string Publisher = "ZalroLia";

        public static FileVerificationResult VerifyTorroraSignature(string path)
        {
            if (!File.Exists(path))
            {
                return FileVerificationResult.FileNotFound;
            }
            X509Certificate2 certificate;
            try
            {
                // CreateFromSignedFile reads the signer certificate from the file's Authenticode
                // signature and throws CryptographicException when there is none. Other exceptions
                // are not caught here.
                certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            }
            catch (CryptographicException)
            {
                return FileVerificationResult.NotSigned;
            }
            using (X509Chain chain = new X509Chain())
            {
                // Because of short-circuit evaluation, WinVerifyTrust runs only when the chain
                // builds; either failure gives the same result.
                if (!chain.Build(certificate) || !HasValidSignature(path))
                {
                    return FileVerificationResult.UntrustedSignature;
                }
            }
            // The subject's simple name must equal Publisher exactly, with ordinal comparison, so
            // a name that differs only in case gives WrongPublisher.
            return string.Equals(certificate.GetNameInfo(X509NameType.SimpleName, false), Publisher, StringComparison.Ordinal)
                ? FileVerificationResult.Success
                : FileVerificationResult.WrongPublisher;
        }

        /// <summary>
        /// True when Windows (WinVerifyTrust) finds the file's Authenticode signature valid: it matches the file's
        /// contents and its certificate chain is trusted.
        /// </summary>
        public static bool HasValidSignature(string path)
        {
            // cbStruct gives each structure's size, from which the native API recognises its
            // layout.
            WinTrustFileInfo file = new WinTrustFileInfo { cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = path };
            // WinTrustData holds the file info by pointer, so the file info is copied into
            // unmanaged memory that stays allocated until the call returns.
            IntPtr filePointer = Marshal.AllocHGlobal(file.cbStruct);
            try
            {
                Marshal.StructureToPtr(file, filePointer, false);
                WinTrustData data = new WinTrustData
                {
                    cbStruct = Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = WTD_UI_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = filePointer
                };
                // Only a zero return counts as valid, and any error code gives false. The fields
                // left at zero leave revocation checking off and keep no state between calls.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // made, and this must happen before the block holding its pointer is freed.
                Marshal.DestroyStructure(filePointer, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(filePointer);
            }
        }

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// No trust dialog is shown, so the check needs no window or user.
        /// </summary>
        private const int WTD_UI_NONE = 2;
        /// <summary>
        /// This tells WinVerifyTrust that pFile points to a file info structure.
        /// </summary>
        private const int WTD_CHOICE_FILE = 1;

        /// <summary>
        /// A Unicode character set marshals the path as a wide string, the form the native field
        /// expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Sequential layout keeps the declared field order, which must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// LPStruct passes the Guid by pointer, the form the native function takes for the action
        /// identifier.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);
    }
}
