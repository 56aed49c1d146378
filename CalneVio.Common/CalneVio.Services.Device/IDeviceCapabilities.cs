/*
 * Flags for whether device switching and data migration are supported.
 */
namespace CalneVio.Services.Device
{
    /// <summary>What a device supports.</summary>
    public interface IDeviceCapabilities
    {
        bool DeviceSwitchSupported { get; }
        bool DeviceDataMigrationSupported { get; }
    }
}
