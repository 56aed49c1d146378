using System.IO;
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
                certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            }
            catch (CryptographicException)
            {
                return FileVerificationResult.NotSigned;
            }
            using (X509Chain chain = new X509Chain())
            {
                if (!chain.Build(certificate))
                {
                    return FileVerificationResult.UntrustedSignature;
                }
            }
            return certificate.GetNameInfo(X509NameType.SimpleName, false).Contains(Publisher)
                ? FileVerificationResult.Success
                : FileVerificationResult.WrongPublisher;
        }
    }
}
