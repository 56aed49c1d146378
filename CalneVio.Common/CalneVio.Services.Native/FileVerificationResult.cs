/*
 * Outcomes of verifying a file's presence, signature and publisher.
 */
namespace CalneVio.Services.Native
{
    public enum FileVerificationResult
    {
        Success,
        FileNotFound,
        NotSigned,
        UntrustedSignature,
        WrongPublisher
    }
}
