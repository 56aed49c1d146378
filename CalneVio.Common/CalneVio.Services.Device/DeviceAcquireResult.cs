namespace CalneVio.Services.Device
{
    /// <summary>Whether a work item got the device it works on.</summary>
    public enum DeviceAcquireResult
    {
        Success,
        DeviceOffline,
        TransportUnavailable,
        Cancelled
    }
}
