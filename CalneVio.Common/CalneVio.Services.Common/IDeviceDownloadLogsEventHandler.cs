namespace CalneVio.Services.Common
{
    /// <summary>Follows the download of a device's logs, and may stop it.</summary>
    public interface IDeviceDownloadLogsEventHandler
    {
        HandleProgressDelegate DeviceLogsProgress { get; }
    }
}
