namespace CalneVio.Services.Device
{
    /// <summary>Something that works on a device through its work factory.</summary>
    public interface IDeviceClient
    {
        /// <summary>Gives a text for the client's work; false when it has none.</summary>
        bool LoadOperationContextString(DeviceClientOperationContextString id, ref string value);
    }
}
