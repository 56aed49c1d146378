namespace CalneVio.Services.Common
{
    /// <summary>How far a transfer from a device has come.</summary>
    public interface IProgressInformation
    {
        long BytesDone { get; }
        long BytesTotal { get; }
    }
}
